/*
 * Modal numpad that edits a float as a digit string kept apart from its sign. Each key press
 * changes _valueBuilder. UpdateValue then copies it to _strValue, trims leading zeros, parses it
 * with the sign applied and refreshes the display and button states. Only values inside the
 * context's min and max are passed on through PreviewValue. Values arriving from the context or
 * from OnValueChanged go through SetValue instead, which reformats the magnitude and reloads the
 * builder without sending a preview. The Min and Max labels send their bound straight to
 * PreviewValue with the flag set to true.
 */
using System;
using System.Text;
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ClickableText = BeatSaberMarkupLanguage.Components.ClickableText;

namespace BelbeVo.UI
{
	public class NumberPicker : AbstractInputModal<float, NumberInputContext>
	{
		[JetBrains.Annotations.UsedImplicitly]
		[UIComponent("HeaderText")] private readonly TextMeshProUGUI _headerText = null!;
		[JetBrains.Annotations.UsedImplicitly]
		[UIComponent("MinText")] private readonly ClickableText _minText = null!;
		[JetBrains.Annotations.UsedImplicitly]
		[UIComponent("ValueText")] private readonly TextMeshProUGUI _valueText = null!;
		[JetBrains.Annotations.UsedImplicitly]
		[UIComponent("MaxText")] private readonly ClickableText _maxText = null!;
		[JetBrains.Annotations.UsedImplicitly]
		[UIObject("NumpadContainer")] private readonly GameObject _numpadContainer = null!;

		/// <summary>
		/// Indexed by digit, so _numPad[7] is the button that types 7.
		/// </summary>
		private readonly Selectable[] _numPad = new Selectable[10];
		private Selectable _signButton = null!;
		private Selectable _dotButton = null!;
		private Selectable _clearButton = null!;
		private Selectable _eraseButton = null!;

		/// <summary>
		/// _strValue mirrors _valueBuilder after trimming and never holds the minus sign, which
		/// _isNegative carries instead.
		/// </summary>
		private string _strValue = string.Empty;
		private float _value = 0f;
		private bool _isNegative = false;
		private readonly StringBuilder _previewBuilder = new StringBuilder(16);
		private readonly StringBuilder _valueBuilder = new StringBuilder(16);

		/// <summary>
		/// UpdateVisuals enforces these limits by disabling the digit keys, which allows at most 8
		/// integer digits and at most 7 decimal digits.
		/// </summary>
		private const int IntegerDigitsLimit = 8;
		private const int DecimalDigitsLimit = 8;

		#region Callbacks

		protected override void OnContextChanged()
		{
			_headerText.text = Context.Header;

			SetValue(Context.Value);
		}

		protected override void OnValueChanged(float value, ObservableValueState state)
		{
			SetValue(value);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			// The mapping relies on the children coming in this order: 1, 4, 7, sign; 2, 5, 8, 0;
			// 3, 6, 9, dot; then erase and clear. Reordering the layout, or having fewer than 14
			// Selectables, breaks it.
			var buttons = _numpadContainer.GetComponentsInChildren<Selectable>();
			_numPad[1] = buttons[0];
			_numPad[4] = buttons[1];
			_numPad[7] = buttons[2];
			_signButton = buttons[3];
			_numPad[2] = buttons[4];
			_numPad[5] = buttons[5];
			_numPad[8] = buttons[6];
			_numPad[0] = buttons[7];
			_numPad[3] = buttons[8];
			_numPad[6] = buttons[9];
			_numPad[9] = buttons[10];
			_dotButton = buttons[11];
			_eraseButton = buttons[12];
			_clearButton = buttons[13];
		}

		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("MinOnClick")] private void MinOnClick() => PreviewValue(Context.MinValue, true);
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("MaxOnClick")] private void MaxOnClick() => PreviewValue(Context.MaxValue, true);

		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("OneOnClick")] private void OneOnClick() => AppendSymbol('1');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("TwoOnClick")] private void TwoOnClick() => AppendSymbol('2');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("ThreeOnClick")] private void ThreeOnClick() => AppendSymbol('3');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("FourOnClick")] private void FourOnClick() => AppendSymbol('4');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("FiveOnClick")] private void FiveOnClick() => AppendSymbol('5');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("SixOnClick")] private void SixOnClick() => AppendSymbol('6');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("SevenOnClick")] private void SevenOnClick() => AppendSymbol('7');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("EightOnClick")] private void EightOnClick() => AppendSymbol('8');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("NineOnClick")] private void NineOnClick() => AppendSymbol('9');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("ZeroOnClick")] private void ZeroOnClick() => AppendSymbol('0');

		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("DotOnClick")] private void DotOnClick() => AppendSymbol('.');
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("SignOnClick")] private void SignOnClick() => FlipSign();

		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("EraseOnClick")] private void EraseOnClick() => RemoveLastSymbol();
		[JetBrains.Annotations.UsedImplicitly]
		[UIAction("ClearOnClick")] private void ClearOnClick() => Clear();

		#endregion

		/// <summary>
		/// Splits the value into a sign and a formatted magnitude, so -2.5 sets _isNegative and
		/// formats 2.5. The builder is reloaded so that later keys append to that text.
		/// </summary>
		private void SetValue(float value)
		{
			_value = value;
			_isNegative = value < 0f;
			_strValue = Context.FormatNumber(Mathf.Abs(_value));

			_valueBuilder.Clear();
			_valueBuilder.Append(_strValue);

			UpdateVisuals();
		}

		private void UpdateValue()
		{
			_strValue = _valueBuilder.ToString();
			// Trimming runs before parsing so that the text and the builder stay free of extra
			// leading zeros such as "007".
			TrimZeros();
			// An empty or unparsable string leaves _value at 0, which is then range-checked like
			// any other value.
			TryParse(_strValue, out _value);
			UpdateVisuals();

			var lowerThanMin = _value < Context.MinValue;
			var greaterThanMax = _value > Context.MaxValue;
			// Out-of-range input is still shown, with its bound in red and Apply disabled, but it
			// is not previewed.
			if (lowerThanMin || greaterThanMax)
				return;

			PreviewValue(_value, false);
		}

		private void UpdateVisuals()
		{
			_valueText.text = FormatPreview();

			// A bound of negative or positive infinity means no limit, so its label is hidden.
			_minText.gameObject.SetActive(!float.IsNegativeInfinity(Context.MinValue));
			_maxText.gameObject.SetActive(!float.IsPositiveInfinity(Context.MaxValue));

			var lowerThanMin = _value < Context.MinValue;
			var greaterThanMax = _value > Context.MaxValue;
			_minText.DefaultColor = lowerThanMin ? Color.red : Color.white;
			_maxText.DefaultColor = greaterThanMax ? Color.red : Color.white;

			_minText.text = $"{Context.MinValue.ToString(Context.FormatInfo)} <size=70%>≤</size>";
			_maxText.text = $"<size=70%>≤</size> {Context.MaxValue.ToString(Context.FormatInfo)}";

			// decimalPart counts the dot too. With DecimalsCount 2, "12.3" gives 2 and keeps the
			// digits enabled, while "12.34" gives 3 and disables them, so exactly DecimalsCount
			// decimals can be typed. With no dot, 8 integer digits disable the keys, but the dot
			// stays usable while decimals are allowed.
			var dotIndex = _strValue.IndexOf('.');
			var integerPart = dotIndex < 0 ? _strValue.Length : dotIndex;
			var decimalPart = _strValue.Length - integerPart;
			var isValid = integerPart < IntegerDigitsLimit || dotIndex >= 0;
			isValid &= decimalPart < DecimalDigitsLimit && decimalPart <= Context.DecimalsCount;

			// Erase and clear stay usable on an empty string while a minus sign remains to remove.
			_clearButton.interactable = _eraseButton.interactable = _isNegative || _strValue.Length > 0;
			_dotButton.interactable = Context.DecimalsCount > 0 && dotIndex < 0;
			ApplyButton.interactable = !(lowerThanMin || greaterThanMax);
			foreach (var selectable in _numPad)
				selectable.interactable = isValid;
		}

		private string FormatPreview()
		{
			// Produces, for example, "-12_" followed by the postfix, with '_' placed after the
			// typed digits.
			_previewBuilder.Clear();
			if (_isNegative)
				_previewBuilder.Append('-');
			_previewBuilder.Append(_strValue);
			_previewBuilder.Append('_');
			_previewBuilder.Append(Context.Postfix);
			return _previewBuilder.ToString();
		}

		private void FlipSign()
		{
			_isNegative = !_isNegative;
			UpdateValue();
		}

		private void Clear()
		{
			_valueBuilder.Clear();
			// Clearing drops the sign as well as the digits.
			_isNegative = false;
			UpdateValue();
		}

		private void RemoveLastSymbol()
		{
			// With no digits left to erase, a remaining minus sign is removed instead.
			if (_valueBuilder.Length == 0)
			{
				if (_isNegative)
					FlipSign();
				return;
			}

			_valueBuilder.Remove(_valueBuilder.Length - 1, 1);
			UpdateValue();
		}

		private void AppendSymbol(char symbol)
		{
			_valueBuilder.Append(symbol);
			UpdateValue();
		}

		private bool TryParse(string str, out float result)
		{
			try
			{
				// The string holds only the magnitude, so the sign is applied after parsing.
				result = float.Parse(str, Context.FormatInfo) * (_isNegative ? -1f : 1f);
				return true;
			}
			catch (Exception)
			{
				result = 0f;
				return false;
			}
		}

		/// <summary>
		/// Drops leading zeros but keeps one before a dot and always leaves at least one character:
		/// "007" becomes "7", "00.5" becomes "0.5" and "000" becomes "0". The builder is reloaded
		/// so later keys continue from the trimmed text.
		/// </summary>
		private void TrimZeros()
		{
			if (_strValue.Length <= 1)
				return;

			var index = 0;
			foreach (var c in _strValue)
			{
				switch (c)
				{
					case '0':
						++index;
						continue;
					case '.':
						// Stepping back one keeps a single zero in front of the dot.
						--index;
						break;
				}
				break;
			}

			if (index <= 0)
				return;

			_strValue = _strValue.Substring(Mathf.Min(index, _strValue.Length - 1));
			_valueBuilder.Clear();
			_valueBuilder.Append(_strValue);
		}
	}
}
