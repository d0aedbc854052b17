/*
 * Curve editor field for FloatGradient values in a CurveInputContext.
 */
using BelbeVo.Rendering;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenCurveFieldAttribute : SolvarenContextFieldAttribute<FloatGradient, CurveInputContext, CurveField>
    {
    }
}
