// Stand-in for UnityEngine.Renderer: nothing is drawn; it keeps whether it is enabled.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }
}
