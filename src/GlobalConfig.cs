/*
 * Plugin-wide settings that MainPluginConfig stores under its Global key: smoothing, distortion
 * visibility and input drivers, each an observable value with its own converter.
 */
using Newtonsoft.Json;

namespace BelbeVo;

[JsonObject]
public class GlobalConfig
{
    [JsonConverter(typeof(ObservableValue<SmoothingSettings>.Converter))]
    public readonly ObservableValue<SmoothingSettings> Smoothing = new(SmoothingSettings.NoSmoothing);

    [JsonConverter(typeof(ObservableValue<VisibilitySettings>.Converter))]
    public readonly ObservableValue<VisibilitySettings> DistortionVisibility = new(VisibilitySettings.EverythingExceptMirror);

    [JsonConverter(typeof(ObservableValue<InputDriversConfig>.Converter))]
    public readonly ObservableValue<InputDriversConfig> InputDrivers = new(InputDriversConfig.Default());

    /// <summary>
    /// Reads only the hmd and desktop flags, whatever the mode; e.g. reflections alone gives false.
    /// </summary>
    public bool IsDistortionEnabled()
    {
        var visibility = DistortionVisibility.Value;
        return visibility.hmd || visibility.desktop;
    }
}
