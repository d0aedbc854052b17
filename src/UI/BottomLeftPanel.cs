/*
 * Bottom-left panel of the editor screen: after initialization it skews its background, and its
 * two click actions either close the preset editor or open the save-preset modal on this panel's
 * root node, passing no extra context.
 */
using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using JetBrains.Annotations;
using BelbeVo.UI.Dialogs;

namespace BelbeVo.UI
{
    public class BottomLeftPanel : SolvarenUIComponentV2
    {
        [UIComponent("Background")] [UsedImplicitly]
        private ImageView _background = null!;

        protected override void OnInitialize()
        {
            UIUtils.ApplySkew(_background);
        }

        [UIAction("ExitOnClick")] [UsedImplicitly]
        private void OnExitButtonWasPressed()
        {
            PresetEditor.CloseEditor();
        }

        [UIAction("SaveOnClick")] [UsedImplicitly]
        private void OnSaveButtonWasPressed()
        {
            SolvarenModalSystem.OpenModal<SavePresetDialog>(RootNode, null);
        }
    }
}
