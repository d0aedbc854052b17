/*
 * Edits a DriverSettings value through six sub-fields, each driven by its own private input
 * context. Incoming values arrive through OnValueChanged, or are replayed by OnResume. They are
 * stored in _settings and split into the sub-contexts. Each sub-context listener writes its part
 * back into _settings and previews the whole settings. Awake creates the fields, OnInitialize
 * binds each field to its context and attaches the listeners, and OnDispose detaches them. The
 * Default button previews DriverSettings.None while overriding the original value.
 */
using System;
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using BelbeVo.Rendering;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI {
    public class DriverSettingsPicker : AbstractInputModal<DriverSettings, DriverSettingsInputContext> {

        [UIComponent("HeaderText")]
        [UsedImplicitly]
        private TextMeshProUGUI _headerText = default!;

        /// <summary>
        /// Built from the enum type, so Values lists every DriverValueType. Because the value it
        /// holds is a DriverValueType, EnumField opens DriverPicker for it rather than cycling or
        /// listing.
        /// </summary>
        private readonly EnumInputContext _valueTypeContext = new(typeof(DriverValueType)) {
            Header = "Driver Type",
            Label = "Driver Type",
        };

        [UIValue("ValueTypeField")]
        [UsedImplicitly]
        private EnumField _valueTypeField = default!;

        /// <summary>
        /// X carries increaseResistance and Y carries decreaseResistance, the mapping that
        /// OnValueChanged and OnResistanceRangeChanged both rely on. A MinValue of zero is handed
        /// to the context for both components.
        /// </summary>
        private readonly Vector2InputContext _resistanceRangeContext = new() {
            Header = "Driver Resistance Range",
            Label = "Driver Resistance",
            XLabel = "Inc",
            YLabel = "Dec",
            MinValue = Vector2.zero,
        };

        [UIValue("ResistanceRangeField")]
        [UsedImplicitly]
        private Vector2Field _resistanceRangeField = default!;

        /// <summary>
        /// Its BlendingMode is not set here but is copied from the outer context in
        /// OnContextChanged.
        /// </summary>
        private readonly GradientInputContext _colorGradientContext = new() {
            Header = "Color Over Driver",
            Label = "Color Over Driver",
        };

        [UIValue("ColorGradientField")]
        [UsedImplicitly]
        private GradientField _colorGradientField = default!;

        private readonly CurveInputContext _opacityCurveContext = new() {
            Header = "Opacity Over Driver",
            Label = "Opacity Over Driver",
        };

        [UIValue("OpacityCurveField")]
        [UsedImplicitly]
        private CurveField _opacityCurveField = default!;

        private readonly CurveInputContext _scaleCurveContext = new() {
            Header = "Scale Over Driver",
            Label = "Scale Over Driver",
        };

        [UIValue("ScaleCurveField")]
        [UsedImplicitly]
        private CurveField _scaleCurveField = default!;

        /// <summary>
        /// X is mappings.valueFrom and Y is mappings.valueTo; unlike the resistance context, no
        /// MinValue is given.
        /// </summary>
        private readonly Vector2InputContext _valueRangeContext = new() {
            Header = "Driver Range",
            Label = "Driver Range",
            XLabel = "From",
            YLabel = "To",
        };

        [UIValue("ValueRangeField")]
        [UsedImplicitly]
        private Vector2Field _valueRangeField = default!;

        #region Lifecycle

        /// <summary>
        /// Working copy of the settings being edited. It is replaced whole by OnValueChanged, then
        /// patched one part at a time by the sub-context listeners before each preview.
        /// </summary>
        private DriverSettings _settings;

        /// <summary>
        /// The six fields are created here so OnInitialize can bind them; the two CurveField
        /// instances are separate, one for opacity and one for scale.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            _valueTypeField = Instantiate<EnumField>(transform, true);
            _resistanceRangeField = Instantiate<Vector2Field>(transform, true);
            _colorGradientField = Instantiate<GradientField>(transform, true);
            _opacityCurveField = Instantiate<CurveField>(transform, true);
            _scaleCurveField = Instantiate<CurveField>(transform, true);
            _valueRangeField = Instantiate<Vector2Field>(transform, true);
        }

        protected override void OnInitialize() {
            base.OnInitialize();

            _valueTypeField.SetContext(_valueTypeContext);
            _resistanceRangeField.SetContext(_resistanceRangeContext);
            _colorGradientField.SetContext(_colorGradientContext);
            _opacityCurveField.SetContext(_opacityCurveContext);
            _scaleCurveField.SetContext(_scaleCurveContext);
            _valueRangeField.SetContext(_valueRangeContext);

            // Listeners are attached only after every field has its context, and each is removed
            // by the matching call in OnDispose.
            _valueTypeContext.AddStateListener(OnValueTypeChanged, this);
            _resistanceRangeContext.AddStateListener(OnResistanceRangeChanged, this);
            _colorGradientContext.AddStateListener(OnColorGradientChanged, this);
            _opacityCurveContext.AddStateListener(OnOpacityCurveChanged, this);
            _scaleCurveContext.AddStateListener(OnScaleCurveChanged, this);
            _valueRangeContext.AddStateListener(OnValueRangeChanged, this);
        }

        protected override void OnDispose() {
            base.OnDispose();

            _valueTypeContext.RemoveStateListener(OnValueTypeChanged);
            _resistanceRangeContext.RemoveStateListener(OnResistanceRangeChanged);
            _colorGradientContext.RemoveStateListener(OnColorGradientChanged);
            _opacityCurveContext.RemoveStateListener(OnOpacityCurveChanged);
            _scaleCurveContext.RemoveStateListener(OnScaleCurveChanged);
            _valueRangeContext.RemoveStateListener(OnValueRangeChanged);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The blend mode lives only in the outer context. It is pushed into the gradient
        /// sub-context here and announced with NotifyPropertiesChanged, because it does not travel
        /// through SetValue.
        /// </summary>
        protected override void OnContextChanged() {
            _headerText.text = Context.Header;

            _colorGradientContext.BlendingMode = Context.BlendingMode;
            _colorGradientContext.NotifyPropertiesChanged();
        }

        /// <summary>
        /// Replays the current context value as Final so the sub-fields show it again on resume.
        /// </summary>
        protected override void OnResume() {
            OnValueChanged(Context.Value, ObservableValueState.Final);
        }

        /// <summary>
        /// _settings is assigned before the sub-contexts are set, so any listener those calls
        /// trigger patches the new settings rather than the previous ones. Example:
        /// increaseResistance 0.2 and decreaseResistance 0.5 become the vector (0.2, 0.5).
        /// </summary>
        protected override void OnValueChanged(DriverSettings value, ObservableValueState state) {
            _settings = value;

            _valueTypeContext.SetValue(value.valueType, this);
            _resistanceRangeContext.SetValue(new Vector2(value.increaseResistance, value.decreaseResistance), this);
            _colorGradientContext.SetValue(value.mappings.colorOverValue, this);
            _opacityCurveContext.SetValue(value.mappings.alphaOverValue, this);
            _scaleCurveContext.SetValue(value.mappings.scaleOverValue, this);
            _valueRangeContext.SetValue(new Vector2(value.mappings.valueFrom, value.mappings.valueTo), this);
        }

        /// <summary>
        /// The state argument is ignored here and in the other listeners, so every change,
        /// intermediate or final, is previewed at once.
        /// </summary>
        private void OnValueTypeChanged(Enum value, ObservableValueState state) {
            _settings.valueType = (DriverValueType)value;
            PreviewValue(_settings);
        }

        private void OnResistanceRangeChanged(Vector2 value, ObservableValueState state) {
            _settings.increaseResistance = value.x;
            _settings.decreaseResistance = value.y;
            PreviewValue(_settings);
        }

        private void OnColorGradientChanged(ColorGradient value, ObservableValueState state) {
            _settings.mappings.colorOverValue = value;
            PreviewValue(_settings);
        }

        private void OnOpacityCurveChanged(FloatGradient value, ObservableValueState state) {
            _settings.mappings.alphaOverValue = value;
            PreviewValue(_settings);
        }

        private void OnScaleCurveChanged(FloatGradient value, ObservableValueState state) {
            _settings.mappings.scaleOverValue = value;
            PreviewValue(_settings);
        }

        /// <summary>
        /// Example: a range of (-1, 2) sets valueFrom to -1 and valueTo to 2; nothing here requires
        /// From to be below To.
        /// </summary>
        private void OnValueRangeChanged(Vector2 value, ObservableValueState state) {
            _settings.mappings.valueFrom = value.x;
            _settings.mappings.valueTo = value.y;
            PreviewValue(_settings);
        }

        /// <summary>
        /// Resets every part at once by previewing DriverSettings.None with overrideOriginalValue
        /// set, rather than going through the sub-contexts.
        /// </summary>
        [UIAction("DefaultOnClick")]
        [UsedImplicitly]
        private void DefaultOnClick() {
            PreviewValue(DriverSettings.None, overrideOriginalValue: true);
        }

        #endregion
    }
}
