/*
 * Modal that edits a VisibilitySettings value held in a local copy. Each button flips one part of
 * the copy, the layer slider sets its layer override, and every edit is sent back as a preview and
 * redrawn on the buttons. Values arriving from the context replace the copy and move the slider.
 * The slider is created in Awake, bound to its own number context in OnInitialize, and its
 * listener is removed in OnDispose.
 */
using BeatSaberMarkupLanguage.Attributes;
using CameraUtils.Core;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Edits every part of a VisibilitySettings value: the mode, the HMD, desktop and reflection
    /// flags used in Simple mode, the layer used in Advanced mode, and the in-game and in-menu flags.
    /// Each button flips its part.
    /// </summary>
    public class VisibilitySettingsPicker : AbstractInputModal<VisibilitySettings, VisibilitySettingsInputContext>
    {
        [UIComponent("HeaderText"), UsedImplicitly]
        private TextMeshProUGUI _headerText = null!;

        [UIComponent("ModeButton"), UsedImplicitly]
        private TextMeshProUGUI _modeButtonText = null!;

        [UIComponent("HmdButton"), UsedImplicitly]
        private TextMeshProUGUI _hmdButtonText = null!;

        [UIComponent("DesktopButton"), UsedImplicitly]
        private TextMeshProUGUI _desktopButtonText = null!;

        [UIComponent("ReflectionsButton"), UsedImplicitly]
        private TextMeshProUGUI _reflectionsButtonText = null!;

        [UIComponent("InGameButton"), UsedImplicitly]
        private TextMeshProUGUI _inGameButtonText = null!;

        [UIComponent("InMenuButton"), UsedImplicitly]
        private TextMeshProUGUI _inMenuButtonText = null!;

        [UIValue("LayerSlider"), UsedImplicitly]
        private SliderField _layerSlider = null!;

        /// <summary>
        /// Zero decimals and the 0 to 31 range match Unity's layer indices, so the slider offers
        /// only whole layer numbers.
        /// </summary>
        private readonly NumberInputContext _layerContext = new NumberInputContext
        {
            Header = "Layer Override", Label = "Layer", DecimalsCount = 0, MinValue = 0, MaxValue = 31
        };

        /// <summary>
        /// Working copy that button and slider edits change before each preview.
        /// </summary>
        private VisibilitySettings _settings;

        protected override void Awake()
        {
            base.Awake();

            // Created in Awake, so it exists before OnInitialize binds it to the layer context.
            _layerSlider = Instantiate<SliderField>(transform, true);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _layerSlider.SetContext(_layerContext);
            _layerContext.AddStateListener(OnLayerChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            _layerContext.RemoveStateListener(OnLayerChanged);
        }

        protected override void OnContextChanged()
        {
            _headerText.text = Context.Header;
        }

        protected override void OnValueChanged(VisibilitySettings value, ObservableValueState state)
        {
            _settings = value;
            // The layer enum is cast to its number for the slider, written with this as source,
            // the owner its listener was added under.
            _layerContext.SetValue((int)value.layerOverride, this);
            UpdateTexts();
        }

        private void OnLayerChanged(float value, ObservableValueState state)
        {
            // The slider value is rounded to the nearest whole layer, for example 7.6 becomes
            // layer 8, then cast to the enum.
            _settings.layerOverride = (VisibilityLayer)Mathf.RoundToInt(value);
            PreviewSettings();
        }

        [UIAction("ModeOnClick"), UsedImplicitly]
        private void ModeOnClick()
        {
            // Only Simple turns into Advanced; any other mode turns into Simple.
            _settings.mode = _settings.mode == VisibilityMode.Simple ? VisibilityMode.Advanced : VisibilityMode.Simple;
            PreviewSettings();
        }

        [UIAction("HmdOnClick"), UsedImplicitly]
        private void HmdOnClick()
        {
            _settings.hmd = !_settings.hmd;
            PreviewSettings();
        }

        [UIAction("DesktopOnClick"), UsedImplicitly]
        private void DesktopOnClick()
        {
            _settings.desktop = !_settings.desktop;
            PreviewSettings();
        }

        [UIAction("ReflectionsOnClick"), UsedImplicitly]
        private void ReflectionsOnClick()
        {
            _settings.reflections = !_settings.reflections;
            PreviewSettings();
        }

        [UIAction("InGameOnClick"), UsedImplicitly]
        private void InGameOnClick()
        {
            _settings.inGame = !_settings.inGame;
            PreviewSettings();
        }

        [UIAction("InMenuOnClick"), UsedImplicitly]
        private void InMenuOnClick()
        {
            _settings.inMenu = !_settings.inMenu;
            PreviewSettings();
        }

        private void PreviewSettings()
        {
            // Every edit from this modal goes out as a preview, and the texts are then redrawn
            // from the copy.
            PreviewValue(_settings);
            UpdateTexts();
        }

        private void UpdateTexts()
        {
            _modeButtonText.text = $"Mode: {_settings.mode}";
            _hmdButtonText.text = FormatFlag("HMD", _settings.hmd);
            _desktopButtonText.text = FormatFlag("Desktop", _settings.desktop);
            // The reflections flag is shown under the name Mirror.
            _reflectionsButtonText.text = FormatFlag("Mirror", _settings.reflections);
            _inGameButtonText.text = FormatFlag("In Game", _settings.inGame);
            _inMenuButtonText.text = FormatFlag("In Menu", _settings.inMenu);
        }

        /// <summary>
        /// For example, ("HMD", true) gives "HMD: On" and ("HMD", false) gives "HMD: Off".
        /// </summary>
        private static string FormatFlag(string name, bool value) => $"{name}: {(value ? "On" : "Off")}";
    }
}
