/*
 * Settings tab for the simple trail material: mask resolutions, length and width mappings, a
 * distortion toggle and render settings. Construct wires the sub-groups to this tab and listens to
 * the config's MaterialSettings. Each change copies the stored values into the fields and
 * sub-groups and refreshes the UI. User edits arrive in OnValidate, which rebuilds the settings
 * from the current stored value and writes them back with this tab as the source. _constructed
 * keeps ReceiveValues and OnValidate inert until a config is attached.
 */
using IPA.Utilities;
using BelbeVo.Rendering;
using BelbeVo.Trails;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSimpleTrail;

internal class SimpleTrailMaterialTab : AbstractSettingsList
{
	/// <summary>
	/// Resolutions are edited as floats and rounded on write, for example 511.6 becomes 512.
	/// </summary>
	[SolvarenHeader(Text = "Quality")]
	[SolvarenNumberField(Header = "Main resolution", Label = "Main resolution", Postfix = "<size=70%> px</size>", DecimalsCount = 0, MinValue = 1f, MaxValue = 4096f)]
	private float _mainMaskResolution;

	[SolvarenNumberField(Header = "Drivers resolution", Label = "Drivers resolution", Postfix = "<size=70%> px</size>", DecimalsCount = 0, MinValue = 1f, MaxValue = 4096f)]
	private float _driversMaskResolution;

	[SolvarenHeader(Text = "Length Mappings")]
	[SolvarenInclude]
	private readonly SimpleMappingsUIGroup _lengthMappingsUIGroup = new SimpleMappingsUIGroup();

	[SolvarenHeader(Text = "Width Mappings")]
	[SolvarenInclude]
	private readonly SimpleMappingsUIGroup _widthMappingsUIGroup = new SimpleMappingsUIGroup();

	[SolvarenHeader(Text = "Screen Distortion (experimental)")]
	[SolvarenBoolField(Label = "Enabled")]
	private bool _useDistortionMaterial;

	[SolvarenNumberField(Header = "Distortion Multiplier", Label = "Distortion Multiplier")]
	private float _distortionMultiplier;

	[SolvarenHeader(Text = "Render")]
	[SolvarenInclude]
	private readonly SolvarenMaterialRenderUIGroup _renderSettingsUIGroup = new SolvarenMaterialRenderUIGroup();

	private IObservableValue<SimpleTrailMaterialManager.Settings> _settings;

	private bool _constructed;

	private BlendingMode _blendingMode;

	public void Construct(SimpleTrailConfig config)
	{
		// The sub-groups are constructed before the listener is attached, because
		// OnMaterialSettingsChanged writes into them.
		_renderSettingsUIGroup.Construct(this);
		_lengthMappingsUIGroup.Construct(this);
		_widthMappingsUIGroup.Construct(this);
		_settings = config.MaterialSettings;
		_settings.AddStateListener(OnMaterialSettingsChanged, this);
		_constructed = true;
		ReceiveValues();
	}

	public override void DisposeUIGroup()
	{
		base.DisposeUIGroup();
		// The null check covers disposal of a tab whose Construct never ran.
		_settings?.RemoveStateListener(OnMaterialSettingsChanged);
	}

	private void OnMaterialSettingsChanged(SimpleTrailMaterialManager.Settings value, ObservableValueState state)
	{
		_renderSettingsUIGroup.ApplySettings(value.generalSettings);
		_renderSettingsUIGroup.ReceiveValues();
		SimpleTrailMask.Settings maskSettings = value.maskSettings;
		_mainMaskResolution = maskSettings.mainMaskResolution;
		_driversMaskResolution = maskSettings.driversMaskResolution;
		_lengthMappingsUIGroup.Mappings = maskSettings.lengthMappings;
		_lengthMappingsUIGroup.ReceiveValues();
		_widthMappingsUIGroup.Mappings = maskSettings.widthMappings;
		_widthMappingsUIGroup.ReceiveValues();
		_useDistortionMaterial = value.materialType == MaterialType.Distortion;
		_distortionMultiplier = value.distortionMultiplier;
		// The sub-groups refresh first, then this tab's own fields. The blending check runs last,
		// so it sees the render group's new mode.
		ReceiveValues();
		UpdateBlendingMode();
	}

	public override void ReceiveValues()
	{
		if (_constructed)
		{
			base.ReceiveValues();
		}
	}

	public override void OnValidate()
	{
		if (!_constructed)
		{
			return;
		}
		// Building from the current stored value keeps any settings this tab does not show
		// unchanged.
		SolvarenMaterialManager.Settings settings = _renderSettingsUIGroup.GetSettings(_settings.Value.generalSettings);
		SimpleTrailMask.Settings maskSettings = _settings.Value.maskSettings;
		// Mathf.RoundToInt turns the float UI value into an integer resolution within the field's
		// 1 to 4096 range.
		maskSettings.mainMaskResolution = Mathf.RoundToInt(_mainMaskResolution);
		maskSettings.driversMaskResolution = Mathf.RoundToInt(_driversMaskResolution);
		maskSettings.lengthMappings = _lengthMappingsUIGroup.Mappings;
		maskSettings.widthMappings = _widthMappingsUIGroup.Mappings;
		SimpleTrailMaterialManager.Settings value = _settings.Value;
		// The toggle maps to only two material types: Distortion when checked, Default otherwise.
		value.materialType = (_useDistortionMaterial ? MaterialType.Distortion : MaterialType.Default);
		value.distortionMultiplier = _distortionMultiplier;
		value.generalSettings = _renderSettingsUIGroup.GetSettings(settings);
		value.maskSettings = maskSettings;
		_settings.SetValue(value, this);
		UpdateBlendingMode();
	}

	private void UpdateBlendingMode()
	{
		// Mappings are told about the blending mode only when it differs from the last one
		// forwarded.
		if (_blendingMode != _renderSettingsUIGroup._blendingMode)
		{
			_blendingMode = _renderSettingsUIGroup._blendingMode;
			_lengthMappingsUIGroup.SetBlendingMode(_blendingMode);
			_widthMappingsUIGroup.SetBlendingMode(_blendingMode);
		}
	}
}
