using System.Collections.Generic;
using System.Linq;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using JetBrains.Annotations;

namespace BelbeVo.UI.Dialogs
{
    /// <summary>
    /// Lists the registered modules (not the hidden ones); choosing one adds it to the edited
    /// preset with its default config and closes the dialog.
    /// </summary>
    public class AddModuleDialog : AbstractSolvarenDialog<object>
    {
        [UIComponent("OptionsList"), UsedImplicitly]
        private CustomListTableData _optionsList = null!;

        private IReadOnlyList<ISaberModule> _modules = [];

        protected override void OnResume()
        {
            _modules = ModulesManager.GetAllModules().ToList();
            _optionsList.data = _modules.Select(module => new CustomListTableData.CustomCellInfo(module.DisplayName)).ToList();
            _optionsList.tableView.ReloadData();
        }

        [UIAction("OnOptionSelected"), UsedImplicitly]
        private void OnOptionSelected(TableView tableView, int index)
        {
            PresetEditor.AddModule(_modules[index]);
            Close();
        }

        [UIAction("CancelOnClick"), UsedImplicitly]
        private void CancelOnClick()
        {
            Close();
        }
    }
}
