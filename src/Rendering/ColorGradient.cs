using HarmonyLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// A gradient of colors.
    /// A list of control points is included, where each item takes a time from 0 to 1 and a color.
    /// You can pick from one of the three interpolation types. The last one uses a spline.
    /// The spline is computed using multiple segments, actual details on that are contained in <seealso cref="CurvedSegment"/>.
    /// </summary>
    [Serializable]
    public struct ColorGradient
    {
        public InterpolationType interpolationType;
        public List<ControlPoint> controlPoints;

        public static ColorGradient White => new ColorGradient
        {
            interpolationType = InterpolationType.Ease,
            controlPoints = new List<ControlPoint>() { new ControlPoint { time = 0f, value = Color.white } }
        };

        public static ColorGradient Transparent => new ColorGradient
        {
            interpolationType = InterpolationType.Ease,
            controlPoints = new List<ControlPoint>() { new ControlPoint { time = 0f, value = Color.clear } }
        };

        /// <summary>
        /// Copies the gradient into a new list of the same control points.
        /// </summary>
        public static ColorGradient Copy(ColorGradient source)
        {
            return new ColorGradient
            {
                interpolationType = source.interpolationType,
                controlPoints = new List<ControlPoint>(source.controlPoints)
            };
        }

        /// <summary>
        /// Sets the default value to white.
        /// </summary>
        [JsonConstructor]
        public ColorGradient(int a)
        {
            interpolationType = InterpolationType.Ease;
            controlPoints = new List<ControlPoint> { new ControlPoint(0f, Color.white) };
        }

        /// <summary>
        /// An empty gradient does not count as one but does count as zero, which matches Evaluate
        /// returning default (clear) for no points.
        /// </summary>
        public bool IsOne()
        {
            if (controlPoints.Count == 0)
            {
                return false;
            }

            foreach (var controlPoint in controlPoints)
            {
                if (controlPoint.value != Color.white)
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsZero()
        {
            if (controlPoints.Count == 0)
            {
                return true;
            }

            foreach (var controlPoint in controlPoints)
            {
                if (controlPoint.value != Color.clear)
                {
                    return false;
                }
            }

            return true;
        }

        [Serializable]
        public struct ControlPoint
        {
            [Range(0f, 1f)]
            public float time;
            [ColorUsage(true, true)]
            public Color value;

            public ControlPoint(float time, Color value)
            {
                this.time = time;
                this.value = value;
            }
        }

        /// <summary>
        /// Control points must be sorted by time. Times before the first point or after the last
        /// clamp to that end value.
        /// </summary>
        public Color Evaluate(float time)
        {
            if (controlPoints == null)
            {
                return default;
            }

            switch (controlPoints.Count)
            {
                case 0:
                    return default;
                case 1:
                    return controlPoints[0].value;
            }

            int index;
            // Finds the first point strictly later than time; a time equal to a point's time falls
            // into the segment that starts there.
            for (index = 0; index < controlPoints.Count; index++)
            {
                if (controlPoints[index].time > time)
                {
                    break;
                }
            }

            if (index == 0)
                return controlPoints[0].value;
            if (index == controlPoints.Count)
                return controlPoints[controlPoints.Count - 1].value;

            var a = controlPoints[index - 1];
            var b = controlPoints[index];

            if (time < a.time)
                return a.value;
            if (time > b.time)
                return b.value;

            switch (interpolationType)
            {
                case InterpolationType.Ease:
                    return Ease(time, a, b);
                case InterpolationType.Linear:
                    return Linear(time, a, b);
                case InterpolationType.Smooth:
                    // Smooth rebuilds the whole spline on every call, which costs O(resolution)
                    // per evaluation.
                    return EvaluateSpline(time);
            }

            return a.value;
        }

        private static Color Ease(float time, ControlPoint from, ControlPoint to)
        {
            var t = GetLocalT(from.time, to.time, time);
            // SmoothStep gives zero slope at both ends, so colour changes ease in and out of every
            // control point.
            t = Mathf.SmoothStep(0f, 1f, t);
            return Color.Lerp(from.value, to.value, t);
        }

        private static Color Linear(float time, ControlPoint from, ControlPoint to)
        {
            return Color.Lerp(from.value, to.value, GetLocalT(from.time, to.time, time));
        }

        private static float GetLocalT(float from, float to, float time)
        {
            // Two points with the same time divide by zero, but Evaluate only reaches this when
            // time lies strictly inside a segment.
            return (time - from) / (to - from);
        }

        /// <summary>
        /// Evaluates a spline (a set of curves) at a certain time.
        /// This goes in a brute force way (checking each tiny segment to find a 'close enough' spot)
        /// to make sure the curve actually passes through control points without changing what the value is supposed to be
        /// at the control point.
        /// </summary>
        private Color EvaluateSpline(float time, int resolution = 100)
        {
            // There is nothing to curve between two points, and BuildSpline needs at least three.
            if (controlPoints.Count == 2)
            {
                return Linear(time, controlPoints[0], controlPoints[1]);
            }

            var spline = BuildSpline();

            var lastKnown = controlPoints[0];
            // Samples the curve at 101 points and linearly interpolates between the two samples
            // that bracket the requested time.
            for (int p = 0; p <= resolution; p++)
            {
                var t = ((float)p) / resolution;
                var control = EvaluateSpline(spline, t);
                if (control.time > time)
                {
                    t = (time - lastKnown.time) / (control.time - lastKnown.time);
                    return Color.Lerp(lastKnown.value, control.value, t);
                }

                lastKnown = control;
            }

            return EvaluateSpline(spline, 1f).value;
        }

        /// <summary>
        /// Evaluates the value from a list of splines.
        /// </summary>
        private ControlPoint EvaluateSpline(CurvedSegment[] spline, float t)
        {
            // Each segment covers an equal share of t, regardless of the control point times. With
            // 3 segments, t = 0.5 lands in segment 1 at segmentT 0.5.
            var step = 1f / spline.Length;
            var segmentIndex = (int)(t / step);
            if (segmentIndex >= spline.Length)
            {
                segmentIndex = spline.Length - 1;
            }

            var segmentT = (t - step * segmentIndex) / step;

            return spline[segmentIndex].Evaluate(segmentT);
        }

        /// <summary>
        /// This function builds a spline.
        /// <see cref="CurvedSegment"/> documents what this algorithm builds.
        /// </summary>
        /// <returns>A list of segments, each item containing a certain interval <see cref="CurvedSegment"/>.</returns>
        private CurvedSegment[] BuildSpline()
        {
            // One segment per interior point. Phantom end points, made by mirroring the neighbour,
            // let the curve start and end on the real first and last points.
            var result = new CurvedSegment[controlPoints.Count - 2];
            var b = controlPoints[1];
            var a = GetFake(controlPoints[0], b);
            ControlPoint c;

            void AddCurve(int index)
            {
                result[index] = new CurvedSegment(a, b, c);
            }

            if (result.Length == 1)
            {
                c = GetFake(controlPoints[2], b);
                AddCurve(0);
                return result;
            }

            c = controlPoints[2];
            AddCurve(0);
            for (var i = 1; i < result.Length - 1; i++)
            {
                a = b;
                b = c;
                c = controlPoints[i + 2];
                AddCurve(i);
            }

            a = b;
            b = c;
            c = GetFake(controlPoints[controlPoints.Count - 1], b);
            AddCurve(result.Length - 1);

            return result;
        }

        private ControlPoint GetFake(ControlPoint o, ControlPoint p)
        {
            // Reflects p through o, giving 2o - p, so the midpoint of o and the phantom point is o
            // itself.
            return SumNodes(o, SubNodes(o, p));
        }

        private static ControlPoint SumNodes(ControlPoint a, ControlPoint b)
        {
            return new ControlPoint(a.time + b.time, a.value + b.value);
        }

        private static ControlPoint SubNodes(ControlPoint a, ControlPoint b)
        {
            return new ControlPoint(a.time - b.time, a.value - b.value);
        }

        private static ControlPoint MulNode(ControlPoint a, float num)
        {
            return new ControlPoint(a.time * num, a.value * num);
        }

        /// <summary>
        /// A quadratic curve segment running from the midpoint of a and b, through b's pull, to the midpoint of b and c.
        /// </summary>
        private struct CurvedSegment
        {
            private readonly ControlPoint _p00, _p01;
            private readonly ControlPoint _v00, _v01;

            /// <param name="a">should be a point lower or equal to b</param>
            /// <param name="b">the main point</param>
            /// <param name="c">should be greater or equal to b</param>
            public CurvedSegment(ControlPoint a, ControlPoint b, ControlPoint c)
            {
                _p00 = MulNode(SumNodes(a, b), 1f / 2);
                _p01 = b;
                var p02 = MulNode(SumNodes(b, c), 1f / 2);

                _v00 = SubNodes(_p01, _p00);
                _v01 = SubNodes(p02, _p01);
            }

            /// <summary>
            /// Quadratic Bezier by two linear steps: from the midpoint of a and b, pulled toward b,
            /// to the midpoint of b and c.
            /// </summary>
            public ControlPoint Evaluate(float t)
            {
                var v0 = SumNodes(_p00, MulNode(_v00, t));
                var v1 = SubNodes(SumNodes(_p01, MulNode(_v01, t)), v0);
                return SumNodes(v0, MulNode(v1, t));
            }
        }
    }
}
