namespace BelbeVo.UI
{
    /// <summary>
    /// Shows a number with its postfix; its button opens the number picker.
    /// </summary>
    public class NumberField : AbstractButtonField<float, NumberInputContext>
    {
        protected override void OnEditButtonWasClicked()
        {
            SolvarenModalSystem.OpenModal<NumberPicker>(RootNode, Context);
        }

        protected override string FormatValue(float value) => Context.FormatNumber(value) + Context.Postfix;
    }
}
