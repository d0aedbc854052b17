/*
 * Holds the saved settings of the points particle effect and the defaults it starts from. Each
 * setting sits in an observable wrapper so that listeners can react when it changes. Each wrapper
 * declared here carries its own Newtonsoft.Json converter, and the material settings use the slow
 * observable variant. The JsonConstructor-marked parameterless constructor seeds all four
 * observables from the default builders below, including MeshSettings and SpawnSettings, which
 * this class assigns but does not declare.
 */
using Newtonsoft.Json;
using UnityEngine;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;

namespace BelbeVo._4_Modules.SolvarenPointsVFX
{
    internal class PointsVFXConfig : AbstractVFXConfig
    {
        /// <summary>
        /// The module class returns this same constant as its ModuleId, so the config and module
        /// stay matched through this one value.
        /// </summary>
        public const string Id = "ixlanix.points-vfx";
        public override string ModuleId => Id;
        public override int Version => 1;
        
        [JsonConverter(typeof(SlowObservableValue<PointParticleMaterialManager.Settings>.Converter))]
        public readonly SlowObservableValue<PointParticleMaterialManager.Settings> MaterialSettings;

        [JsonConverter(typeof(ObservableValue<SpawnTrigger.Settings>.Converter))]
        public readonly ObservableValue<SpawnTrigger.Settings> TriggerSettings;
        
        [JsonConstructor]
        public PointsVFXConfig()
        {
            // MeshSettings and SpawnSettings are not declared in this class; only their initial
            // values are set here.
            MeshSettings = new ObservableValue<VFXMeshSettings>(DefaultVFXMeshSettings);
            MaterialSettings = new SlowObservableValue<PointParticleMaterialManager.Settings>(DefaultMaterialSettings);
            TriggerSettings = new ObservableValue<SpawnTrigger.Settings>(SpawnTrigger.DefaultSettings);
            SpawnSettings = new ObservableValue<VFXSpawnSettings>(DefaultSpawnSettings);
        }

        /// <summary>
        /// The builders are expression-bodied properties, so each access creates a new value. Mesh
        /// defaults are 128 particles at a resolution of 1 by 1.
        /// </summary>
        private static VFXMeshSettings DefaultVFXMeshSettings => new ()
        {
            ParticlesCount = 128,
            HorizontalResolution = 1,
            VerticalResolution = 1,
        };
        
        /// <summary>
        /// Material defaults are the Default material type with a particle size of 0.01, a
        /// distortion multiplier of 1, a circle texture and the identity mask.
        /// </summary>
        private static PointParticleMaterialManager.Settings DefaultMaterialSettings => new ()
        {
            materialType = MaterialType.Default,
            particleSize = 0.01f,
            distortionMultiplier = 1f,
            generalSettings = SolvarenMaterialManager.DefaultSettings,
            textureSettings = LayeredTexture.Circle,
            maskSettings = PointsPSMask.Identity,
        };

        /// <summary>
        /// Lifetimes range from 0.1 to 0.6, and mass ranges from 0.35 to 0.6. Blade offset is fixed
        /// at 1 because its min and max are equal, with zero size variation and no spawn driver.
        /// </summary>
        private static VFXSpawnSettings DefaultSpawnSettings => new()
        {
            MinLifetime = 0.1f,
            MaxLifetime = 0.6f,
            MinBladeOffset = 1f,
            MaxBladeOffset = 1f,
            MinParticleMass = 0.35f,
            MaxParticleMass = 0.6f,
            RandomSpawnVelocity = 0.2f,
            BladeInertiaMultiplier = 1f,
            SizeVariation = Vector2.zero,
            SpawnDriver = SpawnDriverSettings.None
        };
    }
}
