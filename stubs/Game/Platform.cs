// Stand-in for the game's VR platform: the helper that names the SDK running the headset, and the
// headset's XR display, both chosen by the host's part (without a headset there is neither).
using UnityEngine.XR;

public enum VRPlatformSDK
{
    Unknown,
    Oculus,
    OpenVR
}

public interface IVRPlatformHelper
{
    VRPlatformSDK vrPlatformSDK { get; }
}

public class VRPlatformHelper : IVRPlatformHelper
{
    public VRPlatformHelper(VRPlatformSDK vrPlatformSDK)
    {
        this.vrPlatformSDK = vrPlatformSDK;
    }

    public VRPlatformSDK vrPlatformSDK { get; }
}

public static class XRSubsystemHelper
{
    /// <summary>
    /// Stand-in only: the headset's display; null without a headset.
    /// </summary>
    public static XRDisplaySubsystem CurrentDisplaySubsystem { get; set; }

    public static XRDisplaySubsystem GetCurrentDisplaySubsystem() => CurrentDisplaySubsystem;
}
