using BelbeVo.Rendering;

namespace BelbeVo.UI
{
    /// <summary>
    /// BlendingMode tells the gradient field how the colours will be blended where they are used.
    /// </summary>
    public class GradientInputContext : InputContext<ColorGradient>
    {
        public BlendingMode BlendingMode { get; set; }
    }
}
