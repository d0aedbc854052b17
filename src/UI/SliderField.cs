/*
 * Slider field whose fill is drawn by a material that receives the normalized value, a color and a
 * blending mode. Pressing on the image sets a target position. Each LateUpdate eases the shown
 * position toward that target, maps it through the active range to a real value and applies it as
 * non-final. Final values arriving in OnValueChanged snap both positions at once. The value label
 * is rebuilt and repositioned only when marked dirty, and the edit button opens a NumberPicker on
 * the same context.
 */
using System;
using System.Collections;
using System.Text;
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using BelbeVo.Rendering;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
	public class SliderField : AbstractInputFieldWithImage<float, NumberInputContext>
	{
		[JetBrains.Annotations.UsedImplicitly]
		[UIComponent("TextContainer")] private protected Transform TextContainer = null!;
		[JetBrains.Annotations.UsedImplicitly]
		[UIComponent("TextComponent")] private protected TextMeshProUGUI TextComponent = null!;

		private readonly StringBuilder _textBuilder = new StringBuilder(16);
		private RectTransform _sliderRect = null!;

		private bool _textIsDirty = true;
		private Range _contextRange = new Range(0f, 1f);
		private bool _useOverrideRange = false;
		private Range _overrideRange = new Range(0f, 1f);

		private const float Epsilon = 1e-5f;
		private const float LerpCoefficient = 10f;
		/// <summary>
		/// _normalizedValue is the shown position in 0..1 and _targetNormalizedValue is where it
		/// eases to. _set means the target has been reached and its value applied.
		/// </summary>
		private float _normalizedValue, _targetNormalizedValue;
		private bool _set = false;
		private float _realValue;

		private Color _color = new Color(0.06f, 0.06f, 0.06f, 0f);
		private BlendingMode _blendingMode;

		#region Callbacks

		private void Awake()
		{
			SetMaterial(BundleLoader.Materials.numberSliderMaterial);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			TextComponent.raycastTarget = false;
			TextComponent.gameObject.AddComponent<TextFix>()
				.OnEnableEvent += () =>
				{
					_textIsDirty = true;
				};

			_sliderRect = ImageObject.GetComponent<RectTransform>();

			PointerListener.Custom(ImageObject, OnDragStateChanged);

			_textIsDirty = true;
		}

		private void OnDragStateChanged(bool isPressed, bool isHovered, Vector2 localPoint, Vector2 localPointNormalized)
		{
			// Maps x from -1..1 to 0..1, so -1 gives 0 and 0 gives 0.5. On release the target
			// freezes at the current position, which stops the motion.
			_targetNormalizedValue = isPressed
				? (localPointNormalized.x + 1f) / 2f
				: _normalizedValue;
		}

		protected override void OnContextChanged()
		{
			base.OnContextChanged();

			_contextRange = new Range(Context.MinValue, Context.MaxValue);
			_textIsDirty = true;
		}

		protected override void OnValueChanged(float value, ObservableValueState state)
		{
			// Only final values move the slider. Setting _set leaves UpdateValue idle, because the
			// target and the position now match.
			if (state != ObservableValueState.Final)
				return;

			_targetNormalizedValue = _normalizedValue = Range.GetRatioClamped(value);
			_realValue = value;
			_set = true;
			_textIsDirty = true;
			MarkMaterialPropertiesDirty();
		}

		protected override void OnEditButtonWasClicked()
		{
			SolvarenModalSystem.OpenModal<NumberPicker>(RootNode, Context);
		}

		#endregion

		private void UpdateTextIfDirty()
		{
			// Skipped until a context exists, because the text needs its formatter and postfix.
			if (!_textIsDirty || Context == null)
				return;

			_textIsDirty = false;

			// For a position of 0.75 on a rect 200 wide, sliderPosition is 50, and the label is
			// pulled back toward the center by half its width plus 2. Mathf.Sign(0) is 1, so at
			// the exact middle the label shifts left.
			var sliderPosition = (_normalizedValue - 0.5f) * _sliderRect.rect.width;
			TextComponent.text = FormatTextWithUnit();
			TextContainer.localPosition = new Vector3(sliderPosition - Mathf.Sign(sliderPosition) * (TextComponent.preferredWidth / 2f + 2f), 0f, 0f);
		}

		private string FormatTextWithUnit()
		{
			_textBuilder.Clear();
			_textBuilder.Append(Context.FormatNumber(_realValue));
			_textBuilder.Append(Context.Postfix);
			return _textBuilder.ToString();
		}

		/// <summary>
		/// The override range replaces the context's min and max only while _useOverrideRange is
		/// set.
		/// </summary>
		private Range Range => !_useOverrideRange ? _contextRange : _overrideRange;

		public void OverrideBounds(float min, float max, bool useOverride = true)
		{
			_useOverrideRange = useOverride;
			// Nothing is recomputed here: the new bounds apply the next time a value is mapped
			// through Range, and passing false reverts to the context range.
			_overrideRange = new Range(min, max);
		}

		protected void LateUpdate()
		{
			UpdateValue();
			UpdateTextIfDirty();
		}

		private void UpdateValue()
		{
			if (Mathf.Abs(_targetNormalizedValue - _normalizedValue) < Epsilon)
			{
				// Once the position is within Epsilon of the target, it snaps there and one last
				// value is applied. After that, frames return early until the target moves again.
				if (_set)
					return;

				_normalizedValue = _targetNormalizedValue;
				_set = true;
			}
			else
			{
				// Eases by deltaTime times 10 each frame, which at 60 fps closes about a sixth of
				// the remaining gap per frame.
				_normalizedValue = Mathf.Lerp(_normalizedValue, _targetNormalizedValue, Time.deltaTime * LerpCoefficient);
				_set = false;
			}
			_normalizedValue = Mathf.Clamp01(_normalizedValue);
			_realValue = Range.GetValueClamped(_normalizedValue);

			_textIsDirty = true;
			MarkMaterialPropertiesDirty();

			// Applied as non-final on every frame that moves, plus the final snapping frame.
			ApplyValue(_realValue, false);
		}

		public void SetColor(Color color, BlendingMode blendingMode)
		{
			_color = color;
			_blendingMode = blendingMode;
			MarkMaterialPropertiesDirty();
		}

		protected override void UpdateMaterialProperties(Material material)
		{
			base.UpdateMaterialProperties(material);

			material.SetFloat(NormalizedValuePropertyId, _normalizedValue);
			material.SetColor(ColorPropertyId, _color);
			// The additive mode sets the shader flag.
			material.SetFloat(IsAdditivePropertyId, _blendingMode is BlendingMode.Add ? 1f : 0f);
		}

		private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");
		private static readonly int IsAdditivePropertyId = Shader.PropertyToID("_IsAdditive");
		private static readonly int NormalizedValuePropertyId = Shader.PropertyToID("_NormalizedValue");

		/// <summary>
		/// Raises OnEnableEvent at the end of the frame in which it is enabled, marking the label
		/// dirty so its text and position are recomputed after reactivation.
		/// </summary>
		private class TextFix : MonoBehaviour
		{
			public event Action? OnEnableEvent;
			private void OnEnable()
			{
				StartCoroutine(UpdateCoroutine());
			}
			private IEnumerator UpdateCoroutine()
			{
				yield return new WaitForEndOfFrame();
				OnEnableEvent?.Invoke();
			}
		}
	}
}
