/*
 * Bakes a lifetime mapping and a blade mapping into a mask texture with a settings-chosen width
 * and three rows, and binds it to the _MainMask material property. ApplySettings marks the texture
 * dirty when the size or either mapping changes, and SetMaterialProperties re-renders only while
 * dirty before binding.
 */
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    public class PointsPSMainMaskRenderer : AbstractMaskRenderer
    {
        private const int Height = 3;
        
        public void ApplySettings(int width, SolvarenMaterialMappings lifetimeMappings, SolvarenMaterialMappings bladeMappings)
        {
            // Each check runs on its own, so every changed value is stored even after an earlier
            // one already marked the texture dirty.
            if (SetDimensions(width, Height)) MarkDirty();
            if (_lifetimeMappings.TrySetValue(lifetimeMappings)) MarkDirty();
            if (_bladeMappings.TrySetValue(bladeMappings)) MarkDirty();
        }

        /// <summary>
        /// Row 0 holds the lifetime colour and row 1 the blade colour; row 2 packs lifetime alpha
        /// and scale into R and G and blade alpha and scale into B and A, all sampled at
        /// xNormalized.
        /// </summary>
        protected override Color FragmentShader(float xNormalized, int y)
        {
            switch (y)
            {
                case 0:
                    return _lifetimeMappings.Value.EvaluateColor(xNormalized);
                case 1:
                    return _bladeMappings.Value.EvaluateColor(xNormalized);
                case 2:
                    return new Color(_lifetimeMappings.Value.EvaluateAlpha(xNormalized),
                        _lifetimeMappings.Value.EvaluateScale(xNormalized),
                        _bladeMappings.Value.EvaluateAlpha(xNormalized),
                        _bladeMappings.Value.EvaluateScale(xNormalized));
                // Rows outside 0 to 2 get DefaultColor.
                default:
                    return DefaultColor;
            }
        }
        
        public void SetMaterialProperties(Material material)
        {
            RenderIfDirty();
            material.SetTexture(MainMaskPropertyId, Texture);
        }

        private readonly MutableValue<SolvarenMaterialMappings> _lifetimeMappings
            = new MutableValue<SolvarenMaterialMappings>(default);
            
        private readonly MutableValue<SolvarenMaterialMappings> _bladeMappings
            = new MutableValue<SolvarenMaterialMappings>(default);
        
        
        private static readonly int MainMaskPropertyId = Shader.PropertyToID("_MainMask");
    }
}
