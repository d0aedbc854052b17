/*
 * Holds one module group's settings as observable values and ties them to presets. Changing
 * PresetId loads that preset through PresetsStorage and copies its local transform and module
 * configs into LocalTransform and ModuleConfigs. CreatePreset goes the other way and packs the
 * current transform and modules into a version 1 preset. Serialize writes only the fields without
 * JsonIgnore, so the module list and transform are not stored here; they come back from the preset
 * whose id is saved.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelbeVo.Storages;

namespace BelbeVo
{
    public class ModuleGroupConfig
    {
        [JsonConverter(typeof(ObservableValue<string>.Converter))]
        public readonly ObservableValue<string> PresetId = new ObservableValue<string>(PresetsStorage.EmptyPresetOption.Id);
        [JsonConverter(typeof(ObservableValue<VisibilitySettings>.Converter))]
        public readonly ObservableValue<VisibilitySettings> Visibility = new ObservableValue<VisibilitySettings>(VisibilitySettings.Everything);
        [JsonConverter(typeof(ObservableValue<ColorControllerSettings>.Converter))]
        public readonly ObservableValue<ColorControllerSettings> ColorSettings = new ObservableValue<ColorControllerSettings>(ColorControllerSettings.Identity);
        [JsonConverter(typeof(ObservableValue<TweaksConfig>.Converter))]
        public readonly ObservableValue<TweaksConfig> Tweaks = new ObservableValue<TweaksConfig>(TweaksConfig.Identity);
        [JsonConverter(typeof(ObservableValue<bool>.Converter))]
        public virtual ObservableValue<bool> IgnoreSmoothing { get; } = new ObservableValue<bool>();

        [JsonIgnore]
        public readonly SolvarenObservableList<IModuleConfig> ModuleConfigs = new SolvarenObservableList<IModuleConfig>();
        [JsonIgnore]
        public readonly ObservableValue<LocalTransformConfig> LocalTransform = new ObservableValue<LocalTransformConfig>(LocalTransformConfig.Identity);

        public ModuleGroupConfig()
        {
            PresetId.AddStateListener(OnPresetIdChanged, this);
        }
        
        /// <summary>
        /// The state argument is not read, so the preset is loaded for any state the listener is
        /// called with.
        /// </summary>
        private void OnPresetIdChanged(string value, ObservableValueState state)
        {
            var option = PresetsStorage.Instance.GetOptionOrDefault(value);
            // On a failed load the error is logged and the method returns, so ModuleConfigs and
            // LocalTransform keep whatever they held before.
            if (!option.TryLoad(out var loadedPreset, out var error))
            {
                Plugin.Error($"Unable to load preset {option.Id}! Reason: {error}");
                return;
            }

            ApplyPreset(loadedPreset);
        }

        public void ReloadPreset()
        {
            // Calls the handler directly with the current id, so the preset is reloaded even
            // though PresetId itself did not change.
            OnPresetIdChanged(PresetId.Value, ObservableValueState.Final);
        }

        public ModuleGroupPresetV1 CreatePreset()
        {
            return new ModuleGroupPresetV1(LocalTransform.Value, ModuleConfigs.Items);
        }
        
        public void ApplyPreset(IModuleGroupPreset preset)
        {
            // The transform is set first, with this config as the change source, and the module
            // list is copied from the preset after it.
            LocalTransform.SetValue(preset.LocalTransform, this);
            ModuleConfigs.CopyFrom(preset.Modules);
        }

        #region Serialization

        public JObject Serialize()
        {
            return JObject.FromObject(this, ConfigUtils.DefaultSerializer);
        }

        public static ModuleGroupConfig Deserialize(JObject source)
        {
            // ToObject builds the instance through the public parameterless constructor, so the
            // preset listener is already registered when the JSON is read.
            return source.ToObject<ModuleGroupConfig>(ConfigUtils.DefaultSerializer);
        }
        
        #endregion
    }
}
