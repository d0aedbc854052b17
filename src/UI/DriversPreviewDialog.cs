using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using BelbeVo.UI.Dialogs;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// Modal holding four driver sliders and a spawn driver slider, all bound to shared editor
    /// state.
    /// </summary>
    public class DriversPreviewDialog : AbstractSolvarenDialog<object>
    {
        [UIValue("DriverASlider"), UsedImplicitly]
        private SliderField _driverASlider = null!;
        [UIValue("DriverBSlider"), UsedImplicitly]
        private SliderField _driverBSlider = null!;
        [UIValue("DriverCSlider"), UsedImplicitly]
        private SliderField _driverCSlider = null!;
        [UIValue("DriverDSlider"), UsedImplicitly]
        private SliderField _driverDSlider = null!;
        [UIValue("SpawnDriverSlider"), UsedImplicitly]
        private SliderField _spawnDriverSlider = null!;

        /// <summary>
        /// Created in Awake so the sliders exist before the dialog markup binds the UIValue fields.
        /// </summary>
        private void Awake()
        {
            _driverASlider = Instantiate<SliderField>(transform);
            _driverBSlider = Instantiate<SliderField>(transform);
            _driverCSlider = Instantiate<SliderField>(transform);
            _driverDSlider = Instantiate<SliderField>(transform);
            _spawnDriverSlider = Instantiate<SliderField>(transform);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _driverASlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
            _driverBSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
            _driverCSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
            _driverDSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);
            _spawnDriverSlider.SetMaterial(BundleLoader.Materials.normalizedSliderMaterial);

            _driverASlider.SetContext(EditorState.DriverAContext);
            _driverBSlider.SetContext(EditorState.DriverBContext);
            _driverCSlider.SetContext(EditorState.DriverCContext);
            _driverDSlider.SetContext(EditorState.DriverDContext);
            _spawnDriverSlider.SetContext(EditorState.SpawnDriverContext);
        }
        /// <summary>
        /// The flag is set while the dialog shows. A pause under another modal keeps it; the dialog
        /// hidden with the editor, or closed in any way, clears it.
        /// </summary>
        private void OnEnable()
        {
            EditorState.DriversPreviewActive.SetValue(true, this);
        }

        /// <summary>
        /// A pause or a close hides the dialog's own object, so it is still active itself only when
        /// the editor hides it.
        /// </summary>
        private void OnDisable()
        {
            if (gameObject.activeSelf)
            {
                EditorState.DriversPreviewActive.SetValue(false, this);
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            EditorState.DriversPreviewActive.SetValue(false, this);
        }

        [UIAction("CloseOnClick"), UsedImplicitly]
        private void CloseOnClick()
        {
            Close();
        }
    }
}
