/*
 * A ScriptableObject asset that holds references to materials, set in the Unity inspector and read
 * by rendering and UI code. The CreateAssetMenu attribute lets the editor create instances of it.
 * The fields carry no logic, so any field left unassigned in the asset stays null until something
 * reads it.
 */
using UnityEngine;

namespace BelbeVo.Collections
{
    [CreateAssetMenu(fileName = "BundledMaterials", menuName = "Solvaren/BundledMaterials")]
    internal class BundledMaterials : ScriptableObject
    {
        public Material screenDistortionBlit;

        public Material gizmosOpaqueMaterial;
        
        /// <summary>
        /// Header only adds a label in the inspector above the UI material fields; it does not
        /// change how any field is serialized.
        /// </summary>
        [Header("<- UI ---------")]
        public Material hueWheelMaterial;
        public Material hueSliderMaterial;
        public Material saturationSliderMaterial;
        public Material valueSliderMaterial;
        public Material alphaSliderMaterial;
        public Material numberSliderMaterial;
        public Material normalizedSliderMaterial;
        public Material colorFieldMaterial;
        public Material gradientFieldMaterial;
        public Material gradientPreviewMaterial;
        public Material gradientControlPointMaterial;
        public Material uiAdditiveGlowMaterial;

        public Material curvePreviewLineMaterial;
        public Material curvePreviewBackgroundMaterial;
        
        public Material storageTexturePreviewMaterial;
        public Material moduleTexturePreviewMaterial;
    }
}
