// Stand-in for UnityEngine.UI's layout groups: they keep their padding; nothing is laid out.
namespace UnityEngine.UI
{
    public abstract class LayoutGroup : Behaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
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
