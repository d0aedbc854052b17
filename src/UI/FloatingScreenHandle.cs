using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.UI
{
    /// <summary>
    /// The drag handle of one of the mod's floating screens; its sorting group keeps it drawn in the
    /// screen's sorting order.
    /// </summary>
    public class FloatingScreenHandle : MonoBehaviour
    {
        public SortingGroup SortingGroup { get; private set; } = null!;

        private void Awake()
        {
            SortingGroup = gameObject.AddComponent<SortingGroup>();
        }
    }
}
