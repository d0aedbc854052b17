/*
 * Holds the saved settings of the sparks effect, serialised with Newtonsoft.Json. Each settings
 * group sits in an observable value with its own JsonConverter, so the manager and gizmos can
 * listen for changes. The JsonConstructor fills every group with the defaults below. MeshSettings
 * and SpawnSettings are assigned here but are declared on AbstractVFXConfig.
 */
using Newtonsoft.Json;
using BelbeVo.Rendering;
using BelbeVo.ParticleSystems;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSparksVFX
{
    internal class SparksVFXConfig : AbstractVFXConfig
    {
        /// <summary>
        /// Returned by ModuleId and used by SparksVFXModule as its ModuleId.
        /// </summary>
        public const string Id = "ixlanix.sparks-vfx";

        [JsonConverter(typeof(ObservableValue<VFXTrailSettings>.Converter))]
        public readonly ObservableValue<VFXTrailSettings> TrailSettings;
        
        /// <summary>
        /// Material settings use SlowObservableValue, while the other groups use ObservableValue.
        /// </summary>
        [JsonConverter(typeof(SlowObservableValue<TrailParticleMaterialManager.Settings>.Converter))]
        public readonly SlowObservableValue<TrailParticleMaterialManager.Settings> MaterialSettings;

        [JsonConverter(typeof(ObservableValue<SpawnTrigger.Settings>.Converter))]
        public readonly ObservableValue<SpawnTrigger.Settings> TriggerSettings;

        [JsonConstructor]
        public SparksVFXConfig()
        {
            // MeshSettings and SpawnSettings are inherited members that are filled here alongside
            // this class's own fields.
            MeshSettings = new ObservableValue<VFXMeshSettings>(DefaultVFXMeshSettings);
            TrailSettings = new ObservableValue<VFXTrailSettings>(DefaultVFXTrailSettings);
            MaterialSettings = new SlowObservableValue<TrailParticleMaterialManager.Settings>(DefaultMaterialSettings);
            TriggerSettings = new ObservableValue<SpawnTrigger.Settings>(SpawnTrigger.DefaultSettings);
            SpawnSettings = new ObservableValue<VFXSpawnSettings>(DefaultSpawnSettings);
        }
        
        /// <summary>
        /// Each default is an expression-bodied property, so a fresh value is built on every
        /// access.
        /// </summary>
        private static VFXMeshSettings DefaultVFXMeshSettings => new VFXMeshSettings
        {
            ParticlesCount = 128,
            HorizontalResolution = 1,
            VerticalResolution = 10
        };

        private static VFXTrailSettings DefaultVFXTrailSettings => new VFXTrailSettings
        {
            Length = 0.2f,
        };
        
        /// <summary>
        /// Uses the default material type, so the distortion checks in SparksVFXManager are
        /// inactive by default.
        /// </summary>
        private static TrailParticleMaterialManager.Settings DefaultMaterialSettings => new TrailParticleMaterialManager.Settings
        {
            materialType = MaterialType.Default,
            trailWidth = 0.01f,
            distortionMultiplier = 1,
            generalSettings = SolvarenMaterialManager.DefaultSettings,
            textureSettings = Rendering.Textures.LayeredTexture.TrailWithBackground,
            maskSettings = TrailsPSMask.Identity
        };
        
        /// <summary>
        /// Minimum and maximum blade offset are both 1, so by default sparks spawn at a single
        /// offset, and the two ends of the VFXGizmosManager gizmo line coincide. Lifetime ranges
        /// from 0.1 to 0.6.
        /// </summary>
        private static VFXSpawnSettings DefaultSpawnSettings => new VFXSpawnSettings
        {
            MinLifetime = 0.1f,
            MaxLifetime = 0.6f,
            MinBladeOffset = 1f,
            MaxBladeOffset = 1f,
            MinParticleMass = 0.35f,
            MaxParticleMass = 0.6f,
            RandomSpawnVelocity = 0.2f,
            BladeInertiaMultiplier = 1,
            SizeVariation = Vector2.zero,
            SpawnDriver = SpawnDriverSettings.None
        };

        public override string ModuleId => Id;
        /// <summary>
        /// Reported alongside ModuleId.
        /// </summary>
        public override int Version => 1;
    }
}
