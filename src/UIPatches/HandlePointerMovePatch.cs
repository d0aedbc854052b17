/*
 * A Harmony postfix that runs after VRInputModule.ProcessMove has handled each pointer event. It
 * passes the event on to PluginState.NotifyPointerMoved only while the pointer is moving, so
 * stationary pointers cause no notification.
 */
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine.EventSystems;
using VRUIControls;

namespace BelbeVo.UIPatches
{
    [HarmonyPatch(typeof(VRInputModule), nameof(VRInputModule.ProcessMove))]
    internal static class HandlePointerMovePatch
    {
        [UsedImplicitly]
        private static void Postfix(PointerEventData pointerEvent)
        {
            if (!pointerEvent.IsPointerMoving()) return;
            PluginState.NotifyPointerMoved(pointerEvent);
        }
    }
}
