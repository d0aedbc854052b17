/*
 * Settings UI for the blur saber, adding Mesh, Material and Drivers tabs to the base controller.
 * Selecting a tab builds the matching panel and clears the preview. The Mesh and Material panels
 * are built from Config. The Drivers panel works through four observable value transforms, which
 * OnInitialize binds to Config.SaberSettings. Each transform reads one field of the saber's mask
 * settings and, on write, returns the settings with only that field replaced.
 */
using BelbeVo.SolvarenBlurSaber;
using BelbeVo.UI;

namespace BelbeVo._4_Modules.SolvarenBlurSaber
{
    internal class BlurSaberUIController : AbstractAutomaticUIController<BlurSaberConfig>
    {
        /// <summary>
        /// Adds three tabs after whatever the base class adds.
        /// </summary>
        protected override void InitializeTabs()
        {
            base.InitializeTabs();

            Tabs.Add("Mesh");
            Tabs.Add("Material");
            Tabs.Add("Drivers");
        }

        /// <summary>
        /// Each known tab shows its panel; any other name does nothing. Module is handled here but
        /// is not added by InitializeTabs in this class.
        /// </summary>
        protected override void OnSelectedTabChanged(string value, ObservableValueState state)
        {
            switch (value)
            {
                case "Module":
                    HandleDefaultTab();
                    return;
                case "Mesh":
                    HandleMeshTab();
                    return;
                case "Material":
                    HandleMaterialTab();
                    return;
                case "Drivers":
                    HandleDriversTab();
                    return;
                default:
                    return;
            }
        }
        
        /// <summary>
        /// Edits Config directly; the preview is cleared here as it is for the Material and Drivers
        /// tabs.
        /// </summary>
        private void HandleMeshTab()
        {
            SetSettings<BlurSaberMeshTab>()
                .Construct(Config);
            
            ClearPreview();
        }
        
        private void HandleMaterialTab()
        {
            SetSettings<BlurSaberMaterialTab>()
                .Construct(Config);
            
            ClearPreview();
        }

        /// <summary>
        /// Built from the four transforms bound in OnInitialize, not from Config.
        /// </summary>
        private void HandleDriversTab()
        {
            SetSettings<DriversArrayTab>()
                .Construct(
                    _sampleModeOV,
                    _viewingAngleMappingsOV,
                    _surfaceAngleMappingsOV,
                    _driversArrayOV
                );
            
            ClearPreview();
        }
        
        /// <summary>
        /// Binds each transform to the saber settings, so reads return one mask field and writes
        /// yield updated saber settings.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _sampleModeOV.SetSource(Config.SaberSettings);
            _viewingAngleMappingsOV.SetSource(Config.SaberSettings);
            _surfaceAngleMappingsOV.SetSource(Config.SaberSettings);
            _driversArrayOV.SetSource(Config.SaberSettings);
        }
        
        /// <summary>
        /// Reads driversSampleMode from maskSettings. On write it copies the settings and their
        /// mask, replaces that one field and writes the mask back. The next three transforms follow
        /// the same pattern for the viewing angle mappings, the surface angle mappings and the
        /// driver array.
        /// </summary>
        private readonly ObservableValueTransform<Sabers.BlurSaber.Settings, DriversSampleMode> _sampleModeOV = new(
            original => original.maskSettings.driversSampleMode,
            (original, value) =>
            {
                var newValue = original;

                var newMask = original.maskSettings;
                newMask.driversSampleMode = value;
                newValue.maskSettings = newMask;

                return newValue;
            }
        );
        
        private readonly ObservableValueTransform<Sabers.BlurSaber.Settings, Rendering.SolvarenMaterialMappings> _viewingAngleMappingsOV = new(
            original => original.maskSettings.viewingAngleMappings,
            (original, value) =>
            {
                var newValue = original;

                var newMask = original.maskSettings;
                newMask.viewingAngleMappings = value;
                newValue.maskSettings = newMask;

                return newValue;
            }
        );
        
        private readonly ObservableValueTransform<Sabers.BlurSaber.Settings, Rendering.SolvarenMaterialMappings> _surfaceAngleMappingsOV = new(
            original => original.maskSettings.surfaceAngleMappings,
            (original, value) =>
            {
                var newValue = original;

                var newMask = original.maskSettings;
                newMask.surfaceAngleMappings = value;
                newValue.maskSettings = newMask;

                return newValue;
            }
        );
        
        private readonly ObservableValueTransform<Sabers.BlurSaber.Settings, Rendering.DriverSettings[]> _driversArrayOV = new(
            original => original.maskSettings.drivers,
            (original, value) =>
            {
                var newValue = original;

                var newMask = original.maskSettings;
                newMask.drivers = value;
                newValue.maskSettings = newMask;

                return newValue;
            }
        );
    }
}
