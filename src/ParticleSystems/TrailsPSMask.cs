/*
 * Groups the two mask textures used by trail particles: a main mask built from length, lifetime
 * and blade mappings, and a drivers mask built from the sample mode, the angle mappings and the
 * driver list. ApplySettings routes each part of one Settings value to its renderer, and
 * SetMaterialProperties has both renderers bind their textures to a material. The textures show
 * new settings only after ApplySettings has passed them on.
 */
using System;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    public class TrailsPSMask
    {
        [System.Serializable]
        public struct Settings
        {
            [JsonConstructor]
            public Settings(int a)
            {
                mainMaskResolution = 32;
                driversMaskResolution = 32;

                lengthMappings = SolvarenMaterialMappings.Identity;
                lifetimeMappings = SolvarenMaterialMappings.Identity;
                bladeMappings = SolvarenMaterialMappings.Identity;

                driversSampleMode = DriversSampleMode.Performance;
                viewingAngleMappings = SolvarenMaterialMappings.Identity;
                surfaceAngleMappings = SolvarenMaterialMappings.Identity;
                // Array.Empty returns one shared empty array, so no allocation is made for an
                // empty driver list.
                drivers = Array.Empty<DriverSettings>();
            }

            public int mainMaskResolution;
            public int driversMaskResolution;

            public SolvarenMaterialMappings lengthMappings;
            public SolvarenMaterialMappings lifetimeMappings;
            public SolvarenMaterialMappings bladeMappings;

            public DriversSampleMode driversSampleMode;
            public SolvarenMaterialMappings viewingAngleMappings;
            public SolvarenMaterialMappings surfaceAngleMappings;
            public DriverSettings[] drivers;
        }
        
        
        /// <summary>
        /// Both resolutions are 32 and every mapping is its identity, matching the JSON constructor
        /// field for field.
        /// </summary>
        public static Settings Identity = new Settings
        {
            mainMaskResolution = 32,
            driversMaskResolution = 32,
            lengthMappings = SolvarenMaterialMappings.Identity,
            lifetimeMappings = SolvarenMaterialMappings.Identity,
            bladeMappings = SolvarenMaterialMappings.Identity,

            driversSampleMode = DriversSampleMode.Performance,
            viewingAngleMappings = SolvarenMaterialMappings.Identity,
            surfaceAngleMappings = SolvarenMaterialMappings.Identity,
            drivers = Array.Empty<DriverSettings>()
        };
        
        public void ApplySettings(Settings newValue)
        {
            // Only the main resolution and the three mappings go to the main renderer.
            _mainMaskRenderer.ApplySettings(newValue.mainMaskResolution, newValue.lengthMappings,
                newValue.lifetimeMappings, newValue.bladeMappings);
            // The drivers renderer gets the same inputs here as in the point-particle mask.
            _driversMaskRenderer.ApplySettings(newValue.driversMaskResolution, newValue.driversSampleMode,
                newValue.viewingAngleMappings,
                newValue.surfaceAngleMappings,
                newValue.drivers);
        }

        public void SetMaterialProperties(Material material)
        {
            _mainMaskRenderer.SetMaterialProperties(material);
            _driversMaskRenderer.SetMaterialProperties(material);
        }
        
        private readonly TrailsPSMainMaskRenderer _mainMaskRenderer = new TrailsPSMainMaskRenderer();
        private readonly DriversMaskRenderer _driversMaskRenderer = new DriversMaskRenderer();
    }
}
