/*
 * One saber sample: bottom position, forward direction, bottom and top velocity, and four driver
 * values.
 */
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    internal struct SaberEmitterNode
    {
        /// <summary>
        /// 64 bytes: four Vector3 fields of 12 bytes each plus one Vector4 of 16.
        /// </summary>
        public const int Stride = 4 * 4 * 4;

        public Vector3 BottomPosition;
        public Vector3 Forward;
        public Vector3 BottomVelocity;
        public Vector3 TopVelocity;
        public Vector4 DriverValues;

        /// <summary>
        /// Subtracts in reverse, returning b minus a for each field; SaberEmitter relies on this to
        /// store to − from.
        /// </summary>
        public static SaberEmitterNode operator -(SaberEmitterNode a, SaberEmitterNode b) => new SaberEmitterNode
        {
            BottomPosition = b.BottomPosition - a.BottomPosition,
            Forward = b.Forward - a.Forward,
            BottomVelocity = b.BottomVelocity - a.BottomVelocity,
            TopVelocity = b.TopVelocity - a.TopVelocity,
            DriverValues = b.DriverValues - a.DriverValues
        };
    }
}
