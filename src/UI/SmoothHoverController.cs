using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelbeVo.UI
{
    /// <summary>
    /// Tells its listeners whether the pointer hovers the object, with a progress that moves from 0
    /// to 1 over a tenth of a second after the pointer enters, and back after it leaves.
    /// </summary>
    public class SmoothHoverController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private const float Speed = 10f;

        private readonly List<Action<bool, float>> _listeners = new List<Action<bool, float>>();
        private bool _isHovered;
        private float _progress;

        /// <summary>
        /// The listener is called at once with the current state.
        /// </summary>
        public void AddStateListener(Action<bool, float> listener)
        {
            _listeners.Add(listener);
            listener(_isHovered, _progress);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
        }

        private void Update()
        {
            float target = _isHovered ? 1f : 0f;
            if (_progress == target)
            {
                return;
            }

            _progress = _isHovered
                ? Mathf.Min(_progress + Time.deltaTime * Speed, 1f)
                : Mathf.Max(_progress - Time.deltaTime * Speed, 0f);
            foreach (var listener in _listeners)
            {
                listener(_isHovered, _progress);
            }
        }
    }
}
