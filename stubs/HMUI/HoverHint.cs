// Stand-in for HMUI's hover hints: the hint text an object carries, and the controller whose
// HideHintInstant hides its panel.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace HMUI
{
    public class HoverHint : MonoBehaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class HoverHintPanel : MonoBehaviour {}

    public class HoverHintController : MonoBehaviour
    {
        public HoverHintPanel _hoverHintPanel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HideHintInstant()
        {
            _hoverHintPanel.gameObject.SetActive(false);
        }
    }
}
