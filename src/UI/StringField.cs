using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using JetBrains.Annotations;

namespace BelbeVo.UI
{
    /// <summary>
    /// Shows the text on its button; the button opens a keyboard, and entering the typed text sets
    /// it.
    /// </summary>
    public class StringField : AbstractButtonField<string, StringInputContext>
    {
        [UIComponent("Keyboard"), UsedImplicitly]
        private ModalKeyboard _keyboard = null!;

        protected override string FormatValue(string value) => value;

        protected override void OnEditButtonWasClicked()
        {
            _keyboard.SetText(Context.Value);
            _keyboard.modalView.Show(true);
        }

        /// <summary>
        /// The one-argument SetValue gives the context as the source, so this field hears its own
        /// change and shows the new text.
        /// </summary>
        [UIAction("KeyboardOnEnter"), UsedImplicitly]
        private void KeyboardOnEnter(string value)
        {
            Context.SetValue(value);
        }
    }
}
