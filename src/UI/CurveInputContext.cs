/*
 * Input context for FloatGradient curves, adding nothing to the base.
 */
using BelbeVo.Rendering;

namespace BelbeVo.UI
{
    public class CurveInputContext : InputContext<FloatGradient>
    {
    }
}
