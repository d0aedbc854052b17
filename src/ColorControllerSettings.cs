/*
 * Color transform settings with two sources of defaults, the Json.NET constructor and Identity,
 * which agree: Original type, zero hue and hue shift, and saturation, value and glow multiplier of
 * 1.
 */
using System;
using Newtonsoft.Json;

namespace BelbeVo;

[Serializable]
public struct ColorControllerSettings
{
    public ColorTransformType type;
    public float hue;
    public float saturation;
    public float value;
    public float hueShiftPerSecond;
    public float fakeGlowMultiplier;

    [JsonConstructor]
    public ColorControllerSettings(int a)
    {
        hue = 0f;
        saturation = 1f;
        value = 1f;
        type = ColorTransformType.Original;
        hueShiftPerSecond = 0f;
        fakeGlowMultiplier = 1f;
    }

    /// <summary>
    /// Use this rather than default(ColorControllerSettings), whose saturation, value and glow
    /// multiplier are all 0.
    /// </summary>
    public static ColorControllerSettings Identity => new()
    {
        type = ColorTransformType.Original,
        hue = 0f,
        saturation = 1f,
        value = 1f,
        hueShiftPerSecond = 0f,
        fakeGlowMultiplier = 1f
    };
}
