using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    /// <summary>
    /// A module type: its ids, the components it adds and its config's JSON. The gizmos manager is
    /// not tied to TConfig, since one gizmos manager may serve several configs.
    /// </summary>
    public abstract class AbstractSaberModule<TConfig, TManager, TUI, TGizmos> : ISaberModule
        where TConfig : AbstractModuleConfig
        where TManager : Component, IModuleManager
        where TUI : Component, IModuleUIController
        where TGizmos : Component, IModuleGizmosManager
    {
        public abstract string ModuleId { get; }
        public abstract string Category { get; }
        public abstract string Author { get; }
        public abstract string DisplayName { get; }

        public IModuleUIController AddUIControllerComponent(GameObject gameObject) => gameObject.AddComponent<TUI>();

        public IModuleManager AddManagerComponent(GameObject gameObject) => gameObject.AddComponent<TManager>();

        public IModuleGizmosManager AddGizmosManagerComponent(GameObject gameObject) => gameObject.AddComponent<TGizmos>();

        public JObject SerializeConfigInternal(IModuleConfig config) => SerializeConfig((TConfig)config);

        public IModuleConfig DeserializeConfigInternal(int version, JObject input) => DeserializeConfig(version, input);

        /// <summary>
        /// A new config without a name takes the module's display name, as a loaded one does.
        /// </summary>
        public IModuleConfig CreateDefaultConfigInternal()
        {
            var config = CreateDefaultConfig();
            if (string.IsNullOrEmpty(config.DisplayName))
                config.DisplayName = DisplayName;
            return config;
        }

        protected abstract TConfig CreateDefaultConfig();

        protected virtual JObject SerializeConfig(TConfig config) => JObject.FromObject(config, ConfigUtils.DefaultSerializer);

        protected virtual TConfig DeserializeConfig(int version, JObject input) => input.ToObject<TConfig>(ConfigUtils.DefaultSerializer);
    }
}
