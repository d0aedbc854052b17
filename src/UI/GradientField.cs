using BelbeVo.Rendering;

namespace BelbeVo.UI
{
    /// <summary>
    /// Shows a gradient's interpolation and point count; its button opens the gradient picker.
    /// </summary>
    public class GradientField : AbstractButtonField<ColorGradient, GradientInputContext>
    {
        protected override void OnEditButtonWasClicked()
        {
            SolvarenModalSystem.OpenModal<GradientPicker>(RootNode, Context);
        }

        protected override string FormatValue(ColorGradient value) => $"{value.interpolationType}, {value.controlPoints.Count} points";
    }
}
