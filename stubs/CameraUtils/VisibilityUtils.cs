// Stand-in for CameraUtils' VisibilityUtils: a visibility layer is a Unity layer number.
using UnityEngine;

namespace CameraUtils.Core
{
    public static class VisibilityUtils
    {
        public static void SetLayerRecursively(Transform transform, VisibilityLayer layer)
        {
            transform.gameObject.layer = (int)layer;
            foreach (Transform child in transform) SetLayerRecursively(child, layer);
        }
    }
}
