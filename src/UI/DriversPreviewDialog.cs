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

            EditorState.IsOpened.AddStateListener(OnPresetEditorOpenedChanged, this);
        }

        protected override void OnResume()
        {
            // Every resume sets the flag again; a pause under a nested modal keeps it.
            EditorState.DriversPreviewActive.SetValue(true, this);
        }

        /// <summary>
        /// The editor closing clears the flag even while the dialog is paused under a nested modal;
        /// opening it again shows the dialog, still open, again.
        /// </summary>
        private void OnPresetEditorOpenedChanged(bool value, ObservableValueState state)
        {
            EditorState.DriversPreviewActive.SetValue(value, this);
        }

        /// <summary>
        /// However the dialog closes (its Close button, another modal interrupting it, the menu
        /// going away), it is destroyed, which clears the flag.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            EditorState.IsOpened.RemoveStateListener(OnPresetEditorOpenedChanged);
            EditorState.DriversPreviewActive.SetValue(false, this);
        }

        [UIAction("CloseOnClick"), UsedImplicitly]
        private void CloseOnClick()
        {
            Close();
        }
    }
}
