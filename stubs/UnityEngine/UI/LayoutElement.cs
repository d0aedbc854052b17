// Stand-in for UnityEngine.UI.LayoutElement: the preferred sizes a layout reads.
namespace UnityEngine.UI
{
    public class LayoutElement : Behaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }
}
