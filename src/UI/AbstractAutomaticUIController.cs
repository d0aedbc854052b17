/*
 * Base module controller that, on initialize, takes the shared tabs, settings and preview panels
 * from the editor screen singleton, publishes its tab names and subscribes to tab selection.
 * Subclasses add tabs by overriding InitializeTabs and react to them by overriding
 * OnSelectedTabChanged. The "Module" tab fills the settings panel with a default view built from
 * Config and empties the preview. The tab listener is removed again on dispose.
 */
using System.Collections.Generic;

namespace BelbeVo.UI {
    public abstract class AbstractAutomaticUIController<TC> : AbstractModuleUIController<TC> where TC : AbstractModuleConfig {
        protected readonly List<string> Tabs = new List<string>();
        
        private TabsPanel     _tabsPanel;
        private SettingsPanel _settingsPanel;
        private PreviewPanel  _previewPanel;
        
        /// <summary>
        /// Runs once from OnInitialize, before the names are sent to the tabs panel; an override
        /// that skips the base call loses the "Module" tab.
        /// </summary>
        protected virtual void InitializeTabs() {
            Tabs.Add("Module");
        }
        
        protected override void OnInitialize() {
            base.OnInitialize();
            
            _tabsPanel     = EditorScreenViewController.Instance.tabsPanel;
            _settingsPanel = EditorScreenViewController.Instance.settingsPanel;
            _previewPanel  = EditorScreenViewController.Instance.previewPanel;

            // Tabs must be filled before SetTabs copies them into an array, so names added later
            // never reach the panel.
            InitializeTabs();
            _tabsPanel.SetTabs(Tabs.ToArray());
            EditorState.SelectedTab.AddStateListener(OnSelectedTabChanged, this);
        }
        
        protected override void OnDispose() {
            base.OnDispose();
            EditorState.SelectedTab.RemoveStateListener(OnSelectedTabChanged);
        }
        
        /// <summary>
        /// PresentContent disposes whatever the preview showed before, so this replaces the content
        /// and hands back the new component for the caller to configure.
        /// </summary>
        protected T SetPreview<T>() where T : SolvarenUIComponentV2 {
            return _previewPanel.PresentContent<T>();
        }
        
        protected void ClearPreview() {
            _previewPanel.DisposeContent();
        }
        
        protected T SetSettings<T>() where T : SolvarenUIComponentV2 {
            return _settingsPanel.PresentContent<T>();
        }
        
        protected void ClearSettings() {
            _settingsPanel.DisposeContent();
        }

        protected virtual void OnSelectedTabChanged(string value, ObservableValueState state) {
            // The string must match the name added in InitializeTabs exactly; other tab names are
            // left for overrides.
            if (value == "Module") {
                HandleDefaultTab();
            }
        }

        protected virtual void HandleDefaultTab() {
            SetSettings<_4_Modules.ModuleDefaultTab>().Construct(Config);
            ClearPreview();
        }
    }
}
