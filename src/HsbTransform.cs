/*
 * Hue, saturation and brightness adjustments plus a glow multiplier, with hue in radians. Identity
 * and the Json.NET constructor share the same no-change values.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo;

[Serializable]
public struct HsbTransform
{
    public ColorTransformType type;
    public float hueRadians;
    public float saturation;
    public float brightness;
    public float fakeGlowMultiplier;

    public static HsbTransform Identity => new(ColorTransformType.Original, 0f, 1f, 1f, 1f);

    [JsonConstructor]
    public HsbTransform(int a)
    {
        type = ColorTransformType.Original;
        hueRadians = 0f;
        saturation = 1f;
        brightness = 1f;
        fakeGlowMultiplier = 1f;
    }

    public HsbTransform(ColorTransformType type, float hueRadians, float saturation, float brightness, float fakeGlowMultiplier)
    {
        this.type = type;
        this.hueRadians = hueRadians;
        this.saturation = saturation;
        this.brightness = brightness;
        this.fakeGlowMultiplier = fakeGlowMultiplier;
    }

    /// <summary>
    /// Packs hue, saturation, brightness and glow into x, y, z and w, leaving out the type field;
    /// e.g. Identity gives (0, 1, 1, 1).
    /// </summary>
    public Vector4 AsVector4()
    {
        return new Vector4(hueRadians, saturation, brightness, fakeGlowMultiplier);
    }
}
