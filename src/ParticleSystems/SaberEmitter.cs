/*
 * Describes a saber's motion over one step as a start node plus the difference to an end node, and
 * evaluates a point on the blade at a fraction of that step, giving position, velocity and driver
 * values.
 */
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    internal struct SaberEmitter
    {
        /// <summary>
        /// 128 bytes: two nodes of 64 bytes each.
        /// </summary>
        public const int Stride = 4 * 4 * 4 * 2; // sizeof(SaberEmitterNode) * 2.

        public SaberEmitter(SaberEmitterNode from, SaberEmitterNode to)
        {
            From = from;
            // The node minus operator returns its right operand minus its left, so this stores to
            // − from; From + Amplitude × t then gives from at t = 0 and to at t = 1.
            Amplitude = From - to;
        }

        public SaberEmitterNode From;
        public SaberEmitterNode Amplitude;

        public void Evaluate(
            float bladeOffset,
            float timeOffset,
            out Vector3 position,
            out Vector3 velocity,
            out Vector4 driverValues
        )
        {
            // Calculate the two reference points of the parametric line,
            // i.e. the bottom and the top of the saber blade.
            Vector3 bottomPosition = From.BottomPosition + Amplitude.BottomPosition * timeOffset;
            // The blended forward is renormalized, so the top stays one unit from the bottom even
            // when the two directions differ.
            Vector3 forward = (From.Forward + Amplitude.Forward * timeOffset).normalized;
            Vector3 topPosition = bottomPosition + forward;

            Vector3 bottomVelocity = From.BottomVelocity + Amplitude.BottomVelocity * timeOffset;
            Vector3 topVelocity = From.TopVelocity + Amplitude.TopVelocity * timeOffset;

            // bladeOffset 0 gives the bottom, 1 the top and 0.5 the blade midpoint.
            position = Vector3.Lerp(bottomPosition, topPosition, bladeOffset);
            velocity = Vector3.Lerp(bottomVelocity, topVelocity, bladeOffset);

            driverValues = From.DriverValues + Amplitude.DriverValues * timeOffset;
        }
    }
}
