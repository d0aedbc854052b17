// Stand-in for UnityEngine.EventSystems: pointer event data that the host's part sends.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }
}
