using BelbeVo.Rendering;

namespace BelbeVo.UI
{
    /// <summary>
    /// Shows a curve's interpolation and point count; its button opens the curve picker.
    /// </summary>
    public class CurveField : AbstractButtonField<FloatGradient, CurveInputContext>
    {
        protected override void OnEditButtonWasClicked()
        {
            SolvarenModalSystem.OpenModal<CurvePicker>(RootNode, Context);
        }

        protected override string FormatValue(FloatGradient value) => $"{value.interpolationType}, {value.controlPoints.Count} points";
    }
}
