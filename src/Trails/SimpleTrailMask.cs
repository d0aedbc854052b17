/*
 * Splits a trail's mask settings between two renderers and pushes both onto a material. The main
 * mask renderer gets its resolution plus length and width mappings. The drivers mask renderer gets
 * its resolution, sample mode, viewing and surface angle mappings, and the driver list.
 * SetMaterialProperties passes on whatever the last ApplySettings gave the two renderers.
 */
using System;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.Trails
{
    public class SimpleTrailMask
    {
        [Serializable]
        public struct Settings
        {
            public int mainMaskResolution;
            public int driversMaskResolution;
            
            public Rendering.SolvarenMaterialMappings lengthMappings;
            public Rendering.SolvarenMaterialMappings widthMappings;
            
            public DriversSampleMode driversSampleMode;
            public Rendering.SolvarenMaterialMappings viewingAngleMappings;
            public Rendering.SolvarenMaterialMappings surfaceAngleMappings;
            public Rendering.DriverSettings[] drivers;

            /// <summary>
            /// Json.NET uses this when deserializing: it sets the same defaults as Identity, so
            /// fields missing from the JSON keep them; the parameter itself is never read.
            /// </summary>
            [JsonConstructor]
            public Settings(int a)
            {
                mainMaskResolution = 128;
                driversMaskResolution = 32;
                
                lengthMappings = SolvarenMaterialMappings.Identity;
                widthMappings = SolvarenMaterialMappings.Identity;
                
                driversSampleMode = DriversSampleMode.Performance;
                viewingAngleMappings = SolvarenMaterialMappings.Identity;
                surfaceAngleMappings = SolvarenMaterialMappings.Identity;
                drivers = Array.Empty<DriverSettings>();
            }
        }

        /// <summary>
        /// Built with an object initializer, which does not run the int constructor, so the
        /// defaults are written out again here: main mask 128, drivers mask 32, identity mappings,
        /// Performance sampling and no drivers.
        /// </summary>
        public static Settings Identity = new()
        {
            mainMaskResolution = 128,
            driversMaskResolution = 32,
            
            lengthMappings = SolvarenMaterialMappings.Identity,
            widthMappings = SolvarenMaterialMappings.Identity,
            
            driversSampleMode = DriversSampleMode.Performance,
            viewingAngleMappings = SolvarenMaterialMappings.Identity,
            surfaceAngleMappings = SolvarenMaterialMappings.Identity,
            drivers = Array.Empty<DriverSettings>()
        };
        
        private readonly Sabers.SimpleTrailMainMaskRenderer _mainMaskRenderer = new();
        private readonly DriversMaskRenderer _driversMaskRenderer = new();

        /// <summary>
        /// Each renderer receives only its own part of the settings.
        /// </summary>
        public void ApplySettings(Settings newValue)
        {
            _mainMaskRenderer.ApplySettings(
                newValue.mainMaskResolution,
                newValue.lengthMappings,
                newValue.widthMappings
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
            _mainMaskRenderer.SetMaterialProperties(material);
            _driversMaskRenderer.SetMaterialProperties(material);
        }
    }
}
