// Stand-in for TextMeshPro's UI text: the text and its style values. Nothing is drawn; the preferred
// width is estimated from the characters left once rich-text tags are taken out.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        private static readonly Regex RichTextTag = new Regex("<[^>]*>");

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private float _fontSize = 4f;

        public string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public float fontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public Color32 faceColor { get; set; } = Color.white;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }

        public float preferredWidth => RichTextTag.Replace(_text, string.Empty).Length * _fontSize * 0.5f;
    }

    public class TextMeshProUGUI : TMP_Text {}
}
