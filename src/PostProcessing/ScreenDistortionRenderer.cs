/*
 * Registers its MeshRenderer with the distortion manager while it is enabled and started, and
 * hides that MeshRenderer so the manager's command buffer draws it instead. When disabled, it
 * unregisters and shows the MeshRenderer again.
 */
using UnityEngine;

namespace BelbeVo.PostProcessing
{
    [RequireComponent(typeof(MeshRenderer))]
    public class ScreenDistortionRenderer : MonoBehaviour
    {
        private bool _started;
        private bool _active;

        public MeshRenderer MeshRenderer { get; private set; }

        public Material Material => MeshRenderer.sharedMaterial;

        private void Awake()
        {
            MeshRenderer = gameObject.GetComponent<MeshRenderer>();
        }

        private void Start()
        {
            _started = true;
            UpdateState();
        }

        private void OnEnable()
        {
            _active = true;
            UpdateState();
        }

        private void OnDisable()
        {
            _active = false;
            UpdateState();
        }

        private void UpdateState()
        {
            // OnEnable runs before Start, so this gate delays the first registration until Start,
            // after Awake has cached the MeshRenderer.
            if (!_started)
            {
                return;
            }

            if (_active)
            {
                ScreenDistortionManager.Instance.AddRenderer(this);
                // Hidden so the mesh is drawn only through the manager's command buffer, not in
                // the normal render pass.
                MeshRenderer.enabled = false;
            }
            else
            {
                ScreenDistortionManager.Instance.RemoveRenderer(this);
                MeshRenderer.enabled = true;
            }
        }
    }
}
