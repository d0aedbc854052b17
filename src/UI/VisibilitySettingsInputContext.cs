/*
 * Input context for visibility settings, built around an existing observable settings value.
 */
namespace BelbeVo.UI
{
    public class VisibilitySettingsInputContext : InputContext<VisibilitySettings>
    {
        public VisibilitySettingsInputContext(IObservableValue<VisibilitySettings> value) : base(value)
        {}
    }
}
