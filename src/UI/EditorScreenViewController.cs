/*
 * View controller of the preset editor screen. Awake creates every sub-panel and the copy and
 * paste buttons before the markup binds them, then stores itself in the static Instance. After
 * parsing, it styles the two buttons and subscribes to the clipboard and to the selected module
 * config. Each selection change tears down the previous module's UI controller together with the
 * tabs, settings and preview content. It then builds a new controller for the selected module when
 * one is registered under its id.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    [ViewDefinition("BelbeVo._9_Resources.BSML.PresetEditor.EditorScreen.EditorScreenViewController.bsml")]
    public class EditorScreenViewController : BSMLAutomaticViewController
    {
        /// <summary>
        /// Assigned at the end of Awake, so it refers to the most recently awakened instance.
        /// </summary>
        public static EditorScreenViewController Instance { get; private set; } = null!;
        
        [UIComponent("Background")] [UsedImplicitly]
        private ImageView _background = null!;

        [UIValue("CopyButton")] [UsedImplicitly]
        private IconButton _copyButton = null!;

        [UIValue("PasteButton")] [UsedImplicitly]
        private IconButton _pasteButton = null!;

        [UIValue("ModulesPanel")] [UsedImplicitly]
        private ModulesPanel _modulesPanel = null!;

        [UIValue("SettingsPanel")] [UsedImplicitly]
        public SettingsPanel settingsPanel = null!;

        [UIValue("TabsPanel")] [UsedImplicitly]
        public TabsPanel tabsPanel = null!;

        [UIValue("PreviewPanel")] [UsedImplicitly]
        public PreviewPanel previewPanel = null!;

        [UIValue("BottomLeftPanel")] [UsedImplicitly]
        private BottomLeftPanel _bottomLeftPanel = null!;

        [UIValue("BottomMiddlePanel")] [UsedImplicitly]
        private BottomMiddlePanel _bottomMiddlePanel = null!;

        [UIValue("Signature")] [UsedImplicitly]
        private Signature _signature = null!;

        private void Awake()
        {
            _copyButton = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            _pasteButton = SolvarenUIComponentV2.Instantiate<IconButton>(transform);

            _modulesPanel = SolvarenUIComponentV2.Instantiate<ModulesPanel>(transform);

            settingsPanel = SolvarenUIComponentV2.Instantiate<SettingsPanel>(transform);

            tabsPanel = SolvarenUIComponentV2.Instantiate<TabsPanel>(transform);

            previewPanel = SolvarenUIComponentV2.Instantiate<PreviewPanel>(transform);

            _bottomLeftPanel = SolvarenUIComponentV2.Instantiate<BottomLeftPanel>(transform);

            _bottomMiddlePanel = SolvarenUIComponentV2.Instantiate<BottomMiddlePanel>(transform);

            _signature = SolvarenUIComponentV2.Instantiate<Signature>(transform);

            Instance = this;
        }

        /// <summary>
        /// Holds the object that carries the active module's UI controller; _isPresented records
        /// whether such an object exists and gates DisposeUIController.
        /// </summary>
        GameObject? _uiControllerGameObject;
        private bool _isPresented;

        [UIAction("#post-parse")] [UsedImplicitly]
        private void PostParse()
        {
            // A clear color with raycasting on keeps the background invisible while it still
            // catches pointer hits over its whole area.
            _background.raycastTarget = true;
            _background.color = Color.clear;

            _copyButton.HoverHint = "Copy Selected Module";
            _copyButton.SetIcon(BundleLoader.Textures.CopyIcon);
            _copyButton.SetColors(
                new Color(0.8f, 0.8f, 0.8f, 0.5f),
                new Color(1f, 1f, 1f, 0.6f),
                Color.clear);

            _pasteButton.HoverHint = "Paste Module";
            _pasteButton.SetIcon(BundleLoader.Textures.PasteIcon);
            _pasteButton.SetColors(
                new Color(0.8f, 0.8f, 0.8f, 0.5f),
                new Color(1f, 1f, 1f, 0.6f),
                Color.clear);

            _copyButton.OnClick += CopyOnClick;
            _pasteButton.OnClick += PasteOnClick;

            Clipboard.AddStateListener(OnClipboardStateChanged);
            EditorState.SelectedConfig.AddStateListener(OnSelectedConfigChanged, this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _copyButton.OnClick -= CopyOnClick;
            _pasteButton.OnClick -= PasteOnClick;

            Clipboard.RemoveStateListener(OnClipboardStateChanged);
            EditorState.SelectedConfig.RemoveStateListener(OnSelectedConfigChanged);
        }

        private void OnSelectedConfigChanged(IModuleConfig? moduleConfig, ObservableValueState state)
        {
            // Copy is enabled only while a config is selected, which is what lets CopyOnClick use
            // the null-forgiving access.
            _copyButton.SetInteractable(moduleConfig != null);

            PresentUIController(moduleConfig);
        }

        private void CopyOnClick()
        {
            // Relies on the copy button being disabled while nothing is selected.
            Clipboard.TryWriteModuleConfig(EditorState.SelectedConfig.Value!);
        }

        private void PasteOnClick()
        {
            // Nothing is added when the clipboard holds no readable module config.
            if (!Clipboard.TryReadModuleConfig(out var moduleConfig))
                return;

            PresetEditor.AddModuleConfig(moduleConfig);
        }

        private void OnClipboardStateChanged()
        {
            _pasteButton.SetInteractable(Clipboard.HasStoredConfig);

            // With a stored config the hint names it, for example "Paste Module (Trail)" for a
            // config named Trail.
            _pasteButton.HoverHint = Clipboard.HasStoredConfig
                ? "Paste Module (" + Clipboard.StoredConfigName + ")"
                : "Paste Module";
        }

        private void PresentUIController(IModuleConfig? moduleConfig)
        {
            // Disposal runs first, so even a null or unknown selection leaves no earlier
            // controller or panel content behind.
            DisposeUIController();

            // Returns without a controller when nothing is selected or no module is registered for
            // the config's module id.
            if (moduleConfig == null || !ModulesManager.TryGetModuleById(moduleConfig.ModuleId, out var module))
                return;

            // Named after the module id and parented without keeping its world position, so it
            // sits under this view's transform.
            _uiControllerGameObject = new GameObject(module.ModuleId);
            // Set before the controller component is added, so a later dispose still destroys this
            // object even if controller setup throws.
            _isPresented = true;
            _uiControllerGameObject.transform.SetParent(transform, false);
            var controller = module.AddUIControllerComponent(_uiControllerGameObject);

            controller.InitializeInternal(moduleConfig);
        }

        private void DisposeUIController()
        {
            if (!_isPresented) return;
            // The tabs, settings and preview panels are cleared along with the controller's
            // object, so the next module starts from empty panels.
            Destroy(_uiControllerGameObject);
            tabsPanel.ClearTabs();
            settingsPanel.DisposeContent();
            previewPanel.DisposeContent();

            _isPresented = false;
        }
    }
}
