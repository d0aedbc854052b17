/*
 * Modal editor for a TweaksConfig, a set of six effect multipliers. Each multiplier is shown on
 * its own slider as a percentage. OnValueChanged scales the incoming config by 100 into the slider
 * contexts, and each slider handler divides by 100, stores the result in the working copy and
 * previews it. OnResume reloads the sliders from the context's current value, and the Default
 * button previews the identity config. TweaksInputContext only adds the constructors the base
 * InputContext needs for this type.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI.Tweaks
{
	/// <summary>
	/// Forwards each constructor to InputContext: no value, a starting config, or an existing
	/// observable to wrap.
	/// </summary>
	public class TweaksInputContext : InputContext<TweaksConfig>
	{
		public TweaksInputContext() {}
		public TweaksInputContext(TweaksConfig initialValue) : base(initialValue) {}
		public TweaksInputContext(IObservableValue<TweaksConfig> value) : base(value) {}
	}

	public class TweaksPicker : AbstractInputModal<TweaksConfig, TweaksInputContext>
	{
		/// <summary>
		/// Shows the context's Header, set in OnContextChanged.
		/// </summary>
		[UIComponent("HeaderText")]
		[UsedImplicitly]
		private TextMeshProUGUI _headerText;
		
		/// <summary>
		/// Slider components created in Awake and exposed to the markup under these ids.
		/// </summary>
		[UIValue("ThicknessSlider")]
		[UsedImplicitly]
		private SliderField _thicknessSlider;
		
		[UIValue("BlurSlider")]
		[UsedImplicitly]
		private SliderField _blurSlider;

		[UIValue("TrailLengthSlider")]
		[UsedImplicitly]
		private SliderField _trailLengthSlider;
		
		[UIValue("TrailWidthSlider")]
		[UsedImplicitly]
		private SliderField _trailWidthSlider;
		
		[UIValue("ParticlesCountSlider")]
		[UsedImplicitly]
		private SliderField _particlesCountSlider;
		
		[UIValue("DistortionSlider")]
		[UsedImplicitly]
		private SliderField _distortionSlider;
		
		/// <summary>
		/// Every slider context takes whole percentages from 0 to 1000, with a smaller percent sign
		/// after the number; OnInitialize narrows each slider's own bounds to 0 to 100 or 0 to 200.
		/// </summary>
		private readonly NumberInputContext _thicknessSliderContext = new NumberInputContext
		{
			Header = "Thickness Multiplier",
			Label = "Thickness",
			Postfix = "<size=70%> %</size>",
			DecimalsCount = 0,
			MinValue = 0,
			MaxValue = 1000,
		};
		
		private readonly NumberInputContext _blurSliderContext = new NumberInputContext
		{
			Header = "Motion Blur Multiplier",
			Label = "Motion Blur",
			Postfix = "<size=70%> %</size>",
			DecimalsCount = 0,
			MinValue = 0,
			MaxValue = 1000,
		};

		private readonly NumberInputContext _trailLengthSliderContext = new NumberInputContext
		{
			Header = "Trail Length Multiplier",
			Label = "Trail Length",
			Postfix = "<size=70%> %</size>",
			DecimalsCount = 0,
			MinValue = 0,
			MaxValue = 1000,
		};

		private readonly NumberInputContext _trailWidthSliderContext = new NumberInputContext
		{
			Header = "Tip Trail Width Multiplier",
			Label = "Tip Trail Width",
			Postfix = "<size=70%> %</size>",
			DecimalsCount = 0,
			MinValue = 0,
			MaxValue = 1000,
		};

		private readonly NumberInputContext _particlesCountSliderContext = new NumberInputContext
		{
			Header = "Particles Count Multiplier",
			Label = "Particles Count",
			Postfix = "<size=70%> %</size>",
			DecimalsCount = 0,
			MinValue = 0,
			MaxValue = 1000,
		};
		
		private readonly NumberInputContext _distortionSliderContext = new NumberInputContext
		{
			Header = "Distortion Multiplier",
			Label = "Distortion",
			Postfix = "<size=70%> %</size>",
			DecimalsCount = 0,
			MinValue = 0,
			MaxValue = 1000,
		};
		
		/// <summary>
		/// Working copy of the config being edited; it is replaced by every incoming value and
		/// changed field by field by the slider handlers before each preview.
		/// </summary>
		private TweaksConfig _settings;

		/// <summary>
		/// base.Awake runs first; the sliders created here must exist before OnInitialize binds
		/// them to their contexts.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			_thicknessSlider = Instantiate<SliderField>(transform);
			_blurSlider = Instantiate<SliderField>(transform);
			_trailLengthSlider = Instantiate<SliderField>(transform);
			_trailWidthSlider = Instantiate<SliderField>(transform);
			_particlesCountSlider = Instantiate<SliderField>(transform);
			_distortionSlider = Instantiate<SliderField>(transform);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			
			_thicknessSlider.SetContext(_thicknessSliderContext);
			_thicknessSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
			// The thickness and blur sliders span 0 to 100 percent, the four below 0 to 200.
			_thicknessSlider.OverrideBounds(0, 100);

			_blurSlider.SetContext(_blurSliderContext);
			_blurSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
			_blurSlider.OverrideBounds(0, 100);

			_trailLengthSlider.SetContext(_trailLengthSliderContext);
			_trailLengthSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
			_trailLengthSlider.OverrideBounds(0, 200);
			
			_trailWidthSlider.SetContext(_trailWidthSliderContext);
			_trailWidthSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
			_trailWidthSlider.OverrideBounds(0, 200);
			
			_particlesCountSlider.SetContext(_particlesCountSliderContext);
			_particlesCountSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
			_particlesCountSlider.OverrideBounds(0, 200);
			
			_distortionSlider.SetContext(_distortionSliderContext);
			_distortionSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
			_distortionSlider.OverrideBounds(0, 200);

			// Each listener added here is removed in OnDispose; the two lists must stay in step.
			_thicknessSliderContext.AddStateListener(OnThicknessChanged, this);
			_blurSliderContext.AddStateListener(OnBlurChanged, this);
			_trailLengthSliderContext.AddStateListener(OnTrailLengthChanged, this);
			_trailWidthSliderContext.AddStateListener(OnTrailWidthChanged, this);
			_particlesCountSliderContext.AddStateListener(OnParticlesCountChanged, this);
			_distortionSliderContext.AddStateListener(OnDistortionChanged, this);
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			
			_thicknessSliderContext.RemoveStateListener(OnThicknessChanged);
			_blurSliderContext.RemoveStateListener(OnBlurChanged);
			_trailLengthSliderContext.RemoveStateListener(OnTrailLengthChanged);
			_trailWidthSliderContext.RemoveStateListener(OnTrailWidthChanged);
			_particlesCountSliderContext.RemoveStateListener(OnParticlesCountChanged);
			_distortionSliderContext.RemoveStateListener(OnDistortionChanged);
		}

		protected override void OnContextChanged()
		{
			// A new context only changes the header; the sliders are refreshed by OnResume and
			// OnValueChanged.
			_headerText.text = Context.Header;
		}

		protected override void OnResume()
		{
			// Pushes the context's current value through OnValueChanged as a final state, so the
			// sliders match it when the modal resumes.
			OnValueChanged(Context.Value, ObservableValueState.Final);
		}
		
		protected override void OnValueChanged(TweaksConfig value, ObservableValueState state)
		{
			// Keeps the whole config as the working copy, then shows each multiplier times 100;
			// for example, a thicknessMultiplier of 1.25 appears as 125 with no decimals.
			_settings = value;
			_thicknessSliderContext.SetValue(value.thicknessMultiplier * 100f, this);
			_blurSliderContext.SetValue(value.blurMultiplier * 100f, this);
			_trailLengthSliderContext.SetValue(value.trailLengthMultiplier * 100f, this);
			_trailWidthSliderContext.SetValue(value.trailWidthMultiplier * 100f, this);
			_particlesCountSliderContext.SetValue(value.particlesCountMultiplier * 100f, this);
			_distortionSliderContext.SetValue(value.distortionMultiplier * 100f, this);
		}

		private void OnThicknessChanged(float value, ObservableValueState state)
		{
			// Converts the percentage back to a multiplier, so 75 becomes 0.75, and previews the
			// updated working copy; the other five handlers follow the same pattern.
			_settings.thicknessMultiplier = value / 100;
			PreviewValue(_settings);
		}
		
		private void OnBlurChanged(float value, ObservableValueState state)
		{
			_settings.blurMultiplier = value / 100;
			PreviewValue(_settings);
		}

		private void OnTrailLengthChanged(float value, ObservableValueState state)
		{
			_settings.trailLengthMultiplier = value / 100;
			PreviewValue(_settings);
		}
		
		private void OnTrailWidthChanged(float value, ObservableValueState state)
		{
			_settings.trailWidthMultiplier = value / 100;
			PreviewValue(_settings);
		}

		private void OnParticlesCountChanged(float value, ObservableValueState state)
		{
			_settings.particlesCountMultiplier = value / 100;
			PreviewValue(_settings);
		}

		private void OnDistortionChanged(float value, ObservableValueState state)
		{
			_settings.distortionMultiplier = value / 100;
			PreviewValue(_settings);
		}

		[UIAction("DefaultOnClick")]
		[UsedImplicitly]
		private void DefaultOnClick()
		{
			// Previews the identity config; the flag passed with it makes the sliders refresh to
			// 100 percent, and Cancel still returns to the value the picker was opened with.
			PreviewValue(TweaksConfig.Identity, true);
		}
	}
}
