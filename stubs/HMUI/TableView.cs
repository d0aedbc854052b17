// Stand-in for HMUI's TableView and its cells: reloading asks the data source for every cell (through
// CellForIdx, reusing cells by identifier, shown again when dequeued) and places them under the table;
// a pointer click on a cell selects it and raises didSelectCellWithIdxEvent.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace HMUI
{
    public class TableView : MonoBehaviour
    {
        public interface IDataSource
        {
            float CellSize();
            int NumberOfCells();
            TableCell CellForIdx(TableView tableView, int idx);
        }

        private readonly List<TableCell> _visibleCells = new List<TableCell>();
        private readonly List<TableCell> _reusableCells = new List<TableCell>();
        private int _selectedCellIdx = -1;

        public event Action<TableView, int> didSelectCellWithIdxEvent;

        public IDataSource dataSource { get; private set; }

        public void SetDataSource(IDataSource newDataSource, bool reloadData)
        {
            dataSource = newDataSource;
            if (reloadData) ReloadData();
        }

        public void ReloadData()
        {
            foreach (var cell in _visibleCells)
            {
                if (cell == null) continue;
                cell.gameObject.SetActive(false);
                _reusableCells.Add(cell);
            }
            _visibleCells.Clear();
            if (dataSource == null) return;

            for (var idx = 0; idx < dataSource.NumberOfCells(); idx++)
            {
                var cell = dataSource.CellForIdx(this, idx);
                _reusableCells.Remove(cell);
                cell.transform.SetParent(transform, false);
                cell.TableViewSetup(this, idx);
                cell.selected = idx == _selectedCellIdx;
                cell.gameObject.SetActive(true);
                _visibleCells.Add(cell);
            }
        }

        public void ReloadDataKeepingPosition() => ReloadData();

        public TableCell DequeueReusableCellForIdentifier(string identifier)
        {
            var cell = _reusableCells.Find(reusable => reusable != null && reusable.reuseIdentifier == identifier);
            _reusableCells.Remove(cell);
            if (cell != null) cell.gameObject.SetActive(true);
            return cell;
        }

        public void SelectCellWithIdx(int idx, bool callbackTable = false)
        {
            _selectedCellIdx = idx;
            foreach (var cell in _visibleCells) cell.selected = cell.idx == idx;
            if (callbackTable) didSelectCellWithIdxEvent?.Invoke(this, idx);
        }

        public void ClearSelection() => SelectCellWithIdx(-1);
    }

    public class TableCell : MonoBehaviour, IPointerClickHandler
    {
        private TableView _tableView;

        public string reuseIdentifier { get; set; }
        public int idx { get; private set; }
        public bool selected { get; internal set; }

        internal void TableViewSetup(TableView tableView, int idx)
        {
            _tableView = tableView;
            this.idx = idx;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_tableView != null) _tableView.SelectCellWithIdx(idx, true);
        }
    }

    public class SimpleTextTableCell : TableCell
    {
        [SerializeField] internal TextMeshProUGUI _text;

        public string text
        {
            get => _text.text;
            set => _text.text = value;
        }
    }
}
