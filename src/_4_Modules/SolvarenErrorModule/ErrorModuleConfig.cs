/*
 * Holds a module config's raw JSON together with a failure reason and marks the config's name as
 * "!Error!". Serialize returns that same JObject, while Deserialize and CreateDefaultConfig always
 * throw NotImplementedException.
 */
using System;
using Newtonsoft.Json.Linq;

namespace BelbeVo._4_Modules.SolvarenErrorModule
{
    internal sealed class ErrorModuleConfig : AbstractModuleConfig
    {
        public const string Id = "ixlanix.error";
        
        public override string ModuleId => Id;
        public override int Version => 1;

        public readonly JObject RawConfig;
        public readonly string FailReason;

        public ErrorModuleConfig(JObject rawConfig, string failReason)
        {
            RawConfig = rawConfig;
            FailReason = failReason;
            
            // The name is set with this config as the change source.
            Name.SetValue("!Error!", this);
        }
        
        internal static JObject Serialize(ErrorModuleConfig config)
        {
            // Returns the stored JObject itself, so the raw input is written back as it was read.
            return config.RawConfig;
        }

        internal static ErrorModuleConfig Deserialize(int version, JObject input)
        {
            throw new NotImplementedException("Attempt to deserialize error module!");
        }

        internal static ErrorModuleConfig CreateDefaultConfig()
        {
            throw new NotImplementedException("Attempt to create error module config!");
        }
    }
}
