// Stand-in for HMUI's segmented controls: SetTexts makes one cell per text, and a pointer click on a
// cell selects it and raises didSelectCellEvent; SelectCellWithNumber selects without the event.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HMUI
{
    public class SegmentedControl : MonoBehaviour
    {
        public event Action<SegmentedControl, int> didSelectCellEvent;

        public int selectedCellNumber { get; private set; }

        public void SelectCellWithNumber(int selectCellNumber) => selectedCellNumber = selectCellNumber;

        internal void HandleCellClicked(int cellNumber)
        {
            selectedCellNumber = cellNumber;
            didSelectCellEvent?.Invoke(this, cellNumber);
        }
    }

    public class SegmentedControlCell : MonoBehaviour, IPointerClickHandler
    {
        internal SegmentedControl SegmentedControl;
        internal int CellNumber;

        public void OnPointerClick(PointerEventData eventData) => SegmentedControl.HandleCellClicked(CellNumber);
    }

    public class TextSegmentedControl : SegmentedControl
    {
        public bool _hideCellBackground = true;

        public void SetTexts(IReadOnlyList<string> texts)
        {
            for (var i = transform.childCount - 1; i >= 0; i--) DestroyImmediate(transform.GetChild(i).gameObject);
            for (var i = 0; i < texts.Count; i++)
            {
                var cell = new GameObject(texts[i], typeof(RectTransform));
                cell.transform.SetParent(transform, false);
                cell.AddComponent<TextMeshProUGUI>().text = texts[i];
                var segment = cell.AddComponent<SegmentedControlCell>();
                segment.SegmentedControl = this;
                segment.CellNumber = i;
            }
        }
    }
}
