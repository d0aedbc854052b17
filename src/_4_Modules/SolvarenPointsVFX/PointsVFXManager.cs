/*
 * Creates the points particle prefab under this object and keeps it in step with its settings.
 * Config, group-colour and tweak changes arrive through observable listeners and go to the
 * particle instance or its spawn trigger, and each note cut on the saber starts a burst. The
 * colour shown is picked again whenever the override flag, the group colour or the override colour
 * changes. Whether the instance object is active depends on three flags set by the tweak and
 * material handlers. OnDispose removes every subscription made in OnInitialize, so a new
 * subscription needs a matching removal there.
 */
using Zenject;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using BelbeVo.PostProcessing;

namespace BelbeVo._4_Modules.SolvarenPointsVFX
{
    internal class PointsVFXManager : AbstractModuleManager<PointsVFXConfig>
    {
        /// <summary>
        /// The instance is created in OnInitialize, and every handler below writes to it.
        /// </summary>
        private PointsPS _instance;
        private SpawnTrigger _spawnTrigger;

        private ColorController _colorOverrideController;

        private bool _forceColorOverride;
        
        private HsbTransform _groupColor;
        private HsbTransform _overrideColor;

        private bool _distortionEnabled;

        /// <summary>
        /// These flags start true, so the first UpdateActive call is not turned off by a flag whose
        /// handler has not run yet.
        /// </summary>
        private bool _hasParticles = true;
        private bool _hasDistortion = true;
        private bool _canBeRendered = true;
        
        protected override void OnInitialize()
        {
            // The prefab is parented to this manager's transform.
            _instance = UnityEngine.Object.Instantiate(BundleLoader.Objects.pointsPrefab, transform);
            _spawnTrigger = _instance.SpawnTrigger;
            
            // The override colour has its own ColorController. It is built from the saber type and
            // the config's ColorOverride observable, and the flag handler turns it on or off.
            _colorOverrideController = gameObject.AddComponent<ColorController>();
            _colorOverrideController.Initialize(Saber.Type, Config.ColorOverride);
            
            Config.ForceColorOverride.AddStateListener(OnForceColorOverrideChanged, this);
            ModuleGroup.ColorController.HsbTransform.AddStateListener(OnColorTransformChanged, this); 
            _colorOverrideController.HsbTransform.AddStateListener(OnColorOverrideChanged, this);
            Config.MeshSettings.AddStateListener(OnMeshSettingsChanged, this);
            Config.MaterialSettings.AddStateListener(OnMaterialSettingsChanged, this);
            Config.TriggerSettings.AddStateListener(OnTriggerSettingsChanged, this);
            Config.SpawnSettings.AddStateListener(OnSpawnSettingsChanged, this);
            Config.PhysicsSettings.AddStateListener(OnPhysicsSettingsChanged, this);
            ModuleGroup.GroupConfig.Tweaks.AddStateListener(OnTweaksChanged, this);

            // This subscription comes after _spawnTrigger is assigned, because the handler is that
            // trigger's StartBurst.
            Saber.NoteWasCutEvent += _spawnTrigger.StartBurst;
        }

        protected override void OnDispose()
        {
            Config.ForceColorOverride.RemoveStateListener(OnForceColorOverrideChanged);
            ModuleGroup.ColorController.HsbTransform.RemoveStateListener(OnColorTransformChanged); 
            _colorOverrideController.HsbTransform.RemoveStateListener(OnColorOverrideChanged);
            Config.MeshSettings.RemoveStateListener(OnMeshSettingsChanged);
            Config.MaterialSettings.RemoveStateListener(OnMaterialSettingsChanged);
            Config.TriggerSettings.RemoveStateListener(OnTriggerSettingsChanged);
            Config.SpawnSettings.RemoveStateListener(OnSpawnSettingsChanged);
            Config.PhysicsSettings.RemoveStateListener(OnPhysicsSettingsChanged);
            ModuleGroup.GroupConfig.Tweaks.RemoveStateListener(OnTweaksChanged);
            
            // Removal uses the same method group on the same trigger, which matches the delegate
            // added in OnInitialize.
            Saber.NoteWasCutEvent -= _spawnTrigger.StartBurst;
        }

        private void OnForceColorOverrideChanged(bool value, ObservableValueState state)
        {
            _forceColorOverride = value;
            // The override controller is only enabled while the override is forced.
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
            // If _forceColorOverride is true, the override transform is shown. Otherwise the group
            // transform is shown, even if an override colour has been received.
            _instance.HsbTransform = _forceColorOverride ? _overrideColor : _groupColor;
        }

        private void OnTriggerSettingsChanged(SpawnTrigger.Settings value, ObservableValueState state)
        {
            _spawnTrigger.ApplySettings(value);
        }

        private void OnTweaksChanged(TweaksConfig value, ObservableValueState state)
        {
            // Non-final states are ignored, so tweaks reach the instance only once their value is
            // final.
            if (state != ObservableValueState.Final)
                return;
            _instance.ApplyTweaks(in value);
            // A multiplier of 0 or less means this tweak allows no particles, and UpdateActive
            // then deactivates the object.
            _hasParticles = value.particlesCountMultiplier > 0;
            _hasDistortion = value.distortionMultiplier > 0;
            UpdateActive();
        }

        private void OnMaterialSettingsChanged(PointParticleMaterialManager.Settings value, ObservableValueState state)
        {
            _instance.MaterialSettings = value;
            _distortionEnabled = value.materialType == MaterialType.Distortion;
            // A non-distortion material can always be rendered. A Distortion material can only be
            // rendered while the global config has distortion enabled.
            _canBeRendered = !_distortionEnabled || Saber.GlobalConfig.IsDistortionEnabled();
            UpdateActive();
        }

        private void OnMeshSettingsChanged(VFXMeshSettings value, ObservableValueState state)
            => _instance.SetMeshSettings(value);

        private void OnSpawnSettingsChanged(VFXSpawnSettings value, ObservableValueState state)
        {
            _instance.SetSpawnSettings(value);
        }

        private void OnPhysicsSettingsChanged(VFXPhysicsSettings value, ObservableValueState state)
            => _instance.SetPhysicsSettings(value);

        protected override void OnVisibilityStateChanged(VisibilitySettings value, ObservableValueState state)
        {
            base.OnVisibilityStateChanged(value, state);
            // The screen distortion manager is told only when this module uses the distortion
            // material.
            if (_distortionEnabled)
                ScreenDistortionManager.Instance.MarkEffectDirty();
        }

        /// <summary>
        /// Active means renderable AND has particles, plus has distortion when the distortion
        /// material is used. For example, a distortion multiplier of 0 turns off a
        /// Distortion-material instance, but a Default-material instance stays active.
        /// </summary>
        private void UpdateActive()
        {
            var active = _canBeRendered;
            active &= _hasParticles;
            if (_distortionEnabled)
                active &= _hasDistortion;
            _instance.gameObject.SetActive(active);
        }
    }
}
