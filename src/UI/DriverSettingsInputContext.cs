using BelbeVo.Rendering;

namespace BelbeVo.UI
{
    /// <summary>
    /// BlendingMode tells the driver picker how the mapped colours will be blended.
    /// </summary>
    public class DriverSettingsInputContext : InputContext<DriverSettings>
    {
        public BlendingMode BlendingMode { get; set; }
    }
}
