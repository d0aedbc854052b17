/*
 * Six multipliers for thickness, blur, trail length, trail width, particle count and distortion,
 * all 1 in Identity and in the Json.NET constructor.
 */
using System;
using Newtonsoft.Json;

namespace BelbeVo;

[Serializable]
public struct TweaksConfig
{
    public float thicknessMultiplier;
    public float blurMultiplier;
    public float trailLengthMultiplier;
    public float trailWidthMultiplier;
    public float particlesCountMultiplier;
    public float distortionMultiplier;

    [JsonConstructor]
    public TweaksConfig(int a)
    {
        thicknessMultiplier = 1;
        blurMultiplier = 1;
        trailLengthMultiplier = 1;
        trailWidthMultiplier = 1;
        particlesCountMultiplier = 1;
        distortionMultiplier = 1;
    }

    public TweaksConfig(float thicknessMultiplier, float blurMultiplier, float trailLengthMultiplier, float trailWidthMultiplier, float particlesCountMultiplier, float distortionMultiplier)
    {
        this.thicknessMultiplier = thicknessMultiplier;
        this.blurMultiplier = blurMultiplier;
        this.trailLengthMultiplier = trailLengthMultiplier;
        this.trailWidthMultiplier = trailWidthMultiplier;
        this.particlesCountMultiplier = particlesCountMultiplier;
        this.distortionMultiplier = distortionMultiplier;
    }

    /// <summary>
    /// Compares all six fields exactly with Identity through object.Equals, which boxes both
    /// structs; e.g. blurMultiplier 1.0001 makes this false.
    /// </summary>
    public bool IsIdentity()
    {
        return Equals(this, Identity);
    }

    public static TweaksConfig Identity => new(1, 1, 1, 1, 1, 1);
}
