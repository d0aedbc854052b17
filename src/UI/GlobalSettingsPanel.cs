/*
 * Builds the global settings page. The stock saber panel and the two icon toggles are made lazily
 * in Awake, so the page's markup parses them where it places them. OnInitialize then binds the
 * toggles to the plugin config values and starts following PluginState.PageIndex to show or hide
 * the page. The buttons open their modals on the screen that holds RootNode.
 */
using BeatSaberMarkupLanguage.Attributes;
using BelbeVo.UI.Dialogs;
using JetBrains.Annotations;

namespace BelbeVo.UI
{
    /// <summary>
    /// Page 0 of the tab: the stock saber and distortion toggles, the Enabled and InMenu
    /// preferences, and the buttons opening the motion smoothing and credits dialogs. Visible only on
    /// page index 0.
    /// </summary>
    public class GlobalSettingsPanel : SolvarenUIComponentV2
    {
        [UIValue("VanillaSabersPanel"), UsedImplicitly]
        private VanillaSabersPanel _vanillaSabersPanel = null!;

        [UIValue("EnabledToggle"), UsedImplicitly]
        private IconToggle _enabledToggle = null!;

        [UIValue("InMenuToggle"), UsedImplicitly]
        private IconToggle _inMenuToggle = null!;

        private void Awake()
        {
            _vanillaSabersPanel = Instantiate<VanillaSabersPanel>(transform, true);
            _enabledToggle = Instantiate<IconToggle>(transform, true);
            _inMenuToggle = Instantiate<IconToggle>(transform, true);
        }

        protected override void OnInitialize()
        {
            // The hosted toggles are parsed before OnInitialize, so each SetContext below
            // subscribes at once and the icon shows the current config value.
            _enabledToggle.SetValues(BundleLoader.Textures.ShowIcon, BundleLoader.Textures.HideIcon);
            _enabledToggle.HoverHint = "Enable the mod's sabers";
            _enabledToggle.SetContext(new BoolInputContext(PluginConfig.Instance.EnabledOV));

            _inMenuToggle.SetValues(BundleLoader.Textures.ShowIcon, BundleLoader.Textures.HideIcon);
            _inMenuToggle.HoverHint = "Sabers in the hands in the menu";
            _inMenuToggle.SetContext(new BoolInputContext(PluginConfig.Instance.InMenuOV));

            // This is undone in OnDispose, which runs on destroy only if the panel was parsed, the
            // same condition under which this line ran.
            PluginState.PageIndex.AddStateListener(OnPageIndexChanged, this);
        }

        protected override void OnDispose()
        {
            PluginState.PageIndex.RemoveStateListener(OnPageIndexChanged);
        }

        private void OnPageIndexChanged(int value, ObservableValueState state)
        {
            // Any index other than 0, such as 1, hides the panel.
            gameObject.SetActive(value == 0);
        }

        [UIAction("SmoothingOnClick"), UsedImplicitly]
        private void SmoothingOnClick()
        {
            // The modal gets the global smoothing settings object itself as its context.
            SolvarenModalSystem.OpenModal<MotionSmoothingModal>(RootNode, MainPluginConfig.Global.Smoothing);
        }

        [UIAction("CreditsOnClick"), UsedImplicitly]
        private void CreditsOnClick()
        {
            SolvarenModalSystem.OpenModal<CreditsDialog>(RootNode, null);
        }
    }
}
