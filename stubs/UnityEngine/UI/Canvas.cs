// Stand-in for UnityEngine's Canvas: the sorting order it would be drawn with.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
