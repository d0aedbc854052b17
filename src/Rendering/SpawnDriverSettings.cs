/*
 * Holds the settings that map a raw driver value into a normalized range and turn it into a
 * multiplier through a FloatGradient. The resistance fields are carried along with these settings
 * without being used by this type's own methods.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// A set of settings that scale a value over a driver parameter, with resistance to increases and decreases.
    /// </summary>
    [Serializable]
    public struct SpawnDriverSettings
    {
        public DriverValueType valueType;
        public float increaseResistance;
        public float decreaseResistance;
        public FloatGradient multiplierOverValue;
        public float valueFrom;
        public float valueTo;

        /// <summary>
        /// Neutral settings: with type None, EvaluateMultiplier returns 1, and the range 0 to 1
        /// leaves raw values unchanged.
        /// </summary>
        public static SpawnDriverSettings None => new SpawnDriverSettings
        {
            valueType = DriverValueType.None,
            increaseResistance = 0f,
            decreaseResistance = 0f,
            multiplierOverValue = FloatGradient.One,
            valueFrom = 0f,
            valueTo = 1f
        };

        [JsonConstructor]
        public SpawnDriverSettings(int a)
        {
            valueType = DriverValueType.None;
            increaseResistance = 0f;
            decreaseResistance = 0f;
            multiplierOverValue = FloatGradient.One;
            valueFrom = 0f;
            valueTo = 1f;
        }

        public float EvaluateMultiplier(float value)
        {
            if (valueType == DriverValueType.None)
            {
                return 1f;
            }

            // Evaluate over a repeating gradient, beyond 0 to 1
            var evaluatedValue = (value < 0f || value > 1f) ? value - Mathf.Floor(value) : value;

            return multiplierOverValue.Evaluate(evaluatedValue);
        }

        public float GetNormalizedValueUnclamped(float rawValue)
        {
            // Example: with from 2 and to 4, a raw value of 3 gives 0.5 and a raw value of 5 gives
            // 1.5.
            return (rawValue - valueFrom) / (valueTo - valueFrom);
        }

        public float GetNormalizedValueClamped(float rawValue)
        {
            return Mathf.Clamp01((rawValue - valueFrom) / (valueTo - valueFrom));
        }

        public Range GetRange()
        {
            return new Range(valueFrom, valueTo);
        }

        public Vector4 GetRangeVector4()
        {
            // Packs the range as (start, span, 0, 0). For example, from 2 and to 4 gives (2, 2, 0,
            // 0).
            return new Vector4(valueFrom, valueTo - valueFrom, 0f, 0f);
        }
    }
}
