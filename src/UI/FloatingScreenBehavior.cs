using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Added to each of the mod's floating screens; nothing reads it.
    /// </summary>
    public class FloatingScreenBehavior : MonoBehaviour
    {
    }
}
