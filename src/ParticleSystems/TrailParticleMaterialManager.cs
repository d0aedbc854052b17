/*
 * Holds the material state for trail-shaped particles and writes it into a Material on request.
 * ApplySettings stores the settings and hands their parts to a SolvarenMaterialManager, a
 * TrailsPSMask and a LayeredTexture. ApplyHsbTransform and ApplyTweaks update smaller pieces.
 * SetMaterialProperties then pushes trail width, mask textures, general properties and distortion
 * into the material, so changes show only after it runs.
 */
using Newtonsoft.Json;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    public class TrailParticleMaterialManager
    {
        [System.Serializable]
        public struct Settings
        {
            [JsonConstructor]
            public Settings(int a)
            {
                materialType = MaterialType.Default;
                trailWidth = 0.1f;
                distortionMultiplier = 1;

                generalSettings = SolvarenMaterialManager.DefaultSettings;
                textureSettings = LayeredTexture.TrailWithBackground;
                maskSettings = TrailsPSMask.Identity;
            }

            public MaterialType materialType;
            public float trailWidth;
            public float distortionMultiplier;

            public SolvarenMaterialManager.Settings generalSettings;
            public LayeredTexture.Settings textureSettings;
            public TrailsPSMask.Settings maskSettings;
        }
        
        public TrailParticleMaterialManager()
        {
            _solvarenMaterialManager = new SolvarenMaterialManager(TexturePropertyId);
            _mask = new TrailsPSMask();
            _layeredTexture = new LayeredTexture();
        }
        
        public void ApplySettings(Settings value)
        {
            // Stored whole for SetMaterialProperties, which reads trailWidth, materialType and
            // distortionMultiplier from it.
            _settings = value;
            
            _solvarenMaterialManager.ApplySettings(value.generalSettings);
            _mask.ApplySettings(value.maskSettings);
            _layeredTexture.ApplySettings(value.textureSettings);
        }

        public void ApplyHsbTransform(HsbTransform value) => _solvarenMaterialManager.ApplyHsbTransform(value);
        public bool ApplyTweaks(in TweaksConfig value)
        {
            // True only when the distortion tweak changed, so callers can skip a dirty mark
            // otherwise.
            if (_distortionMultiplierTweak.Equals(value.distortionMultiplier)) return false;

            _distortionMultiplierTweak = value.distortionMultiplier;
            return true;
        }
        
        public void SetMaterialProperties(Material material)
        {
            // Before any ApplySettings call the stored settings are the struct defaults, so the
            // width written is 0.
            material.SetFloat(TrailWidthPropertyId, _settings.trailWidth);

            // Any material type other than Distortion passes false to both calls below.
            var isDistorted = _settings.materialType == MaterialType.Distortion;
            _mask.SetMaterialProperties(material);
            _solvarenMaterialManager.SetMaterialProperties(material, isDistorted, _layeredTexture);
            // Strength is the settings multiplier times the tweak; 1.5 × 2 gives 3.
            RenderingUtils.SetDistortionProperties(material, isDistorted,
                _settings.distortionMultiplier * _distortionMultiplierTweak);
        }

        private static readonly int TexturePropertyId = Shader.PropertyToID("_MainTex");
        private static readonly int TrailWidthPropertyId = Shader.PropertyToID("_TrailWidth");

        private readonly SolvarenMaterialManager _solvarenMaterialManager;
        private readonly TrailsPSMask _mask;
        private readonly LayeredTexture _layeredTexture;
        private Settings _settings;
        /// <summary>
        /// Starts at 0, which keeps the product above at 0 until ApplyTweaks stores a nonzero
        /// value.
        /// </summary>
        private float _distortionMultiplierTweak;
    }
}
