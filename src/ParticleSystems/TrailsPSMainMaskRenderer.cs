/*
 * Bakes length, lifetime and blade mappings into a mask texture with a settings-chosen width and
 * five rows, and binds it to the _MainMask material property. ApplySettings marks the texture
 * dirty when the size or any mapping changes, and SetMaterialProperties re-renders only while
 * dirty before binding.
 */
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    public class TrailsPSMainMaskRenderer : AbstractMaskRenderer
    {
        private const int Height = 5;
        
        public void ApplySettings(int width, SolvarenMaterialMappings lengthMappings,
            SolvarenMaterialMappings lifetimeMappings, SolvarenMaterialMappings bladeMappings)
        {
            // Each check runs on its own, so all changed values are stored even after the texture
            // is already marked dirty.
            if (SetDimensions(width, Height)) MarkDirty();
            if (_lengthMappings.TrySetValue(lengthMappings)) MarkDirty();
            if (_lifetimeMappings.TrySetValue(lifetimeMappings)) MarkDirty();
            if (_bladeMappings.TrySetValue(bladeMappings)) MarkDirty();
        }

        /// <summary>
        /// Rows 0 to 2 hold the length, lifetime and blade colours; row 3 packs length alpha and
        /// scale into R and G and lifetime alpha and scale into B and A, all sampled at
        /// xNormalized.
        /// </summary>
        protected override Color FragmentShader(float xNormalized, int y)
        {
            switch (y)
            {
                case 0:
                    return _lengthMappings.Value.EvaluateColor(xNormalized);
                case 1:
                    return _lifetimeMappings.Value.EvaluateColor(xNormalized);
                case 2:
                    return _bladeMappings.Value.EvaluateColor(xNormalized);
                case 3:
                    return new Color(_lengthMappings.Value.EvaluateAlpha(xNormalized),
                        _lengthMappings.Value.EvaluateScale(xNormalized),
                        _lifetimeMappings.Value.EvaluateAlpha(xNormalized),
                        _lifetimeMappings.Value.EvaluateScale(xNormalized));
                // Row 4 holds blade alpha and scale in R and G; B and A are fixed at 1.
                case 4:
                    return new Color(_bladeMappings.Value.EvaluateAlpha(xNormalized),
                        _bladeMappings.Value.EvaluateScale(xNormalized),
                        1,
                        1);
                // Rows outside 0 to 4 get DefaultColor.
                default:
                    return DefaultColor;
            }
        }
        
        public void SetMaterialProperties(Material material)
        {
            RenderIfDirty();
            material.SetTexture(MainMaskPropertyId, Texture);
        }

        private readonly MutableValue<SolvarenMaterialMappings> _lengthMappings
            = new MutableValue<SolvarenMaterialMappings>(default);
        
        private readonly MutableValue<SolvarenMaterialMappings> _lifetimeMappings
            = new MutableValue<SolvarenMaterialMappings>(default);
            
        private readonly MutableValue<SolvarenMaterialMappings> _bladeMappings
            = new MutableValue<SolvarenMaterialMappings>(default);
        
        
        private static readonly int MainMaskPropertyId = Shader.PropertyToID("_MainMask");
    }
}
