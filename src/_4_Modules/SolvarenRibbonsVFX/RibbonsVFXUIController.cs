/*
 * UI controller for the ribbon effect. It adds the effect's tabs and, when a tab is selected,
 * builds a settings list (and for Texture a preview) wired to the config's observables. The six
 * ObservableValueTransform fields each expose one nested part of the single material-settings
 * observable. Each getter reads the part, and each setter returns a copy of the outer settings
 * with only that part replaced, which is then written back as a whole. OnInitialize binds all six
 * to Config.MaterialSettings.
 */
using BelbeVo.ParticleSystems;
using BelbeVo.UI;

namespace BelbeVo._4_Modules.SolvarenRibbonsVFX
{
    internal class RibbonsVFXUIController : AbstractAutomaticUIController<RibbonsVFXConfig>
    {
        /// <summary>
        /// The getter exposes generalSettings, and the setter copies the outer settings and
        /// replaces only that member.
        /// </summary>
        private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, Rendering.SolvarenMaterialManager.Settings> _generalMaterialSettings = new
        (original => original.generalSettings,
        
        (original, value) => 
        {
            var copy = original;
            copy.generalSettings = value;
            return copy;
        });
        
        private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, Rendering.Textures.LayeredTexture.Settings> _layeredTextureSettings = new
        (original => original.textureSettings,
        
        (original, value) => 
        {
            var copy = original;
            copy.textureSettings = value;
            return copy;
        });
        
        /// <summary>
        /// The sample mode is two levels down, so the setter copies maskSettings, changes it and
        /// puts it back into the outer copy.
        /// </summary>
        private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, DriversSampleMode> _sampleModeOV = new
        (original => original.maskSettings.driversSampleMode,
        
        (original, value) => 
        {
            var copy = original;
            var maskSettings = original.maskSettings;
            maskSettings.driversSampleMode = value;
            copy.maskSettings = maskSettings;
            return copy;
        });
        
        private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, Rendering.SolvarenMaterialMappings> _viewingAngleMappings = new
        (original => original.maskSettings.viewingAngleMappings,
        
        (original, value) => 
        {
            var copy = original;
            var maskSettings = original.maskSettings;
            maskSettings.viewingAngleMappings = value;
            copy.maskSettings = maskSettings;
            return copy;
        });
      
        private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, Rendering.SolvarenMaterialMappings> _surfaceAngleMappings = new
        (original => original.maskSettings.surfaceAngleMappings,
        
        (original, value) => 
        {
            var copy = original;
            var maskSettings = original.maskSettings;
            maskSettings.surfaceAngleMappings = value;
            copy.maskSettings = maskSettings;
            return copy;
        });
        
        /// <summary>
        /// The setter replaces the whole drivers array reference inside maskSettings and leaves the
        /// array's elements alone.
        /// </summary>
        private readonly ObservableValueTransform<TrailParticleMaterialManager.Settings, Rendering.DriverSettings[]> _driversArray = new
        (original => original.maskSettings.drivers,
        
        (original, value) => 
        {
            var copy = original;
            var maskSettings = original.maskSettings;
            maskSettings.drivers = value;
            copy.maskSettings = maskSettings;
            return copy;
        });

        /// <summary>
        /// These tab names must match the cases in OnSelectedTabChanged. The switch also has a
        /// Module case, for a tab not added here.
        /// </summary>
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
        /// A tab name with no matching case does nothing.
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
                    // The Physics tab opens ParticlesBehaviorTab with spawn and physics settings.
                    HandleBehaviorTab();
                    break;
            }
        }

        private void HandleMeshTab()
        {
            // The Mesh tab edits mesh, trail, spawn and material settings together.
            SetSettings<RibbonsVFXMeshTab>()
                .Construct(
                    Config.MeshSettings,
                    Config.TrailSettings,
                    Config.SpawnSettings,
                    Config.MaterialSettings
                );
            // Every tab except Texture clears the preview.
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
            // The Drivers tab gets the nested projections instead of the whole material
            // observable, so it edits only those parts.
            SetSettings<DriversArrayTab>()
                .Construct(_sampleModeOV,
                    _viewingAngleMappings,
                    _surfaceAngleMappings,
                    _driversArray,
                    _generalMaterialSettings);
            ClearPreview();
        }
        
        private void HandleTextureTab()
        {
            SetSettings<ParticleTextureTab>()
                .Construct(_generalMaterialSettings,
                    _layeredTextureSettings);
            // The texture preview reads the whole material settings observable, while the settings
            // list edits it through the two projections.
            SetPreview<TrailParticleTexturePreview>()
                .Construct(
                    Config.MaterialSettings);
        }

        private void HandleSpawnTab()
        {
            // The Spawn tab gets mesh, spawn and trigger settings.
            SetSettings<ParticlesSpawnTab>()
                .Construct(
                    Config.MeshSettings,
                    Config.SpawnSettings,
                    Config.TriggerSettings);
            ClearPreview();
        }

        private void HandleBehaviorTab()
        {
            SetSettings<ParticlesBehaviorTab>()
                .Construct(
                    Config.SpawnSettings,
                    Config.PhysicsSettings);
            ClearPreview();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Each projection is given Config.MaterialSettings as its source here, after
            // base.OnInitialize, so the tabs that use them read and write the config.
            _generalMaterialSettings.SetSource(Config.MaterialSettings);
            _layeredTextureSettings.SetSource(Config.MaterialSettings);
            _sampleModeOV.SetSource(Config.MaterialSettings);
            _viewingAngleMappings.SetSource(Config.MaterialSettings);
            _surfaceAngleMappings.SetSource(Config.MaterialSettings);
            _driversArray.SetSource(Config.MaterialSettings);
        }
    }
}
