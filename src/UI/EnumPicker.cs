/*
 * Lists every name in the context's enum as a table and highlights the current value. Context and
 * value changes only set dirty flags, and Update rebuilds the list and then the selection at most
 * once per frame. Picking a row previews the enum value at that row's index.
 */
using System;
using System.Collections.Generic;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI {
    public class EnumPicker : AbstractInputModal<Enum, EnumInputContext> {
        
        [UIComponent("HeaderText")]
        [UsedImplicitly]
        private TextMeshProUGUI _headerText = default!;
        
        [UIComponent("OptionsList")]
        [UsedImplicitly]
        private CustomListTableData _optionsList = default!;
        
        /// <summary>
        /// Both flags start set so that the first Update after a context is available builds the
        /// list and the selection.
        /// </summary>
        private bool _listDirty = true;
        private bool _highlightDirty = true;

        #region Lifecycle

        private void Update() {
            // The list is updated before the highlight because a rebuild marks the highlight
            // dirty, and this order lets both land in the same frame.
            UpdateListIfDirty();
            UpdateHighlightIfDirty();
        }
        
        #endregion
        
        #region Callbacks

        protected override void OnContextChanged() {
            _headerText.text = Context.Header;
            
            MarkListDirty();
            MarkHighlightDirty();
        }
        
        protected override void OnValueChanged(Enum value, ObservableValueState state) {
            MarkHighlightDirty();
        }
        
        [UIAction("OnOptionSelected")]
        [UsedImplicitly]
        // ReSharper disable once InconsistentNaming
        private void OnOptionSelected(TableView tableView, int index) {
            // Row indices equal indices into Values, since UpdateListIfDirty adds one cell per
            // value in that order.
            Context?.PreviewValue(Context.GetEnumValue(index), this);
            MarkHighlightDirty();
        }

        #endregion
        
        #region List

        private void MarkListDirty() {
            _listDirty = true;
        }

        private void UpdateListIfDirty() {
            // With no context the flag stays set, so the build is retried on a later frame.
            if (!_listDirty || Context == null) return;
            _listDirty = false;

            var cells = new List<CustomListTableData.CustomCellInfo>();
            
            for (int i = 0; i < Context.Values.Count; i++) {
                cells.Add(new CustomListTableData.CustomCellInfo(text: Context.GetEnumName(i)));
            }
            
            _optionsList.data = cells;
            _optionsList.tableView.ReloadDataKeepingPosition();
            
            MarkHighlightDirty();
        }
        
        #endregion

        #region Highlight

        private void MarkHighlightDirty() {
            _highlightDirty = true;
        }

        private void UpdateHighlightIfDirty() {
            if (!_highlightDirty) return;
            _highlightDirty = false;
            
            var context = Context;
            
            if (context == null) {
                _optionsList.tableView.ClearSelection();
                return;
            }

            var value = context.Value;
            
            // Selects the first matching row; if nothing matches, the table's selection is left as
            // it was.
            for (int i = 0; i < context.Values.Count; i++) {
                if (Equals(context.Values[i], value)) {
                    _optionsList.tableView.SelectCellWithIdx(i, false);
                    break;
                }
            }
        }
        #endregion
    }
}
