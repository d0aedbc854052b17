/*
 * Settings tab that edits the blur saber's handle, render, quality and mask values through
 * attribute-driven UI fields backed by the private fields below. Construct subscribes the tab to
 * the config's shared observable Settings. OnSettingsChanged copies each incoming value into the
 * fields and the included groups, then refreshes the widgets with ReceiveValues. OnValidate goes
 * the other way: it reads the current Settings, overwrites every member this tab owns, and writes
 * the result back with SetValue. Both ReceiveValues and OnValidate return early until Construct
 * has run, since before that there is no settings source.
 */
using System.Collections.Generic;
using BelbeVo._4_Modules;
using BelbeVo._4_Modules.SolvarenBlurSaber;
using BelbeVo.Rendering;
using BelbeVo.Sabers;
using static BelbeVo.Sabers.BlurSaber;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;

namespace BelbeVo.SolvarenBlurSaber;

internal class BlurSaberMaterialTab : AbstractSettingsList
{
    /// <summary>
    /// The slider shows no decimals, yet OnValidate copies this float as is; render queue and the
    /// resolutions are the only values rounded there.
    /// </summary>
    [SolvarenHeader(Text = "Handle")]
    [SolvarenSliderField(Header = "Handle Roughness", Label = "Handle Roughness", 
        DecimalsCount = 0, MinValue = 1, MaxValue = 8)]
    private float _handleRoughness;
    
    [SolvarenColorField(Header = "Handle Color", Label = "Handle Color", 
        BlendingMode = BlendingMode.AlphaBlend)]
    private UnityEngine.Color _handleColor;
    
    /// <summary>
    /// Held as a float for the number field and rounded with Mathf.RoundToInt in OnValidate, so
    /// 2500.6 is stored as 2501.
    /// </summary>
    [SolvarenHeader(Text = "Render")]
    [SolvarenNumberField(Header = "Render Queue", Label = "Render Queue", 
        DecimalsCount = 0, MinValue = 2001, MaxValue = 5000)]
    private float _renderQueue;
    
    [SolvarenEnumField(Header = "Cull Mode", Label = "Cull Mode")]
    private BlurSaberCullMode _cullMode;
    
    [SolvarenBoolField(Header = "Depth Write", Label = "Depth Write")]
    private bool _depthWrite;
    
    [SolvarenSliderField(Header = "Blur Frames", Label = "Blur Frames", MinValue = 0, MaxValue = 2)]
    private float _blurFrames;
    
    [SolvarenSliderField(Header = "Glow multiplier", Label = "Glow Multiplier", MinValue = 0, MaxValue = 2)]
    private float _glowMultiplier;
    
    /// <summary>
    /// Included child group whose Mappings are copied in by hand in OnSettingsChanged and read back
    /// in OnValidate; it must be given this tab in Construct before use.
    /// </summary>
    [SolvarenHeader(Text = "Blade Mappings")]
    [SolvarenInclude] private readonly SimpleMappingsUIGroup _bladeMappingsUIGroup = new();
    
    [SolvarenHeader(Text = "Quality")]
    [SolvarenNumberField(Header = "Main resolution", Label = "Main resolution", Postfix = "<size=70%> px</size>",
        DecimalsCount = 0, MinValue = 1, MaxValue = 4096)]
    private float _mainMaskResolution;
    
    [SolvarenNumberField(Header = "Drivers resolution", Label = "Drivers resolution", Postfix = "<size=70%> px</size>",
        DecimalsCount = 0, MinValue = 1, MaxValue = 4096)]
    private float _driversMaskResolution;
    
    /// <summary>
    /// Curve editor context rather than a plain field: it is filled with SetValue and read back
    /// through Value.
    /// </summary>
    [SolvarenCurveField]
    private readonly CurveInputContext _handleMask = new()
    {
        Header = "Handle Mask",
        Label = "Handle Mask"
    };

    /// <summary>
    /// Shared settings of the saber config; null until Construct assigns it.
    /// </summary>
    private IObservableValue<Settings>? _settings;
    /// <summary>
    /// Guards ReceiveValues and OnValidate so base UI calls made before Construct cannot
    /// dereference _settings.
    /// </summary>
    private bool _constructed;

    public void Construct(BlurSaberConfig config)
    {
        // The group is set up before the listener is added, so it is ready before any settings are
        // pushed into it.
        _bladeMappingsUIGroup.Construct(this);
        
        _settings = config.SaberSettings;
        _settings.AddStateListener(OnSettingsChanged, this);
        // Set before ReceiveValues, which would otherwise return without refreshing anything.
        _constructed = true;
        
        ReceiveValues();
    }

    public override void DisposeUIGroup()
    {
        base.DisposeUIGroup();
        // The null check covers a tab disposed without ever being constructed.
        _settings?.RemoveStateListener(OnSettingsChanged);
    }
    
    private void OnSettingsChanged(Settings value, ObservableValueState state)
    {
        _renderQueue = value.renderQueue;
        _cullMode = value.cullMode;
        _depthWrite = value.depthWrite;
        _blurFrames = value.blurFrames;
        _glowMultiplier = value.glowMultiplier;
        _handleRoughness = value.handleRoughness;
        _handleColor = value.handleColor;

        // The mask values live in a nested settings member and feed the Quality section, the
        // handle curve and the blade mappings group.
        BlurSaberMask.Settings mask = value.maskSettings;
        _mainMaskResolution = mask.bladeMaskResolution;
        _driversMaskResolution = mask.driversMaskResolution;
        _handleMask.SetValue(mask.handleMask, this);
        _bladeMappingsUIGroup.Mappings = mask.bladeMappings;
        // The group is refreshed explicitly right after its Mappings are replaced.
        _bladeMappingsUIGroup.ReceiveValues();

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

        // The mask is rebuilt first and then stored into the outer settings below, so the single
        // SetValue carries both levels.
        var maskSettings = _settings!.Value.maskSettings;
        maskSettings.bladeMaskResolution = UnityEngine.Mathf.RoundToInt(_mainMaskResolution);
        maskSettings.driversMaskResolution = UnityEngine.Mathf.RoundToInt(_driversMaskResolution);
        maskSettings.handleMask = _handleMask.Value;
        maskSettings.bladeMappings = _bladeMappingsUIGroup.Mappings;

        var settings = _settings!.Value;
        settings.renderQueue = UnityEngine.Mathf.RoundToInt(_renderQueue);
        settings.cullMode = _cullMode;
        settings.depthWrite = _depthWrite;
        settings.blurFrames = _blurFrames;
        settings.glowMultiplier = _glowMultiplier;
        settings.handleRoughness = _handleRoughness;
        settings.handleColor = _handleColor;
        settings.maskSettings = maskSettings;

        // Every member this tab owns is written on each validation, not only the one that changed.
        _settings.SetValue(settings, this);
    }
}
