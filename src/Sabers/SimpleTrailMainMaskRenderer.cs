/*
 * Builds a three-row mask texture for a trail from two material mappings, one along the trail's
 * length and one across its width. Rows 0 and 1 hold each mapping's color, and row 2 packs both
 * mappings' alpha and scale. ApplySettings marks the texture dirty on any change, and
 * SetMaterialProperties re-renders if needed before binding it.
 */
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.Sabers
{
    public class SimpleTrailMainMaskRenderer : AbstractMaskRenderer
    {
        private static readonly int MainMaskPropertyId = Shader.PropertyToID("_MainMask");
        private const int Height = 3;
        private readonly MutableValue<SolvarenMaterialMappings> _lengthMappings = new MutableValue<SolvarenMaterialMappings>(default(SolvarenMaterialMappings));
        private readonly MutableValue<SolvarenMaterialMappings> _widthMappings = new MutableValue<SolvarenMaterialMappings>(default(SolvarenMaterialMappings));

        public void ApplySettings(int width, SolvarenMaterialMappings lengthMappings, SolvarenMaterialMappings widthMappings)
        {
            // A size change already schedules a new texture in the base class; MarkDirty ensures
            // its pixels are recomputed.
            if (SetDimensions(width, Height))
            {
                MarkDirty();
            }

            // Re-rendering happens only when the mapping holder reports a change.
            if (_lengthMappings.TrySetValue(lengthMappings))
            {
                MarkDirty();
            }

            if (_widthMappings.TrySetValue(widthMappings))
            {
                MarkDirty();
            }
        }

        protected override Color FragmentShader(float xNormalized, int y)
        {
            switch (y)
            {
                case 0:
                    return _lengthMappings.Value.EvaluateColor(xNormalized);
                case 1:
                    return _widthMappings.Value.EvaluateColor(xNormalized);
                case 2:
                    // Row 2 channels: r is length alpha, g is length scale, b is width alpha, and
                    // a is width scale.
                    return new Color(_lengthMappings.Value.EvaluateAlpha(xNormalized),
                        _lengthMappings.Value.EvaluateScale(xNormalized),
                        _widthMappings.Value.EvaluateAlpha(xNormalized),
                        _widthMappings.Value.EvaluateScale(xNormalized));
                default:
                    return DefaultColor;
            }
        }

        public void SetMaterialProperties(Material material)
        {
            // Rendering comes first, so the material receives the up-to-date texture.
            RenderIfDirty();
            material.SetTexture(MainMaskPropertyId, Texture);
        }
    }
}
