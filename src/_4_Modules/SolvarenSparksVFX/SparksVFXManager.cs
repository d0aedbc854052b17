/*
 * Runs the sparks effect for one saber. OnInitialize instantiates the sparks prefab under this
 * object, adds a separate color-override controller and subscribes handlers to each config
 * observable, the group color, the group tweaks and the saber's note-cut event, which starts a
 * burst. Most handlers push the new value straight into the SparksPS instance. Color and active
 * state are instead worked out again from cached fields on each change, so whichever event arrives
 * last still gives a consistent result. OnDispose removes the same subscriptions.
 */
using BelbeVo.ParticleSystems;
using BelbeVo.PostProcessing;
using BelbeVo.Rendering;
using BelbeVo.UI;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSparksVFX
{
    internal class SparksVFXManager : AbstractModuleManager<SparksVFXConfig>
    {
        private SparksPS _instance;
        private SpawnTrigger _spawnTrigger;
        
        /// <summary>
        /// Has its own HSB transform, built from Config.ColorOverride; it is enabled only while the
        /// override is forced.
        /// </summary>
        private ColorController _colorOverrideController;
        private bool _forceColorOverride;
        /// <summary>
        /// These flags start true, so UpdateActive does not hide the instance before the tweak and
        /// material handlers have run; _distortionEnabled starts false.
        /// </summary>
        private bool _hasParticles = true;
        private bool _hasDistortion = true;
        private bool _canBeRendered = true;
        private bool _distortionEnabled;
        
        private HsbTransform _groupColor;
        private HsbTransform _overrideColor;

        protected override void OnInitialize()
        {
            _instance = Instantiate(BundleLoader.Objects.sparksPrefab, transform);
            _spawnTrigger = _instance.SpawnTrigger;
            
            _colorOverrideController = gameObject.AddComponent<ColorController>();
            // Built from the saber type and the config's override color; its HsbTransform is
            // subscribed just below.
            _colorOverrideController.Initialize(Saber.Type, Config.ColorOverride);
            
            Config.ForceColorOverride.AddStateListener(OnForceColorOverrideChanged, this);
            ModuleGroup.ColorController.HsbTransform.AddStateListener(OnColorTransformChanged, this);
            _colorOverrideController.HsbTransform.AddStateListener(OnColorOverrideChanged, this);
            
            Config.MeshSettings.AddStateListener(OnMeshSettingsChanged, this);
            Config.TrailSettings.AddStateListener(OnTrailSettingsChanged, this);
            Config.TriggerSettings.AddStateListener(OnTriggerSettingsChanged, this);
            Config.MaterialSettings.AddStateListener(OnMaterialSettingsChanged, this);
            Config.SpawnSettings.AddStateListener(OnSpawnSettingsChanged, this);
            Config.PhysicsSettings.AddStateListener(OnPhysicsSettingsChanged, this);
            ModuleGroup.GroupConfig.Tweaks.AddStateListener(OnTweaksChanged, this);
            // The trigger's StartBurst is subscribed directly, so each note cut starts a burst;
            // OnDispose removes the same delegate.
            Saber.NoteWasCutEvent += _spawnTrigger.StartBurst;
        }

        protected override void OnDispose()
        {
            Config.ForceColorOverride.RemoveStateListener(OnForceColorOverrideChanged);
            ModuleGroup.ColorController.HsbTransform.RemoveStateListener(OnColorTransformChanged);
            _colorOverrideController.HsbTransform.RemoveStateListener(OnColorOverrideChanged);
            
            Config.MeshSettings.RemoveStateListener(OnMeshSettingsChanged);
            Config.TrailSettings.RemoveStateListener(OnTrailSettingsChanged);
            Config.TriggerSettings.RemoveStateListener(OnTriggerSettingsChanged);
            Config.MaterialSettings.RemoveStateListener(OnMaterialSettingsChanged);
            Config.SpawnSettings.RemoveStateListener(OnSpawnSettingsChanged);
            Config.PhysicsSettings.RemoveStateListener(OnPhysicsSettingsChanged);
            ModuleGroup.GroupConfig.Tweaks.RemoveStateListener(OnTweaksChanged);
            Saber.NoteWasCutEvent -= _spawnTrigger.StartBurst;
        }
        
        private void OnForceColorOverrideChanged(bool value, ObservableValueState _)
        {
            _forceColorOverride = value;
            // The override controller runs only while the override is forced.
            _colorOverrideController.enabled = value;
            UpdateColor();
        }

        private void OnColorTransformChanged(HsbTransform value, ObservableValueState _)
        {
            _groupColor = value;
            UpdateColor();
        }
        
        private void OnColorOverrideChanged(HsbTransform value, ObservableValueState _)
        {
            _overrideColor = value;
            UpdateColor();
        }

        private void UpdateColor()
        {
            // A forced override uses the override color; otherwise the group color is used.
            // Changing the override color while it is not forced leaves the instance unchanged.
            _instance.HsbTransform = _forceColorOverride ? _overrideColor : _groupColor;
        }

        private void OnTriggerSettingsChanged(SpawnTrigger.Settings value, ObservableValueState _)
        {
            _spawnTrigger.ApplySettings(value);
        }
        
        private void OnTweaksChanged(TweaksConfig value, ObservableValueState state)
        {
            // Non-final states are ignored; tweaks apply only on ObservableValueState.Final.
            if (state != ObservableValueState.Final)
                return;
            _instance.ApplyTweaks(value);
            // A multiplier of 0 or below switches particles off; the distortion multiplier counts
            // only for distortion materials.
            _hasParticles = value.particlesCountMultiplier > 0;
            _hasDistortion = value.distortionMultiplier > 0;
            UpdateActive();
        }

        private void OnTrailSettingsChanged(VFXTrailSettings value, ObservableValueState _) =>
            _instance.TrailSettings = value;
        
        private void OnMeshSettingsChanged(VFXMeshSettings value, ObservableValueState _) =>
            _instance.SetMeshSettings(value);
        
        private void OnMaterialSettingsChanged(TrailParticleMaterialManager.Settings value, ObservableValueState _)
        {
            _instance.MaterialSettings = value;
            _distortionEnabled = value.materialType == MaterialType.Distortion;
            // A distortion material renders only when distortion is enabled in the global config;
            // any other material type can always render.
            _canBeRendered = !_distortionEnabled || Saber.GlobalConfig.IsDistortionEnabled();
            UpdateActive();
        }
        
        private void OnSpawnSettingsChanged(VFXSpawnSettings value, ObservableValueState _) =>
            _instance.SetSpawnSettings(value);

        private void OnPhysicsSettingsChanged(VFXPhysicsSettings value, ObservableValueState _) =>
            _instance.SetPhysicsSettings(value);
        
        protected override void OnVisibilityStateChanged(VisibilitySettings value, ObservableValueState dataState)
        {
            base.OnVisibilityStateChanged(value, dataState);
            
            // With a distortion material, a visibility change marks the screen distortion effect
            // dirty.
            if (_distortionEnabled)
                ScreenDistortionManager.Instance.MarkEffectDirty();
        }
        
        private void UpdateActive()
        {
            // The object is active only when it can render and has particles. For a distortion
            // material it also needs distortion: a distortionMultiplier of 0 hides a distortion
            // material but leaves a default material visible.
            var enabled = _canBeRendered;
            enabled &= _hasParticles;
            
            if (_distortionEnabled)
                enabled &= _hasDistortion;
            
            _instance.gameObject.SetActive(enabled);
        }
    }
}
