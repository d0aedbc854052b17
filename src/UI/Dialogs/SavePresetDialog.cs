/*
 * Dialog for saving the current preset under a name. It has a text field bound to the shared
 * EditorState.PresetName value, a list of existing presets to reuse a name from, and Save and
 * Cancel buttons. Events only set dirty flags. Update does the work at most once per frame,
 * rebuilding the list before the highlight, because the highlight looks names up in the freshly
 * built options.
 */
using System.Collections.Generic;
using System.Linq;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using JetBrains.Annotations;
using BelbeVo.Storages;
using UnityEngine;

namespace BelbeVo.UI.Dialogs;

public class SavePresetDialog : AbstractSolvarenDialog<object>
{
    [UIValue("NameField"), UsedImplicitly]
    private StringField _nameField = null!;

    [UIComponent("OptionsList"), UsedImplicitly]
    private CustomListTableData _optionsList = null!;

    private void Awake()
    {
        // The name field is created under this dialog's transform and exposed to the layout as
        // NameField.
        _nameField = SolvarenUIComponentV2.Instantiate<StringField>(transform, true)!;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        _nameField.SetContext(EditorState.PresetName);
        // Typing a name that matches an existing preset marks the highlight dirty, so that row
        // becomes selected.
        EditorState.PresetName.AddStateListener(OnPresetNameChanged, this);
    }

    protected override void OnDispose()
    {
        base.OnDispose();

        EditorState.PresetName.RemoveStateListener(OnPresetNameChanged);
    }

    protected override void OnResume()
    {
        // Each resume rebuilds the preset list on the next Update.
        MarkListDirty();
    }

    private void Update()
    {
        UpdateListIfDirty();
        UpdateHighlightIfDirty();
    }

    /// <summary>
    /// Kept in the same order as the table rows, so a row index maps straight to an option; the
    /// list flag starts true so the first Update builds it.
    /// </summary>
    private IReadOnlyList<ISelectableOption> _options = [];
    private bool _listDirty = true;

    private void MarkListDirty()
    {
        _listDirty = true;
    }

    private void UpdateListIfDirty()
    {
        if (_listDirty == false) return;
        _listDirty = false;

        // The option with Id "None" is filtered out and never appears as a row.
        _options = PresetsStorage.Instance.GetAllOptionsAbstract(true).Where(it => it.Id != "None").ToList();
        var data = new List<CustomListTableData.CustomCellInfo>();

        foreach (var option in _options)
        {
            data.Add(new CustomListTableData.CustomCellInfo(option.DisplayName));
        }
        
        _optionsList.data = data;
        // Reloading keeps the scroll position, and the selection is redone by the highlight pass
        // marked next.
        _optionsList.tableView.ReloadDataKeepingPosition();
        MarkHighlightDirty();
    }

    private void OnPresetNameChanged(string value, ObservableValueState state)
    {
        MarkHighlightDirty();
    }

    [UIAction("OnOptionSelected"), UsedImplicitly]
    private void OnOptionSelected(TableView tableView, int index)
    {
        // Picking a row copies its display name into the shared preset name.
        EditorState.PresetName.SetValue(_options[index].DisplayName, this);
        MarkHighlightDirty();
    }

    [UIAction("CancelOnClick"), UsedImplicitly]
    private void CancelOnClick()
    {
        Close();
    }
    
    [UIAction("SaveOnClick"), UsedImplicitly]
    private void SaveOnClick()
    {
        PresetEditor.SavePresetFile();
        Close();
    }
    
    private bool _highlightDirty = true;

    private void MarkHighlightDirty()
    {
        _highlightDirty = true;
    }

    private void UpdateHighlightIfDirty()
    {
        if (_highlightDirty == false) return;
        _highlightDirty = false;

        var name = EditorState.PresetName.Value;

        // A null name clears the selection; a name that matches no option changes nothing.
        if (name == null)
        {
            _optionsList.tableView.ClearSelection();
            return;
        }

        // If two options share a display name, the first one is selected.
        for (int i = 0; i < _options.Count; i++)
        {
            if (_options[i].DisplayName != name) continue;
            _optionsList.tableView.SelectCellWithIdx(i);
            break;
        }
    }
}
