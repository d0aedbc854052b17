/*
 * Renders a two-row mask texture from the blade's mappings and handle mask, and binds it to a
 * material as _BladeMask. ApplySettings records the width and inputs, marking the texture dirty
 * only when one of them changed. SetMaterialProperties renders a dirty texture before binding it,
 * with FragmentShader supplying the value of each texel.
 */
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.Sabers
{
    public class BlurSaberBladeMaskRenderer : AbstractMaskRenderer
    {
        private static readonly int BladeMaskPropertyId = Shader.PropertyToID("_BladeMask");

        private const int Height = 2;
        
        private readonly MutableValue<SolvarenMaterialMappings> _bladeMappings =
            new MutableValue<SolvarenMaterialMappings>(default(SolvarenMaterialMappings));
        private readonly MutableValue<FloatGradient> _handleMask =
            new MutableValue<FloatGradient>(default(FloatGradient));

        public void ApplySettings(
            int width,
            SolvarenMaterialMappings bladeMappings,
            FloatGradient handleMask)
        {
            if (SetDimensions(width, Height))
            {
                MarkDirty();
            }

            if (_bladeMappings.TrySetValue(bladeMappings))
            {
                MarkDirty();
            }

            if (_handleMask.TrySetValue(handleMask))
            {
                MarkDirty();
            }
        }

        /// <summary>
        /// Row 0 stores the mapped colour. Row 1 packs mapped alpha, scale and the handle mask into
        /// R, G and B, with A fixed at 1. Any other row gets DefaultColor.
        /// </summary>
        protected override Color FragmentShader(float xNormalized, int y)
        {
            switch (y)
            {
                case 0:
                    return _bladeMappings.Value.EvaluateColor(xNormalized);
                case 1:
                    return new Color(
                        _bladeMappings.Value.EvaluateAlpha(xNormalized),
                        _bladeMappings.Value.EvaluateScale(xNormalized),
                        _handleMask.Value.Evaluate(xNormalized),
                        1f
                    );
            }

            return DefaultColor;
        }

        public void SetMaterialProperties(Material material)
        {
            RenderIfDirty();

            material.SetTexture(BladeMaskPropertyId, Texture);
        }
    }
}
