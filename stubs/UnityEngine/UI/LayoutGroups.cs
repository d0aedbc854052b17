// Stand-in for UnityEngine.UI's layout groups: they keep their padding and measure their preferred
// height from their active children (a child's LayoutElement height when set, else its own group's);
// nothing is laid out.
namespace UnityEngine.UI
{
    public abstract class LayoutGroup : Behaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        /// <summary>
        /// Worked out from the children on each read, with no spacing; Unity's groups return the
        /// size their last layout pass stored, and vertical ones add spacing between children.
        /// </summary>
        public float preferredHeight
        {
            get
            {
                var height = 0f;
                foreach (Transform child in transform)
                {
                    if (!child.gameObject.activeSelf) continue;
                    var childHeight = PreferredHeightOf(child);
                    height = this is VerticalLayoutGroup ? height + childHeight : Mathf.Max(height, childHeight);
                }
                return padding.top + padding.bottom + height;
            }
        }

        private static float PreferredHeightOf(Transform child)
        {
            var element = child.GetComponent<LayoutElement>();
            if (element != null && element.preferredHeight >= 0f) return element.preferredHeight;
            var group = child.GetComponent<LayoutGroup>();
            return group != null ? group.preferredHeight : 0f;
        }
    }

    public class HorizontalLayoutGroup : LayoutGroup {}

    public class VerticalLayoutGroup : LayoutGroup {}
}

namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset() {}

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
