// Stand-in for BSML's FloatingScreen: a canvas placed in the world, with a handle object when asked
// for; its root view controller is moved onto it and activated.
using HMUI;
using UnityEngine;

namespace BeatSaberMarkupLanguage.FloatingScreen
{
    public class FloatingScreen : MonoBehaviour
    {
        public GameObject handle;

        public static FloatingScreen CreateFloatingScreen(Vector2 screenSize, bool createHandle, Vector3 position, Quaternion rotation)
        {
            var gameObject = new GameObject("BSMLFloatingScreen", typeof(RectTransform), typeof(Canvas));
            ((RectTransform)gameObject.transform).sizeDelta = screenSize;
            gameObject.transform.SetPositionAndRotation(position, rotation);
            var screen = gameObject.AddComponent<FloatingScreen>();
            if (createHandle)
            {
                screen.handle = new GameObject("FloatingScreenHandle");
                screen.handle.transform.SetParent(gameObject.transform, false);
            }
            return screen;
        }

        public void SetRootViewController(ViewController viewController, ViewController.AnimationType animationType)
        {
            viewController.transform.SetParent(transform, false);
            viewController.__Activate(true, false);
        }
    }
}
