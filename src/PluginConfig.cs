/*
 * Holds the plugin's global preferences as one static instance of observable settings, read from
 * and written to the preferences file as JSON. Load falls back to default settings when the file
 * cannot be read or parsed, and then ties Enabled to PluginState.IsHealthy. Save writes the
 * current instance back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using UnityEngine;

namespace BelbeVo
{
    internal class PluginConfig
    {
        public static PluginConfig Instance { get; private set; }

        public static void Load()
        {
            try
            {
                // Any failure lands in the catch below, whether it is a missing file, bad JSON or
                // a failed conversion.
                var root = JObject.Parse(File.ReadAllText(Plugin.PreferencesConfigPath));
                Instance = root.ToObject<PluginConfig>(ConfigUtils.DefaultSerializer);
            }
            catch (Exception e)
            {
                // Defaults replace the failed load, so Instance is set after Load returns even
                // when the file is unusable.
                Instance = new PluginConfig();
                Plugin.Error($"Preferences config load failed! {e}");
            }

            // Whenever IsHealthy turns false, Enabled is forced off. The lambda reads Instance at
            // call time, so it acts on whichever instance is current.
            PluginState.IsHealthy.AddStateListener((value, _) =>
            {
                if (!value)
                {
                    Instance.EnabledOV.SetValue(false, Instance.EnabledOV);
                }
            }, null);
        }

        public static void Save()
        {
            try
            {
                var root = ConfigUtils.SerializeObject(Instance);
                File.WriteAllText(Plugin.PreferencesConfigPath, root.ToString());
            }
            catch (Exception e)
            {
                Plugin.Error("Main config save failed! " + e.Message);
                // The error is logged and rethrown, so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// JsonProperty names are the keys in the file, so the OV suffix never appears in it.
        /// </summary>
        [JsonProperty("Enabled")]
        [JsonConverter(typeof(ObservableValue<bool>.Converter))]
        public ObservableValue<bool> EnabledOV = new ObservableValue<bool>(true);

        [JsonProperty("InMenu")]
        [JsonConverter(typeof(ObservableValue<bool>.Converter))]
        public ObservableValue<bool> InMenuOV = new ObservableValue<bool>(false);

        [JsonProperty("VanillaVisibility")]
        [JsonConverter(typeof(ObservableValue<VisibilitySettings>.Converter))]
        public readonly ObservableValue<VisibilitySettings> VanillaVisibilityOV = new ObservableValue<VisibilitySettings>(VisibilitySettings.Nothing);

        [JsonProperty("VanillaIgnoreSmoothing")]
        [JsonConverter(typeof(ObservableValue<bool>.Converter))]
        public readonly ObservableValue<bool> VanillaIgnoreSmoothingOV = new ObservableValue<bool>(true);
        
        [JsonProperty("FramerateSettings")]
        [JsonConverter(typeof(ObservableValue<FramerateSettings>.Converter))]
        public ObservableValue<FramerateSettings> FramerateSettingsOV = new ObservableValue<FramerateSettings>(FramerateSettings.Default);
    }
}
