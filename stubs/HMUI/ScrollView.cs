// Stand-in for HMUI's ScrollView: it keeps its content size, position and page step. The markup
// stand-in gives it the game's hierarchy: a viewport (top and bottom fade masks, then the content) and
// a scroll bar.
using UnityEngine;

namespace HMUI
{
    public class ScrollView : MonoBehaviour
    {
        public float _pageStepNormalizedSize = 0.7f;

        public float contentSize { get; private set; }
        public float position { get; private set; }

        public void SetContentSize(float contentSize) => this.contentSize = contentSize;

        public void ScrollTo(float dstPosition, bool animated) => position = dstPosition;
    }
}
