// Stand-in for UnityEngine.Rendering: nothing is drawn; objects keep what is set on them.
namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
