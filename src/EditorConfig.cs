/*
 * Editor preferences that MainPluginConfig stores under its Editor key; each entry is an
 * ObservableValue written through its own converter, and EditorState passes these same instances
 * to its input contexts.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo;

[JsonObject]
public class EditorConfig
{
    [JsonConverter(typeof(ObservableValue<float>.Converter))]
    public readonly ObservableValue<float> EditorUIScale = new(1f);

    [JsonConverter(typeof(ObservableValue<float>.Converter))]
    public readonly ObservableValue<float> EditorUICurvature = new(0.5f);

    [JsonConverter(typeof(ObservableValue<float>.Converter))]
    public readonly ObservableValue<float> PreviewSwingsPerSecond = new(1f);

    [JsonConverter(typeof(ObservableValue<Color>.Converter))]
    public readonly ObservableValue<Color> PreviewBackgroundColor = new(new Color(0, 0, 0, 0.96f));

    [JsonConverter(typeof(ObservableValue<SaberPreviewType>.Converter))]
    public readonly ObservableValue<SaberPreviewType> PreviewType = new(SaberPreviewType.Swing);

    [JsonConverter(typeof(ObservableValue<bool>.Converter))]
    public readonly ObservableValue<bool> GizmosEnabled = new(true);
}
