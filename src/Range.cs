using UnityEngine;

namespace BelbeVo
{
    /// <summary>
    /// A float interval; ratios are 0 at From and 1 at To.
    /// </summary>
    public readonly struct Range
    {
        public readonly float From;
        public readonly float To;

        public Range(float from, float to)
        {
            From = from;
            To = to;
        }

        public float Amplitude => To - From;

        public float GetValue(float ratio) => From + Amplitude * ratio;

        public float GetValueClamped(float ratio) => GetValue(Mathf.Clamp01(ratio));

        /// <summary>
        /// An empty range gives 0.
        /// </summary>
        public float GetRatio(float value) => Amplitude == 0f ? 0f : (value - From) / Amplitude;

        public float GetRatioClamped(float value) => Mathf.Clamp01(GetRatio(value));
    }
}
