/*
 * The error page, shown only while PluginState.PageIndex is -1, the page that ModPanelUI switches
 * to when the plugin reports it is unhealthy. On initialize it sets the error text and starts
 * following the page index; a button opens an external help link in the system browser.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.ViewControllers;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    public class OopsPanel : SolvarenUIComponentV2
    {
        [UIComponent("TextComponent")]
        [UsedImplicitly]
        private TextMeshProUGUI _textComponent;

        protected override void OnInitialize()
        {
            _textComponent.text = "<color=#FF8888>Mod is ded x_x\r\n\r\n<size=80%>Something went horribly wrong!";
            PluginState.PageIndex.AddStateListener(OnPageIndexChanged, this);
        }

        protected override void OnDispose()
        {
            PluginState.PageIndex.RemoveStateListener(OnPageIndexChanged);
        }

        private void OnPageIndexChanged(int value, ObservableValueState state)
        {
            // Any page other than -1 hides this panel, so it never shows beside the settings or
            // sabers pages.
            gameObject.SetActive(value == -1);
        }

        [UIAction("DiscordOnClick")]
        [UsedImplicitly]
        private void DiscordOnClick()
        {
            Application.OpenURL("https://community.example/invite");
        }
    }
}
