// Stand-in for VRUIControls' VRInputModule: the host's part calls ProcessMove with the pointer's event
// data (its raycast result set), and the pointer leaves and enters objects as the engine's input
// modules move it: exit up from the old object and enter up from the new one, below their common
// parent.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

namespace VRUIControls
{
    public class VRInputModule : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ProcessMove(PointerEventData pointerEvent)
        {
            var target = pointerEvent.pointerCurrentRaycast.gameObject;
            var previous = pointerEvent.pointerEnter;
            if (previous == target) return;

            var common = CommonParent(previous, target);
            for (var current = previous == null ? null : previous.transform; current != null && current != common; current = current.parent)
                ExecuteEvents.Execute(current.gameObject, pointerEvent, ExecuteEvents.pointerExitHandler);
            pointerEvent.pointerEnter = target;
            for (var current = target == null ? null : target.transform; current != null && current != common; current = current.parent)
                ExecuteEvents.Execute(current.gameObject, pointerEvent, ExecuteEvents.pointerEnterHandler);
        }

        private static Transform CommonParent(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (var first = a.transform; first != null; first = first.parent)
            {
                for (var second = b.transform; second != null; second = second.parent)
                {
                    if (first == second) return first;
                }
            }
            return null;
        }
    }
}
