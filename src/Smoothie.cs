/*
 * Makes this object trail its parent's pose, with lag that depends on how fast the parent moves.
 * Construct subscribes to the global smoothing settings, and the listener copies each new value
 * into _settings; OnDestroy unsubscribes from that same config, so Construct must have been
 * called. Each Update reads the parent's raw pose, smooths position and rotation around an offset
 * pivot, writes the result back, and keeps the raw pose so the next frame can measure speed.
 */
using UnityEngine;

namespace BelbeVo {
    internal class Smoothie : MonoBehaviour {

        private GlobalConfig _globalConfig;
        private SmoothingSettings _settings;
        /// <summary>
        /// Smoothed world pose of the pivot, kept across frames as the starting point of each lerp.
        /// </summary>
        private Vector3 _pos;
        private Quaternion _rot;

        /// <summary>
        /// Raw pivot pose from the previous frame, used only to estimate linear and angular speed.
        /// </summary>
        private Vector3 _previousPosition;
        private Quaternion _previousRotation;

        public void Construct(GlobalConfig globalConfig) {
            _globalConfig = globalConfig;
            _globalConfig.Smoothing.AddStateListener(OnSmoothingStateChanged, this);
        }

        private void OnDestroy() {
            _globalConfig.Smoothing.RemoveStateListener(OnSmoothingStateChanged);
        }

        private void OnSmoothingStateChanged(SmoothingSettings value, ObservableValueState state) {
            _settings = value;
        }

        protected virtual void Update() {
            Transform parent = transform.parent;
            // With no parent there is nothing to follow, so the object stays put and the
            // previous-pose fields are not updated.
            if (parent == null) {
                return;
            }

            Vector3 realPosition = parent.position;
            Quaternion realRotation = parent.rotation;

            // Smoothing acts on a point offset from the parent in its local frame. The write-back
            // subtracts the same offset rotated by the smoothed rotation, so the lag is applied to
            // that pivot rather than to the parent's origin.
            realPosition += realRotation * _settings.originOffset;

            // Unscaled time keeps the smoothing speed independent of Time.timeScale.
            float deltaTime = Time.unscaledDeltaTime;
            SmoothPosition(realPosition, deltaTime);
            SmoothRotation(realRotation, deltaTime);

            transform.SetPositionAndRotation(_pos - _rot * _settings.originOffset, _rot);

            _previousPosition = realPosition;
            _previousRotation = realRotation;
        }

        private void SmoothPosition(in Vector3 realPosition, float deltaTime) {
            // A strength of zero turns smoothing off and the position snaps to the raw value.
            if (_settings.positional == 0) {
                _pos = realPosition;
                return;
            }

            float distance = Vector3.Distance(_previousPosition, realPosition);
            float unclampedLinearVelocity = distance / deltaTime;

            // Normalises speed into the min..max band. With min 0 and max 2, a speed of 1 m/s
            // gives 0.5; speeds outside the band give values below 0 or above 1, and the curve
            // decides what those mean.
            float linearVelocity = (unclampedLinearVelocity - _settings.linearVelocityMin) / (_settings.linearVelocityMax - _settings.linearVelocityMin);

            float smoothAmount = _settings.positional * _settings.positionalCurve.Evaluate(linearVelocity);
            // The step is 10 / smoothAmount × deltaTime, so stronger smoothing catches up more
            // slowly. For example, smoothAmount 5 at 90 fps gives 2 / 90 ≈ 0.022 of the gap per
            // frame, and Vector3.Lerp clamps the step to 0..1.
            _pos = Vector3.Lerp(_pos, realPosition, 10f / smoothAmount * deltaTime);
        }

        private void SmoothRotation(in Quaternion realRotation, float deltaTime) {
            if (_settings.rotational == 0) {
                _rot = realRotation;
                return;
            }

            float angularDistance = Quaternion.Angle(_previousRotation, realRotation);
            float unclampedAngularVelocity = angularDistance / deltaTime;

            float angularVelocity = (unclampedAngularVelocity - _settings.angularVelocityMin) / (_settings.angularVelocityMax - _settings.angularVelocityMin);

            float smoothAmount = _settings.rotational * _settings.rotationalCurve.Evaluate(angularVelocity);
            // Same scheme for rotation, with Quaternion.Lerp likewise clamping its step.
            _rot = Quaternion.Lerp(_rot, realRotation, 10f / smoothAmount * deltaTime);
        }
    }
}
