/*
 * Dialog for editing six input drivers, A to F, held in an observable InputDriversConfig. Choosing
 * a driver copies its settings into five small input contexts that back the source, feature,
 * invert, toggle and threshold controls. Each context change writes the new value into the working
 * copy of that driver, stores it back into the matching config slot and previews the whole config
 * on the dialog's context. Apply passes Context.Value to SetValue and closes; Cancel cancels the
 * preview and closes. Listeners added in OnInitialize are removed in OnDispose.
 */
using System;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using BelbeVo.UI.Dialogs;

namespace BelbeVo.UI.ControllerBindings
{
	public class ControllerBindingsModal : AbstractSolvarenDialog<IObservableValue<InputDriversConfig>>
	{
		/// <summary>
		/// Text of the six driver tab buttons, found by id in the markup; their face color marks
		/// the selected driver.
		/// </summary>
		[UIComponent("ButtonA")]
		[UsedImplicitly]
		private TextMeshProUGUI _buttonAText;
		
		[UIComponent("ButtonB")]
		[UsedImplicitly]
		private TextMeshProUGUI _buttonBText;

		[UIComponent("ButtonC")]
		[UsedImplicitly]
		private TextMeshProUGUI _buttonCText;
		
		[UIComponent("ButtonD")]
		[UsedImplicitly]
		private TextMeshProUGUI _buttonDText;
		
		[UIComponent("ButtonE")]
		[UsedImplicitly]
		private TextMeshProUGUI _buttonEText;

		[UIComponent("ButtonF")]
		[UsedImplicitly]
		private TextMeshProUGUI _buttonFText;
		
		/// <summary>
		/// Shows the input feature name of the selected driver; it is updated on selection and when
		/// the feature selector reports a new name.
		/// </summary>
		[UIComponent("InputFeatureButton")]
		[UsedImplicitly]
		private TextMeshProUGUI _featureButtonText;

		/// <summary>
		/// Active only while the selected driver is a toggle; SelectDriver and OnIsToggleChanged
		/// switch it.
		/// </summary>
		[UIObject("ThresholdSliderContainer")]
		[UsedImplicitly]
		private GameObject _thresholdSliderContainer;
		
		/// <summary>
		/// Field components created in Awake and handed to the markup under these ids.
		/// </summary>
		[UIValue("SourceField")]
		private EnumField _sourceField;
        
		[UIValue("InvertField")]
		private BoolField _invertField;
		
		[UIValue("IsToggleField")]
		private BoolField _isToggleField;
		
		[UIValue("ToggleThresholdField")]
		private SliderField _thresholdSlider;

		private readonly EnumInputContext _sourceContext = new EnumInputContext(typeof(InputDriverSource))
		{
			Label = "Input Source",
		};
		
		private readonly BoolInputContext _invertContext = new BoolInputContext
		{
			Label = "Invert",
		};
		
		private readonly BoolInputContext _isToggleContext = new BoolInputContext
		{
			Label = "Use as Toggle",
		};
		
		/// <summary>
		/// The context accepts -1 to 1, while OnInitialize narrows the slider's own bounds to 0 to
		/// 1.
		/// </summary>
		private readonly NumberInputContext _thresholdSliderContext = new NumberInputContext
		{
			Header = "Toggle Threshold",
			Label = "Threshold",
			MinValue = -1,
			MaxValue = 1,
		};

		private readonly InputFeatureContext _inputFeatureContext = new InputFeatureContext
		{
			Header = "Input Feature",
			Label = "Input Feature"
		};

		/// <summary>
		/// Starts at driver A, so the first context change shows driver A.
		/// </summary>
		private DriverValueType _selectedDriver = DriverValueType.InputDriverA;
		/// <summary>
		/// Working copy of the selected driver's settings; the change handlers edit it, and
		/// UpdateContextPreview writes it back into the config.
		/// </summary>
		private InputDriverSettings _selectedDriverSettings;

		/// <summary>
		/// OnInitialize calls SetContext on these four fields, so they must exist before it runs.
		/// </summary>
		private void Awake()
		{
			_sourceField = Instantiate<EnumField>(transform);
			_invertField = Instantiate<BoolField>(transform);
			_isToggleField = Instantiate<BoolField>(transform);
			_thresholdSlider = Instantiate<SliderField>(transform);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
            
			_sourceField.SetContext(_sourceContext);
			_invertField.SetContext(_invertContext);
			_isToggleField.SetContext(_isToggleContext);
			_thresholdSlider.SetContext(_thresholdSliderContext);
			_thresholdSlider.OverrideBounds(0, 1);
			_thresholdSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
			
			// Each handler added here has a matching removal in OnDispose; add or drop them in
			// pairs.
			_sourceContext.AddStateListener(OnSourceChanged, this);
			_inputFeatureContext.AddStateListener(OnInputFeatureChanged, this);
			_invertContext.AddStateListener(OnInvertChanged, this);
			_isToggleContext.AddStateListener(OnIsToggleChanged, this);
			_thresholdSliderContext.AddStateListener(OnToggleThresholdChanged, this);
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			
			_sourceContext.RemoveStateListener(OnSourceChanged);
			_inputFeatureContext.RemoveStateListener(OnInputFeatureChanged);
			_invertContext.RemoveStateListener(OnInvertChanged);
			_isToggleContext.RemoveStateListener(OnIsToggleChanged);
			_thresholdSliderContext.RemoveStateListener(OnToggleThresholdChanged);
		}

		private void SelectDriver(DriverValueType driverValueType)
		{
			// Without a context there is no config to read, so the selection and the controls are
			// left unchanged.
			if (Context == null)
				return;

			_selectedDriver = driverValueType;
			// Any value other than B to F, including A, reads driver A's settings, matching the
			// default arm of UpdateContextPreview.
			_selectedDriverSettings = driverValueType switch
			{
				DriverValueType.InputDriverB => Context.Value.inputDriverB,
				DriverValueType.InputDriverC => Context.Value.inputDriverC,
				DriverValueType.InputDriverD => Context.Value.inputDriverD,
				DriverValueType.InputDriverE => Context.Value.inputDriverE,
				DriverValueType.InputDriverF => Context.Value.inputDriverF,
				_ => Context.Value.inputDriverA
			};

			_featureButtonText.text = _selectedDriverSettings.inputFeatureName;
			_thresholdSliderContainer.SetActive(_selectedDriverSettings.isToggle);

			// Loads the chosen driver's values into the five sub-contexts that back the controls,
			// with this dialog as the source.
			_sourceContext.SetValue(_selectedDriverSettings.source, this);
			_inputFeatureContext.SetValue(_selectedDriverSettings.inputFeatureName, this);
			_invertContext.SetValue(_selectedDriverSettings.invert, this);
			_isToggleContext.SetValue(_selectedDriverSettings.isToggle, this);
			_thresholdSliderContext.SetValue(_selectedDriverSettings.toggleThreshold, this);

			UpdateButtons();
		}

		private void UpdateContextPreview()
		{
			// Reads the current config, replaces only the slot of the selected driver with the
			// working copy, and previews the result; committing is left to ApplyOnClick.
			var driversConfig = Context.Value;
			switch (_selectedDriver)
			{
				case DriverValueType.InputDriverB:
					driversConfig.inputDriverB = _selectedDriverSettings;
					break;
				case DriverValueType.InputDriverC:
					driversConfig.inputDriverC = _selectedDriverSettings;
					break;
				case DriverValueType.InputDriverD:
					driversConfig.inputDriverD = _selectedDriverSettings;
					break;
				case DriverValueType.InputDriverE:
					driversConfig.inputDriverE = _selectedDriverSettings;
					break;
				case DriverValueType.InputDriverF:
					driversConfig.inputDriverF = _selectedDriverSettings;
					break;
				// Mirrors SelectDriver: any driver value outside B to F is stored in slot A.
				default:
					driversConfig.inputDriverA = _selectedDriverSettings;
					break;
			}
			Context.PreviewValue(driversConfig, this);
		}

		private void OnSourceChanged(Enum value, ObservableValueState state)
		{
			// The enum context reports a plain Enum, which is cast back to the driver source type.
			_selectedDriverSettings.source = (InputDriverSource)value;
			UpdateContextPreview();
		}

		private void OnInputFeatureChanged(string value, ObservableValueState state)
		{
			_selectedDriverSettings.inputFeatureName = value;
			_featureButtonText.text = value;
			UpdateContextPreview();
		}

		private void OnInvertChanged(bool value, ObservableValueState state)
		{
			_selectedDriverSettings.invert = value;
			UpdateContextPreview();
		}
		
		private void OnIsToggleChanged(bool value, ObservableValueState state)
		{
			_selectedDriverSettings.isToggle = value;
			_thresholdSliderContainer.SetActive(value);
			UpdateContextPreview();
		}
		
		private void OnToggleThresholdChanged(float value, ObservableValueState state)
		{
			_selectedDriverSettings.toggleThreshold = value;
			UpdateContextPreview();
		}

		/// <summary>
		/// Re-reads the same driver from the new config, keeping the current selection.
		/// </summary>
		protected override void OnContextChanged()
		{
			SelectDriver(_selectedDriver);
		}
		
		[UIAction("InputFeatureButtonOnClick")]
		[UsedImplicitly]
		protected void InputFeatureButtonOnClick()
		{
			// The selector edits _inputFeatureContext, so a chosen name comes back through
			// OnInputFeatureChanged.
			SolvarenModalSystem.OpenModal<InputFeatureSelector>(RootNode, _inputFeatureContext);
		}
		
		[UIAction("ButtonAOnClick")]
		[UsedImplicitly]
		protected void ButtonAOnClick()
		{
			SelectDriver(DriverValueType.InputDriverA);
		}
		
		[UIAction("ButtonBOnClick")]
		[UsedImplicitly]
		protected void ButtonBOnClick()
		{
			SelectDriver(DriverValueType.InputDriverB);
		}
		
		[UIAction("ButtonCOnClick")]
		[UsedImplicitly]
		protected void ButtonCOnClick()
		{
			SelectDriver(DriverValueType.InputDriverC);
		}
		
		[UIAction("ButtonDOnClick")]
		[UsedImplicitly]
		protected void ButtonDOnClick()
		{
			SelectDriver(DriverValueType.InputDriverD);
		}
		
		[UIAction("ButtonEOnClick")]
		[UsedImplicitly]
		protected void ButtonEOnClick()
		{
			SelectDriver(DriverValueType.InputDriverE);
		}
		
		[UIAction("ButtonFOnClick")]
		[UsedImplicitly]
		protected void ButtonFOnClick()
		{
			SelectDriver(DriverValueType.InputDriverF);
		}
		
		[UIAction("CancelOnClick")]
		[UsedImplicitly]
		protected void CancelOnClick()
		{
			// The null-conditional lets Cancel close the dialog even when no context is set.
			Context?.CancelPreview(this);
			Close();
		}
        
		[UIAction("ApplyOnClick")]
		[UsedImplicitly]
		protected void ApplyOnClick()
		{
			// Passes Context.Value back through SetValue with this dialog as source, then closes;
			// unlike Cancel, it assumes a context is set.
			Context.SetValue(Context.Value, this);
			Close();
		}
		
		private void UpdateButtons()
		{
			UpdateButton(_buttonAText, _selectedDriver == DriverValueType.InputDriverA);
			UpdateButton(_buttonBText, _selectedDriver == DriverValueType.InputDriverB);
			UpdateButton(_buttonCText, _selectedDriver == DriverValueType.InputDriverC);
			UpdateButton(_buttonDText, _selectedDriver == DriverValueType.InputDriverD);
			UpdateButton(_buttonEText, _selectedDriver == DriverValueType.InputDriverE);
			UpdateButton(_buttonFText, _selectedDriver == DriverValueType.InputDriverF);
		}
		
		private static void UpdateButton(TextMeshProUGUI text, bool selected)
		{
			// The selected driver's button text turns cyan; the others use a light grey of 0.8 in
			// each channel.
			text.faceColor = selected ? Color.cyan : new Color(0.8f, 0.8f, 0.8f);
		}
	}
}
