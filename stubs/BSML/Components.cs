// Stand-in for BSML's components: clickable images and texts (a pointer click raises OnClickEvent;
// hovering an image shows its highlight colour), the list's table data, whose cells are simple text cells, and
// the modal keyboard.
using System;
using System.Collections.Generic;
using HMUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BeatSaberMarkupLanguage.Components
{
    public class ClickableImage : ImageView, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private Color _defaultColor = Color.white;
        private Color _highlightColor = new Color(0.6f, 0.8f, 1f, 1f);
        private bool _isHighlighted;

        public event Action<PointerEventData> OnClickEvent;

        public Color DefaultColor
        {
            get => _defaultColor;
            set
            {
                _defaultColor = value;
                UpdateHighlight();
            }
        }

        public Color HighlightColor
        {
            get => _highlightColor;
            set
            {
                _highlightColor = value;
                UpdateHighlight();
            }
        }

        public void OnPointerClick(PointerEventData eventData) => OnClickEvent?.Invoke(eventData);

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHighlighted = true;
            UpdateHighlight();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHighlighted = false;
            UpdateHighlight();
        }

        private void UpdateHighlight() => color = _isHighlighted ? _highlightColor : _defaultColor;
    }

    public class ClickableText : TextMeshProUGUI, IPointerClickHandler
    {
        public event Action<PointerEventData> OnClickEvent;

        public Color DefaultColor
        {
            get => color;
            set => color = value;
        }

        public void OnPointerClick(PointerEventData eventData) => OnClickEvent?.Invoke(eventData);
    }

    public class CustomListTableData : MonoBehaviour, TableView.IDataSource
    {
        private const string ReuseIdentifier = "BSMLListTableCell";

        public class CustomCellInfo
        {
            public string text;

            public CustomCellInfo(string text)
            {
                this.text = text;
            }
        }

        public List<CustomCellInfo> data = new List<CustomCellInfo>();
        public TableView tableView;

        public SimpleTextTableCell GetSimpleTextTableCell()
        {
            var cell = tableView.DequeueReusableCellForIdentifier(ReuseIdentifier) as SimpleTextTableCell;
            if (cell != null) return cell;

            var gameObject = new GameObject(nameof(SimpleTextTableCell), typeof(RectTransform));
            var label = new GameObject("Text", typeof(RectTransform));
            label.transform.SetParent(gameObject.transform, false);
            cell = gameObject.AddComponent<SimpleTextTableCell>();
            cell._text = label.AddComponent<TextMeshProUGUI>();
            cell.reuseIdentifier = ReuseIdentifier;
            return cell;
        }

        public float CellSize() => 8.5f;

        public int NumberOfCells() => data.Count;

        public TableCell CellForIdx(TableView view, int idx)
        {
            var cell = GetSimpleTextTableCell();
            cell.text = data[idx].text;
            return cell;
        }
    }

    /// <summary>
    /// A modal (hidden until shown) holding the typed text, its child "KeyboardText", and an Enter key,
    /// its child button "Enter". The host's part types by setting the text; Enter hides the modal and
    /// hands the text to the view's on-enter action.
    /// </summary>
    public class ModalKeyboard : MonoBehaviour
    {
        public ModalView modalView;
        internal TextMeshProUGUI KeyboardText;

        internal event Action<string> EnterPressed;

        public void SetText(string text) => KeyboardText.text = text;

        internal void OnEnter()
        {
            modalView.Hide(true);
            EnterPressed?.Invoke(KeyboardText.text);
        }
    }
}
