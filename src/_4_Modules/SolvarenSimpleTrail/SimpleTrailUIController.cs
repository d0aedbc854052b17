/*
 * Runs the settings screen for the simple trail module. It adds four tabs after the base ones, and
 * when the selected tab changes it builds the matching settings panel and sets or clears the
 * preview. Five transforms each expose one piece of the config's material settings as its own
 * observable: they read that piece out, and on write they return the settings with only that piece
 * replaced. OnInitialize binds them to Config.MaterialSettings. The Drivers tab receives the
 * transforms instead of the whole config, so its edits flow back into the same material settings.
 */
using BelbeVo.Trails;
using Newtonsoft.Json;
using UnityEngine.UI;
using BelbeVo.Rendering;
using BelbeVo.UI;
using HMUI;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSimpleTrail;

internal class SimpleTrailUIController : AbstractAutomaticUIController<SimpleTrailConfig>
{
    /// <summary>
    /// Reads generalSettings out of the material settings. On write, it returns the given settings
    /// with only generalSettings replaced by the new value.
    /// </summary>
    private readonly ObservableValueTransform<SimpleTrailMaterialManager.Settings, SolvarenMaterialManager.Settings> _generalMaterialSettingsOV = new(
        original => original.generalSettings,
        (original, value) =>
        {
            var newSettings = original;
            newSettings.generalSettings = value;
            return newSettings;
        });
    
    
    /// <summary>
    /// Reaches one level deeper, into maskSettings. The mask is edited through a local and then
    /// assigned back, so the change reaches the returned settings even if the mask is a value type.
    /// </summary>
    private readonly ObservableValueTransform<SimpleTrailMaterialManager.Settings, DriversSampleMode> _sampleModeOV = new(
        original => original.maskSettings.driversSampleMode,
        (original, value) =>
        {
            var newSettings = original;
            var maskSettings = original.maskSettings;
            maskSettings.driversSampleMode = value;
            newSettings.maskSettings = maskSettings;
            return newSettings;
        });
    
    private readonly ObservableValueTransform<SimpleTrailMaterialManager.Settings, SolvarenMaterialMappings> _viewingAngleMappingsOV = new(
        original => original.maskSettings.viewingAngleMappings,
        (original, value) =>
        {
            var newSettings = original;
            var maskSettings = original.maskSettings;
            maskSettings.viewingAngleMappings = value;
            newSettings.maskSettings = maskSettings;
            return newSettings;
        });
    
    private readonly ObservableValueTransform<SimpleTrailMaterialManager.Settings, SolvarenMaterialMappings> _surfaceAngleMappingsOV = new(
        original => original.maskSettings.surfaceAngleMappings,
        (original, value) =>
        {
            var newSettings = original;
            var maskSettings = original.maskSettings;
            maskSettings.surfaceAngleMappings = value;
            newSettings.maskSettings = maskSettings;
            return newSettings;
        });
    
    /// <summary>
    /// Follows the same pattern as the other mask transforms. The whole drivers array is replaced
    /// as one value, with no merging of single elements.
    /// </summary>
    private readonly ObservableValueTransform<SimpleTrailMaterialManager.Settings, DriverSettings[]> _driversArrayOV = new(
        original => original.maskSettings.drivers,
        (original, value) =>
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
    }
    
    /// <summary>
    /// The switch has no default, so a tab name with no case here leaves the current panel and
    /// preview unchanged.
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
        }
    }
    
    private void HandleMeshTab()
    {
        SetSettings<SimpleTrailMeshTab>()
            .Construct(Config);
        
        ClearPreview();
    }
    
    private void HandleMaterialTab()
    {
        SetSettings<SimpleTrailMaterialTab>()
            .Construct(Config);
        
        ClearPreview();
    }
    
    /// <summary>
    /// Gets the five transforms rather than Config, so this panel only sees the sample mode, both
    /// mappings, the drivers and the general settings. All of them write back into
    /// Config.MaterialSettings.
    /// </summary>
    private void HandleDriversTab()
    {
        SetSettings<DriversArrayTab>()
            .Construct(_sampleModeOV, _viewingAngleMappingsOV, _surfaceAngleMappingsOV, _driversArrayOV, _generalMaterialSettingsOV);
        
        ClearPreview();
    }
    
    /// <summary>
    /// The only tab of this module that shows a preview. The preview is built from
    /// Config.MaterialSettings, the same value the Drivers transforms write into.
    /// </summary>
    private void HandleTextureTab()
    {
        SetSettings<SimpleTrailTextureTab>()
            .Construct(Config);
        
        SetPreview<TrailTexturePreview>()
            .Construct(Config.MaterialSettings);
    }
    
    /// <summary>
    /// All five transforms share one source, so a write through any of them replaces the whole
    /// material settings value that the others read from.
    /// </summary>
    protected override void OnInitialize()
    {
        base.OnInitialize();
        
        // Must be called after base.OnInitialize()
        _generalMaterialSettingsOV.SetSource(Config.MaterialSettings);
        _sampleModeOV.SetSource(Config.MaterialSettings);
        _viewingAngleMappingsOV.SetSource(Config.MaterialSettings);
        _surfaceAngleMappingsOV.SetSource(Config.MaterialSettings);
        _driversArrayOV.SetSource(Config.MaterialSettings);
    }
}
