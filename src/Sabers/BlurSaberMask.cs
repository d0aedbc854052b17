/*
 * Groups the two mask textures a blurred saber needs, the blade mask and the drivers mask, behind
 * one settings struct. ApplySettings splits the settings between the two renderers.
 * SetMaterialProperties asks each renderer to render if needed and bind its texture, so settings
 * must be applied before binding for the textures to reflect them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.Sabers
{
    public class BlurSaberMask
    {
        private readonly BlurSaberBladeMaskRenderer _bladeMaskRenderer = new BlurSaberBladeMaskRenderer();
        private readonly DriversMaskRenderer _driversMaskRenderer = new DriversMaskRenderer();

        /// <summary>
        /// A constant-interpolated gradient whose control values alternate between 0 and 1. A new
        /// instance is returned on each read, so callers can't alter the default.
        /// </summary>
        public static FloatGradient DefaultHandleMask => new FloatGradient
        {
            interpolationType = InterpolationType.Constant,
            controlPoints = new List<FloatGradient.ControlPoint>
            {
                new FloatGradient.ControlPoint(0.0f, 0f),
                new FloatGradient.ControlPoint(0.028f, 1f),
                new FloatGradient.ControlPoint(0.128f, 0f),
                new FloatGradient.ControlPoint(0.145f, 1f),
                new FloatGradient.ControlPoint(0.17f, 0f)
            }
        };

        [Serializable]
        public struct Settings
        {
            public int bladeMaskResolution;
            public int driversMaskResolution;
            public FloatGradient handleMask;
            public SolvarenMaterialMappings bladeMappings;
            
            public DriversSampleMode driversSampleMode;
            public SolvarenMaterialMappings viewingAngleMappings;
            public SolvarenMaterialMappings surfaceAngleMappings;
            public DriverSettings[] drivers;

            /// <summary>
            /// Newtonsoft uses this constructor, so fields missing from the JSON keep these
            /// defaults; the argument is unused.
            /// </summary>
            [JsonConstructor]
            public Settings(int a)
            {
                bladeMaskResolution = 256;
                driversMaskResolution = 32;
                handleMask = DefaultHandleMask;
                bladeMappings = SolvarenMaterialMappings.Identity;
                
                driversSampleMode = DriversSampleMode.Performance;
                viewingAngleMappings = SolvarenMaterialMappings.Identity;
                surfaceAngleMappings = SolvarenMaterialMappings.Identity;
                drivers = Array.Empty<DriverSettings>();
            }
        }

        /// <summary>
        /// Built with the parameterless constructor, with every field set explicitly. It repeats
        /// the JSON constructor's values, so changing a default means editing both places.
        /// </summary>
        public static Settings DefaultSettings => new Settings
        {
            bladeMaskResolution = 256,
            driversMaskResolution = 32,
            handleMask = DefaultHandleMask,
            bladeMappings = SolvarenMaterialMappings.Identity,
            
            driversSampleMode = DriversSampleMode.Performance,
            viewingAngleMappings = SolvarenMaterialMappings.Identity,
            surfaceAngleMappings = SolvarenMaterialMappings.Identity,
            drivers = Array.Empty<DriverSettings>()
        };

        /// <summary>
        /// Each renderer marks its own texture dirty only for inputs that changed.
        /// </summary>
        public void ApplySettings(Settings newValue)
        {
            _bladeMaskRenderer.ApplySettings(
                newValue.bladeMaskResolution,
                newValue.bladeMappings,
                newValue.handleMask
            );

            _driversMaskRenderer.ApplySettings(
                newValue.driversMaskResolution,
                newValue.driversSampleMode,
                newValue.viewingAngleMappings,
                newValue.surfaceAngleMappings,
                newValue.drivers
            );
        }

        public void SetMaterialProperties(Material material)
        {
            _bladeMaskRenderer.SetMaterialProperties(material);
            _driversMaskRenderer.SetMaterialProperties(material);
        }
    }
}
