/*
 * Edits the particle texture: a custom texture id with its animation layout, and two default
 * texture layers. One listener fills the custom-texture group from the material manager's general
 * settings, and another fills the two layer groups from the layered-texture settings. OnValidate
 * rebuilds both settings objects from the groups and writes them back. The _constructed flag holds
 * both refresh and write-back until Construct has stored the observables.
 */
using BelbeVo.UI.Attributes;
using BelbeVo.Rendering.Textures;
using BelbeVo.Rendering;
using BelbeVo.UI;

namespace BelbeVo._4_Modules
{
    internal class ParticleTextureTab : AbstractSettingsList
    {
        [SolvarenHeader(Text = "Custom Texture")]
        [SolvarenInclude] private readonly CustomTextureUIGroup _customTextureUIGroup = new();

        [SolvarenHeader(Text = "Default Texture Layer 1")]
        [SolvarenInclude] private readonly LayeredTextureLayerUIGroup _layer1UIGroup = new();

        [SolvarenHeader(Text = "Default Texture Layer 2")]
        [SolvarenInclude] private readonly LayeredTextureLayerUIGroup _layer2UIGroup = new();

        private IObservableValue<SolvarenMaterialManager.Settings> _generalSettings;
        private IObservableValue<LayeredTexture.Settings> _layeredTextureSettings;

        /// <summary>
        /// False until Construct has stored both observables, so OnValidate cannot touch null
        /// references before that.
        /// </summary>
        private bool _constructed = false;

        public void Construct(IObservableValue<SolvarenMaterialManager.Settings> generalSettings, IObservableValue<LayeredTexture.Settings> layeredTextureSettings)
        {
            _customTextureUIGroup.Construct(this);
            _layer1UIGroup.Construct(this);
            _layer2UIGroup.Construct(this);

            _generalSettings = generalSettings;
            _generalSettings.AddStateListener(OnGeneralSettingsChanged, this);

            _layeredTextureSettings = layeredTextureSettings;
            _layeredTextureSettings.AddStateListener(OnLayeredTextureSettingsChanged, this);

            _constructed = true;

            ReceiveValues();
        }

        public override void DisposeUIGroup()
        {
            base.DisposeUIGroup();

            _generalSettings.RemoveStateListener(OnGeneralSettingsChanged);
            // Only the layered-texture removal is null-conditional, and the general-settings
            // removal assumes Construct ran.
            _layeredTextureSettings?.RemoveStateListener(OnLayeredTextureSettingsChanged);
        }

        private void OnGeneralSettingsChanged(SolvarenMaterialManager.Settings value, ObservableValueState state)
        {
            _customTextureUIGroup.CustomTextureId = value.customTextureId;
            _customTextureUIGroup.AnimationLayout = value.animationLayout;
            _customTextureUIGroup.ReceiveValues();
        }

        private void OnLayeredTextureSettingsChanged(LayeredTexture.Settings settings, ObservableValueState state)
        {
            // Missing layers get fixed fallbacks. With zero layers, layer 1 becomes CircleLayer
            // and layer 2 becomes EmptyLayer. With one layer, only layer 2 falls back.
            _layer1UIGroup.Settings = settings.layers.Count > 0 ? settings.layers[0] : LayeredTexture.CircleLayer;
            _layer1UIGroup.ReceiveValues();

            _layer2UIGroup.Settings = settings.layers.Count > 1 ? settings.layers[1] : LayeredTexture.EmptyLayer;
            _layer2UIGroup.ReceiveValues();
        }

        public override void ReceiveValues()
        {
            if (!_constructed) return;
            base.ReceiveValues();
        }

        public override void OnValidate()
        {
            if (!_constructed) return;

            // Starts from the current general settings and changes only customTextureId and
            // animationLayout, so every other general field is written back as it was read.
            SolvarenMaterialManager.Settings materialSettings = _generalSettings.Value;
            materialSettings.customTextureId = _customTextureUIGroup.CustomTextureId;
            materialSettings.animationLayout = _customTextureUIGroup.AnimationLayout;

            // Always writes exactly two layers. A settings object that came in with three layers
            // is saved with only the first two.
            LayeredTexture.Settings layeredTextureSettings = new() { layers = new() { _layer1UIGroup.Settings, _layer2UIGroup.Settings } };

            _generalSettings.SetValue(materialSettings, this);
            _layeredTextureSettings.SetValue(layeredTextureSettings, this);
        }
    }
}
