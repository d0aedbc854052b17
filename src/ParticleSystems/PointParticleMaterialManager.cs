/*
 * Holds the material state for point particles and writes it into a Material on request.
 * ApplySettings stores the settings and hands their parts to a SolvarenMaterialManager, a
 * PointsPSMask and a LayeredTexture. ApplyHsbTransform and ApplyTweaks change smaller pieces of
 * that state. Nothing reaches a material until SetMaterialProperties runs, so changes are applied
 * first and properties set after.
 */
using Newtonsoft.Json;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    public class PointParticleMaterialManager
    {
        [System.Serializable]
        public struct Settings
        {
            [JsonConstructor]
            public Settings(int a)
            {
                materialType = MaterialType.Default;
                particleSize = 0.1f;
                distortionMultiplier = 1;
                generalSettings = SolvarenMaterialManager.DefaultSettings;
                textureSettings = LayeredTexture.Circle;
                maskSettings = PointsPSMask.Identity;
            }

            public MaterialType materialType;
            public float particleSize;
            public float distortionMultiplier;

            public SolvarenMaterialManager.Settings generalSettings;
            public LayeredTexture.Settings textureSettings;
            public PointsPSMask.Settings maskSettings;
        }
        
        public PointParticleMaterialManager()
        {
            _solvarenMaterialManager = new SolvarenMaterialManager(TexturePropertyId);
            _layeredTexture = new LayeredTexture();
            _mask = new PointsPSMask();
        }
        
        public void ApplySettings(Settings value)
        {
            // Kept whole because SetMaterialProperties later reads particleSize, materialType and
            // distortionMultiplier from it.
            _settings = value;
            
            _solvarenMaterialManager.ApplySettings(value.generalSettings);
            _mask.ApplySettings(value.maskSettings);
            _layeredTexture.ApplySettings(value.textureSettings);
        }

        public void ApplyHsbTransform(HsbTransform value) => _solvarenMaterialManager.ApplyHsbTransform(value);

        public bool ApplyTweaks(in TweaksConfig value)
        {
            // Returns true only when the distortion tweak changed, which lets callers skip marking
            // the material dirty.
            if (_distortionMultiplierTweak.Equals(value.distortionMultiplier)) return false;

            _distortionMultiplierTweak = value.distortionMultiplier;
            return true;
        }
        
        /// <summary>
        /// Reads the settings stored by ApplySettings; before any call they are the struct
        /// defaults, so the size written is 0.
        /// </summary>
        public void SetMaterialProperties(Material material)
        {
            material.SetFloat(SizePropertyId, _settings.particleSize);

            // Only the Distortion material type counts as distorted; every other type passes false
            // to both calls below.
            var isDistorted = _settings.materialType == MaterialType.Distortion;
            _mask.SetMaterialProperties(material);
            _solvarenMaterialManager.SetMaterialProperties(material, isDistorted, _layeredTexture);
            // The strength passed on is the settings multiplier times the tweak; for example 2 ×
            // 0.5 gives 1.
            RenderingUtils.SetDistortionProperties(material, isDistorted,
                _settings.distortionMultiplier * _distortionMultiplierTweak);
        }

        private static readonly int TexturePropertyId = Shader.PropertyToID("_MainTex");
        private static readonly int SizePropertyId = Shader.PropertyToID("_Size");

        private readonly SolvarenMaterialManager _solvarenMaterialManager;
        private readonly LayeredTexture _layeredTexture;
        private readonly PointsPSMask _mask;
        private Settings _settings;
        /// <summary>
        /// Starts at 0, so the product above stays 0 until ApplyTweaks stores a nonzero value.
        /// </summary>
        private float _distortionMultiplierTweak;
    }
}
