/*
 * A saber module described by its id, display name and category. It adds its UI, manager and
 * gizmos components to a GameObject, and it serializes, deserializes by version, and creates a
 * default for its own IModuleConfig.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BelbeVo
{
    public interface ISaberModule
    {
        string ModuleId { get; }
        string DisplayName { get; }
        string Category { get; }

        IModuleUIController AddUIControllerComponent(GameObject gameObject);
        IModuleManager AddManagerComponent(GameObject gameObject);
        IModuleGizmosManager AddGizmosManagerComponent(GameObject gameObject);

        public JObject SerializeConfigInternal(IModuleConfig config);
        public IModuleConfig DeserializeConfigInternal(int version, JObject input);
        public IModuleConfig CreateDefaultConfigInternal();
    }
}
