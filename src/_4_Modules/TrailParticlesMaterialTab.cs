/*
 * Edits the trail-particle material: mask resolutions, the distortion option, three mapping sets
 * and the general render settings, all held in one TrailParticleMaterialManager.Settings
 * observable. A single listener spreads the incoming settings across the fields and subgroups.
 * OnValidate merges them back into a copy of the current value and writes it. After both incoming
 * and outgoing updates, the render group's blending mode is passed to the three mapping groups,
 * but only when it has changed.
 */
using BelbeVo.UI.Attributes;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using UnityEngine;
using BelbeVo.UI;

namespace BelbeVo._4_Modules
{
    internal class TrailParticlesMaterialTab : AbstractSettingsList
    {
        [SolvarenHeader(Text = "Quality")]
        [SolvarenNumberField(Header = "Main resolution", Label = "Main resolution", Postfix = "<size=70%> px</size>", DecimalsCount = 0, MinValue = 1f, MaxValue = 4096f)]
        private float _mainMaskResolution;

        [SolvarenNumberField(Header = "Drivers resolution", Label = "Drivers resolution", Postfix = "<size=70%> px</size>", DecimalsCount = 0, MinValue = 1f, MaxValue = 4096f)]
        private float _driversMaskResolution;

        [SolvarenHeader(Text = "Screen Distortion (experimental)")]
        [SolvarenBoolField(Label = "Enabled")] private bool _useDistortionMaterial;
        [SolvarenNumberField(Header = "Distortion Multiplier", Label = "Distortion Multiplier")] private float _distortionMultiplier;

        [SolvarenHeader(Text = "Length Mappings")]
        [SolvarenInclude] private readonly SimpleMappingsUIGroup _lengthMappingsUIGroup = new();

        [SolvarenHeader(Text = "Lifetime Mappings")]
        [SolvarenInclude] private readonly SimpleMappingsUIGroup _lifetimeMappingsUIGroup = new();

        [SolvarenHeader(Text = "Blade Mappings")]
        [SolvarenInclude] private readonly SimpleMappingsUIGroup _bladeMappingsUIGroup = new();

        [SolvarenHeader(Text = "Render")]
        [SolvarenInclude] private readonly SolvarenMaterialRenderUIGroup _renderSettingsUIGroup = new();

        private IObservableValue<TrailParticleMaterialManager.Settings> _settings;

        /// <summary>
        /// False until Construct has stored _settings. Until then, OnValidate and ReceiveValues
        /// return early.
        /// </summary>
        private bool _constructed = false;

        public void Construct(IObservableValue<TrailParticleMaterialManager.Settings> settings)
        {
            _renderSettingsUIGroup.Construct(this);
            _lengthMappingsUIGroup.Construct(this);
            _lifetimeMappingsUIGroup.Construct(this);
            _bladeMappingsUIGroup.Construct(this);

            _settings = settings;
            _settings.AddStateListener(OnSettingsChanged, this);

            _constructed = true;

            ReceiveValues();
        }

        public override void DisposeUIGroup()
        {
            base.DisposeUIGroup();

            _settings?.RemoveStateListener(OnSettingsChanged);
        }

        private void OnSettingsChanged(TrailParticleMaterialManager.Settings value, ObservableValueState state)
        {
            // The render group is refreshed first, so that UpdateBlendingMode at the end reads its
            // new blending mode.
            _renderSettingsUIGroup.ApplySettings(value.generalSettings);
            _renderSettingsUIGroup.ReceiveValues();

            TrailsPSMask.Settings maskSettings = value.maskSettings;
            _mainMaskResolution = maskSettings.mainMaskResolution;
            _driversMaskResolution = maskSettings.driversMaskResolution;

            _lengthMappingsUIGroup.Mappings = maskSettings.lengthMappings;
            _lengthMappingsUIGroup.ReceiveValues();

            _lifetimeMappingsUIGroup.Mappings = maskSettings.lifetimeMappings;
            _lifetimeMappingsUIGroup.ReceiveValues();

            _bladeMappingsUIGroup.Mappings = maskSettings.bladeMappings;
            _bladeMappingsUIGroup.ReceiveValues();

            // Any material type other than Distortion shows as unchecked.
            _useDistortionMaterial = value.materialType == MaterialType.Distortion;
            _distortionMultiplier = value.distortionMultiplier;

            // Refreshes this tab's own fields, such as the resolutions and distortion values set
            // above. The subgroups were refreshed individually.
            ReceiveValues();

            UpdateBlendingMode();
        }

        public override void ReceiveValues()
        {
            if (!_constructed) return;
            base.ReceiveValues();
        }

        public override void OnValidate()
        {
            if (!_constructed) return;

            SolvarenMaterialManager.Settings general = _renderSettingsUIGroup.GetSettings(_settings.Value.generalSettings);

            // Starts from the current mask settings, so mask fields not edited here are kept.
            TrailsPSMask.Settings maskSettings = _settings.Value.maskSettings;
            // Resolutions are rounded to ints. For example, 1023.7 becomes 1024.
            maskSettings.mainMaskResolution = Mathf.RoundToInt(_mainMaskResolution);
            maskSettings.driversMaskResolution = Mathf.RoundToInt(_driversMaskResolution);
            maskSettings.lengthMappings = _lengthMappingsUIGroup.Mappings;
            maskSettings.lifetimeMappings = _lifetimeMappingsUIGroup.Mappings;
            maskSettings.bladeMappings = _bladeMappingsUIGroup.Mappings;

            TrailParticleMaterialManager.Settings settings = _settings.Value;
            // Any material type other than Distortion is saved as Default.
            settings.materialType = _useDistortionMaterial ? MaterialType.Distortion : MaterialType.Default;
            settings.distortionMultiplier = _distortionMultiplier;
            settings.generalSettings = _renderSettingsUIGroup.GetSettings(general);
            settings.maskSettings = maskSettings;

            _settings.SetValue(settings, this);

            // Called after writing, so a blending-mode change made in the render group also
            // reaches the mapping groups.
            UpdateBlendingMode();
        }

        /// <summary>
        /// Starts at the enum's default value. If the render group also reports that value,
        /// UpdateBlendingMode returns early and nothing is forwarded.
        /// </summary>
        private BlendingMode _blendingMode;
        private void UpdateBlendingMode()
        {
            // Reads the render group's field directly. The mapping groups are updated only when
            // that value differs from the cached one.
            if (_blendingMode == _renderSettingsUIGroup._blendingMode) return;

            _blendingMode = _renderSettingsUIGroup._blendingMode;

            _lengthMappingsUIGroup.SetBlendingMode(_blendingMode);
            _lifetimeMappingsUIGroup.SetBlendingMode(_blendingMode);
            _bladeMappingsUIGroup.SetBlendingMode(_blendingMode);
        }
    }
}
