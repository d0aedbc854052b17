/*
 * Defines the simple trail module: its stored config, the manager that keeps a spawned trail
 * object in step with that config, and the module type that ties config, manager, UI controller
 * and gizmos together. The config holds mesh and material settings as observable values seeded
 * with defaults. The manager subscribes to those values, to the color override flag and color, to
 * the group color and to the group tweaks. It pushes each change onto the trail instance and
 * recomputes whether the trail object should be active. The listeners added in OnInitialize are
 * removed one for one in OnDispose.
 */
using BelbeVo.PostProcessing;
using BelbeVo.Rendering.Textures;
using BelbeVo.Trails;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using BelbeVo.UI;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSimpleTrail;

/// <summary>
/// ModuleId returns the Id constant, so this config and SimpleTrailModule report the same
/// identifier.
/// </summary>
internal class SimpleTrailConfig : AbstractModuleConfig
{
    public override string ModuleId => Id;
    public override int Version => 1;
    
    public const string Id = "ixlanix.simple-trail";

    [JsonConverter(typeof(ObservableValue<TrailMeshSettings>.Converter))]
    public readonly ObservableValue<TrailMeshSettings> MeshSettings;
    
    [JsonConverter(typeof(SlowObservableValue<SimpleTrailMaterialManager.Settings>.Converter))]
    public readonly SlowObservableValue<SimpleTrailMaterialManager.Settings> MaterialSettings;

    /// <summary>
    /// Seeds both values from the default properties. Those properties build a new value on every
    /// read, so each config starts with its own instance.
    /// </summary>
    [JsonConstructor]
    public SimpleTrailConfig()
    {
        MeshSettings = new ObservableValue<TrailMeshSettings>(DefaultMeshSettings);
        MaterialSettings = new SlowObservableValue<SimpleTrailMaterialManager.Settings>(DefaultMaterialSettings);
    }

    private static TrailMeshSettings DefaultMeshSettings => new()
    {
        TrailLength = 0.16f,
        HorizontalResolution = 4,
        VerticalResolution = 60,
    };
    
    private static SimpleTrailMaterialManager.Settings DefaultMaterialSettings => new()
    {
        trailType = SimpleTrailType.Blade,
        
        materialType = MaterialType.Default,
        offset = 1f,
        
        width = 1f,
        distortionMultiplier = 1f,
        
        generalSettings = SolvarenMaterialManager.DefaultSettings,
        maskSettings = SimpleTrailMask.Identity,
    };
}

/// <summary>
/// Owns the trail instance for one saber. The cached fields hold the latest value of each input, so
/// UpdateColor and UpdateActive can recompute from all of them whichever listener fires.
/// </summary>
internal class SimpleTrailManager : AbstractModuleManager<SimpleTrailConfig>
{
    private SimpleTrail _instance = null!;
    private ColorController _colorOverrideController = null!;
    
    private bool _forceColorOverride;
    private HsbTransform _groupColor;
    private HsbTransform _overrideColor;
    
    private bool _distortionEnabled;

    protected override void OnInitialize()
    {
        // The prefab copy is parented under this object. The color controller is added to the same
        // game object and is given this saber's type and the config's override color.
        _instance = Instantiate(BundleLoader.Objects.simpleTrailPrefab, transform);
        _colorOverrideController = gameObject.AddComponent<ColorController>();
        _colorOverrideController.Initialize(
            Saber.Type,
            Config.ColorOverride);
        
        Config.ForceColorOverride.AddStateListener(OnForceColorOverrideChanged, this);
        ModuleGroup.ColorController.HsbTransform.AddStateListener(OnColorTransformChanged, this);
        _colorOverrideController.HsbTransform.AddStateListener(OnColorOverrideChanged, this);
        Config.MeshSettings.AddStateListener(OnMeshSettingsChanged, this);
        Config.MaterialSettings.AddStateListener(OnMaterialSettingsChanged, this);
        ModuleGroup.GroupConfig.Tweaks.AddStateListener(OnTweaksChanged, this);
    }

    /// <summary>
    /// Removes exactly the six listeners added in OnInitialize. Any listener added there needs a
    /// matching removal here.
    /// </summary>
    protected override void OnDispose()
    {
        Config.ForceColorOverride.RemoveStateListener(OnForceColorOverrideChanged);
        ModuleGroup.ColorController.HsbTransform.RemoveStateListener(OnColorTransformChanged);
        _colorOverrideController.HsbTransform.RemoveStateListener(OnColorOverrideChanged);
        Config.MeshSettings.RemoveStateListener(OnMeshSettingsChanged);
        Config.MaterialSettings.RemoveStateListener(OnMaterialSettingsChanged);
        ModuleGroup.GroupConfig.Tweaks.RemoveStateListener(OnTweaksChanged);
    }

    /// <summary>
    /// The override controller is enabled or disabled to match the flag, and the color is reapplied
    /// so the switch takes effect at once.
    /// </summary>
    private void OnForceColorOverrideChanged(bool value, ObservableValueState state)
    {
        _forceColorOverride = value;
        _colorOverrideController.enabled = value;
        
        UpdateColor();
    }
    
    private void OnColorTransformChanged(HsbTransform value, ObservableValueState state)
    {
        _groupColor = value;
        
        UpdateColor();
    }
    
    private void OnColorOverrideChanged(HsbTransform value, ObservableValueState state)
    {
        _overrideColor = value;
        
        UpdateColor();
    }

    /// <summary>
    /// The override color wins only while the flag is set; otherwise the group color is used. Both
    /// are cached, so turning the flag off restores the group color without waiting for a new
    /// value.
    /// </summary>
    private void UpdateColor()
    {
        _instance.HsbTransform = _forceColorOverride ? _overrideColor : _groupColor;
    }

    private void OnMeshSettingsChanged(TrailMeshSettings value, ObservableValueState state)
    {
        _instance.MeshSettings = value;
    }

    /// <summary>
    /// Distortion material is drawn only when the global config has distortion enabled. For
    /// example, Distortion material with distortion turned off gives _canBeRendered false and hides
    /// the trail, while any other material type leaves _canBeRendered true.
    /// </summary>
    private void OnMaterialSettingsChanged(SimpleTrailMaterialManager.Settings value, ObservableValueState state)
    {
        _instance.MaterialSettings = value;
        
        _distortionEnabled = value.materialType == MaterialType.Distortion;
        _canBeRendered = !_distortionEnabled || Saber.GlobalConfig.IsDistortionEnabled();
        UpdateActive();
    }

    /// <summary>
    /// Non-final states are ignored, so the tweaks and the activity flags only change once a value
    /// is final. A multiplier of 0 or below, such as trailLengthMultiplier 0, clears its flag and
    /// hides the trail.
    /// </summary>
    private void OnTweaksChanged(TweaksConfig value, ObservableValueState state)
    {
        if (state != ObservableValueState.Final)
        {
            return;
        }
        
        _instance.ApplyTweaks(value);
        
        _hasLength = value.trailLengthMultiplier > 0f;
        _hasWidth = value.trailWidthMultiplier > 0f;
        _hasDistortion = value.distortionMultiplier > 0f;
        UpdateActive();
    }
    
    /// <summary>
    /// When the trail uses distortion material, a visibility change also marks the shared screen
    /// distortion effect dirty, after the base handling has run.
    /// </summary>
    protected override void OnVisibilityStateChanged(VisibilitySettings value, ObservableValueState state)
    {
        base.OnVisibilityStateChanged(value, state);

        if (_distortionEnabled)
        {
            ScreenDistortionManager.Instance.MarkEffectDirty();
        }
    }
    
    /// <summary>
    /// These start true, so the trail stays active until a handler reports a reason to hide it.
    /// </summary>
    private bool _hasLength = true;
    private bool _hasWidth = true;
    private bool _hasDistortion = true;
    private bool _canBeRendered = true;
    
    /// <summary>
    /// The trail is active only if it can be rendered and both the length and width multipliers are
    /// positive. The distortion multiplier counts only for distortion material, so a zero
    /// distortion multiplier does not hide a trail using the default material.
    /// </summary>
    private void UpdateActive()
    {
        var shouldBeActive = _canBeRendered;
        shouldBeActive &= _hasLength;
        shouldBeActive &= _hasWidth;
        if (_distortionEnabled)
        {
            shouldBeActive &= _hasDistortion;
        }
        _instance.gameObject.SetActive(shouldBeActive);
    }
}

/// <summary>
/// Binds the config, manager, UI controller and gizmos manager types into one saber module listed
/// under Trails. A new default config comes from the parameterless constructor.
/// </summary>
internal class SimpleTrailModule : AbstractSaberModule<
    SimpleTrailConfig,
    SimpleTrailManager,
    SimpleTrailUIController,
    SimpleTrailGizmosManager>
{
    public override string ModuleId => SimpleTrailConfig.Id;
    public override string Category => "Trails";
    public override string Author => "Ixlanix";
    public override string DisplayName => "Simple Trail";

    protected override SimpleTrailConfig CreateDefaultConfig() => new();
}
