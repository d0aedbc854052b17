/*
 * Edits colour transform settings in a modal. _settings holds the settings being edited. A new
 * value from the context overwrites it and is spread across five number contexts shown as sliders.
 * Each slider has its own handler, which changes one member of _settings and previews the whole.
 * The type has no slider; TypeOnClick steps it through ColorTransformType and previews it. Sliders
 * are made in Awake, bound and listened to in OnInitialize, and unhooked in OnDispose.
 */
using System;
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;

namespace BelbeVo.UI
{
    /// <summary>
    /// Edits a colour transform: its type, cycled by the type button, and its hue, saturation,
    /// value, hue shift per second and fake glow on sliders.
    /// </summary>
    public class ColorTransformPicker : AbstractInputModal<ColorControllerSettings, ColorTransformInputContext>
    {
        [UIComponent("HeaderText"), UsedImplicitly]
        private TextMeshProUGUI _headerText = null!;

        [UIComponent("TypeButton"), UsedImplicitly]
        private TextMeshProUGUI _typeButtonText = null!;

        [UIValue("HueSlider"), UsedImplicitly]
        private SliderField _hueSlider = null!;

        [UIValue("SaturationSlider"), UsedImplicitly]
        private SliderField _saturationSlider = null!;

        [UIValue("ValueSlider"), UsedImplicitly]
        private SliderField _valueSlider = null!;

        [UIValue("HueShiftSlider"), UsedImplicitly]
        private SliderField _hueShiftSlider = null!;

        [UIValue("GlowSlider"), UsedImplicitly]
        private SliderField _glowSlider = null!;

        private readonly NumberInputContext _hueContext = new NumberInputContext
        {
            Header = "Hue", Label = "Hue", MinValue = 0, MaxValue = 1
        };

        private readonly NumberInputContext _saturationContext = new NumberInputContext
        {
            Header = "Saturation", Label = "Saturation", MinValue = 0, MaxValue = 1
        };

        private readonly NumberInputContext _valueContext = new NumberInputContext
        {
            Header = "Value", Label = "Value", MinValue = 0, MaxValue = 1
        };

        /// <summary>
        /// The range -1 to 1 lets the hue shift run in either direction; the postfix uses a
        /// TextMeshPro size tag to shrink the unit.
        /// </summary>
        private readonly NumberInputContext _hueShiftContext = new NumberInputContext
        {
            Header = "Hue Shift Per Second", Label = "Hue Shift", Postfix = "<size=70%> /s", MinValue = -1, MaxValue = 1
        };

        /// <summary>
        /// Glow is the only slider allowed above 1, up to 2.
        /// </summary>
        private readonly NumberInputContext _glowContext = new NumberInputContext
        {
            Header = "Fake Glow Multiplier", Label = "Fake Glow", MinValue = 0, MaxValue = 2
        };

        /// <summary>
        /// Working settings that every handler changes and previews; they are set from each new
        /// context value in OnValueChanged.
        /// </summary>
        private ColorControllerSettings _settings;

        protected override void Awake()
        {
            base.Awake();

            // Created here so the UIValue fields already hold sliders when OnInitialize binds
            // them.
            _hueSlider = Instantiate<SliderField>(transform, true);
            _saturationSlider = Instantiate<SliderField>(transform, true);
            _valueSlider = Instantiate<SliderField>(transform, true);
            _hueShiftSlider = Instantiate<SliderField>(transform, true);
            _glowSlider = Instantiate<SliderField>(transform, true);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _hueSlider.SetContext(_hueContext);
            _saturationSlider.SetContext(_saturationContext);
            _valueSlider.SetContext(_valueContext);
            _hueShiftSlider.SetContext(_hueShiftContext);
            _glowSlider.SetContext(_glowContext);

            // Each context gets its own handler because each writes a different member of
            // _settings.
            _hueContext.AddStateListener(OnHueChanged, this);
            _saturationContext.AddStateListener(OnSaturationChanged, this);
            _valueContext.AddStateListener(OnValueSliderChanged, this);
            _hueShiftContext.AddStateListener(OnHueShiftChanged, this);
            _glowContext.AddStateListener(OnGlowChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            _hueContext.RemoveStateListener(OnHueChanged);
            _saturationContext.RemoveStateListener(OnSaturationChanged);
            _valueContext.RemoveStateListener(OnValueSliderChanged);
            _hueShiftContext.RemoveStateListener(OnHueShiftChanged);
            _glowContext.RemoveStateListener(OnGlowChanged);
        }

        protected override void OnContextChanged()
        {
            _headerText.text = Context.Header;
        }

        protected override void OnValueChanged(ColorControllerSettings value, ObservableValueState state)
        {
            _settings = value;
            // Sliders are set with the picker as source; the type is not a slider, so its button
            // text is refreshed separately below.
            _hueContext.SetValue(value.hue, this);
            _saturationContext.SetValue(value.saturation, this);
            _valueContext.SetValue(value.value, this);
            _hueShiftContext.SetValue(value.hueShiftPerSecond, this);
            _glowContext.SetValue(value.fakeGlowMultiplier, this);
            UpdateTypeText();
        }

        private void OnHueChanged(float value, ObservableValueState state)
        {
            // Only one member changes and the whole settings are previewed, so the other members
            // keep their last values.
            _settings.hue = value;
            PreviewValue(_settings);
        }

        private void OnSaturationChanged(float value, ObservableValueState state)
        {
            _settings.saturation = value;
            PreviewValue(_settings);
        }

        /// <summary>
        /// Named apart from the OnValueChanged override, which receives the whole settings rather
        /// than the value slider's number.
        /// </summary>
        private void OnValueSliderChanged(float value, ObservableValueState state)
        {
            _settings.value = value;
            PreviewValue(_settings);
        }

        private void OnHueShiftChanged(float value, ObservableValueState state)
        {
            _settings.hueShiftPerSecond = value;
            PreviewValue(_settings);
        }

        private void OnGlowChanged(float value, ObservableValueState state)
        {
            _settings.fakeGlowMultiplier = value;
            PreviewValue(_settings);
        }

        [UIAction("TypeOnClick"), UsedImplicitly]
        private void TypeOnClick()
        {
            // Cycles through the enum and wraps: with three values, type 2 becomes (2 + 1) % 3 =
            // 0. The wrap assumes the values run from 0 to count − 1.
            int count = Enum.GetValues(typeof(ColorTransformType)).Length;
            _settings.type = (ColorTransformType)(((int)_settings.type + 1) % count);
            PreviewValue(_settings);
            // The type has no context of its own, so its text is refreshed here by hand.
            UpdateTypeText();
        }

        private void UpdateTypeText()
        {
            _typeButtonText.text = $"Type: {_settings.type}";
        }
    }
}
