/*
 * A hidden saber module that keeps a config's raw JSON. Serializing hands that JSON back as it
 * was, while deserializing or creating a default config throws, so instances come only from a
 * directly constructed ErrorModuleConfig.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BelbeVo._4_Modules.SolvarenErrorModule
{
    internal class ErrorModule : AbstractSaberModule<ErrorModuleConfig, ErrorModuleManager, ErrorModuleUIController, DummyGizmosManager>
    {
        public override string ModuleId => ErrorModuleConfig.Id;
        public override string Category => "Hidden";
        public override string Author => "Ixlanix";
        /// <summary>
        /// The rich-text colour tag tints the label when shown.
        /// </summary>
        public override string DisplayName => "<color=#FF8888>Load Error";
        protected override JObject SerializeConfig(ErrorModuleConfig config) => ErrorModuleConfig.Serialize(config);

        protected override ErrorModuleConfig DeserializeConfig(int version, JObject input) =>
            ErrorModuleConfig.Deserialize(version, input);

        protected override ErrorModuleConfig CreateDefaultConfig() => ErrorModuleConfig.CreateDefaultConfig();
    }
}
