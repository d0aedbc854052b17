/*
 * A Smoothie that also supplies blade movement data, so a saber trail can follow the smoothed
 * transform. Start hooks itself into a trail found on the same object, and each Update records a
 * one-unit segment along the smoothed forward axis after the base smoothing has run.
 */
using UnityEngine;

namespace BelbeVo {
    internal class VanillaSmoothie : Smoothie, IBladeMovementData {

        public float bladeSpeed => 0f;
        public BladeMovementDataElement lastAddedData { get; private set; }
        public BladeMovementDataElement prevAddedData { get; private set; }

        private void Start() {
            // Prefers the trail held by a SaberModelController and otherwise takes a SaberTrail
            // component on the object itself; if neither is found, no trail is set up.
            SaberTrail saberTrail = null;
            SaberModelController saberModelController = gameObject.GetComponent<SaberModelController>();
            if (saberModelController != null) {
                saberTrail = saberModelController._saberTrail;
            }

            if (saberTrail == null) {
                saberTrail = gameObject.GetComponent<SaberTrail>();
            }

            if (saberTrail != null) {
                saberTrail.Setup(saberTrail._color, this);
            }
        }

        protected override void Update() {
            // The base runs first so the recorded segment uses this frame's smoothed pose.
            base.Update();
            // The previous sample is shifted before being overwritten, so the last two samples are
            // always available.
            prevAddedData = lastAddedData;
            Transform t = transform;
            Vector3 bottom = t.position;
            Vector3 top = bottom + t.forward;

            lastAddedData = new BladeMovementDataElement {
                time = TimeHelper.time,
                bottomPos = bottom,
                topPos = top,
                segmentAngle = 0,
                segmentNormal = Vector3.right
            };
        }
    }
}
