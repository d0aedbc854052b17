/*
 * Binds a Vector3 input context to three per-axis number contexts with fixed X, Y and Z labels,
 * each edited through the number picker. A vector change is spread over the three number contexts
 * and the button texts. An axis change is rebuilt into a vector from the other two contexts'
 * current values and sent back as a preview or final value. No bounds are copied from the vector
 * context, so each axis keeps whatever limits its number context has.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Shows the three numbers of a vector on three buttons, each opening the number picker on its
    /// own number. Edits of any number are written back into the vector, as previews or final values
    /// as they come.
    /// </summary>
    public class Vector3Field : SolvarenUIComponentV2
    {
        [UIComponent("LabelText"), UsedImplicitly]
        private TextMeshProUGUI _labelText = null!;

        [UIComponent("XButton"), UsedImplicitly]
        private TextMeshProUGUI _xButtonText = null!;

        [UIComponent("YButton"), UsedImplicitly]
        private TextMeshProUGUI _yButtonText = null!;

        [UIComponent("ZButton"), UsedImplicitly]
        private TextMeshProUGUI _zButtonText = null!;

        /// <summary>
        /// Axis labels are fixed here and reused in picker headers and button texts.
        /// </summary>
        private readonly NumberInputContext _xContext = new NumberInputContext { Label = "X" };
        private readonly NumberInputContext _yContext = new NumberInputContext { Label = "Y" };
        private readonly NumberInputContext _zContext = new NumberInputContext { Label = "Z" };

        private Vector3InputContext? _context;

        protected override void OnInitialize()
        {
            _xContext.AddStateListener(OnXChanged, this);
            _yContext.AddStateListener(OnYChanged, this);
            _zContext.AddStateListener(OnZChanged, this);
            Subscribe();
        }

        protected override void OnDispose()
        {
            _xContext.RemoveStateListener(OnXChanged);
            _yContext.RemoveStateListener(OnYChanged);
            _zContext.RemoveStateListener(OnZChanged);
            Unsubscribe();
        }

        public void SetContext(Vector3InputContext context)
        {
            // Drops listeners on the old context before switching, so only the new one updates
            // this field.
            Unsubscribe();
            _context = context;
            Subscribe();
        }

        private void Subscribe()
        {
            // Binding waits for parsed components and a context; OnInitialize and SetContext each
            // call this again.
            if (!IsParsed || _context == null)
            {
                return;
            }

            _context.PropertiesChanged += OnContextChanged;
            // Runs once on binding so labels, headers and texts reflect the new context without
            // waiting for a property change.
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
            SetUpNumberContext(_xContext);
            SetUpNumberContext(_yContext);
            SetUpNumberContext(_zContext);
            UpdateTexts();
        }

        private void SetUpNumberContext(NumberInputContext numberContext)
        {
            // With context label "Rotation" the Y picker header becomes "Rotation Y".
            numberContext.Header = $"{_context!.Label} {numberContext.Label}";
            numberContext.Postfix = _context.Postfix;
            numberContext.DecimalsCount = _context.DecimalsCount;
        }

        private void OnValueChanged(Vector3 value, ObservableValueState state)
        {
            // Set with this as the source, the owner the axis listeners were added under.
            _xContext.SetValue(value.x, this);
            _yContext.SetValue(value.y, this);
            _zContext.SetValue(value.z, this);
            UpdateTexts();
        }

        private void OnXChanged(float value, ObservableValueState state)
        {
            ApplyValue(new Vector3(value, _yContext.Value, _zContext.Value), state);
        }

        private void OnYChanged(float value, ObservableValueState state)
        {
            ApplyValue(new Vector3(_xContext.Value, value, _zContext.Value), state);
        }

        private void OnZChanged(float value, ObservableValueState state)
        {
            // With the vector at (1, 2, 3) and Z edited to 5, the result is (1, 2, 5).
            ApplyValue(new Vector3(_xContext.Value, _yContext.Value, value), state);
        }

        private void ApplyValue(Vector3 value, ObservableValueState state)
        {
            // Preview and final states are kept apart, so picker previews stay previews on the
            // vector context.
            if (state == ObservableValueState.Preview)
            {
                _context!.PreviewValue(value, this);
            }
            else
            {
                _context!.SetValue(value, this);
            }

            // Refreshed here as well, since the texts read the number contexts, which already hold
            // the edited value.
            UpdateTexts();
        }

        private void UpdateTexts()
        {
            _xButtonText.text = FormatNumber(_xContext);
            _yButtonText.text = FormatNumber(_yContext);
            _zButtonText.text = FormatNumber(_zContext);
        }

        private string FormatNumber(NumberInputContext numberContext)
        {
            // For example, label "X", the formatted number and the context postfix, shown as "X: "
            // followed by number and postfix.
            return $"{numberContext.Label}: {numberContext.FormatNumber(numberContext.Value)}{_context!.Postfix}";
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

        [UIAction("ZOnClick"), UsedImplicitly]
        private void ZOnClick()
        {
            SolvarenModalSystem.OpenModal<NumberPicker>(RootNode, _zContext);
        }
    }
}
