using Newtonsoft.Json;
using BelbeVo.ParticleSystems;

namespace BelbeVo._4_Modules
{
    /// <summary>
    /// Settings shared by the particle modules. Each subclass creates MeshSettings and SpawnSettings
    /// with its own defaults; PhysicsSettings starts from the physics defaults.
    /// </summary>
    public abstract class AbstractVFXConfig : AbstractModuleConfig
    {
        [JsonConverter(typeof(ObservableValue<VFXMeshSettings>.Converter))]
        public ObservableValue<VFXMeshSettings> MeshSettings { get; protected set; }

        [JsonConverter(typeof(ObservableValue<VFXSpawnSettings>.Converter))]
        public ObservableValue<VFXSpawnSettings> SpawnSettings { get; protected set; }

        [JsonConverter(typeof(ObservableValue<VFXPhysicsSettings>.Converter))]
        public readonly ObservableValue<VFXPhysicsSettings> PhysicsSettings = new ObservableValue<VFXPhysicsSettings>(new VFXPhysicsSettings(0));
    }
}
