/*
 * Framerate options. Default builds a new instance on each access through the Json.NET
 * constructor, so fresh defaults and JSON missing these keys both give overrides of 0, FPFC
 * forcing off and VSync on.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo;

internal class FramerateSettings
{
    public int OverrideTargetFramerateVR;
    public int OverrideTargetFramerateFPFC;
    public bool ForceFPFCFramerate;
    public bool VSync;

    public static FramerateSettings Default =>
        new(0);

    [JsonConstructor]
    public FramerateSettings(int a)
    {
        OverrideTargetFramerateVR = 0;
        OverrideTargetFramerateFPFC = 0;
        ForceFPFCFramerate = false;
        VSync = true;
    }
}
