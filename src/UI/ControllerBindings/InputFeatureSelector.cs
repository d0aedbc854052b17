/*
 * Lets the user pick one input feature name from a list in a modal. While initialized, it follows
 * the input manager's set of available features. Each change rebuilds _features and the list rows
 * from that set in one order, so row indices and _features indices match. Picking a row previews
 * that name, and every value, context or feature change reselects the row that matches the value.
 */
using System.Collections.Generic;
using System.Linq;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using HMUI;
using JetBrains.Annotations;
using TMPro;

namespace BelbeVo.UI.ControllerBindings
{
    /// <summary>
    /// Lists the input features the controllers and keyboard offer, following the list as devices
    /// connect. Selecting a feature previews it.
    /// </summary>
    public class InputFeatureSelector : AbstractInputModal<string, InputFeatureContext>
    {
        [UIComponent("HeaderText"), UsedImplicitly]
        private TextMeshProUGUI _headerText = null!;

        [UIComponent("OptionsList"), UsedImplicitly]
        private CustomListTableData _optionsList = null!;

        private List<string> _features = new List<string>();

        protected override void OnInitialize()
        {
            base.OnInitialize();
            SolvarenInputManager.AvailableFeatures.AddStateListener(OnAvailableFeaturesChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            SolvarenInputManager.AvailableFeatures.RemoveStateListener(OnAvailableFeaturesChanged);
        }

        protected override void OnContextChanged()
        {
            _headerText.text = Context.Header;
            UpdateSelection();
        }

        protected override void OnValueChanged(string value, ObservableValueState state)
        {
            UpdateSelection();
        }

        private void OnAvailableFeaturesChanged(HashSet<string> value, ObservableValueState state)
        {
            // A HashSet has no set order, so ToList fixes one order that is used both for the rows
            // and for index lookups.
            _features = value.ToList();
            _optionsList.data = _features.Select(feature => new CustomListTableData.CustomCellInfo(feature)).ToList();
            _optionsList.tableView.ReloadData();
            UpdateSelection();
        }

        [UIAction("OnOptionSelected"), UsedImplicitly]
        private void OnOptionSelected(TableView tableView, int index)
        {
            PreviewValue(_features[index]);
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            // With no context, or with a value not in the list, IndexOf gives -1 and the selection
            // is cleared; with features A and B and value B, row 1 is selected.
            int index = _features.IndexOf(Context?.Value!);
            if (index >= 0)
            {
                _optionsList.tableView.SelectCellWithIdx(index);
            }
            else
            {
                _optionsList.tableView.ClearSelection();
            }
        }
    }
}
