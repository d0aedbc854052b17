namespace BelbeVo.UI
{
    /// <summary>
    /// Shows a bool as On or Off; its button flips it.
    /// </summary>
    public class BoolField : AbstractButtonField<bool, BoolInputContext>
    {
        /// <summary>
        /// The one-argument SetValue gives the context as the source, so this field hears its own
        /// change as well.
        /// </summary>
        protected override void OnEditButtonWasClicked()
        {
            Context.SetValue(!Context.Value);
        }

        protected override string FormatValue(bool value) => value ? "On" : "Off";
    }
}
