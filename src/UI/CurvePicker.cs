using System;
using System.Collections.Generic;
using BeatSaberMarkupLanguage.Attributes;
using BelbeVo.Rendering;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Edits a curve one control point at a time: the arrows select a point, the sliders set its
    /// time and value, Add inserts a point after it and Delete removes it (the last point stays).
    /// The points stay sorted by time.
    /// </summary>
    public class CurvePicker : AbstractInputModal<FloatGradient, CurveInputContext>
    {
        [UIComponent("HeaderText"), UsedImplicitly]
        private TextMeshProUGUI _headerText = null!;

        [UIComponent("InterpolationButton"), UsedImplicitly]
        private TextMeshProUGUI _interpolationButtonText = null!;

        [UIComponent("PointText"), UsedImplicitly]
        private TextMeshProUGUI _pointText = null!;

        [UIValue("TimeSlider"), UsedImplicitly]
        private SliderField _timeSlider = null!;

        [UIValue("ValueSlider"), UsedImplicitly]
        private SliderField _valueSlider = null!;

        private readonly NumberInputContext _timeContext = new NumberInputContext
        {
            Header = "Point Time", Label = "Time", MinValue = 0, MaxValue = 1
        };

        /// <summary>
        /// Values are unbounded; the slider covers 0 to 1 and other values are typed.
        /// </summary>
        private readonly NumberInputContext _valueContext = new NumberInputContext
        {
            Header = "Point Value", Label = "Value"
        };

        private FloatGradient _curve;
        private int _selectedIndex;

        protected override void Awake()
        {
            base.Awake();

            _timeSlider = Instantiate<SliderField>(transform, true);
            _valueSlider = Instantiate<SliderField>(transform, true);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _timeSlider.SetContext(_timeContext);
            _valueSlider.SetContext(_valueContext);
            _valueSlider.OverrideBounds(0f, 1f, true);

            _timeContext.AddStateListener(OnTimeChanged, this);
            _valueContext.AddStateListener(OnPointValueChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            _timeContext.RemoveStateListener(OnTimeChanged);
            _valueContext.RemoveStateListener(OnPointValueChanged);
        }

        protected override void OnContextChanged()
        {
            _headerText.text = Context.Header;
        }

        /// <summary>
        /// The curve is copied, so edits never touch the list held by the context.
        /// </summary>
        protected override void OnValueChanged(FloatGradient value, ObservableValueState state)
        {
            _curve = Copy(value);
            _selectedIndex = Mathf.Clamp(_selectedIndex, 0, _curve.controlPoints.Count - 1);
            UpdateFields();
        }

        private void OnTimeChanged(float value, ObservableValueState state)
        {
            FloatGradient.ControlPoint point = _curve.controlPoints[_selectedIndex];
            point.time = value;
            _curve.controlPoints.RemoveAt(_selectedIndex);
            InsertSorted(point);
            PreviewValue(Copy(_curve));
            UpdateTexts();
        }

        private void OnPointValueChanged(float value, ObservableValueState state)
        {
            FloatGradient.ControlPoint point = _curve.controlPoints[_selectedIndex];
            point.value = value;
            _curve.controlPoints[_selectedIndex] = point;
            PreviewValue(Copy(_curve));
            UpdateTexts();
        }

        [UIAction("InterpolationOnClick"), UsedImplicitly]
        private void InterpolationOnClick()
        {
            int count = Enum.GetValues(typeof(InterpolationType)).Length;
            _curve.interpolationType = (InterpolationType)(((int)_curve.interpolationType + 1) % count);
            PreviewCurve();
        }

        [UIAction("PreviousOnClick"), UsedImplicitly]
        private void PreviousOnClick()
        {
            _selectedIndex = Mathf.Max(_selectedIndex - 1, 0);
            UpdateFields();
        }

        [UIAction("NextOnClick"), UsedImplicitly]
        private void NextOnClick()
        {
            _selectedIndex = Mathf.Min(_selectedIndex + 1, _curve.controlPoints.Count - 1);
            UpdateFields();
        }

        /// <summary>
        /// The new point goes halfway to the next point (or at the same time after the last one),
        /// on the curve.
        /// </summary>
        [UIAction("AddOnClick"), UsedImplicitly]
        private void AddOnClick()
        {
            List<FloatGradient.ControlPoint> points = _curve.controlPoints;
            float time = _selectedIndex + 1 < points.Count
                ? (points[_selectedIndex].time + points[_selectedIndex + 1].time) / 2f
                : points[_selectedIndex].time;
            InsertSorted(new FloatGradient.ControlPoint(time, _curve.Evaluate(time)));
            PreviewCurve();
        }

        [UIAction("DeleteOnClick"), UsedImplicitly]
        private void DeleteOnClick()
        {
            if (_curve.controlPoints.Count <= 1)
            {
                return;
            }

            _curve.controlPoints.RemoveAt(_selectedIndex);
            _selectedIndex = Mathf.Max(_selectedIndex - 1, 0);
            PreviewCurve();
        }

        /// <summary>
        /// Inserts after the points at or before its time and selects it.
        /// </summary>
        private void InsertSorted(FloatGradient.ControlPoint point)
        {
            int index = _curve.controlPoints.FindIndex(other => other.time > point.time);
            _selectedIndex = index < 0 ? _curve.controlPoints.Count : index;
            _curve.controlPoints.Insert(_selectedIndex, point);
        }

        /// <summary>
        /// Each preview is a new copy: the context compares curves by their list, so a changed list
        /// it already holds would not count as a change.
        /// </summary>
        private void PreviewCurve()
        {
            PreviewValue(Copy(_curve));
            UpdateFields();
        }

        /// <summary>
        /// Edits that come from the point's own fields refresh only the texts, so a number being
        /// typed is not written back over.
        /// </summary>
        private void UpdateTexts()
        {
            _interpolationButtonText.text = $"Interpolation: {_curve.interpolationType}";
            _pointText.text = $"Point {_selectedIndex + 1} of {_curve.controlPoints.Count}";
        }

        private void UpdateFields()
        {
            FloatGradient.ControlPoint point = _curve.controlPoints[_selectedIndex];
            UpdateTexts();
            _timeContext.SetValue(point.time, this);
            _valueContext.SetValue(point.value, this);
        }

        private static FloatGradient Copy(FloatGradient curve)
        {
            return new FloatGradient
            {
                interpolationType = curve.interpolationType,
                controlPoints = new List<FloatGradient.ControlPoint>(curve.controlPoints)
            };
        }
    }
}
