// Stand-in for UnityEngine's Screen and QualitySettings: the desktop display's mode and the VSync
// setting are plain values that the host's part (or the mod) sets.
namespace UnityEngine
{
    public struct Resolution
    {
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        public static Resolution currentResolution { get; set; } = new Resolution { refreshRate = 60 };
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }
}
