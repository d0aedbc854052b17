/*
 * Draws the context's colour on the field image through a dedicated material. The colour and the
 * blending mode are cached when the value or the context changes, and the material is marked
 * dirty. UpdateMaterialProperties later writes both to the shader, and the edit button opens the
 * colour picker on the same context.
 */
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Shows the colour on its image, drawn the way the context's blending mode will blend it;
    /// clicking the image opens the colour picker.
    /// </summary>
    public class ColorField : AbstractInputFieldWithImage<Color, ColorInputContext>
    {
        private Color _color;
        private BlendingMode _blendingMode;

        private void Awake()
        {
            SetMaterial(BundleLoader.Materials.colorFieldMaterial);
        }

        protected override void OnContextChanged()
        {
            base.OnContextChanged();

            // The blending mode is read only when the context changes, not on each value change.
            _blendingMode = Context.BlendingMode;
            MarkMaterialPropertiesDirty();
        }

        protected override void OnValueChanged(Color value, ObservableValueState state)
        {
            _color = value;
            MarkMaterialPropertiesDirty();
        }

        protected override void OnEditButtonWasClicked()
        {
            SolvarenModalSystem.OpenModal<ColorPicker>(RootNode, Context);
        }

        protected override void UpdateMaterialProperties(Material material)
        {
            base.UpdateMaterialProperties(material);

            material.SetColor(ColorPropertyId, _color);
            // Add gives 1; any other mode gives 0.
            material.SetFloat(IsAdditivePropertyId, _blendingMode is BlendingMode.Add ? 1f : 0f);
        }

        private static readonly int ColorPropertyId = Shader.PropertyToID("_Color");
        private static readonly int IsAdditivePropertyId = Shader.PropertyToID("_IsAdditive");
    }
}
