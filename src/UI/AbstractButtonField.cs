using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;

namespace BelbeVo.UI
{
    /// <summary>
    /// A field whose value is shown as the text of its edit button (id ValueButton).
    /// </summary>
    public abstract class AbstractButtonField<TV, TC> : AbstractInputField<TV, TC> where TC : InputContext<TV>
    {
        [UIComponent("ValueButton"), UsedImplicitly]
        private protected TextMeshProUGUI ValueText = null!;

        protected abstract string FormatValue(TV value);

        protected override void OnValueChanged(TV value, ObservableValueState state)
        {
            ValueText.text = FormatValue(value);
        }
    }
}
