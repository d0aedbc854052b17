/*
 * Edits a colour through four number contexts, each bounded 0 to 1 and shown as a slider. A new
 * value is split by RGBToHSV into hue, saturation, brightness and alpha and pushed into the
 * contexts. Any slider change calls one handler, which rebuilds the colour from all four and
 * previews it. Sliders are created in Awake, bound and listened to in OnInitialize, and unhooked
 * in OnDispose; OnInitialize needs the sliders that Awake creates.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Edits a colour by its hue, saturation, value and alpha on sliders.
    /// </summary>
    public class ColorPicker : AbstractInputModal<Color, ColorInputContext>
    {
        [UIComponent("HeaderText"), UsedImplicitly]
        private TextMeshProUGUI _headerText = null!;

        [UIValue("HueSlider"), UsedImplicitly]
        private SliderField _hueSlider = null!;

        [UIValue("SaturationSlider"), UsedImplicitly]
        private SliderField _saturationSlider = null!;

        [UIValue("ValueSlider"), UsedImplicitly]
        private SliderField _valueSlider = null!;

        [UIValue("AlphaSlider"), UsedImplicitly]
        private SliderField _alphaSlider = null!;

        /// <summary>
        /// All four bounds match the 0 to 1 range that Unity's HSV conversions use.
        /// </summary>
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

        private readonly NumberInputContext _alphaContext = new NumberInputContext
        {
            Header = "Alpha", Label = "Alpha", MinValue = 0, MaxValue = 1
        };

        protected override void Awake()
        {
            base.Awake();

            // The UIValue fields get their sliders here, before OnInitialize binds contexts to
            // them.
            _hueSlider = Instantiate<SliderField>(transform, true);
            _saturationSlider = Instantiate<SliderField>(transform, true);
            _valueSlider = Instantiate<SliderField>(transform, true);
            _alphaSlider = Instantiate<SliderField>(transform, true);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _hueSlider.SetContext(_hueContext);
            _saturationSlider.SetContext(_saturationContext);
            _valueSlider.SetContext(_valueContext);
            _alphaSlider.SetContext(_alphaContext);

            // One handler serves all four contexts, because rebuilding the colour needs every
            // component.
            _hueContext.AddStateListener(OnComponentChanged, this);
            _saturationContext.AddStateListener(OnComponentChanged, this);
            _valueContext.AddStateListener(OnComponentChanged, this);
            _alphaContext.AddStateListener(OnComponentChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            _hueContext.RemoveStateListener(OnComponentChanged);
            _saturationContext.RemoveStateListener(OnComponentChanged);
            _valueContext.RemoveStateListener(OnComponentChanged);
            _alphaContext.RemoveStateListener(OnComponentChanged);
        }

        protected override void OnContextChanged()
        {
            _headerText.text = Context.Header;
        }

        protected override void OnValueChanged(Color value, ObservableValueState state)
        {
            // Black (0, 0, 0) yields hue 0 and saturation 0, so the hue and saturation sliders
            // reset whenever a value with zero brightness arrives.
            Color.RGBToHSV(value, out float hue, out float saturation, out float brightness);
            _hueContext.SetValue(hue, this);
            _saturationContext.SetValue(saturation, this);
            _valueContext.SetValue(brightness, this);
            _alphaContext.SetValue(value.a, this);
        }

        private void OnComponentChanged(float value, ObservableValueState state)
        {
            // HSVToRGB returns an opaque colour, so alpha is copied in from its own slider; hue 0,
            // saturation 1, value 1 gives pure red.
            Color color = Color.HSVToRGB(_hueContext.Value, _saturationContext.Value, _valueContext.Value);
            color.a = _alphaContext.Value;
            // The rebuilt colour goes out through PreviewValue, the same route the other pickers
            // use for every edit.
            PreviewValue(color);
        }
    }
}
