/*
 * A settings tab for the points VFX material: mask resolutions, a distortion toggle and
 * multiplier, lifetime and blade mappings, and general render settings. Construct builds the three
 * sub-groups, subscribes to the config's material settings, and then pulls values. Each change of
 * that value is copied into the fields and sub-groups. OnValidate works the other way: it rebuilds
 * the settings with `with` copies of the current value and writes them back with this tab as the
 * source. Both directions finish by passing the render group's blending mode to the two mapping
 * groups when that mode has changed.
 */
using BelbeVo.Rendering;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering.Textures;
// ReSharper disable InconsistentNaming

namespace BelbeVo._4_Modules.SolvarenPointsVFX
{
    internal class PointsVFXMaterialTab : AbstractSettingsList
    {
        /// <summary>
        /// Edited as a float with no decimals in 1 to 4096; OnValidate rounds it to an int on
        /// write-back.
        /// </summary>
        [SolvarenHeader(Text = "Quality")]
        [SolvarenNumberField(
            Header = "Main resolution",
            Label = "Main resolution", 
            Postfix = "<size=70%> px</size>",
            DecimalsCount = 0, 
            MinValue = 1, MaxValue = 4096)]
        private float _mainMaskResolution;
        
        [SolvarenNumberField(
            Header = "Drivers resolution",
            Label = "Drivers resolution", 
            Postfix = "<size=70%> px</size>",
            DecimalsCount = 0, 
            MinValue = 1, MaxValue = 4096)]
        private float _driversMaskResolution;

        [SolvarenHeader(Text = "Screen Distortion (experimental)")]
        [SolvarenBoolField(Label = "Enabled")]
        private bool _useDistortionMaterial;
        
        [SolvarenNumberField(Header = "Distortion Multiplier", Label = "Distortion Multiplier")]
        private float _distortionMultiplier;

        [SolvarenHeader(Text = "Lifetime Mappings")]
        [SolvarenInclude] private readonly SimpleMappingsUIGroup _lifetimeMappingsUIGroup = new();

        [SolvarenHeader(Text = "Blade Mappings")]
        [SolvarenInclude] private readonly SimpleMappingsUIGroup _bladeMappingsUIGroup = new();
        
        [SolvarenHeader(Text = "Render")]
        [SolvarenInclude] private readonly SolvarenMaterialRenderUIGroup _renderSettingsUIGroup = new();

        /// <summary>
        /// Set only by Construct; null until then.
        /// </summary>
        private IObservableValue<PointParticleMaterialManager.Settings> _settings;
        /// <summary>
        /// Guards ReceiveValues and OnValidate, which would otherwise read unset values or
        /// dereference a null _settings before Construct.
        /// </summary>
        private bool _constructed;
        /// <summary>
        /// Last blending mode passed to the mapping groups. It starts at the enum default, so a
        /// render group still in that mode triggers no push on the first update.
        /// </summary>
        private BlendingMode _blendingMode;

        public void Construct(PointsVFXConfig config)
        {
            // The sub-groups are built before the listener is added, because the listener writes
            // into them.
            _renderSettingsUIGroup.Construct(this);
            _lifetimeMappingsUIGroup.Construct(this);
            _bladeMappingsUIGroup.Construct(this);
            
            _settings = config.MaterialSettings;
            _settings.AddStateListener(OnMaterialSettingsChanged, this);
            
            _constructed = true;
            
            // Runs after _constructed is set, since ReceiveValues returns early while it is false.
            ReceiveValues();
        }

        public override void DisposeUIGroup()
        {
            base.DisposeUIGroup();
            
            // The null-conditional covers a tab that is disposed without ever being constructed.
            _settings?.RemoveStateListener(OnMaterialSettingsChanged);
        }

        private void OnMaterialSettingsChanged(PointParticleMaterialManager.Settings value, ObservableValueState state)
        {
            _renderSettingsUIGroup.ApplySettings(value.generalSettings);
            _renderSettingsUIGroup.ReceiveValues();
            
            var mask = value.maskSettings;
            _mainMaskResolution = mask.mainMaskResolution;
            _driversMaskResolution = mask.driversMaskResolution;
            _lifetimeMappingsUIGroup.Mappings = mask.lifetimeMappings;
            _lifetimeMappingsUIGroup.ReceiveValues();
            _bladeMappingsUIGroup.Mappings = mask.bladeMappings;
            _bladeMappingsUIGroup.ReceiveValues();
            
            // Only two material types are shown here, so any type other than Distortion reads back
            // as unticked and is saved as Default.
            _useDistortionMaterial = value.materialType == MaterialType.Distortion;
            _distortionMultiplier = value.distortionMultiplier;
            
            // Refreshes this tab's own widgets after the sub-groups have received their values.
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
            
            // Merges the render group's widget state over the stored general settings.
            var renderSettings = _renderSettingsUIGroup.GetSettings(_settings.Value.generalSettings);
            
            // Only the four edited mask members change. For example, a resolution of 511.6 is
            // stored as 512.
            var mask = _settings.Value.maskSettings with
            {
                mainMaskResolution = Mathf.RoundToInt(_mainMaskResolution),
                driversMaskResolution = Mathf.RoundToInt(_driversMaskResolution),
                lifetimeMappings = _lifetimeMappingsUIGroup.Mappings,
                bladeMappings = _bladeMappingsUIGroup.Mappings
            };

            var material = _settings.Value with
            {
                materialType = _useDistortionMaterial ? MaterialType.Distortion : MaterialType.Default,
                distortionMultiplier = _distortionMultiplier,
                generalSettings = _renderSettingsUIGroup.GetSettings(renderSettings),
                maskSettings = mask
            };

            // Passing this as the source tags the change as coming from this tab.
            _settings.SetValue(material, this);
            
            UpdateBlendingMode();
        }

        private void UpdateBlendingMode()
        {
            // Returns early when the mode is unchanged, so the mapping groups are updated only
            // when it really changes.
            if (_blendingMode == _renderSettingsUIGroup._blendingMode) return;
            
            _blendingMode = _renderSettingsUIGroup._blendingMode;
            _lifetimeMappingsUIGroup.SetBlendingMode(_blendingMode);
            _bladeMappingsUIGroup.SetBlendingMode(_blendingMode);
        }
    }
}
