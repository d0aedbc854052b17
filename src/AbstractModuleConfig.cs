/*
 * Every module config derives from this base. Each setting is an ObservableValue, so UI and saber
 * code can listen to single settings, and each is written to JSON as its bare value through
 * ObservableValue's Converter. ModuleId and Version are abstract, so each module config supplies
 * its own. DisplayName reads and writes Name.
 */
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

        [JsonConverter(typeof(ObservableValue<bool>.Converter))]
        public readonly ObservableValue<bool> Enabled = new ObservableValue<bool>(true);

        [JsonConverter(typeof(ObservableValue<LocalTransformConfig>.Converter))]
        public readonly ObservableValue<LocalTransformConfig> LocalTransform = new ObservableValue<LocalTransformConfig>(LocalTransformConfig.Identity);

        [JsonConverter(typeof(ObservableValue<ColorControllerSettings>.Converter))]
        public readonly ObservableValue<ColorControllerSettings> ColorOverride = new ObservableValue<ColorControllerSettings>(ColorControllerSettings.Identity);

        [JsonConverter(typeof(ObservableValue<bool>.Converter))]
        public readonly ObservableValue<bool> ForceColorOverride = new ObservableValue<bool>(false);

        [JsonIgnore]
        public string DisplayName
        {
            get => Name.Value;
            // The config itself is the change source, so listeners that were added with this
            // config as their ignored source are not called back for renames made here.
            set => Name.SetValue(value, this);
        }
    }
}
