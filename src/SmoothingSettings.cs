/*
 * Positional and rotational smoothing parameters, each with a strength, a FloatGradient curve and
 * a velocity range; positional smoothing also has an origin offset. The Json.NET constructor and
 * NoSmoothing give identical values, with both strengths at 0.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo;

[Serializable]
public struct SmoothingSettings
{
    /// <summary>
    /// Range only limits the Unity inspector; values assigned in code are not clamped.
    /// </summary>
    [Header("Positional")]
    [Range(0.0f, 1.0f)]
    public float positional;
    public FloatGradient positionalCurve;
    public float linearVelocityMin;
    public float linearVelocityMax;
    public Vector3 originOffset;

    [Header("Rotational")]
    [Range(0.0f, 1.0f)]
    public float rotational;
    public FloatGradient rotationalCurve;
    public float angularVelocityMin;
    public float angularVelocityMax;

    [JsonConstructor]
    public SmoothingSettings(int a)
    {
        positional = 0;
        positionalCurve = DefaultSmoothingCurve;
        linearVelocityMin = 0f;
        linearVelocityMax = 1f;
        originOffset = new Vector3(0, 0, -0.18f);
        rotational = 0;
        rotationalCurve = DefaultSmoothingCurve;
        angularVelocityMin = 0f;
        angularVelocityMax = 720f;
    }

    public static SmoothingSettings NoSmoothing => new() {
        positional = 0,
        positionalCurve = DefaultSmoothingCurve,
        linearVelocityMin = 0f,
        linearVelocityMax = 1f,
        originOffset = new Vector3(0, 0, -0.18f),
        rotational = 0,
        rotationalCurve = DefaultSmoothingCurve,
        angularVelocityMin = 0f,
        angularVelocityMax = 720f
    };

    /// <summary>
    /// Builds a new gradient and list on every access, so the positional and rotational curves
    /// never share a list. Its two control points, (0, 1) and (1, 0), are interpolated linearly.
    /// </summary>
    private static FloatGradient DefaultSmoothingCurve => new() {
        interpolationType = InterpolationType.Linear,
        controlPoints = new List<FloatGradient.ControlPoint> {
            new(0.0f, 1.0f),
            new(1.0f, 0.0f)
        }
    };
}
