using System;
using UnityEngine;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// Renders the lookup texture of the driver mappings. Rows 0 to 5 hold the color of the
    /// viewing angle, the surface angle and drivers A to D; rows 6 to 8 pack alpha and scale of
    /// two of them each, in the same order. A missing driver maps as identity.
    /// </summary>
    public class DriversMaskRenderer : AbstractMaskRenderer
    {
        private const int MappingsCount = 6;
        private const int Height = MappingsCount + MappingsCount / 2;
        private const string QualityKeyword = "SOLVAREN_DRIVERS_QUALITY";
        private static readonly int DriversMaskPropertyId = Shader.PropertyToID("_DriversMask");

        private readonly MutableValue<SolvarenMaterialMappings[]> _mappings =
            new MutableValue<SolvarenMaterialMappings[]>(Array.Empty<SolvarenMaterialMappings>());

        private DriversSampleMode _sampleMode;

        public void ApplySettings(int width, DriversSampleMode sampleMode, SolvarenMaterialMappings viewingAngleMappings,
            SolvarenMaterialMappings surfaceAngleMappings, DriverSettings[] drivers)
        {
            _sampleMode = sampleMode;

            var mappings = new SolvarenMaterialMappings[MappingsCount];
            mappings[0] = viewingAngleMappings;
            mappings[1] = surfaceAngleMappings;
            for (var i = 2; i < MappingsCount; i++)
            {
                var driverIndex = i - 2;
                mappings[i] = driverIndex < drivers.Length ? drivers[driverIndex].mappings : SolvarenMaterialMappings.Identity;
            }

            if (SetDimensions(width, Height)) MarkDirty();
            if (_mappings.TrySetValue(mappings)) MarkDirty();
        }

        protected override Color FragmentShader(float xNormalized, int y)
        {
            var mappings = _mappings.Value;
            if (y < MappingsCount) return mappings[y].EvaluateColor(xNormalized);

            var first = mappings[(y - MappingsCount) * 2];
            var second = mappings[(y - MappingsCount) * 2 + 1];
            return new Color(first.EvaluateAlpha(xNormalized), first.EvaluateScale(xNormalized),
                second.EvaluateAlpha(xNormalized), second.EvaluateScale(xNormalized));
        }

        /// <summary>
        /// Quality samples the mask per pixel; Performance leaves the keyword off.
        /// </summary>
        public void SetMaterialProperties(Material material)
        {
            RenderIfDirty();
            material.SetTexture(DriversMaskPropertyId, Texture);
            if (_sampleMode == DriversSampleMode.Quality) material.EnableKeyword(QualityKeyword);
            else material.DisableKeyword(QualityKeyword);
        }
    }
}
