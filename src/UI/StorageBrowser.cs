/*
 * Lists a storage's options in a table and keeps the table's selection and remove button in step
 * with the context's value. A new context re-reads the storage. A clicked row previews its option.
 * Removing an option rebuilds the list without a re-read. Each path ends in UpdateSelection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BelbeVo.Storages;
using HMUI;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Lists the options of the context's storage, read again from disk when the browser opens.
    /// Selecting an option previews it; where the storage allows, the selected option can be
    /// removed.
    /// </summary>
    public class StorageBrowser : AbstractInputModal<ISelectableOption, StorageInputContext>
    {
        [UIComponent("HeaderText"), UsedImplicitly]
        private TextMeshProUGUI _headerText = null!;

        [UIComponent("OptionsList"), UsedImplicitly]
        private CustomListTableData _optionsList = null!;

        [UIObject("RemoveButton"), UsedImplicitly]
        private GameObject _removeButton = null!;

        /// <summary>
        /// Kept in the same order as the table rows, so a row index from the table indexes this
        /// list directly.
        /// </summary>
        private IReadOnlyList<ISelectableOption> _options = Array.Empty<ISelectableOption>();

        protected override void OnContextChanged()
        {
            _headerText.text = Context.Header;
            UpdateList(true);
        }

        protected override void OnValueChanged(ISelectableOption value, ObservableValueState state)
        {
            UpdateSelection();
        }

        [UIAction("OnOptionSelected"), UsedImplicitly]
        private void OnOptionSelected(TableView tableView, int index)
        {
            PreviewValue(_options[index]);
            UpdateSelection();
        }

        [UIAction("RemoveOnClick"), UsedImplicitly]
        private void RemoveOnClick()
        {
            // The remove button is shown only when the storage is IMutableStorage and can remove
            // the selected option, so this cast matches what UpdateSelection checked.
            if (!((IMutableStorage)Context.Storage).TryRemoveOption(Context.Value, out string failReason))
            {
                Plugin.Error($"Unable to remove {Context.Value.Id}! Reason: {failReason}");
            }

            // Rebuilt whether or not removal failed. If the value's id is no longer listed, the
            // selection clears and the button hides.
            UpdateList(false);
        }

        private void UpdateList(bool refresh)
        {
            // refresh is true only when the context changes.
            _options = Context.Storage.GetAllOptionsAbstract(refresh);
            _optionsList.data = _options.Select(option => new CustomListTableData.CustomCellInfo(option.DisplayName)).ToList();
            _optionsList.tableView.ReloadData();
            UpdateSelection();
        }

        /// <summary>
        /// Options are matched by id, because a storage lists new option objects each time it reads
        /// its files again.
        /// </summary>
        private void UpdateSelection()
        {
            ISelectableOption? value = Context.Value;
            int index = _options.ToList().FindIndex(option => option.Id == value?.Id);
            if (index >= 0)
            {
                _optionsList.tableView.SelectCellWithIdx(index);
            }
            else
            {
                _optionsList.tableView.ClearSelection();
            }

            // With a mutable storage but a value whose id is not in _options, index is -1, so the
            // button hides without calling CanRemoveOption.
            _removeButton.SetActive(index >= 0 && Context.Storage is IMutableStorage storage && storage.CanRemoveOption(value!));
        }
    }
}
