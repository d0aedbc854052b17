/*
 * Builds the settings screen for the sparks effect module, along with one of its panels. The
 * controller adds six tabs after the base ones, and for each selected tab it constructs a settings
 * panel from the config's observable values; only the Texture tab shows a preview. Six transforms
 * expose parts of the particle material settings as separate observables. They are bound to
 * Config.MaterialSettings in OnInitialize and handed to the Drivers and Texture panels in place of
 * the whole config. SparksVFXMeshTab copies values from four observables into its edit fields on
 * Construct. When validated, it writes the edited values back to all four, converting percentages
 * and rounding resolutions.
 */
using IPA.Utilities;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSparksVFX;

internal class SparksVFXUIController : AbstractAutomaticUIController<SparksVFXConfig>
{
    /// <summary>
    /// Each transform is built from static lambdas, so it captures nothing and works only on the
    /// settings passed in.
    /// </summary>
    private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, SolvarenMaterialManager.Settings> _generalMaterialSettings = new(
        static original => original.generalSettings,
        static (original, value) =>
        {
            var newSettings = original;
            newSettings.generalSettings = value;
            return newSettings;
        });
    
    /// <summary>
    /// Exposes only the layered texture settings, which the Texture tab edits through this
    /// transform.
    /// </summary>
    private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, LayeredTexture.Settings> _layeredTextureSettings = new(
        static original => original.textureSettings,
        static (original, value) =>
        {
            var newSettings = original;
            newSettings.textureSettings = value;
            return newSettings;
        });
    
    /// <summary>
    /// The mask-level transforms edit the mask through a local and assign it back, so the change
    /// reaches the returned settings even if the mask is a value type.
    /// </summary>
    private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, DriversSampleMode> _sampleModeOV = new(
        static original => original.maskSettings.driversSampleMode,
        static (original, value) =>
        {
            var newSettings = original;
            var maskSettings = original.maskSettings;
            maskSettings.driversSampleMode = value;
            newSettings.maskSettings = maskSettings;
            return newSettings;
        });
    
    private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, SolvarenMaterialMappings> _viewingAngleMappings = new(
        static original => original.maskSettings.viewingAngleMappings,
        static (original, value) =>
        {
            var newSettings = original;
            var maskSettings = original.maskSettings;
            maskSettings.viewingAngleMappings = value;
            newSettings.maskSettings = maskSettings;
            return newSettings;
        });
    
    private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, SolvarenMaterialMappings> _surfaceAngleMappings = new(
        static original => original.maskSettings.surfaceAngleMappings,
        static (original, value) =>
        {
            var newSettings = original;
            var maskSettings = original.maskSettings;
            maskSettings.surfaceAngleMappings = value;
            newSettings.maskSettings = maskSettings;
            return newSettings;
        });
    
    /// <summary>
    /// The whole drivers array is replaced as a single value on write.
    /// </summary>
    private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, DriverSettings[]> _driversArray = new(
        static original => original.maskSettings.drivers,
        static (original, value) =>
        {
            var newSettings = original;
            var maskSettings = original.maskSettings;
            maskSettings.drivers = value;
            newSettings.maskSettings = maskSettings;
            return newSettings;
        });
    
    protected override void InitializeTabs()
    {
        base.InitializeTabs();

        Tabs.Add("Mesh");
        Tabs.Add("Material");
        Tabs.Add("Drivers");
        Tabs.Add("Texture");
        Tabs.Add("Spawn");
        Tabs.Add("Physics");
    }
    
    /// <summary>
    /// The Physics tab is served by HandleBehaviorTab. A name with no case leaves the panel as it
    /// is.
    /// </summary>
    protected override void OnSelectedTabChanged(string value, ObservableValueState state)
    {
        switch (value)
        {
            case "Module":
                HandleDefaultTab();
                break;
            case "Mesh":
                HandleMeshTab();
                break;
            case "Material":
                HandleMaterialTab();
                break;
            case "Drivers":
                HandleDriversTab();
                break;
            case "Texture":
                HandleTextureTab();
                break;
            case "Spawn":
                HandleSpawnTab();
                break;
            case "Physics":
                HandleBehaviorTab();
                break;
        }
    }
    
    /// <summary>
    /// The mesh panel edits four config values, not just the mesh settings, because it also shows
    /// trail width, trail length and size variation.
    /// </summary>
    private void HandleMeshTab()
    {
        SetSettings<SparksVFXMeshTab>()
            .Construct(
                meshSettings: Config.MeshSettings,
                trailSettings: Config.TrailSettings,
                spawnSettings: Config.SpawnSettings,
                materialSettings: Config.MaterialSettings);
        
        ClearPreview();
    }
    
    private void HandleMaterialTab()
    {
        SetSettings<TrailParticlesMaterialTab>()
            .Construct(Config.MaterialSettings);
        
        ClearPreview();
    }
    
    private void HandleDriversTab()
    {
        SetSettings<DriversArrayTab>()
            .Construct(_sampleModeOV, _viewingAngleMappings, _surfaceAngleMappings, _driversArray, _generalMaterialSettings);
        
        ClearPreview();
    }
    
    /// <summary>
    /// Gets transforms for the general and layered texture settings, so the panel edits only those
    /// parts. The preview reads the whole material settings.
    /// </summary>
    private void HandleTextureTab()
    {
        SetSettings<ParticleTextureTab>()
            .Construct(
                generalSettings: _generalMaterialSettings,
                layeredTextureSettings: _layeredTextureSettings);
        
        SetPreview<TrailParticleTexturePreview>()
            .Construct(Config.MaterialSettings);
    }
    
    /// <summary>
    /// Spawning is edited together with the mesh and trigger settings.
    /// </summary>
    private void HandleSpawnTab()
    {
        SetSettings<ParticlesSpawnTab>()
            .Construct(Config.MeshSettings, Config.SpawnSettings, Config.TriggerSettings);
        
        ClearPreview();
    }
    
    private void HandleBehaviorTab()
    {
        SetSettings<ParticlesBehaviorTab>()
            .Construct(Config.SpawnSettings, Config.PhysicsSettings);
        
        ClearPreview();
    }

    /// <summary>
    /// All six transforms share one source. A write through any of them replaces the whole material
    /// settings value that the others and the Texture preview read.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
        
        // Must be called after base.OnInitialize()
        _generalMaterialSettings.SetSource(Config.MaterialSettings);
        _layeredTextureSettings.SetSource(Config.MaterialSettings);
        _sampleModeOV.SetSource(Config.MaterialSettings);
        _viewingAngleMappings.SetSource(Config.MaterialSettings);
        _surfaceAngleMappings.SetSource(Config.MaterialSettings);
        _driversArray.SetSource(Config.MaterialSettings);
    }
}

/// <summary>
/// The attributed fields only hold copies for editing. Nothing reaches the observables until
/// OnValidate writes them back.
/// </summary>
internal class SparksVFXMeshTab : AbstractSettingsList
{
    /// <summary>
    /// Per the postfixes, width is shown in meters and length in seconds. Neither field allows
    /// values below 0.
    /// </summary>
    [SolvarenNumberField(Header = "Trail Width", Label = "Trail Width", Postfix = "<size=70%> m</size>", DecimalsCount = 4, MinValue = 0)]
    private float _trailWidth;
    
    [SolvarenNumberField(Header = "Trail Length", Label = "Trail Length", Postfix = "<size=70%> s</size>", DecimalsCount = 3, MinValue = 0)]
    private float _trailLength;
    
    /// <summary>
    /// Variations are shown as percentages from 0 to 100. They are stored in the spawn settings as
    /// fractions, with width in x and length in y.
    /// </summary>
    [SolvarenSliderField(Header = "Width Variation", Label = "Width Variation", Postfix = "<size=70%>%</size>", DecimalsCount = 0, MinValue = 0, MaxValue = 100)]
    private float _widthVariation;
    
    [SolvarenSliderField(Header = "Length Variation", Label = "Length Variation", Postfix = "<size=70%>%</size>", DecimalsCount = 0, MinValue = 0, MaxValue = 100)]
    private float _lengthVariation;
    
    /// <summary>
    /// Resolutions are floats for the number fields and are rounded to integers when written back.
    /// Vertical ranges from 1 to 2000 and horizontal from 1 to 100.
    /// </summary>
    [SolvarenHeader(Text = "Mesh Resolution")]
    [SolvarenNumberField(Header = "Vertical Resolution", Label = "Vertical", DecimalsCount = 0, MinValue = 1, MaxValue = 2000)]
    private float _verticalResolution;
    
    [SolvarenNumberField(Header = "Horizontal Resolution", Label = "Horizontal", DecimalsCount = 0, MinValue = 1, MaxValue = 100)]
    private float _horizontalResolution;
    
    /// <summary>
    /// These stay null until Construct runs, and _constructed guards the methods that dereference
    /// them.
    /// </summary>
    private IObservableValue<VFXMeshSettings> _meshSettings = null!;
    private IObservableValue<VFXTrailSettings> _trailSettings = null!;
    private IObservableValue<VFXSpawnSettings> _spawnSettings = null!;
    private IObservableValue<TrailParticleMaterialManager.Settings> _materialSettings = null!;
    private bool _constructed;

    /// <summary>
    /// Fills the fields from the current values before setting _constructed and calling
    /// ReceiveValues, so the UI shows the config's values rather than zeroed fields. For example,
    /// SizeVariation.x of 0.25 shows as 25.
    /// </summary>
    public void Construct(
        IObservableValue<VFXMeshSettings> meshSettings,
        IObservableValue<VFXTrailSettings> trailSettings,
        IObservableValue<VFXSpawnSettings> spawnSettings,
        IObservableValue<TrailParticleMaterialManager.Settings> materialSettings)
    {
        _meshSettings = meshSettings;
        _trailSettings = trailSettings;
        _spawnSettings = spawnSettings;
        _materialSettings = materialSettings;
        
        _verticalResolution = meshSettings.Value.VerticalResolution;
        _horizontalResolution = meshSettings.Value.HorizontalResolution;
        
        _trailWidth = materialSettings.Value.trailWidth;
        
        _trailLength = trailSettings.Value.Length;
        _widthVariation = spawnSettings.Value.SizeVariation.x * 100f;
        _lengthVariation = spawnSettings.Value.SizeVariation.y * 100f;
        
        _constructed = true;
        ReceiveValues();
    }
    
    /// <summary>
    /// Skips the base until Construct has run, because the fields do not yet hold any config
    /// values.
    /// </summary>
    public override void ReceiveValues()
    {
        if (!_constructed)
        {
            return;
        }
        
        base.ReceiveValues();
    }

    /// <summary>
    /// Rebuilds all four values from the fields. Resolutions go through Mathf.RoundToInt, which
    /// rounds halves to even: 59.6 gives 60 and 2.5 gives 2. Variations are divided by 100, so a
    /// 40% width variation becomes SizeVariation.x 0.4.
    /// </summary>
    public override void OnValidate()
    {
        if (!_constructed)
        {
            return;
        }
        
        var meshSettings = _meshSettings.Value with
        {
            VerticalResolution = Mathf.RoundToInt(_verticalResolution),
            HorizontalResolution = Mathf.RoundToInt(_horizontalResolution),
        };
        
        var materialSettings = _materialSettings.Value with
        {
            trailWidth = _trailWidth,
        };
        
        // The trail settings are built new, with only Length set from this panel, rather than
        // copied from the current value with a with-expression.
        var trailSettings = new VFXTrailSettings
        {
            Length = _trailLength,
        };
        
        var spawnSettings = _spawnSettings.Value with
        {
            SizeVariation = new Vector2(_widthVariation / 100f, _lengthVariation / 100f),
        };
        
        // Set all of them in the same frame for interpolation to be smooth.
        _meshSettings.SetValue(meshSettings, this);
        _trailSettings.SetValue(trailSettings, this);
        _spawnSettings.SetValue(spawnSettings, this);
        _materialSettings.SetValue(materialSettings, this);
    }
}
