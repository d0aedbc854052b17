/*
 * Lists the edited group's module configs in a table and mirrors the selected config as the
 * table's highlight. Change listeners only set dirty flags. Update first replaces the BSML list's
 * own data source with this class, then reloads rows and highlight at most once per frame. Rows
 * are pooled SimpleTextTableCell copies, each carrying a ModuleCellOverlay that SetContent rebinds
 * on reuse. Picking a row writes SelectedConfig, and that change returns here as a highlight
 * refresh.
 */
using System;
using System.Collections.Generic;
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using JetBrains.Annotations;
using BelbeVo.UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    public class ModulesPanel : SolvarenUIComponentV2, TableView.IDataSource
    {
        /// <summary>
        /// Snapshot taken at the last reload. Row indices from the table, including those in
        /// OnOptionSelected, refer to this list.
        /// </summary>
        private IReadOnlyList<IModuleConfig> _options = Array.Empty<IModuleConfig>();
        
        [UIComponent("OptionsList"), UsedImplicitlyAttribute]
        private CustomListTableData _optionsList = null!;
        [UIComponent("Container"), UsedImplicitlyAttribute]
        private VerticalLayoutGroup _container = null!;

        /// <summary>
        /// Both flags start true, so the first Update fills the table and applies the current
        /// selection.
        /// </summary>
        private bool _listDirty = true;
        private bool _highlightDirty = true;
        
        private SimpleTextTableCell _tableCellPrefab = null!;
        private TableView _tableView = null!;
        
        private bool _initialized;

        protected override void OnInitialize()
        {
            EditorState.GroupConfig.ModuleConfigs
                .AddStateListener(OnModulesListChanged);
            EditorState.SelectedConfig
                .AddStateListener(OnSelectedConfigChanged, this);
        }

        protected override void OnDispose()
        {
            EditorState.GroupConfig.ModuleConfigs
                .RemoveStateListener(OnModulesListChanged);
            EditorState.SelectedConfig
                .RemoveStateListener(OnSelectedConfigChanged);
        }

        private void Update()
        {
            LazyInitialize();
            UpdateListIfDirty();
            UpdateHighlightIfDirty();
        }

        private void LazyInitialize()
        {
            if (_initialized)
            {
                return;
            }
            
            // Copies the list's cell template before the CustomListTableData component is
            // destroyed, leaving a prefab for InstantiateCell.
            _tableCellPrefab = UnityEngine.Object.Instantiate(_optionsList.GetSimpleTextTableCell(), transform, false);
            _tableView = _optionsList.tableView;
            UnityEngine.Object.Destroy(_optionsList);
            _optionsList = null!;
            // From here on the table asks this class for its row count, cell size and cells.
            _tableView.SetDataSource(this, true);
            
            _initialized = true;
        }

        private void MarkListDirty()
        {
            _listDirty = true;
        }

        private void UpdateListIfDirty()
        {
            if (!_listDirty)
            {
                return;
            }

            _listDirty = false;
            
            _options = EditorState.GroupConfig.ModuleConfigs.Items;
            _tableView.ReloadDataKeepingPosition();
            // Right padding grows from 1 to 8 once the list has more than 8 rows. For example, 9
            // modules give padding (1, 8, 1, 1), and 8 give (1, 1, 1, 1).
            _container.padding = new RectOffset(1, _options.Count > 8 ? 8 : 1, 1, 1);     
        }
        
        public float CellSize()
        {
            return 5f;
        }

        public int NumberOfCells()
        {
            return _options.Count;
        }

        public TableCell CellForIdx(TableView tableView, int idx)
        {
            // The cast gives null both when the pool is empty and when the dequeued cell is
            // another type. In either case a new cell is built.
            SimpleTextTableCell cell = tableView.DequeueReusableCellForIdentifier("SolvarenModuleCell")
                as SimpleTextTableCell;

            ModuleCellOverlay overlay;

            if (cell == null)
            {
                InstantiateCell(out cell, out overlay);
                cell.reuseIdentifier = "SolvarenModuleCell";
            }
            else
            {
                // A reused cell still carries, as a child, the overlay that InstantiateCell gave
                // it.
                overlay = cell.GetComponentInChildren<ModuleCellOverlay>();
            }
            
            overlay.SetContent(_options[idx], cell);

            return cell;
        }

        private void InstantiateCell(out SimpleTextTableCell original, out ModuleCellOverlay overlay)
        {
            original = UnityEngine.Object.Instantiate(_tableCellPrefab);
            overlay = Instantiate<ModuleCellOverlay>(original.transform);
            overlay.ManualInit(original.transform);
        }

        private void OnModulesListChanged(IReadOnlyList<IModuleConfig> list)
        {
            MarkListDirty();
            // A new list can move the selected config to another row, so the highlight is
            // recomputed as well.
            MarkHighlightDirty();
        }
        
        private void OnSelectedConfigChanged(IModuleConfig value, ObservableValueState state)
        {
            MarkHighlightDirty();
        }

        [UIAction("OnOptionSelected"), UsedImplicitly]
        private void OnOptionSelected(TableView tableView, int index)
        {
            EditorState.SelectedConfig.SetValue(_options[index], this);
        }

        [UIAction("AddModuleOnClick"), UsedImplicitly]
        private void AddModuleOnClick()
        {
            SolvarenModalSystem.OpenModal<AddModuleDialog>(RootNode, null);
        }

        private void MarkHighlightDirty()
        {
            _highlightDirty = true;
        }
        
        private void UpdateHighlightIfDirty()
        {
            if (!_highlightDirty)
            {
                return;
            }

            _highlightDirty = false;
            
            IModuleConfig? selectedConfig = EditorState.SelectedConfig.Value;

            if (selectedConfig == null)
            {
                // A null selection, such as after the last module is removed, leaves no row
                // highlighted.
                _tableView.ClearSelection();
                return;
            }
            
            for (int i = 0; i < _options.Count; i++)
            {
                // Rows are matched by reference, and only the first match is selected. If the
                // selected config is not in the list, the previous highlight stays.
                if (!ReferenceEquals(_options[i], selectedConfig))
                {
                    continue;
                }
                
                _tableView.SelectCellWithIdx(i, false);

                break;
            }
        }
    }
}
