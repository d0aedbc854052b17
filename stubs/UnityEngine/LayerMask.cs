// Stand-in for UnityEngine.LayerMask's layer names: only the engine's built-in layers have names.
namespace UnityEngine
{
    public struct LayerMask
    {
        public static string LayerToName(int layer)
        {
            switch (layer)
            {
                case 0: return "Default";
                case 1: return "TransparentFX";
                case 2: return "Ignore Raycast";
                case 4: return "Water";
                case 5: return "UI";
                default: return string.Empty;
            }
        }
    }
}
