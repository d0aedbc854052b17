using BelbeVo.Rendering;

namespace BelbeVo.UI
{
    /// <summary>
    /// Shows a driver's type; its button opens the driver settings picker.
    /// </summary>
    public class DriverSettingsField : AbstractButtonField<DriverSettings, DriverSettingsInputContext>
    {
        protected override void OnEditButtonWasClicked()
        {
            SolvarenModalSystem.OpenModal<DriverSettingsPicker>(RootNode, Context);
        }

        protected override string FormatValue(DriverSettings value) => value.valueType.ToString();
    }
}
