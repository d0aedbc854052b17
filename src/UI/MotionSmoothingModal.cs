/*
 * A dialog that edits motion smoothing settings held in an observable value, with separate
 * smoothing strength, curve and velocity range for position and rotation. When a context arrives,
 * its settings are copied into a working value and pushed into six input contexts. Each field
 * change writes its part back into the working value and sends the whole value as a preview. Apply
 * commits the working value and Cancel drops the preview, each then closing the dialog.
 */
using System;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using JetBrains.Annotations;
using BelbeVo.Rendering;
using BelbeVo.UI.Dialogs;
using UnityEngine;

namespace BelbeVo.UI
{
    public class MotionSmoothingModal : AbstractSolvarenDialog<IObservableValue<SmoothingSettings>>
    {
        /// <summary>
        /// Smoothing strength is limited to 0 to 1 and shown with two decimals; the rotational
        /// context uses the same limits.
        /// </summary>
        private readonly NumberInputContext _posSmoothingContext = new NumberInputContext
        {
            Header = "Positional Smoothing",
            Label = "Smoothing",
            DecimalsCount = 2,
            MinValue = 0,
            MaxValue = 1
        };

        private readonly CurveInputContext _posCurveContext = new CurveInputContext
        {
            Header = "Positional Smoothing Curve",
            Label = "Curve"
        };

        /// <summary>
        /// The x component is the lower velocity bound and y the upper one; MinValue keeps both at
        /// zero or above.
        /// </summary>
        private readonly Vector2InputContext _posRangeContext = new Vector2InputContext
        {
            Label = "Velocity Range",
            MinValue = Vector2.zero,
            XLabel = "From",
            YLabel = "To",
            Postfix = "<size=70%> m/s"
        };

        private readonly NumberInputContext _rotSmoothingContext = new NumberInputContext
        {
            Header = "Rotational Smoothing",
            Label = "Smoothing",
            DecimalsCount = 2,
            MinValue = 0,
            MaxValue = 1
        };

        private readonly CurveInputContext _rotCurveContext = new CurveInputContext
        {
            Header = "Rotational Smoothing Curve",
            Label = "Curve"
        };

        private readonly Vector2InputContext _rotRangeContext = new Vector2InputContext
        {
            Label = "Velocity Range",
            MinValue = Vector2.zero,
            XLabel = "From",
            YLabel = "To",
            Postfix = "<size=70%> deg/s"
        };

        [UIValue("PosSmoothingField")]
        [UsedImplicitly]
        private SliderField _posSmoothingField;

        [UIValue("PosCurveField")]
        [UsedImplicitly]
        private CurveField _posCurveField;

        [UIValue("PosCurveRangeField")]
        [UsedImplicitly]
        private Vector2Field _posCurveRangeField;

        [UIValue("RotSmoothingField")]
        [UsedImplicitly]
        private SliderField _rotSmoothingField;

        [UIValue("RotCurveField")]
        [UsedImplicitly]
        private CurveField _rotCurveField;

        [UIValue("RotCurveRangeField")]
        [UsedImplicitly]
        private Vector2Field _rotCurveRangeField;

        /// <summary>
        /// Working copy that every field handler updates; it is committed only by ApplyOnClick.
        /// </summary>
        private SmoothingSettings _settings;

        private void Awake()
        {
            // The fields are created before parsing so the layout can bind them through the
            // UIValue host fields.
            _posSmoothingField = SolvarenUIComponentV2.Instantiate<SliderField>(transform, true);
            _posCurveField = SolvarenUIComponentV2.Instantiate<CurveField>(transform, true);
            _posCurveRangeField = SolvarenUIComponentV2.Instantiate<Vector2Field>(transform, true);

            _rotSmoothingField = SolvarenUIComponentV2.Instantiate<SliderField>(transform, true);
            _rotCurveField = SolvarenUIComponentV2.Instantiate<CurveField>(transform, true);
            _rotCurveRangeField = SolvarenUIComponentV2.Instantiate<Vector2Field>(transform, true);
        }

        protected override void OnInitialize()
        {
            // The base dialog's setup and teardown run first, then the fields and listeners of
            // this dialog.
            base.OnInitialize();

            _posSmoothingField.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
            _posSmoothingField.SetContext(_posSmoothingContext);

            _posCurveField.SetContext(_posCurveContext);
            _posCurveRangeField.SetContext(_posRangeContext);

            _rotSmoothingField.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
            _rotSmoothingField.SetContext(_rotSmoothingContext);

            _rotCurveField.SetContext(_rotCurveContext);
            _rotCurveRangeField.SetContext(_rotRangeContext);

            _posSmoothingContext.AddStateListener(OnPosSmoothingChanged, this);
            _posCurveContext.AddStateListener(OnPosCurveChanged, this);
            _posRangeContext.AddStateListener(OnPosRangeChanged, this);

            _rotSmoothingContext.AddStateListener(OnRotSmoothingChanged, this);
            _rotCurveContext.AddStateListener(OnRotCurveChanged, this);
            _rotRangeContext.AddStateListener(OnRotRangeChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            _posSmoothingContext.RemoveStateListener(OnPosSmoothingChanged);
            _posCurveContext.RemoveStateListener(OnPosCurveChanged);
            _posRangeContext.RemoveStateListener(OnPosRangeChanged);

            _rotSmoothingContext.RemoveStateListener(OnRotSmoothingChanged);
            _rotCurveContext.RemoveStateListener(OnRotCurveChanged);
            _rotRangeContext.RemoveStateListener(OnRotRangeChanged);
        }

        protected override void OnContextChanged()
        {
            // With no context there is nothing to load, and the fields keep their previous values.
            if (Context == null)
            {
                return;
            }

            _settings = Context.Value;

            _posSmoothingContext.SetValue(_settings.positional, this);
            _posCurveContext.SetValue(_settings.positionalCurve, this);
            // The stored min and max are packed into one Vector2; for example min 0.5 and max 3
            // m/s appear as (0.5, 3).
            _posRangeContext.SetValue(new Vector2(_settings.linearVelocityMin, _settings.linearVelocityMax), this);

            _rotSmoothingContext.SetValue(_settings.rotational, this);
            _rotCurveContext.SetValue(_settings.rotationalCurve, this);
            _rotRangeContext.SetValue(new Vector2(_settings.angularVelocityMin, _settings.angularVelocityMax), this);
        }

        private void OnPosSmoothingChanged(float value, ObservableValueState state)
        {
            _settings.positional = value;
            // The whole working value is previewed, so earlier edits from other fields stay in the
            // preview.
            Context?.PreviewValue(_settings, this);
        }

        private void OnPosCurveChanged(FloatGradient value, ObservableValueState state)
        {
            _settings.positionalCurve = value;
            Context?.PreviewValue(_settings, this);
        }

        private void OnPosRangeChanged(Vector2 value, ObservableValueState state)
        {
            // The range field is split back out, so (0.5, 3) stores linearVelocityMin 0.5 and
            // linearVelocityMax 3.
            _settings.linearVelocityMin = value.x;
            _settings.linearVelocityMax = value.y;
            Context?.PreviewValue(_settings, this);
        }

        private void OnRotSmoothingChanged(float value, ObservableValueState state)
        {
            _settings.rotational = value;
            Context?.PreviewValue(_settings, this);
        }

        private void OnRotCurveChanged(FloatGradient value, ObservableValueState state)
        {
            _settings.rotationalCurve = value;
            Context?.PreviewValue(_settings, this);
        }

        private void OnRotRangeChanged(Vector2 value, ObservableValueState state)
        {
            _settings.angularVelocityMin = value.x;
            _settings.angularVelocityMax = value.y;
            Context?.PreviewValue(_settings, this);
        }

        [UIAction("CancelOnClick")]
        [UsedImplicitly]
        protected void CancelOnClick()
        {
            // Dropping the preview before closing keeps uncommitted edits from being left in the
            // observed value.
            Context?.CancelPreview(this);
            Close();
        }

        [UIAction("ApplyOnClick")]
        [UsedImplicitly]
        protected void ApplyOnClick()
        {
            Context?.SetValue(_settings, this);
            Close();
        }

        [UIAction("DefaultOnClick")]
        [UsedImplicitly]
        private void DefaultOnClick()
        {
            // Unlike the field handlers, this passes the context itself as the source;
            // OnContextChanged then reloads the working value and fields from Context.Value.
            Context?.PreviewValue(SmoothingSettings.NoSmoothing, Context);
            OnContextChanged();
        }
    }
}
