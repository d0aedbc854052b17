/*
 * Hosts the mod's settings tab and switches between a settings page, a sabers page and an error
 * page based on PluginState.PageIndex. Awake creates the three child panels that the layout binds
 * through its UIValue hosts, and listens for health changes. After parsing, pagination styles the
 * page buttons and shows or hides the root. An AutoSaver on the root saves both config stores
 * whenever the root becomes disabled.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.GameplaySetup;
using BeatSaberMarkupLanguage.Util;
using HarmonyLib;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using Zenject;

namespace BelbeVo.UI
{
    internal class ModPanelUI : PepegaSingletonFix<ModPanelUI>
    {
        /// <summary>
        /// Attached to the root object, so disabling the root, including when UpdatePagination
        /// hides it for the error page, writes out both configs.
        /// </summary>
        internal class AutoSaver : MonoBehaviour
        {
            private void OnDisable()
            {
                MainPluginConfig.SaveConfig();
                PluginConfig.Save();
            }
        }

        [UIObject("Root")]
        [UsedImplicitly]
        private GameObject _root;

        [UIComponent("SettingsButton")]
        [UsedImplicitly]
        private TextMeshProUGUI _settingsButtonText;

        [UIComponent("SabersButton")]
        [UsedImplicitly]
        private TextMeshProUGUI _sabersButtonText;

        [UIValue("OopsPanelHost")]
        [UsedImplicitly]
        private OopsPanel _oopsPanel;

        [UIValue("GlobalPanelHost")]
        [UsedImplicitly]
        private GlobalSettingsPanel _globalSettingsPanel;

        [UIValue("SabersPanelHost")]
        [UsedImplicitly]
        private SabersSettingsPanel _sabersSettingsPanel;

        private bool _parsed;

        private void Awake()
        {
            // These are created before parsing so the layout can bind them through the UIValue
            // host fields.
            _oopsPanel = SolvarenUIComponentV2.Instantiate<OopsPanel>(transform, true);
            _globalSettingsPanel = SolvarenUIComponentV2.Instantiate<GlobalSettingsPanel>(transform, true);
            _sabersSettingsPanel = SolvarenUIComponentV2.Instantiate<SabersSettingsPanel>(transform, true);

            PluginState.IsHealthy.AddStateListener(OnIsHealthyChanged, this);
        }

        [UIAction("#post-parse")]
        [UsedImplicitly]
        private void PostParse()
        {
            _parsed = true;

            // Post-parse can run more than once; the check keeps the root to a single AutoSaver.
            if (_root.GetComponent<AutoSaver>() == null)
            {
                _root.AddComponent<AutoSaver>();
            }

            // Page changes made before parsing were skipped by UpdatePagination, so the current
            // page is applied here.
            UpdatePagination();
        }

        [UIAction("TestOnClick")]
        [UsedImplicitly]
        private void TestOnClick()
        {
            SolvarenModalSystem.OpenModal<TestPanel>(_root.transform, null);
        }

        [UIAction("ReloadOnClick")]
        [UsedImplicitly]
        private void ReloadOnClick()
        {
            MainPluginConfig.MassReload();
        }

        [UIAction("EditorOnClick")]
        [UsedImplicitly]
        private void EditorOnClick()
        {
            PresetEditor.ReopenEditor();
        }

        [UIAction("SettingsOnClick")]
        [UsedImplicitly]
        private void SettingsOnClick()
        {
            // Page 0 is settings, 1 is sabers, and -1 is the error page set by OnIsHealthyChanged.
            PluginState.PageIndex.SetValue(0, this);
            UpdatePagination();
        }

        [UIAction("SabersOnClick")]
        [UsedImplicitly]
        private void SabersOnClick()
        {
            PluginState.PageIndex.SetValue(1, this);
            UpdatePagination();
        }

        /// <summary>
        /// When PluginState.IsHealthy turns false the view switches to the error page, and it stays
        /// there even after the value returns to true.
        /// </summary>
        private void OnIsHealthyChanged(bool value, ObservableValueState state)
        {
            if (value)
            {
                return;
            }

            // Setting -1 hides the root in UpdatePagination, and only a page button click moves
            // the index away from it.
            PluginState.PageIndex.SetValue(-1, this);
            UpdatePagination();
        }

        private void UpdatePagination()
        {
            // The serialized fields stay unset until the layout is parsed, so nothing can be
            // styled before then.
            if (!_parsed)
            {
                return;
            }

            // Any negative index hides the whole root; for example, -1 clears both button
            // highlights and disables the root, which also fires the AutoSaver.
            _root.SetActive(PluginState.PageIndex.Value >= 0);
            UpdateButtonText(_settingsButtonText, PluginState.PageIndex.Value == 0);
            UpdateButtonText(_sabersButtonText, PluginState.PageIndex.Value == 1);
        }

        private static void UpdateButtonText(TextMeshProUGUI tmp, bool selected)
        {
            // The selected page button is drawn cyan at size 4; the other one is white at size
            // 3.6.
            tmp.faceColor = selected ? Color.cyan : Color.white;
            tmp.fontSize = selected ? 4f : 3.6f;
        }
    }
}
