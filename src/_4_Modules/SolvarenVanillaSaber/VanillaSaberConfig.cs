/*
 * Saved settings for the vanilla saber module, serialised with Newtonsoft.Json; it holds one
 * observable flag, WithTrail, which is false by default. ModuleId and Version identify the config
 * when it is saved and loaded.
 */
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenVanillaSaber
{
    internal class VanillaSaberConfig : AbstractModuleConfig
    {
        public const string Id = "ixlanix.vanilla-saber";

        [JsonConstructor]
        public VanillaSaberConfig()
        {
            WithTrail = new ObservableValue<bool>(false);
        }

        public override string ModuleId => Id;

        public override int Version => 1;
        
        [JsonConverter(typeof(ObservableValue<bool>.Converter))]
        public readonly ObservableValue<bool> WithTrail;
    }
}
