/*
 * Row of visibility controls for a module group: HMD, desktop and mirror toggles, a
 * motion-smoothing toggle and a button for more visibility settings. SetContexts binds the row to
 * an external visibility-settings value and an optional smoothing flag, wrapping each in a new
 * input context. Data flows both ways. A new visibility value is copied into three local bool
 * contexts that drive the view toggles. Flipping one of those toggles changes the cached settings
 * and writes them back whole. The row then shows either the per-view toggles or a layer label,
 * depending on the visibility mode.
 */
using BeatSaberMarkupLanguage;
using BeatSaberMarkupLanguage.Attributes;
using UnityEngine;
using JetBrains.Annotations;
using BelbeVo.UI.Dialogs;
using TMPro;

namespace BelbeVo.UI
{
    public class ModuleGroupToggles : SolvarenUIComponentV2
    {
        [UIObject("LayerTextContainer")] [UsedImplicitly]
        private GameObject _layerTextContainer = null!;

        [UIComponent("LayerText")] [UsedImplicitly]
        private TextMeshProUGUI _layerText = null!;

        [UIValue("HMDButton")] [UsedImplicitly]
        private IconToggle _hmdButton = null!;

        [UIValue("DesktopButton")] [UsedImplicitly]
        private IconToggle _desktopButton = null!;

        [UIValue("MirrorButton")] [UsedImplicitly]
        private IconToggle _mirrorButton = null!;

        [UIValue("SmoothingButton")] [UsedImplicitly]
        private IconToggle _smoothingButton = null!;

        [UIValue("MoreButton")] [UsedImplicitly]
        private IconButton _moreButton = null!;

        /// <summary>
        /// Local contexts for the three view toggles; they are never replaced, so the bindings made
        /// in OnInitialize stay valid across SetContexts calls.
        /// </summary>
        private readonly BoolInputContext _hmdToggleContext = new();
        private readonly BoolInputContext _desktopToggleContext = new();
        private readonly BoolInputContext _mirrorToggleContext = new();

        /// <summary>
        /// Both wrappers are recreated by every SetContexts call and stay null until the first one.
        /// </summary>
        private VisibilitySettingsInputContext? _visibilitySettingsContext;
        private BoolInputContext? _ignoreSmoothingContext;

        /// <summary>
        /// Records whether OnVisibilitySettingsChanged is registered on the current visibility
        /// context, so it is added and removed only once.
        /// </summary>
        private bool _subscribed;
        /// <summary>
        /// Last settings received from the visibility context; each toggle handler changes one
        /// field of it and writes the whole value back.
        /// </summary>
        private VisibilitySettings _visibilitySettings;

        private void Awake()
        {
            _hmdButton = Instantiate<IconToggle>(transform);
            _desktopButton = Instantiate<IconToggle>(transform);
            _mirrorButton = Instantiate<IconToggle>(transform);
            _smoothingButton = Instantiate<IconToggle>(transform);
            _moreButton = Instantiate<IconButton>(transform);
            _moreButton.OnClick += MoreOnClick;
        }

        /// <summary>
        /// DefaultColor is red-tinted and SelectedColor green-tinted at half alpha.
        /// </summary>
        private static Vector2 IconSize => new Vector2(5f, 5f);
        private static Color DefaultColor => new Color(1f, 0.3f, 0.3f, 0.5f);
        private static Color SelectedColor => new Color(0.3f, 1f, 0.3f, 0.5f);

        protected override void OnInitialize()
        {
            _hmdButton.SetValues(BundleLoader.Textures.HmdIcon, SelectedColor, DefaultColor);
            _desktopButton.SetValues(BundleLoader.Textures.DesktopIcon, SelectedColor, DefaultColor);
            _mirrorButton.SetValues(BundleLoader.Textures.MirrorIcon, SelectedColor, DefaultColor);
            // The smoothing toggle gets the two colors in reverse order, so its coloring reads the
            // other way round from the three view toggles.
            _smoothingButton.SetValues(BundleLoader.Textures.SmoothIcon, DefaultColor, SelectedColor);
            _moreButton.SetIcon(BundleLoader.Textures.EyePlusIcon);

            _hmdButton.Size = IconSize;
            _desktopButton.Size = IconSize;
            _mirrorButton.Size = IconSize;
            _smoothingButton.Size = IconSize;
            _moreButton.SetSize(IconSize);

            _hmdButton.HoverHint = "HMD Visibility";
            _desktopButton.HoverHint = "Desktop Visibility";
            _mirrorButton.HoverHint = "Mirror Visibility";
            _smoothingButton.HoverHint = "Motion Smoothing";
            _moreButton.HoverHint = "More visibility settings";

            // Only the three view toggles are bound here; the smoothing toggle is bound in
            // Subscribe once a smoothing context exists.
            _hmdButton.SetContext(_hmdToggleContext);
            _desktopButton.SetContext(_desktopToggleContext);
            _mirrorButton.SetContext(_mirrorToggleContext);

            _hmdToggleContext.AddStateListener(OnHmdToggleChanged, this);
            _desktopToggleContext.AddStateListener(OnDesktopToggleChanged, this);
            _mirrorToggleContext.AddStateListener(OnMirrorToggleChanged, this);

            // If SetContexts already ran, this only rebinds the smoothing toggle, and the
            // _subscribed flag keeps the visibility listener from being added twice.
            Subscribe();
        }

        protected override void OnDispose()
        {
            Unsubscribe();
        }

        public void SetContexts(IObservableValue<VisibilitySettings>? visibilitySettingsOV,
            IObservableValue<bool>? ignoreSmoothingOV)
        {
            // Detaches from the old visibility context before it is replaced, so that context no
            // longer drives these toggles.
            Unsubscribe();

            // A new wrapper is created on every call, even when the value passed in is null.
            _visibilitySettingsContext = new VisibilitySettingsInputContext(visibilitySettingsOV)
            {
                Header = "Preset Visibility Settings"
            };

            // Without a smoothing value, both the smoothing toggle and the more-settings button
            // are hidden.
            if (ignoreSmoothingOV != null)
            {
                _ignoreSmoothingContext = new BoolInputContext(ignoreSmoothingOV)
                {
                    Header = "Motion Smoothing"
                };

                _moreButton.gameObject.SetActive(true);
                _smoothingButton.gameObject.SetActive(true);
            }
            else
            {
                _ignoreSmoothingContext = null;

                _moreButton.gameObject.SetActive(false);
                _smoothingButton.gameObject.SetActive(false);
            }

            Subscribe();
        }

        private void Subscribe()
        {
            // Runs on every call, even when already subscribed, so the smoothing toggle always
            // follows the newest context.
            if (_ignoreSmoothingContext != null)
            {
                _smoothingButton.SetContext(_ignoreSmoothingContext);
            }

            // Nothing to add when already subscribed or before any visibility context exists.
            if (_subscribed || _visibilitySettingsContext == null)
                return;

            _visibilitySettingsContext.AddStateListener(OnVisibilitySettingsChanged, this);
            _subscribed = true;
        }

        private void Unsubscribe()
        {
            if (!_subscribed)
                return;

            // _subscribed is only set after a context was attached, so the context is non-null
            // here.
            _visibilitySettingsContext!.RemoveStateListener(OnVisibilitySettingsChanged);
            _subscribed = false;
        }

        private void OnVisibilitySettingsChanged(VisibilitySettings value, ObservableValueState state)
        {
            // Cached before the toggles change, so later toggle handlers edit the latest settings.
            _visibilitySettings = value;

            _hmdToggleContext.SetValue(value.hmd, this);
            _desktopToggleContext.SetValue(value.desktop, this);
            _mirrorToggleContext.SetValue(value.reflections, this);

            UpdateVisuals();
        }

        private void OnHmdToggleChanged(bool value, ObservableValueState state)
        {
            // Only this flag changes; every other field is written back as last received.
            _visibilitySettings.hmd = value;
            _visibilitySettingsContext!.SetValue(_visibilitySettings, this);
        }

        private void OnDesktopToggleChanged(bool value, ObservableValueState state)
        {
            _visibilitySettings.desktop = value;
            _visibilitySettingsContext!.SetValue(_visibilitySettings, this);
        }

        private void OnMirrorToggleChanged(bool value, ObservableValueState state)
        {
            _visibilitySettings.reflections = value;
            _visibilitySettingsContext!.SetValue(_visibilitySettings, this);
        }

        [UIAction("MoreOnClick")] [UsedImplicitly]
        private void MoreOnClick()
        {
            if (_visibilitySettingsContext == null)
                return;

            // The picker gets the same wrapper this row listens to.
            SolvarenModalSystem.OpenModal<VisibilitySettingsPicker>(RootNode, _visibilitySettingsContext);
        }

        
        private void UpdateVisuals()
        {
            bool isActive;

            // Advanced mode shows the layer number in place of the three toggles, for example
            // "Layer 7" when layerOverride casts to 7; Simple and any other mode show the toggles.
            switch (_visibilitySettings.mode)
            {
                case VisibilityMode.Advanced:
                    _layerText.text = $"Layer {(int)_visibilitySettings.layerOverride}";
                    _layerTextContainer.SetActive(true);

                    _hmdButton.gameObject.SetActive(false);
                    _desktopButton.gameObject.SetActive(false);
                    _mirrorButton.gameObject.SetActive(false);

                    isActive = true;
                    break;

                case VisibilityMode.Simple:
                default:
                    _layerTextContainer.SetActive(false);

                    _hmdButton.gameObject.SetActive(true);
                    _desktopButton.gameObject.SetActive(true);
                    _mirrorButton.gameObject.SetActive(true);

                    // In simple mode the more button is highlighted when the settings are off in
                    // game or off in menus; with both inGame and inMenu true it is dimmed.
                    // Advanced mode always highlights it.
                    isActive = !_visibilitySettings.inGame || !_visibilitySettings.inMenu;
                    break;
            }
        
            // White at half alpha when highlighted, grey at half alpha when dimmed.
            _moreButton.SetColor(isActive ? new Color(1f, 1f, 1f, 0.5f) : new Color(0.6f, 0.6f, 0.6f, 0.5f));
        }
    }
}
