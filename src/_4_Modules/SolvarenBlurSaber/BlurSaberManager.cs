/*
 * Creates one blur saber from the bundled prefab under this manager and keeps it in step with
 * config and group state through state listeners. The colour is either the group colour
 * controller's HSB transform or a module-local override controller's, chosen by the force-override
 * flag; the last value of each source is cached so switching needs no re-read. Tweaks feed both
 * the saber's appearance and whether it is active, and saber settings are forwarded unchanged.
 * Every listener added in OnInitialize is removed in OnDispose.
 */
namespace BelbeVo._4_Modules.SolvarenBlurSaber
{
    internal class BlurSaberManager : AbstractModuleManager<BlurSaberConfig>
    {
        private Sabers.BlurSaber _saberInstance;

        /// <summary>
        /// A second colour controller on this GameObject, enabled only while the override is
        /// forced.
        /// </summary>
        private ColorController _colorOverrideController;
        
        private bool _forceColorOverride;
        /// <summary>
        /// Last values from each colour source, kept so UpdateColor can pick either one whenever
        /// any of the three inputs changes.
        /// </summary>
        private HsbTransform _groupColor;
        private HsbTransform _overrideColor;
        
        /// <summary>
        /// Starts true so the saber stays active until the first tweaks value says otherwise.
        /// </summary>
        private bool _hasThickness = true;
        
        protected override void OnInitialize()
        {
            // Created before any listener is added, because every handler below calls into
            // _saberInstance.
            _saberInstance = UnityEngine.Object.Instantiate(BundleLoader.Objects.blurSaberPrefab, transform);
            
            _colorOverrideController = gameObject.AddComponent<ColorController>();
            // Initialized before its HsbTransform gets a listener below.
            _colorOverrideController.Initialize(Saber.Type, Config.ColorOverride);
            
            Config.ForceColorOverride.AddStateListener(OnForceColorOverrideChanged, this);
            ModuleGroup.ColorController.HsbTransform.AddStateListener(OnColorTransformChanged, this);
            _colorOverrideController.HsbTransform.AddStateListener(OnColorOverrideChanged, this);
            Config.SaberSettings.AddStateListener(OnSaberSettingsChanged, this);
            ModuleGroup.GroupConfig.Tweaks.AddStateListener(OnTweaksChanged, this);
        }

        protected override void OnDispose()
        {
            Config.ForceColorOverride.RemoveStateListener(OnForceColorOverrideChanged);
            ModuleGroup.ColorController.HsbTransform.RemoveStateListener(OnColorTransformChanged);
            _colorOverrideController.HsbTransform.RemoveStateListener(OnColorOverrideChanged);
            Config.SaberSettings.RemoveStateListener(OnSaberSettingsChanged);
            ModuleGroup.GroupConfig.Tweaks.RemoveStateListener(OnTweaksChanged);
        }

        private void OnForceColorOverrideChanged(bool value, ObservableValueState state)
        {
            _forceColorOverride = value;
            // The override controller runs only while it is in use.
            _colorOverrideController.enabled = value;
            
            UpdateColor();
        }

        private void OnColorTransformChanged(HsbTransform value, ObservableValueState state)
        {
            _groupColor = value;
            UpdateColor();
        }

        private void OnColorOverrideChanged(HsbTransform value, ObservableValueState state)
        {
            _overrideColor = value;
            UpdateColor();
        }

        private void UpdateColor()
        {
            // With the flag set, later group colour changes are still cached but not shown until
            // the flag is cleared.
            _saberInstance.SetColorTransform(_forceColorOverride ? _overrideColor : _groupColor);
        }
        
        private void OnTweaksChanged(TweaksConfig value, ObservableValueState state)
        {
            _saberInstance.ApplyTweaks(value);
            
            // A multiplier of 0 or less hides the saber, e.g. 0 makes it inactive and 0.5 keeps it
            // active.
            _hasThickness = value.thicknessMultiplier > 0;
            UpdateActive();
        }
        
        private void OnSaberSettingsChanged(Sabers.BlurSaber.Settings value, ObservableValueState state)
        {
            // Settings changes do not touch visibility; only tweaks do.
            _saberInstance.ApplySettings(value);
        }
        
        private void UpdateActive()
        {
            _saberInstance.gameObject.SetActive(_hasThickness);
        }
    }
}
