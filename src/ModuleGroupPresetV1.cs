/*
 * Immutable snapshot of a module group, made of a local transform plus a module config list, that
 * reads and writes the version 1 preset JSON layout. Serialize emits ModVersion, Version,
 * LocalTransform and Modules; Deserialize reads back only LocalTransform and Modules and relies on
 * ModulesManager for the per-module entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Object = UnityEngine.Object;

namespace BelbeVo
{
    public class ModuleGroupPresetV1 : IModuleGroupPreset
    {
        public const int Version = 1;

        public IReadOnlyList<IModuleConfig> Modules { get; }
        public LocalTransformConfig LocalTransform { get; }

        public ModuleGroupPresetV1(
            LocalTransformConfig localTransform,
            IReadOnlyList<IModuleConfig> modules)
        {
            LocalTransform = localTransform;
            // The list is stored as passed in, not copied here.
            Modules = modules;
        }

        #region Serialization

        public JObject Serialize()
        {
            return new JObject()
            {
                {"ModVersion", "0.3.11"}, // For backward compatibility
                {"Version", Version},
                {"LocalTransform", JObject.FromObject(LocalTransform, ConfigUtils.DefaultSerializer)},
                {"Modules", ModulesManager.SerializeModulesList(Modules)}
            };
        }

        public static ModuleGroupPresetV1 Deserialize(JObject input)
        {
            var localTransformCfg = input.GetValue("LocalTransform") as JObject;
            // A missing key, or one of the wrong JSON type, makes the as cast null and the whole
            // preset fails; a single bad module entry does not, since DeserializeModulesList turns
            // it into an error config.
            if (localTransformCfg == null)
                throw new Exception("Corrupted config format");
            
            var modulesList = input.GetValue("Modules") as JArray;
            if (modulesList == null)
                throw new Exception("Corrupted config format");
            
            var localTransform = localTransformCfg.ToObject<LocalTransformConfig>(ConfigUtils.DefaultSerializer);
            var modules = ModulesManager.DeserializeModulesList(modulesList);
            
            return new ModuleGroupPresetV1(localTransform, modules);
        }

        #endregion
    }
}
