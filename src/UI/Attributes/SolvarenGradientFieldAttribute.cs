/*
 * Gradient editor field for ColorGradient values in a GradientInputContext.
 */
using BelbeVo.Rendering;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenGradientFieldAttribute : SolvarenContextFieldAttribute<ColorGradient, GradientInputContext, GradientField>
    {
    }
}
