using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using JetBrains.Annotations;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// A field drawn by an image (id ImageObject) with its own copy of a material, whose properties
    /// are updated once per frame after they are marked dirty. The material may be set before the
    /// field is parsed.
    /// </summary>
    public abstract class AbstractInputFieldWithImage<TV, TC> : AbstractInputField<TV, TC> where TC : InputContext<TV>
    {
        [UIObject("ImageObject"), UsedImplicitly]
        protected GameObject ImageObject = null!;

        private Material? _material;
        private bool _materialDirty = true;

        public void SetMaterial(Material material)
        {
            _material = new Material(material);
            ApplyMaterial();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            ApplyMaterial();
        }

        protected void MarkMaterialPropertiesDirty()
        {
            _materialDirty = true;
        }

        protected virtual void UpdateMaterialProperties(Material material) {}

        private void ApplyMaterial()
        {
            if (!IsParsed)
            {
                return;
            }

            ImageObject.GetComponent<ImageView>().material = _material;
            MarkMaterialPropertiesDirty();
        }

        private void Update()
        {
            if (!_materialDirty || _material == null)
            {
                return;
            }

            _materialDirty = false;
            UpdateMaterialProperties(_material);
        }
    }
}
