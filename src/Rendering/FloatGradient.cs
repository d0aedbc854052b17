using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// A curve of floats over 0..1, the float twin of ColorGradient. Smooth interpolates as Ease.
    /// Evaluate only reads, so it is safe from parallel workers.
    /// </summary>
    [Serializable]
    public struct FloatGradient
    {
        public InterpolationType interpolationType;
        public List<ControlPoint> controlPoints;

        public static FloatGradient One => new FloatGradient
        {
            interpolationType = InterpolationType.Ease,
            controlPoints = new List<ControlPoint> { new ControlPoint(0f, 1f) }
        };

        /// <summary>
        /// Sets the default value to one.
        /// </summary>
        [JsonConstructor]
        public FloatGradient(int a)
        {
            interpolationType = InterpolationType.Ease;
            controlPoints = new List<ControlPoint> { new ControlPoint(0f, 1f) };
        }

        [Serializable]
        public struct ControlPoint
        {
            [Range(0f, 1f)]
            public float time;
            public float value;

            public ControlPoint(float time, float value)
            {
                this.time = time;
                this.value = value;
            }
        }

        /// <summary>
        /// Control points must be sorted by time. Times outside them clamp to the end values;
        /// Constant steps exactly at each control point.
        /// </summary>
        public float Evaluate(float time)
        {
            if (controlPoints == null || controlPoints.Count == 0)
                return default;

            int index;
            for (index = 0; index < controlPoints.Count; index++)
            {
                if (controlPoints[index].time > time)
                    break;
            }

            if (index == 0)
                return controlPoints[0].value;
            if (index == controlPoints.Count)
                return controlPoints[controlPoints.Count - 1].value;

            var a = controlPoints[index - 1];
            var b = controlPoints[index];
            var t = (time - a.time) / (b.time - a.time);

            switch (interpolationType)
            {
                case InterpolationType.Constant:
                    return a.value;
                case InterpolationType.Linear:
                    return Mathf.Lerp(a.value, b.value, t);
                default:
                    return Mathf.Lerp(a.value, b.value, Mathf.SmoothStep(0f, 1f, t));
            }
        }
    }
}
