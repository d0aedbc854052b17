/*
 * Derives motion measures for one saber from a position and a forward direction, sampled on each
 * call to Update. Each call compares the new sample with the previous one to get tip speed and
 * acceleration, angular velocity, total tip travel and swing angles, then stores the sample for
 * the next call. A new swing is detected when the sign of the x component of the cut-plane normal
 * flips. UpdateCurve keeps a weighted average of how much the direction path bends.
 */
using UnityEngine;

namespace BelbeVo
{
    public class SaberMotionAnalyzer
    {
        /// <summary>
        /// The hilt is placed 0.17 units behind the given position along the direction; the tip is
        /// one unit ahead of it.
        /// </summary>
        private const float HiltZOffset = -0.17f;
        /// <summary>
        /// Degrees per second; a slower direction flip updates SwingStartAngle but does not restart
        /// the swing timing.
        /// </summary>
        private const float MinSwingAngularVelocity = 360; 
        private const int CurveAverageFrames = 10;
        
        private readonly CyclicBuffer<Vector3> _directionsBuffer = new(3);
        private readonly CyclicBuffer<float> _curvesBuffer = new(CurveAverageFrames);
        private readonly CyclicBuffer<float> _weightsBuffer = new(CurveAverageFrames);

        public Vector3 HiltPosition { get; private set; }
        public Vector3 SaberDirection { get; private set; }
        public float TimeDependence { get; private set; }
        public float AngularVelocity { get; private set; }
        public float SwingsPerSecond { get; private set; }
        public float TipVelocity { get; private set; }
        public float TipAcceleration { get; private set; }
        public float TotalTipTravel { get; private set; }
        public float SwingStartAngle { get; private set; }
        public float SwingAngle { get; private set; }
        public float SwingCurve { get; private set; }
        
        private Vector3 _previousTipPosition;
        private Vector3 _previousSaberCenter;
        private Vector3 _previousCutNormal;
        private float _previousTime;
        private bool _isSwingForehand;
        private float _swingStartTime;
        private float _previousSwingDuration;

        public void Update(in Vector3 saberPosition, in Vector3 saberDirection, float currentTime)
        {
            var deltaTime = currentTime - _previousTime;

            HiltPosition = saberPosition + saberDirection * HiltZOffset;
            var tipPosition = saberPosition + saberDirection;
            var saberCenter = saberPosition + saberDirection * 0.5f;
            // Plane through the base, the new tip and the previous centre, so its normal
            // approximates the plane the blade swept this frame.
            var cutNormal = new Plane(saberPosition, tipPosition, _previousSaberCenter).normal;
            var tipTravel = (tipPosition - _previousTipPosition).magnitude;
            TotalTipTravel += tipTravel;
            var tipVelocity = tipTravel / deltaTime;
            TipAcceleration = Mathf.Abs(tipVelocity - TipVelocity) / deltaTime;
            TipVelocity = tipVelocity;
            // Near 1 when the swept plane faces along z, near 0 when the swept plane contains the
            // z axis.
            TimeDependence = Mathf.Abs(cutNormal.z);
            var angularVelocityDegree = Vector3.Angle(SaberDirection, saberDirection);
            AngularVelocity = angularVelocityDegree / deltaTime;

            var timeSinceSwingStart = currentTime - _swingStartTime;

            // For example, direction (0, 0.5, 0.866) gives acos(0.866) = 30° times sign(0.5) =
            // 30°; with a negative y it becomes -30°.
            SwingAngle = Mathf.Acos(saberDirection.z) * Mathf.Sign(saberDirection.y) * Mathf.Rad2Deg;

            var isSwingForehand = cutNormal.x > 0;
            if (isSwingForehand != _isSwingForehand)
            {
                _isSwingForehand = isSwingForehand;
                SwingStartAngle = SwingAngle;
                
                if (AngularVelocity >= MinSwingAngularVelocity)
                {
                    _previousSwingDuration = timeSinceSwingStart;
                    _swingStartTime = currentTime;
                }
            }

            UpdateCurve(saberDirection, cutNormal, isSwingForehand, angularVelocityDegree);

            // Uses the longer of the last swing's duration and the time since the current swing
            // began, so the rate falls while no new swing starts; a last swing of 0.4 s with 0.25
            // s elapsed gives 2.5.
            SwingsPerSecond = 1 / Mathf.Max(_previousSwingDuration, timeSinceSwingStart);
            SaberDirection = saberDirection;
            _previousTipPosition = tipPosition;
            _previousSaberCenter = saberCenter;
            _previousCutNormal = cutNormal;
            _previousTime = currentTime;
        }

        private void UpdateCurve(
            in Vector3 saberDirection,
            in Vector3 cutNormal,
            bool isSwingForehand,
            float absoluteAngle
        )
        {
            // Returns early when the cut normal is unchanged, or when adding to the direction
            // buffer reports false.
            if (_previousCutNormal == cutNormal || !_directionsBuffer.Add(saberDirection))
                return;

            var orientation = new Plane(
                _directionsBuffer[0] * 10000f,
                _directionsBuffer[1] * 10000f,
                _directionsBuffer[2] * 10000f
            ).normal;

            // Arcsine of the middle direction's component along the plane's normal, in degrees,
            // negated on forehand swings.
            var angle = Mathf.Asin(Vector3.Dot(_directionsBuffer[1], orientation)) *
                        Mathf.Rad2Deg *
                        (isSwingForehand ? -1 : 1);

            // Written this way so that NaN is rejected too, since any comparison with NaN is
            // false.
            if (!(angle > -180) || !(angle < 180))
                return;

            // Each curve sample is weighted by the angle the saber turned that frame, so faster
            // frames count more in the average.
            _weightsBuffer.Add(absoluteAngle);
            _curvesBuffer.Add(angle);

            var total = 0f;
            var weights = 0f;

            for (var i = 0; i < _curvesBuffer.Size; i++)
            {
                total += _curvesBuffer[i] * _weightsBuffer[i];
                weights += _weightsBuffer[i];
            }

            // When every weight is zero, the previous SwingCurve is kept.
            if (weights > 0f)
                SwingCurve = total / weights;
        }
    }
}
