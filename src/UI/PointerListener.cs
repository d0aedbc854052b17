using UnityEngine;
using UnityEngine.EventSystems;

namespace BelbeVo.UI
{
    /// <summary>
    /// Reports whether the pointer presses or hovers its target and where it is over the target. It
    /// follows the pointer through PluginState.OnPointerMove while pressed or hovering, so a drag that
    /// leaves the target keeps reporting.
    /// </summary>
    public class PointerListener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// localPoint is in the target's local space; localPointNormalized spans -1..1 across the
        /// target's rect on both axes.
        /// </summary>
        public delegate void StateChangedDelegate(bool isPressed, bool isHovered, Vector2 localPoint, Vector2 localPointNormalized);

        private StateChangedDelegate _callback = null!;
        private bool _isPressed;
        private bool _isHovered;
        private Vector2 _localPoint;
        private Vector2 _localPointNormalized;

        public static PointerListener Custom(GameObject target, StateChangedDelegate callback)
        {
            var listener = target.AddComponent<PointerListener>();
            listener._callback = callback;
            return listener;
        }

        private void OnEnable()
        {
            PluginState.OnPointerMove += OnPointerMove;
        }

        private void OnDisable()
        {
            PluginState.OnPointerMove -= OnPointerMove;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            UpdatePoint(eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            NotifyStateChanged();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _isPressed = true;
            UpdatePoint(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _isPressed = false;
            NotifyStateChanged();
        }

        private void OnPointerMove(PointerEventData eventData)
        {
            if (!_isPressed && !_isHovered)
            {
                return;
            }

            UpdatePoint(eventData);
        }

        private void UpdatePoint(PointerEventData eventData)
        {
            Rect rect = ((RectTransform)transform).rect;
            _localPoint = transform.InverseTransformPoint(eventData.pointerCurrentRaycast.worldPosition);
            _localPointNormalized = new Vector2(
                (_localPoint.x - rect.center.x) / (rect.width / 2f),
                (_localPoint.y - rect.center.y) / (rect.height / 2f)
            );
            NotifyStateChanged();
        }

        private void NotifyStateChanged()
        {
            _callback(_isPressed, _isHovered, _localPoint, _localPointNormalized);
        }
    }
}
