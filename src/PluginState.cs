/*
 * Shared runtime state read and written across the plugin. It holds static observable values for
 * things like target frame rate, health, scene type, note colors and UI page, plus an event that
 * relays pointer movement.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BelbeVo
{
    public static class PluginState
    {
        public static readonly ObservableValue<int> TargetFps = new ObservableValue<int>(60);
        /// <summary>
        /// Declared as the interface, yet IObservableValue still offers SetValue, so holders can
        /// write it.
        /// </summary>
        public static readonly IObservableValue<bool> IsHealthy = new ObservableValue<bool>(true);
        public static readonly IObservableValue<bool> InFPFC = new ObservableValue<bool>(false);
        public static readonly IObservableValue<SceneType> SceneTypeOV = new ObservableValue<SceneType>(SceneType.Menu);
        public static readonly ObservableValue<Color> LeftNotesColor = new ObservableValue<Color>(Color.red);
        public static readonly ObservableValue<Color> RightNotesColor = new ObservableValue<Color>(Color.blue);
        public static readonly IObservableValue<int> PageIndex = new ObservableValue<int>(1);
        public static readonly IObservableValue<bool> SabersPanelActive = new ObservableValue<bool>(false);
        public static readonly IObservableValue<bool> MenuSabersInHands = new ObservableValue<bool>();

        public static event Action<PointerEventData> OnPointerMove;

        public static void NotifyPointerMoved(PointerEventData eventData)
        {
            // The null-conditional call makes this a no-op when nothing is subscribed.
            OnPointerMove?.Invoke(eventData);
        }
    }
}
