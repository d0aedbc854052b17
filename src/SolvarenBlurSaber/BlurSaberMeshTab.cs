/*
 * Settings tab for the blur saber's mesh shape: diameter, Z range, end caps, mesh resolution and
 * profile curve. Construct subscribes to the config's observable Settings. OnSettingsChanged
 * converts the values for display, copies them into the fields and refreshes the widgets.
 * OnValidate converts them back and writes the whole Settings with SetValue. Thickness is shown as
 * a diameter in millimetres, using a pair of reciprocal factors.
 */
using System;
using BelbeVo._4_Modules;
using BelbeVo._4_Modules.SolvarenBlurSaber;
using BelbeVo.Rendering;
using BelbeVo.Sabers;
using static BelbeVo.Sabers.BlurSaber;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo.SolvarenBlurSaber;

internal class BlurSaberMeshTab : AbstractSettingsList
{
    /// <summary>
    /// Only a lower bound of 0; the value is converted to thickness in OnValidate.
    /// </summary>
    [SolvarenNumberField(Header = "Diameter", Label = "Diameter", Postfix = "<size=70%> mm</size>", MinValue = 0)]
    private float _diameterMillimeters;
    
    /// <summary>
    /// x maps to zOffsetFrom and y to zOffsetTo; nothing here requires From to be below To.
    /// </summary>
    [SolvarenVector2Field(Header = "Z Range", Label = "Z Range", Postfix = "<size=70%> m</size>", 
        XLabel = "From", YLabel = "To")]
    private Vector2 _zRange;
    
    [SolvarenBoolField(Header = "Start Cap", Label = "Start Cap")]
    private bool _startCap;
    
    [SolvarenBoolField(Header = "End Cap", Label = "End Cap")]
    private bool _endCap;
    
    /// <summary>
    /// Both resolutions are held as floats for the number fields and rounded to int in OnValidate.
    /// </summary>
    [SolvarenHeader(Text = "Mesh Resolution")]
    [SolvarenNumberField(Header = "Vertical Resolution", Label = "Vertical", 
        DecimalsCount = 0, MinValue = 1, MaxValue = 100)]
    private float _verticalResolution;
    
    [SolvarenNumberField(Header = "Horizontal Resolution", Label = "Horizontal", 
        DecimalsCount = 0, MinValue = 1, MaxValue = 100)]
    private float _horizontalResolution;

    [SolvarenCurveField]
    private readonly CurveInputContext _profileCurve = new()
    {
        Header = "Saber Profile",
        Label = "Saber Profile"
    };
    
    private IObservableValue<Settings>? _settings;
    private bool _constructed;

    /// <summary>
    /// The two factors are reciprocals (1 / 22.4 ≈ 0.0446428), so a thickness of 1 shows as 22.4
    /// mm, and 22.4 mm converts back to about 1.0; float rounding can leave a tiny drift after a
    /// round trip.
    /// </summary>
    private const float ThicknessToDiameterMillimeters = 22.400002f;
    private const float DiameterMillimetersToThickness = 0.044642854f;

    public void Construct(BlurSaberConfig config)
    {
        _settings = config.SaberSettings;
        _settings.AddStateListener(OnSettingsChanged, this);
        // Set before ReceiveValues so the refresh is not skipped by the guard.
        _constructed = true;
        
        ReceiveValues();
    }

    public override void DisposeUIGroup()
    {
        base.DisposeUIGroup();
        _settings?.RemoveStateListener(OnSettingsChanged);
    }

    private void OnSettingsChanged(Settings value, ObservableValueState state)
    {
        _diameterMillimeters = value.thickness * ThicknessToDiameterMillimeters;
        _verticalResolution = value.verticalResolution;
        _horizontalResolution = value.horizontalResolution;
        _profileCurve.SetValue(value.saberProfile, this);
        _zRange = new Vector2(value.zOffsetFrom, value.zOffsetTo);
        _startCap = value.startCap;
        _endCap = value.endCap;
        
        ReceiveValues();
    }

    public override void ReceiveValues()
    {
        if (_constructed == false) return;
        base.ReceiveValues();
    }

    public override void OnValidate()
    {
        if (_constructed == false) return;

        var settings = _settings!.Value;
        // Converting back: 11.2 mm × 0.044642854 ≈ 0.5 thickness.
        settings.thickness = _diameterMillimeters * DiameterMillimetersToThickness;
        settings.zOffsetFrom = _zRange.x;
        settings.zOffsetTo = _zRange.y;
        settings.saberProfile = _profileCurve.Value;
        settings.startCap = _startCap;
        settings.endCap = _endCap;
        // Mathf.RoundToInt rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
        settings.verticalResolution = Mathf.RoundToInt(_verticalResolution);
        settings.horizontalResolution = Mathf.RoundToInt(_horizontalResolution);
        
        _settings.SetValue(settings, this);
    }
}
