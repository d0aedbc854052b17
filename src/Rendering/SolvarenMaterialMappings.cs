using Newtonsoft.Json;
using System;
using UnityEngine;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// Maps a driver value from valueFrom..valueTo onto 0..1, then onto a color, an alpha and a scale.
    /// The Evaluate methods only read, so they are safe from parallel workers.
    /// </summary>
    [Serializable]
    public struct SolvarenMaterialMappings
    {
        public ColorGradient colorOverValue;
        public FloatGradient alphaOverValue;
        public FloatGradient scaleOverValue;
        public float valueFrom;
        public float valueTo;

        /// <summary>
        /// White, opaque and full scale over the whole range.
        /// </summary>
        public static SolvarenMaterialMappings Identity => new SolvarenMaterialMappings(0);

        /// <summary>
        /// Json.NET uses this constructor, so fields absent from the JSON keep the identity values.
        /// </summary>
        [JsonConstructor]
        public SolvarenMaterialMappings(int a)
        {
            colorOverValue = ColorGradient.White;
            alphaOverValue = FloatGradient.One;
            scaleOverValue = FloatGradient.One;
            valueFrom = 0f;
            valueTo = 1f;
        }

        public Color EvaluateColor(float value) => colorOverValue.Evaluate(value);

        public float EvaluateAlpha(float value) => alphaOverValue.Evaluate(value);

        public float EvaluateScale(float value) => scaleOverValue.Evaluate(value);

        public float GetNormalizedValueUnclamped(float rawValue)
        {
            // Maps valueFrom to 0 and valueTo to 1; equal bounds divide by zero.
            return (rawValue - valueFrom) / (valueTo - valueFrom);
        }

        public float GetNormalizedValueClamped(float rawValue)
        {
            return Mathf.Clamp01(GetNormalizedValueUnclamped(rawValue));
        }
    }
}
