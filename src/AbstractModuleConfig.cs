using Newtonsoft.Json;

namespace BelbeVo
{
    /// <summary>
    /// Base of every module config. ModuleId and Version are written beside the config, not in it.
    /// </summary>
    public abstract class AbstractModuleConfig : IModuleConfig
    {
        [JsonIgnore]
        public abstract string ModuleId { get; }
        [JsonIgnore]
        public abstract int Version { get; }

        [JsonConverter(typeof(ObservableValue<string>.Converter))]
        public readonly ObservableValue<string> Name = new ObservableValue<string>(string.Empty);

        [JsonIgnore]
        public string DisplayName
        {
            get => Name.Value;
            set => Name.SetValue(value, this);
        }
    }
}
