using System;
using Newtonsoft.Json;
using BelbeVo.Rendering.Textures;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// The material settings every effect shares: blending, render queue, always-on-top, the
    /// custom texture and its animation, and the color transform.
    /// </summary>
    public class SolvarenMaterialManager
    {
        private const string CustomTextureKeyword = "SOLVAREN_CUSTOM_TEXTURE";
        private static readonly int ZTestPropertyId = Shader.PropertyToID("_ZTest");

        [Serializable]
        public struct Settings
        {
            public BlendingMode blendingMode;
            public int renderQueue;
            public bool alwaysOnTop;
            /// <summary>
            /// Null or empty means no custom texture.
            /// </summary>
            public string customTextureId;
            public AnimationLayout animationLayout;

            /// <summary>
            /// The dummy int lets Json.NET start from these defaults.
            /// </summary>
            [JsonConstructor]
            public Settings(int a)
            {
                blendingMode = BlendingMode.Add;
                renderQueue = 3000;
                alwaysOnTop = false;
                customTextureId = null;
                animationLayout = AnimationLayout.NoAnimation;
            }
        }

        public static Settings DefaultSettings => new Settings(0);

        private readonly int _texturePropertyId;
        private readonly CustomSolvarenTexture _customTexture = new CustomSolvarenTexture();
        private Settings _settings = DefaultSettings;
        private HsbTransform _hsbTransform = HsbTransform.Identity;

        public SolvarenMaterialManager(int texturePropertyId)
        {
            _texturePropertyId = texturePropertyId;
        }

        public void ApplySettings(Settings value)
        {
            _settings = value;
            _customTexture.Select(value.customTextureId);
        }

        public void ApplyHsbTransform(HsbTransform value)
        {
            _hsbTransform = value;
        }

        /// <summary>
        /// An active custom texture replaces the default one and is the only one animated. A
        /// distorted material keeps the identity color transform, since its texture holds offsets
        /// rather than colors.
        /// </summary>
        public void SetMaterialProperties(Material material, bool isDistorted, ISolvarenTexture defaultTexture)
        {
            material.renderQueue = _settings.renderQueue;
            material.SetInt(ZTestPropertyId, (int)(_settings.alwaysOnTop ? CompareFunction.Always : CompareFunction.LessEqual));
            RenderingUtils.SetBlendingMode(material, _settings.blendingMode);
            RenderingUtils.SetHsbTransform(material, isDistorted ? HsbTransform.Identity : _hsbTransform);

            if (_customTexture.IsActive)
            {
                material.EnableKeyword(CustomTextureKeyword);
                _customTexture.SetMaterialProperties(material, _texturePropertyId);
                RenderingUtils.SetAnimationLayout(material, _settings.animationLayout);
            }
            else
            {
                material.DisableKeyword(CustomTextureKeyword);
                defaultTexture.SetMaterialProperties(material, _texturePropertyId);
                RenderingUtils.SetAnimationLayout(material, AnimationLayout.NoAnimation);
            }
        }
    }
}
