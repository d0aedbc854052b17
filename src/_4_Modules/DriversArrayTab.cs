/*
 * Edits four driver-settings slots, a sample mode and two angle-mapping sets, and keeps them in
 * two-way sync with observables handed to Construct. Each observable's listener copies incoming
 * data into a field or a mapping subgroup. OnValidate gathers everything back and writes each
 * observable. The _constructed flag makes ReceiveValues and OnValidate do nothing until Construct
 * has stored every observable, so Construct must run first. A blending mode taken from the
 * optional general settings is pushed to the mapping groups and driver contexts only when it
 * differs from the last one seen.
 */
using BelbeVo.UI.Attributes;
using BelbeVo.UI;
using BelbeVo.Rendering;

namespace BelbeVo._4_Modules
{
    internal class DriversArrayTab : AbstractSettingsList
    {

        [SolvarenHeader(Text = "Driver Mappings")]
        [SolvarenDriverField] private readonly DriverSettingsInputContext _driverAMappings = new() { Header = "Driver A Mappings", Label = "Driver A" };
        [SolvarenDriverField] private readonly DriverSettingsInputContext _driverBMappings = new() { Header = "Driver B Mappings", Label = "Driver B" };
        [SolvarenDriverField] private readonly DriverSettingsInputContext _driverCMappings = new() { Header = "Driver C Mappings", Label = "Driver C" };
        [SolvarenDriverField] private readonly DriverSettingsInputContext _driverDMappings = new() { Header = "Driver D Mappings", Label = "Driver D" };

        [SolvarenEnumField(Header = "Sample mode", Label = "SampleMode")] private DriversSampleMode _sampleMode;
        private IObservableValue<DriversSampleMode> _sampleModeOV;

        [SolvarenHeader(Text = "Viewing Angle Mappings")]
        [SolvarenInclude] private readonly SimpleMappingsUIGroup _viewingAngleMappingsUIGroup = new();
        private IObservableValue<SolvarenMaterialMappings> _viewingAngleMappingsOV;

        [SolvarenHeader(Text = "Surface Angle Mappings")]
        [SolvarenInclude] private readonly SimpleMappingsUIGroup _surfaceAngleMappingsUIGroup = new();
        private IObservableValue<SolvarenMaterialMappings> _surfaceAngleMappingsOV;

        private IObservableValue<DriverSettings[]> _arrayOV;
        private IObservableValue<SolvarenMaterialManager.Settings> _generalSettingsOV;

        /// <summary>
        /// Set only at the end of Construct. Until then OnValidate returns early, because it would
        /// otherwise call SetValue on observables that are still null.
        /// </summary>
        private bool _constructed = false;

        public void Construct(IObservableValue<DriversSampleMode> sampleModeOV, IObservableValue<SolvarenMaterialMappings> viewingAngleMappingsOV,
            IObservableValue<SolvarenMaterialMappings> surfaceAngleMappingsOV, IObservableValue<DriverSettings[]> settingsOV,
            IObservableValue<SolvarenMaterialManager.Settings> generalSettingsOV = null)
        {
            // The mapping subgroups are constructed before any listener is attached, so a listener
            // callback never reaches an unconstructed group.
            _viewingAngleMappingsUIGroup.Construct(this);
            _surfaceAngleMappingsUIGroup.Construct(this);

            _sampleModeOV = sampleModeOV;
            _sampleModeOV.AddStateListener(OnSampleModeChanged, this);

            _viewingAngleMappingsOV = viewingAngleMappingsOV;
            _viewingAngleMappingsOV.AddStateListener(OnViewingAngleMappingsChanged, this);

            _surfaceAngleMappingsOV = surfaceAngleMappingsOV;
            _surfaceAngleMappingsOV.AddStateListener(OnSurfaceAngleMappingsChanged, this);

            _arrayOV = settingsOV;
            _arrayOV.AddStateListener(OnArrayChanged, this);

            // General settings are optional. When null, no listener is added, and
            // _currentBlendingMode keeps its default and is never forwarded.
            if (generalSettingsOV != null)
            {
                _generalSettingsOV = generalSettingsOV;
                _generalSettingsOV.AddStateListener(OnGeneralSettingsChanged, this);
            }

            // The flag must be true before the call below, since ReceiveValues returns immediately
            // while it is false.
            _constructed = true;

            ReceiveValues();
        }

        /// <summary>
        /// Each removal is null-conditional, so disposing works even if Construct never ran or was
        /// given no general settings.
        /// </summary>
        public override void DisposeUIGroup()
        {
            base.DisposeUIGroup();

            _sampleModeOV?.RemoveStateListener(OnSampleModeChanged);
            _viewingAngleMappingsOV?.RemoveStateListener(OnViewingAngleMappingsChanged);
            _surfaceAngleMappingsOV?.RemoveStateListener(OnSurfaceAngleMappingsChanged);
            _arrayOV?.RemoveStateListener(OnArrayChanged);
            _generalSettingsOV?.RemoveStateListener(OnGeneralSettingsChanged);
        }

        /// <summary>
        /// The sample mode is a plain enum field, so the whole tab is refreshed rather than one
        /// subgroup.
        /// </summary>
        private void OnSampleModeChanged(DriversSampleMode value, ObservableValueState state)
        {
            _sampleMode = value;
            ReceiveValues();
        }

        private void OnViewingAngleMappingsChanged(SolvarenMaterialMappings value, ObservableValueState state)
        {
            _viewingAngleMappingsUIGroup.Mappings = value;
            _viewingAngleMappingsUIGroup.ReceiveValues();
        }

        private void OnSurfaceAngleMappingsChanged(SolvarenMaterialMappings value, ObservableValueState state)
        {
            _surfaceAngleMappingsUIGroup.Mappings = value;
            _surfaceAngleMappingsUIGroup.ReceiveValues();
        }

        /// <summary>
        /// Slots beyond the array's length get DriverSettings.None, and entries past index 3 are
        /// ignored. For example, a length-2 array fills A and B from indices 0 and 1 and sets C and
        /// D to None. The driver contexts are updated through SetValue, and the tab's own
        /// ReceiveValues is not called here.
        /// </summary>
        private void OnArrayChanged(DriverSettings[] array, ObservableValueState state)
        {
            _driverAMappings.SetValue(array.Length > 0 ? array[0] : DriverSettings.None, this);
            _driverBMappings.SetValue(array.Length > 1 ? array[1] : DriverSettings.None, this);
            _driverCMappings.SetValue(array.Length > 2 ? array[2] : DriverSettings.None, this);
            _driverDMappings.SetValue(array.Length > 3 ? array[3] : DriverSettings.None, this);
        }

        public override void ReceiveValues()
        {
            if (!_constructed) return;
            base.ReceiveValues();
        }

        public override void OnValidate()
        {
            if (!_constructed) return;

            // The array always has exactly four entries. An incoming length-2 array therefore
            // comes back as length 4, with None in the last two slots.
            DriverSettings[] array =
            [
                _driverAMappings.Value,
                    _driverBMappings.Value,
                    _driverCMappings.Value,
                    _driverDMappings.Value
            ];

            // Every observable is written on each validation, even if only one control changed.
            _sampleModeOV.SetValue(_sampleMode, this);
            _viewingAngleMappingsOV.SetValue(_viewingAngleMappingsUIGroup.Mappings, this);
            _surfaceAngleMappingsOV.SetValue(_surfaceAngleMappingsUIGroup.Mappings, this);
            _arrayOV.SetValue(array, this);
        }

        /// <summary>
        /// Starts at the enum's default value. If the first general settings carry that same value,
        /// the equality check returns early and nothing is forwarded.
        /// </summary>
        private BlendingMode _currentBlendingMode;
        private void OnGeneralSettingsChanged(SolvarenMaterialManager.Settings settings, ObservableValueState state)
        {
            // Returning on an unchanged mode skips repeated subgroup updates and notifications
            // whenever other general settings change.
            if (_currentBlendingMode == settings.blendingMode)
                return;

            _currentBlendingMode = settings.blendingMode;

            _viewingAngleMappingsUIGroup.SetBlendingMode(_currentBlendingMode);
            _surfaceAngleMappingsUIGroup.SetBlendingMode(_currentBlendingMode);

            _driverAMappings.BlendingMode = _currentBlendingMode;
            _driverBMappings.BlendingMode = _currentBlendingMode;
            _driverCMappings.BlendingMode = _currentBlendingMode;
            _driverDMappings.BlendingMode = _currentBlendingMode;

            // Notifications are sent only after all four contexts hold the new mode.
            _driverAMappings.NotifyPropertiesChanged();
            _driverBMappings.NotifyPropertiesChanged();
            _driverCMappings.NotifyPropertiesChanged();
            _driverDMappings.NotifyPropertiesChanged();
        }
    }
}
