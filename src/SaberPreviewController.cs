/*
 * Rocks a saber root back and forth on a sine wave and raises an editor fake cut each time the
 * swing crosses its midpoint; the surrounding bubble can also be tinted.
 */
using UnityEngine;

namespace BelbeVo {
    public class SaberPreviewController : MonoBehaviour {
        public float swingAmplitudeDegrees = 230f;

        [SerializeField]
        private MeshRenderer bubble;
        [SerializeField]
        private Transform rotationOrigin;
        [SerializeField]
        public Transform saberRoot;

        public float swingsPerSecond;

        private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");

        private float _progress;

        public void SetBubbleColor(Color color) {
            bubble.material.SetColor(ColorPropertyId, color);
        }

        private bool _up;
        private void Update() {
            _progress += Time.deltaTime * swingsPerSecond;
            // The peak is half the amplitude, 230 × 0.5 = ±115 degrees. The sign flips every 1 /
            // swingsPerSecond seconds, so at 2 swings per second a cut fires every 0.5 s.
            float angle = swingAmplitudeDegrees * Mathf.Sin(Mathf.PI * _progress) * 0.5f;
            rotationOrigin.localRotation = Quaternion.Euler(angle, 0f, 0f);
            // A crossing in either direction counts. At progress 0 the angle is 0 and reads as not
            // up, which matches the initial _up, so the first cut comes when the angle first turns
            // positive.
            bool newState = angle > 0;
            if (newState == _up) {
                return;
            }

            _up = newState;
            EditorState.DoFakeCut();
        }
    }
}
