/*
 * Header that keeps its text and applies it to the TextMeshPro label once parsed; text set before
 * parsing is stored and shown by OnInitialize.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;

namespace BelbeVo.UI {
    public class Header : SolvarenUIComponentV2 {
        private string _text = string.Empty;
        
        [UIComponent("TextComponent"), UsedImplicitly]
        private TextMeshProUGUI _textComponent;
        
        protected override void OnInitialize() {
            UpdateText();
        }

        public void SetText(string text) {
            _text = text;
            UpdateText();
        }

        private void UpdateText() {
            // The label is only bound after BSML parsing, so earlier calls just keep the text.
            if (!IsParsed) {
                return;
            }
            _textComponent.text = _text;
        }
    }
}
