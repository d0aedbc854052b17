/*
 * Tab for the simple trail's shape: type, length, width, Z offset and mesh resolution. These
 * values live in two config observables, MeshSettings and MaterialSettings. Construct reads both
 * once, without adding a listener, then enables the tab. OnValidate writes the edited values back
 * to both observables with this tab as the source.
 */
using BelbeVo.Trails;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSimpleTrail;

internal class SimpleTrailMeshTab : AbstractSettingsList
{
	[SolvarenEnumField(Header = "Trail Type", Label = "Trail Type")]
	private SimpleTrailType _trailType;

	/// <summary>
	/// Length is in seconds, limited to between 0 and 5.
	/// </summary>
	[SolvarenNumberField(Header = "Trail Length", Label = "Length", Postfix = "<size=70%> s</size>", MinValue = 0f, MaxValue = 5f)]
	private float _trailLength;

	[SolvarenNumberField(Header = "Trail Width", Label = "Width", Postfix = "<size=70%> m</size>")]
	private float _width;

	[SolvarenNumberField(Header = "Trail ZOffset", Label = "ZOffset", Postfix = "<size=70%> m</size>")]
	private float _offset;

	[SolvarenHeader(Text = "Mesh Resolution")]
	[SolvarenNumberField(Header = "Vertical Resolution", Label = "Vertical", DecimalsCount = 0, MinValue = 1f, MaxValue = 2000f)]
	private float _verticalResolution;

	[SolvarenNumberField(Header = "Horizontal Resolution", Label = "Horizontal", DecimalsCount = 0, MinValue = 1f, MaxValue = 30f)]
	private float _horizontalResolution;

	private SimpleTrailConfig _config;

	private bool _constructed;

	public void Construct(SimpleTrailConfig config)
	{
		_config = config;
		TrailMeshSettings value = config.MeshSettings.Value;
		_verticalResolution = value.VerticalResolution;
		_horizontalResolution = value.HorizontalResolution;
		_trailLength = value.TrailLength;
		SimpleTrailMaterialManager.Settings materialSettings = config.MaterialSettings.Value;
		_trailType = materialSettings.trailType;
		_offset = materialSettings.offset;
		_width = materialSettings.width;
		_constructed = true;
		ReceiveValues();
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
		// A new mesh value is built from the three fields, so any other TrailMeshSettings member
		// takes its default. The material value is instead copied from the stored one.
		TrailMeshSettings trailMeshSettings = new TrailMeshSettings
		{
			VerticalResolution = Mathf.RoundToInt(_verticalResolution),
			HorizontalResolution = Mathf.RoundToInt(_horizontalResolution),
			TrailLength = _trailLength
		};
		SimpleTrailMaterialManager.Settings value = _config.MaterialSettings.Value;
		value.trailType = _trailType;
		value.offset = _offset;
		value.width = _width;
		// The mesh and material observables are set separately, so listeners on each are notified
		// on their own.
		_config.MeshSettings.SetValue(trailMeshSettings, this);
		_config.MaterialSettings.SetValue(value, this);
	}
}
