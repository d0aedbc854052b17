/*
 * Binds a Vector2 input context to two per-axis number contexts that the number picker edits. A
 * vector change is split into the two number contexts and the button texts. A number change is
 * joined with the other axis's current value and sent back as a preview or a final value, matching
 * the state it arrived with. Context listeners are added only once the view is parsed and a
 * context is set, so SetContext may be called before or after initialization.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Shows the two numbers of a vector on two buttons, each opening the number picker on its own
    /// number. Edits of either number are written back into the vector, as previews or final values
    /// as they come.
    /// </summary>
    public class Vector2Field : SolvarenUIComponentV2
    {
        [UIComponent("LabelText"), UsedImplicitly]
        private TextMeshProUGUI _labelText = null!;

        [UIComponent("XButton"), UsedImplicitly]
        private TextMeshProUGUI _xButtonText = null!;

        [UIComponent("YButton"), UsedImplicitly]
        private TextMeshProUGUI _yButtonText = null!;

        /// <summary>
        /// Per-axis contexts handed to the number picker; they live as long as the field and are
        /// reconfigured for each new vector context.
        /// </summary>
        private readonly NumberInputContext _xContext = new NumberInputContext();
        private readonly NumberInputContext _yContext = new NumberInputContext();

        private Vector2InputContext? _context;

        protected override void OnInitialize()
        {
            _xContext.AddStateListener(OnXChanged, this);
            _yContext.AddStateListener(OnYChanged, this);
            Subscribe();
        }

        protected override void OnDispose()
        {
            _xContext.RemoveStateListener(OnXChanged);
            _yContext.RemoveStateListener(OnYChanged);
            Unsubscribe();
        }

        public void SetContext(Vector2InputContext context)
        {
            // Detaches from the previous context first, so an old context no longer drives this
            // field.
            Unsubscribe();
            _context = context;
            Subscribe();
        }

        private void Subscribe()
        {
            // Without parsed components or a context there is nothing to bind yet; OnInitialize
            // and SetContext each call this again.
            if (!IsParsed || _context == null)
            {
                return;
            }

            _context.PropertiesChanged += OnContextChanged;
            // Fills the labels and bounds right away rather than waiting for the next property
            // change.
            OnContextChanged();
            _context.AddStateListener(OnValueChanged, this);
        }

        private void Unsubscribe()
        {
            if (!IsParsed || _context == null)
            {
                return;
            }

            _context.PropertiesChanged -= OnContextChanged;
            _context.RemoveStateListener(OnValueChanged);
        }

        private void OnContextChanged()
        {
            _labelText.text = _context!.Label;
            SetUpNumberContext(_xContext, _context.XLabel, _context.MinValue.x, _context.MaxValue.x);
            SetUpNumberContext(_yContext, _context.YLabel, _context.MinValue.y, _context.MaxValue.y);
            UpdateTexts();
        }

        private void SetUpNumberContext(NumberInputContext numberContext, string label, float minValue, float maxValue)
        {
            // For example, label "Offset" and axis label "X" give the picker header "Offset X".
            numberContext.Header = $"{_context!.Label} {label}";
            numberContext.Label = label;
            numberContext.Postfix = _context.Postfix;
            numberContext.DecimalsCount = _context.DecimalsCount;
            // Each axis takes its own component of the vector bounds, so X and Y may be limited
            // differently.
            numberContext.MinValue = minValue;
            numberContext.MaxValue = maxValue;
        }

        private void OnValueChanged(Vector2 value, ObservableValueState state)
        {
            // Written with this as the source, the same owner the axis listeners were registered
            // with.
            _xContext.SetValue(value.x, this);
            _yContext.SetValue(value.y, this);
            UpdateTexts();
        }

        private void OnXChanged(float value, ObservableValueState state)
        {
            // The edited X joins the Y context's current value; with the vector at (1, 2) and X
            // set to 3, the result is (3, 2).
            ApplyValue(new Vector2(value, _yContext.Value), state);
        }

        private void OnYChanged(float value, ObservableValueState state)
        {
            ApplyValue(new Vector2(_xContext.Value, value), state);
        }

        private void ApplyValue(Vector2 value, ObservableValueState state)
        {
            // The incoming state picks the call, so a preview from the picker reaches the vector
            // context as a preview, not as a committed value.
            if (state == ObservableValueState.Preview)
            {
                _context!.PreviewValue(value, this);
            }
            else
            {
                _context!.SetValue(value, this);
            }

            UpdateTexts();
        }

        private void UpdateTexts()
        {
            // Each button reads as axis label, colon, formatted number, then the context postfix.
            _xButtonText.text = $"{_context!.XLabel}: {_xContext.FormatNumber(_xContext.Value)}{_context.Postfix}";
            _yButtonText.text = $"{_context.YLabel}: {_yContext.FormatNumber(_yContext.Value)}{_context.Postfix}";
        }

        [UIAction("XOnClick"), UsedImplicitly]
        private void XOnClick()
        {
            SolvarenModalSystem.OpenModal<NumberPicker>(RootNode, _xContext);
        }

        [UIAction("YOnClick"), UsedImplicitly]
        private void YOnClick()
        {
            SolvarenModalSystem.OpenModal<NumberPicker>(RootNode, _yContext);
        }
    }
}
