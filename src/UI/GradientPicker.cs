/*
 * Edits a GradientInputContext's colour gradient in a modal. The gradient being edited and its
 * selected point live in a GradientEditorHelper, and five NumberInputContexts shown by
 * SliderFields carry that point's time, red, green, blue and opacity. A moved slider writes into
 * the helper and previews a copy of the gradient on the modal's context; a gradient arriving from
 * outside flows the other way, into the helper and out to the sliders. The base modal's Apply and
 * Cancel commit the last preview or restore the opening value.
 */
using System;
using BeatSaberMarkupLanguage.Attributes;
using BelbeVo.Rendering;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Edits a gradient one control point at a time through a GradientEditorHelper: the arrows
    /// select a point, the sliders set its time and colour, Add inserts a point after it and Delete
    /// removes it.
    /// </summary>
    public class GradientPicker : AbstractInputModal<ColorGradient, GradientInputContext>
    {
        [UIComponent("HeaderText"), UsedImplicitly]
        private TextMeshProUGUI _headerText = null!;

        [UIComponent("InterpolationButton"), UsedImplicitly]
        private TextMeshProUGUI _interpolationButtonText = null!;

        [UIComponent("PointText"), UsedImplicitly]
        private TextMeshProUGUI _pointText = null!;

        [UIValue("TimeSlider"), UsedImplicitly]
        private SliderField _timeSlider = null!;

        [UIValue("RedSlider"), UsedImplicitly]
        private SliderField _redSlider = null!;

        [UIValue("GreenSlider"), UsedImplicitly]
        private SliderField _greenSlider = null!;

        [UIValue("BlueSlider"), UsedImplicitly]
        private SliderField _blueSlider = null!;

        [UIValue("AlphaSlider"), UsedImplicitly]
        private SliderField _alphaSlider = null!;

        private readonly NumberInputContext _timeContext = new NumberInputContext
        {
            Header = "Point Time", Label = "Time", MinValue = 0, MaxValue = 1
        };

        /// <summary>
        /// Colours may be brighter than 1; the sliders cover 0 to 1 and brighter values are typed.
        /// </summary>
        private readonly NumberInputContext _redContext = new NumberInputContext
        {
            Header = "Point Red", Label = "Red", MinValue = 0
        };

        private readonly NumberInputContext _greenContext = new NumberInputContext
        {
            Header = "Point Green", Label = "Green", MinValue = 0
        };

        private readonly NumberInputContext _blueContext = new NumberInputContext
        {
            Header = "Point Blue", Label = "Blue", MinValue = 0
        };

        /// <summary>
        /// Opacity, unlike the colour channels, is capped at 1, so its slider keeps the context's
        /// own bounds and gets no OverrideBounds call.
        /// </summary>
        private readonly NumberInputContext _alphaContext = new NumberInputContext
        {
            Header = "Point Opacity", Label = "Opacity", MinValue = 0, MaxValue = 1
        };

        /// <summary>
        /// Owns the working copy of the gradient and the selected index; the handlers below read
        /// the gradient directly but change it only through the helper's methods.
        /// </summary>
        private readonly GradientEditorHelper _editor = new GradientEditorHelper();

        protected override void Awake()
        {
            base.Awake();

            // The five sliders are created here as children of this modal; OnInitialize then binds
            // each one to its context.
            _timeSlider = Instantiate<SliderField>(transform, true);
            _redSlider = Instantiate<SliderField>(transform, true);
            _greenSlider = Instantiate<SliderField>(transform, true);
            _blueSlider = Instantiate<SliderField>(transform, true);
            _alphaSlider = Instantiate<SliderField>(transform, true);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _timeSlider.SetContext(_timeContext);
            _redSlider.SetContext(_redContext);
            _redSlider.OverrideBounds(0f, 1f, true);
            _greenSlider.SetContext(_greenContext);
            _greenSlider.OverrideBounds(0f, 1f, true);
            _blueSlider.SetContext(_blueContext);
            _blueSlider.OverrideBounds(0f, 1f, true);
            _alphaSlider.SetContext(_alphaContext);

            // Every listener is added with this modal as its owner and removed again in OnDispose;
            // the four colour channels share one handler.
            _timeContext.AddStateListener(OnTimeChanged, this);
            _redContext.AddStateListener(OnColorChanged, this);
            _greenContext.AddStateListener(OnColorChanged, this);
            _blueContext.AddStateListener(OnColorChanged, this);
            _alphaContext.AddStateListener(OnColorChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            _timeContext.RemoveStateListener(OnTimeChanged);
            _redContext.RemoveStateListener(OnColorChanged);
            _greenContext.RemoveStateListener(OnColorChanged);
            _blueContext.RemoveStateListener(OnColorChanged);
            _alphaContext.RemoveStateListener(OnColorChanged);
        }

        protected override void OnContextChanged()
        {
            _headerText.text = Context.Header;
        }

        /// <summary>
        /// The helper copies the gradient, so edits never touch the list held by the context.
        /// </summary>
        protected override void OnValueChanged(ColorGradient value, ObservableValueState state)
        {
            _editor.SetGradient(value);
            // All five sliders are rewritten, since the selected point's time and colour may
            // differ in the new gradient.
            UpdateFields();
        }

        private void OnTimeChanged(float value, ObservableValueState state)
        {
            _editor.ChangeSelectedPointTime(value);
            PreviewGradient();
        }

        private void OnColorChanged(float value, ObservableValueState state)
        {
            // Any one channel's change rebuilds the whole colour from the current values of all
            // four contexts, which is why one handler serves them all; e.g. red moved to 0.8 with
            // green 0.2, blue 0.1 and opacity 1 sets the point to (0.8, 0.2, 0.1, 1).
            _editor.ChangeSelectedPointValue(new Color(_redContext.Value, _greenContext.Value, _blueContext.Value, _alphaContext.Value));
            PreviewGradient();
        }

        [UIAction("InterpolationOnClick"), UsedImplicitly]
        private void InterpolationOnClick()
        {
            int count = Enum.GetValues(typeof(InterpolationType)).Length;
            // Steps to the next interpolation type and wraps round: with three types, the third
            // (index 2) gives (2 + 1) % 3 = 0, the first.
            _editor.SetInterpolationType((InterpolationType)(((int)_editor.Gradient.interpolationType + 1) % count));
            PreviewGradient();
        }

        [UIAction("PreviousOnClick"), UsedImplicitly]
        private void PreviousOnClick()
        {
            _editor.SelectPoint(_editor.SelectedPointIndex - 1);
            UpdateFields();
        }

        [UIAction("NextOnClick"), UsedImplicitly]
        private void NextOnClick()
        {
            _editor.SelectPoint(_editor.SelectedPointIndex + 1);
            UpdateFields();
        }

        /// <summary>
        /// The new point goes halfway to the next point (or at the same time after the last one),
        /// with the gradient's colour there.
        /// </summary>
        [UIAction("AddOnClick"), UsedImplicitly]
        private void AddOnClick()
        {
            var points = _editor.Gradient.controlPoints;
            int index = _editor.SelectedPointIndex;
            // E.g. a selected point at 0.2 whose neighbour is at 0.6 gives 0.4; the last point
            // gives a new one at its own time.
            float time = index + 1 < points.Count
                ? (points[index].time + points[index + 1].time) / 2f
                : points[index].time;
            _editor.InsertPointAndSelect(time, _editor.Gradient.Evaluate(time));
            PreviewGradient();
            // Adding changes the set of points, so the sliders are refreshed from whichever point
            // is now selected; slider edits skip this step.
            UpdateFields();
        }

        [UIAction("DeleteOnClick"), UsedImplicitly]
        private void DeleteOnClick()
        {
            _editor.DeleteSelectedPoint();
            PreviewGradient();
            UpdateFields();
        }

        /// <summary>
        /// Each preview is a new copy: the context compares gradients by their list, so a changed
        /// list it already holds would not count as a change. The point's numbers are left alone,
        /// since the picker editing one of them still holds it.
        /// </summary>
        private void PreviewGradient()
        {
            PreviewValue(ColorGradient.Copy(_editor.Gradient));
            UpdateTexts();
        }

        private void UpdateTexts()
        {
            _interpolationButtonText.text = $"Interpolation: {_editor.Gradient.interpolationType}";
            // The index is shown counting from 1, so the first of three points reads "Point 1 of
            // 3".
            _pointText.text = $"Point {_editor.SelectedPointIndex + 1} of {_editor.Gradient.controlPoints.Count}";
        }

        private void UpdateFields()
        {
            Color color = _editor.GetSelectedPointValue();
            UpdateTexts();
            // Each write names this modal as the source, the owner its slider listeners were added
            // with, so these writes are not heard as edits; otherwise setting red would rebuild
            // the colour while green, blue and opacity still held the old point's values.
            _timeContext.SetValue(_editor.GetSelectedPointTime(), this);
            _redContext.SetValue(color.r, this);
            _greenContext.SetValue(color.g, this);
            _blueContext.SetValue(color.b, this);
            _alphaContext.SetValue(color.a, this);
        }
    }
}
