/*
 * An automatic UI controller for the points VFX module that adds six tabs after the base ones and
 * sends the selected tab name to a handler. Each handler installs that tab's settings panel and
 * then either clears the preview or sets one. Several panels edit single members of the one
 * MaterialSettings value through ObservableValueTransform fields. Each field pairs a getter that
 * reads one member with a setter that puts a new member value into the settings and returns them.
 * OnInitialize points all six transforms at Config.MaterialSettings.
 */
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;

namespace BelbeVo._4_Modules.SolvarenPointsVFX
{
    internal class PointsVFXUIController : AbstractAutomaticUIController<PointsVFXConfig>
    {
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

        protected override void OnSelectedTabChanged(string value, ObservableValueState state)
        {
            switch (value)
            {
                // "Module" goes to the base default handler. Names that match no case do nothing.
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
                    // The "Physics" tab shows the behaviour panel, which edits spawn and physics
                    // settings.
                    HandleBehaviorTab();
                    break;
            }
        }

        private void HandleMeshTab()
        {
            // The mesh and material panels get the whole config and read the entries they need.
            SetSettings<PointsVFXMeshTab>().Construct(Config);

            ClearPreview();
        }

        private void HandleMaterialTab()
        {
            SetSettings<PointsVFXMaterialTab>().Construct(Config);

            ClearPreview();
        }

        private void HandleDriversTab()
        {
            // The drivers panel gets the transforms, not the config, so it sees only the members
            // they expose.
            SetSettings<DriversArrayTab>().Construct(
                _sampleModeOV, _viewingAngleMappings, _surfaceAngleMappings, _driversArray, _generalMaterialSettings);
            
            ClearPreview();
        }

        private void HandleTextureTab()
        {
            // The texture tab is the only one that sets a preview instead of clearing it.
            SetSettings<ParticleTextureTab>().Construct(_generalMaterialSettings, _layeredTextureSettings);
            
            SetPreview<PointParticleTexturePreview>().Construct(Config.MaterialSettings);
        }

        private void HandleSpawnTab()
        {
            // The spawn panel is given the mesh, spawn and trigger entries directly.
            SetSettings<ParticlesSpawnTab>().Construct(Config.MeshSettings, Config.SpawnSettings, Config.TriggerSettings);

            ClearPreview();
        }

        private void HandleBehaviorTab()
        {
            SetSettings<ParticlesBehaviorTab>().Construct(
                Config.SpawnSettings, Config.PhysicsSettings);
            
            ClearPreview();
        }

        protected override void OnInitialize()
        {
            // The base runs first; the transforms below have no source until they are pointed at
            // it here.
            base.OnInitialize();

            // All six transforms share the same source value, so an edit through any of them
            // updates the whole MaterialSettings.
            _generalMaterialSettings.SetSource(Config.MaterialSettings);
            _layeredTextureSettings.SetSource(Config.MaterialSettings);
            _sampleModeOV.SetSource(Config.MaterialSettings);
            _viewingAngleMappings.SetSource(Config.MaterialSettings);
            _surfaceAngleMappings.SetSource(Config.MaterialSettings);
            _driversArray.SetSource(Config.MaterialSettings);
        }
        

        /// <summary>
        /// Exposes generalSettings. The setter assigns the new value and returns the updated
        /// settings.
        /// </summary>
        private readonly ObservableValueTransform<PointParticleMaterialManager.Settings, SolvarenMaterialManager.Settings> 
            _generalMaterialSettings = new(
                original => original.generalSettings,
                (original, value) =>
                {
                    var material = original;
                    material.generalSettings = value;

                    return material;
                });

        /// <summary>
        /// Exposes textureSettings in the same way, for the texture panel and its preview.
        /// </summary>
        private readonly ObservableValueTransform<PointParticleMaterialManager.Settings, Rendering.Textures.LayeredTexture.Settings>
            _layeredTextureSettings = new(
                original => original.textureSettings,
                (original, value) =>
                {
                    var material = original;
                    material.textureSettings = value;
                    
                    return material;
                });

        private readonly ObservableValueTransform<PointParticleMaterialManager.Settings, DriversSampleMode> 
            _sampleModeOV = new(
                original => original.maskSettings.driversSampleMode,
                (original, value) =>
                {
                    var material = original;
                    
                    // The mask is read into a local, changed, and assigned back to
                    // material.maskSettings, so the new driversSampleMode ends up in the returned
                    // settings.
                    var mask = original.maskSettings;
                    mask.driversSampleMode = value;
                    
                    material.maskSettings = mask;
                    
                    return material;
                });

        /// <summary>
        /// The viewing-angle mappings use the same read, modify and reassign steps on maskSettings.
        /// </summary>
        private readonly ObservableValueTransform<PointParticleMaterialManager.Settings, SolvarenMaterialMappings> 
            _viewingAngleMappings = new(
                original => original.maskSettings.viewingAngleMappings,
                (original, value) =>
                {
                    var material = original;
                    
                    var mask = original.maskSettings;
                    mask.viewingAngleMappings = value;
                    
                    material.maskSettings = mask;
                    
                    return material;
                });

        /// <summary>
        /// The surface-angle mappings follow the same pattern, changing only that member.
        /// </summary>
        private readonly ObservableValueTransform<PointParticleMaterialManager.Settings, SolvarenMaterialMappings> 
            _surfaceAngleMappings = new(
                original => original.maskSettings.surfaceAngleMappings,
                (original, value) =>
                {
                    var material = original;
                    
                    var mask = original.maskSettings;
                    mask.surfaceAngleMappings = value;
                    
                    material.maskSettings = mask;
                    
                    return material;
                });

        /// <summary>
        /// The drivers array is stored as given, with no copy or length check here.
        /// </summary>
        private readonly ObservableValueTransform<PointParticleMaterialManager.Settings, DriverSettings[]> 
            _driversArray = new(
                original => original.maskSettings.drivers,
                (original, value) =>
                {
                    var material = original;
                    
                    var mask = original.maskSettings;
                    mask.drivers = value;
                    
                    material.maskSettings = mask;
                    
                    return material;
                });
    }
}
