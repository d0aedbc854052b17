// Stand-in for HMUI's curved canvas settings: the radius a canvas would be curved with.
using UnityEngine;

namespace HMUI
{
    public class CurvedCanvasSettings : MonoBehaviour
    {
        public float radius { get; private set; }

        public void SetRadius(float value) => radius = value;
    }

    public class CurvedCanvasSettingsHelper
    {
        public CurvedCanvasSettings GetCurvedCanvasSettings(Canvas canvas) =>
            canvas.GetComponent<CurvedCanvasSettings>() ?? canvas.gameObject.AddComponent<CurvedCanvasSettings>();
    }
}
