/*
 * Preview image that draws through its own copy of BaseMaterial, created lazily on the first
 * LateUpdate. Setters store the texture, blending mode, animation layout and distortion flag and
 * mark the material dirty only when a value changes. LateUpdate then writes the properties at most
 * once per frame, so several setter calls in one frame cost one update. Subclasses can swap
 * BaseMaterial or override SetMaterialProperties and call MarkMaterialPropertiesDirty for their
 * own values.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.FloatingScreen;
using HMUI;
using JetBrains.Annotations;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI {
    [ViewDefinition("BelbeVo._9_Resources.BSML.AbstractModulePreview.bsml")]
    public abstract class AbstractModulePreview : SolvarenUIComponentV2 {
        /// <summary>
        /// The shader property id is looked up once and shared by every instance.
        /// </summary>
        private static readonly int TexturePropertyId = Shader.PropertyToID("_Texture");
        
        [UIComponent("Image"), UsedImplicitly]
        protected ImageView Image;
        
        private Material           _materialInstance;
        private bool               _materialInitialized;
        /// <summary>
        /// Starts dirty so the first LateUpdate writes the initial state into the freshly created
        /// material.
        /// </summary>
        private bool               _materialPropertiesDirty = true;
        private ISolvarenTexture        _texture;
        private BlendingMode       _blendingMode;
        private AnimationLayout    _animationLayout;
        private bool               _distortionEnabled;

        protected virtual void LateUpdate() {
            // The material must exist before properties are written to it, hence this order.
            LazyInitMaterial();
            UpdateMaterialPropertiesIfDirty();
        }
        
        protected virtual Material BaseMaterial => BundleLoader.Materials.moduleTexturePreviewMaterial;

        private void LazyInitMaterial() {
            if (_materialInitialized) {
                return;
            }
            
            // Instantiate copies the material so property changes affect only this preview and not
            // the shared bundle material; OnDispose destroys the copy.
            _materialInstance = Object.Instantiate(BaseMaterial);
            Image.material = _materialInstance;
            _materialInitialized = true;
        }

        protected override void OnDispose() {
            // If the view never reached LateUpdate, no copy was made and there is nothing to
            // destroy.
            if (_materialInitialized) {
                Object.Destroy(_materialInstance);
            }
        }

        public void SetTexture(ISolvarenTexture value) {
            // Comparing first keeps an unchanged value from forcing a material rewrite.
            if (Equals(_texture, value)) {
                return;
            }
            _texture = value;
            MarkMaterialPropertiesDirty();
        }
        
        public void SetBlendingMode(BlendingMode value) {
            if (Equals(_blendingMode, value)) {
                return;
            }
            _blendingMode = value;
            MarkMaterialPropertiesDirty();
        }
        
        public void SetAnimationLayout(AnimationLayout value) {
            if (Equals(_animationLayout, value)) {
                return;
            }
            _animationLayout = value;
            MarkMaterialPropertiesDirty();
        }
        
        public void SetDistortionEnabled(bool value) {
            if (Equals(_distortionEnabled, value)) {
                return;
            }
            _distortionEnabled = value;
            MarkMaterialPropertiesDirty();
        }

        protected void MarkMaterialPropertiesDirty() {
            _materialPropertiesDirty = true;
        }
        
        private void UpdateMaterialPropertiesIfDirty() {
            if (!_materialPropertiesDirty) {
                return;
            }
            SetMaterialProperties(_materialInstance);
            _materialPropertiesDirty = false;
        }

        /// <summary>
        /// The texture writes itself into the "_Texture" property, then layout, blending and
        /// distortion are applied, the distortion call with a fixed second argument of 1.
        /// </summary>
        protected virtual void SetMaterialProperties(Material material) {
            _texture.SetMaterialProperties(material, TexturePropertyId);
            _materialInstance.SetAnimationLayout(_animationLayout);
            _materialInstance.SetBlendingMode(_blendingMode);
            _materialInstance.SetDistortionProperties(_distortionEnabled, 1f);
        }
    }
}
