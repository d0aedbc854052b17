/*
 * Turns a trail's stored settings and runtime tweaks into material properties. ApplySettings keeps
 * offset, width and distortion values and hands the general and mask settings to a
 * SolvarenMaterialManager and a SimpleTrailMask. ApplyTweaks keeps the width and distortion
 * multipliers. SetMaterialProperties then writes offset, width times its tweak, the mask, the
 * general properties and distortion strength times its tweak onto one material.
 */
using System;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using UnityEngine;

namespace BelbeVo.Trails
{
    public class SimpleTrailMaterialManager
    {
        private static readonly int TexturePropertyId = Shader.PropertyToID("_MainTex");
        
        private static readonly int OffsetPropertyId = Shader.PropertyToID("_Offset");
        private static readonly int WidthPropertyId = Shader.PropertyToID("_Width");

        [Serializable]
        public struct Settings
        {
            public SimpleTrailType trailType;
            public Rendering.MaterialType materialType;
            
            public float offset;
            public float width;
            public float distortionMultiplier;

            public SolvarenMaterialManager.Settings generalSettings;

            public SimpleTrailMask.Settings maskSettings;

            /// <summary>
            /// Json.NET defaults: blade trail, default material, offset, width and distortion
            /// multiplier of 1, default general settings and identity mask; fields missing from the
            /// JSON keep these values.
            /// </summary>
            [JsonConstructor]
            public Settings(int a)
            {
                trailType = SimpleTrailType.Blade;
                materialType = Rendering.MaterialType.Default;
                
                offset = 1;
                width = 1;
                distortionMultiplier = 1;
                
                generalSettings = SolvarenMaterialManager.DefaultSettings;

                maskSettings = SimpleTrailMask.Identity;
            }
        }

        /// <summary>
        /// Built with the _MainTex property id in the constructor.
        /// </summary>
        private readonly SolvarenMaterialManager _solvarenMaterialManager;
        private readonly SimpleTrailMask _mask;
        
        private float _offset;
        private float _width;
        private float _widthTweak;
        
        private bool _distortionEnabled;
        private float _distortionMultiplier;
        private float _distortionMultiplierTweak;
        
        public SimpleTrailMaterialManager()
        {
            _solvarenMaterialManager = new SolvarenMaterialManager(TexturePropertyId);
            _mask = new SimpleTrailMask();
        }

        /// <summary>
        /// A Distortion material type forces additive blending on the general settings passed on,
        /// whatever blending mode was stored.
        /// </summary>
        public void ApplySettings(Settings value)
        {
            _offset = value.offset;
            _width = value.width;
            
            _distortionEnabled = value.materialType == MaterialType.Distortion;
            _distortionMultiplier = value.distortionMultiplier;

            var generalSettings = value.generalSettings;

            if (_distortionEnabled)
            {
                generalSettings.blendingMode = BlendingMode.Add;
            }
            
            _solvarenMaterialManager.ApplySettings(generalSettings);
            _mask.ApplySettings(value.maskSettings);
        }

        public void ApplyHsbTransform(HsbTransform value)
        {
            _solvarenMaterialManager.ApplyHsbTransform(value);
        }

        /// <summary>
        /// Returns true only when either multiplier differs exactly from the stored one, which
        /// tells the caller to push properties again; both are then stored together.
        /// </summary>
        public bool ApplyTweaks(in TweaksConfig value)
        {
            if (Equals(_widthTweak, value.trailWidthMultiplier)
                && Equals(_distortionMultiplierTweak, value.distortionMultiplier))
            {
                return false;
            }

            _widthTweak = value.trailWidthMultiplier;
            _distortionMultiplierTweak = value.distortionMultiplier;
            
            return true;
        }

        /// <summary>
        /// Width is the settings width times its tweak, e.g. 1 × 1.5 = 1.5; distortion strength is
        /// the multiplier times its tweak, e.g. 2 × 0.5 = 1.
        /// </summary>
        public void SetMaterialProperties(Material material, ISolvarenTexture defaultTexture)
        {
            material.SetFloat(OffsetPropertyId, _offset);
            material.SetFloat(WidthPropertyId, _width * _widthTweak);
            
            _mask.SetMaterialProperties(material);
            _solvarenMaterialManager.SetMaterialProperties(material, _distortionEnabled, defaultTexture);
            
            RenderingUtils.SetDistortionProperties(
                material,
                _distortionEnabled,
                _distortionMultiplier * _distortionMultiplierTweak
            );
        }
    }
}
