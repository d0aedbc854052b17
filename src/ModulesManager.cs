/*
 * Keeps a registry of saber modules keyed by ModuleId and converts module config lists to and from
 * JSON. Each entry is an object with ModuleId, Version and Config, where Config is produced and
 * read by the owning module's SerializeConfigInternal and DeserializeConfigInternal. Reading does
 * not throw per entry: an entry that cannot be read becomes an ErrorModuleConfig carrying the
 * input and a reason. On writing, such a config is emitted as its RawConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelbeVo._4_Modules.SolvarenErrorModule;

namespace BelbeVo
{
    public static class ModulesManager
    {
        private static readonly Dictionary<string, ISaberModule> IdTable = new Dictionary<string, ISaberModule>();
        public static void RegisterModule<T>(T module) where T : ISaberModule
        {
            // Assigning by index means a second module with the same id replaces the first instead
            // of throwing.
            IdTable[module.ModuleId] = module;
        }

        public static IEnumerable<ISaberModule> GetAllModules()
        {
            // Hidden modules are left out of this listing only; TryGetModuleById still resolves
            // them, so their configs still load and save.
            return IdTable.Values.Where(module => module.Category != "Hidden");
        }

        public static bool TryGetModuleById(string moduleId, out ISaberModule module)
        {
            if (!IdTable.ContainsKey(moduleId))
            {
                module = null;
                return false;
            }

            module = IdTable[moduleId];
            return true;
        }

        #region Serialization

        public static JArray SerializeModulesList(IEnumerable<IModuleConfig> configs)
        {
            var jArray = new JArray();
            foreach (var moduleConfig in configs)
                if (TrySerializeModuleConfig(moduleConfig, out var jObject))
                    jArray.Add(jObject);

            return jArray;
        }

        public static bool TrySerializeModuleConfig(IModuleConfig moduleConfig, out JObject result)
        {
            // This lookup comes before the error-config check below, so an ErrorModuleConfig is
            // written only when its ModuleId names a registered module.
            if (!TryGetModuleById(moduleConfig.ModuleId, out var module))
            {
                result = null;
                return false;
            }
            result = SerializeModuleConfig(module, moduleConfig);
            return true;
        }
        
        private static JObject SerializeModuleConfig(ISaberModule module, IModuleConfig moduleConfig)
        {
            if (moduleConfig is ErrorModuleConfig errorModuleConfig)
                return errorModuleConfig.RawConfig;
            
            return new JObject
            {
                {"ModuleId", moduleConfig.ModuleId},
                {"Version", moduleConfig.Version},
                {"Config", module.SerializeConfigInternal(moduleConfig)},
            };
        }

        public static IReadOnlyList<IModuleConfig> DeserializeModulesList(JArray source)
        {
            var list = new List<IModuleConfig>();

            foreach (var entry in source)
            {
                // A non-object entry becomes null here; reading it then throws inside the try
                // below and comes back as an error config, so the result has one item per array
                // entry.
                list.Add(DeserializeModuleConfig(entry as JObject));
            }

            return list;
        }

        public static IModuleConfig DeserializeModuleConfig(JObject input)
        {
            IModuleConfig Err(string reason) => new ErrorModuleConfig(input, reason);
            
            try
            {
                var moduleId = input.GetValue("ModuleId")?.Value<string>();
                var version = input.GetValue("Version")?.Value<int>();
                // Value<T> throws when a key holds the wrong JSON type; the catch below turns that
                // into an error config as well.
                var config = input.GetValue("Config")?.Value<JObject>();

                if (moduleId == null || version == null || config == null)
                    return Err("Corrupted config format");

                if (!TryGetModuleById(moduleId, out var module))
                    return Err("Module not found: " + moduleId);

                var moduleConfig = module.DeserializeConfigInternal(version.Value, config);
                // A config that comes back without a display name takes the module's own.
                if (string.IsNullOrEmpty(moduleConfig.DisplayName))
                    moduleConfig.DisplayName = module.DisplayName;
                return moduleConfig;
            }
            catch (Exception e)
            {
                return Err("Internal error: " + e.Message);
            }
        }

        #endregion
    }
}
