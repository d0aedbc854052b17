/*
 * Drives one instantiated ribbon particle system from its config. OnInitialize spawns the prefab
 * under this object and adds a color-override controller. It then attaches a handler to each
 * observable setting, and each handler pushes its new value into the instance; OnDispose removes
 * the same listeners. The color comes from either the module group's transform or the override
 * controller, chosen by the force flag. The instance's GameObject is shown only when its material
 * can render, tweaks keep particles and, for the distortion material, distortion too. Each note
 * cut starts a burst on the spawn trigger.
 */
using BelbeVo.ParticleSystems;
using BelbeVo.PostProcessing;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenRibbonsVFX;

internal class RibbonsVFXManager : AbstractModuleManager<RibbonsVFXConfig>
{
	private RibbonsPS _instance;

	private SpawnTrigger _spawnTrigger;

	private ColorController _colorOverrideController;

	private bool _forceColorOverride;

	private HsbTransform _groupColor;

	private HsbTransform _overrideColor;

	/// <summary>
	/// These flags start true, so the instance stays active until a tweak or material handler
	/// clears one of them.
	/// </summary>
	private bool _hasParticles = true;

	private bool _hasDistortion = true;

	private bool _canBeRendered = true;

	private bool _distortionEnabled;

	protected override void OnInitialize()
	{
		// The instance and override controller must exist before any listener is added, because
		// every handler writes to one of them.
		_instance = Object.Instantiate(BundleLoader.Objects.ribbonsPrefab, transform);
		_spawnTrigger = _instance.SpawnTrigger;
		_colorOverrideController = gameObject.AddComponent<ColorController>();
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
		// Unsubscribing in OnDispose works because a delegate made from the same method on the
		// same _spawnTrigger compares equal. _spawnTrigger is only set here.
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

	private void OnForceColorOverrideChanged(bool value, ObservableValueState state)
	{
		_forceColorOverride = value;
		// The override controller only runs while the override is forced.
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
		// With force on, the override controller's transform is used even if the group color
		// changes later. With force off, the group transform is used.
		_instance.HsbTransform = (_forceColorOverride ? _overrideColor : _groupColor);
	}

	private void OnTriggerSettingsChanged(SpawnTrigger.Settings value, ObservableValueState state)
	{
		_spawnTrigger.ApplySettings(value);
	}

	private void OnTweaksChanged(TweaksConfig value, ObservableValueState state)
	{
		// Non-final states are ignored, so intermediate tweak values never reach the instance or
		// the active flags.
		if (state == ObservableValueState.Final)
		{
			_instance.ApplyTweaks(in value);
			// A multiplier of 0 means no particles. For example, particlesCountMultiplier 0 sets
			// _hasParticles false, and UpdateActive then hides the instance.
			_hasParticles = value.particlesCountMultiplier > 0f;
			_hasDistortion = value.distortionMultiplier > 0f;
			UpdateActive();
		}
	}

	private void OnTrailSettingsChanged(VFXTrailSettings value, ObservableValueState state)
	{
		_instance.TrailSettings = value;
	}

	private void OnMeshSettingsChanged(VFXMeshSettings value, ObservableValueState state)
	{
		_instance.SetMeshSettings(value);
	}

	private void OnMaterialSettingsChanged(TrailParticleMaterialManager.Settings value, ObservableValueState state)
	{
		_instance.MaterialSettings = value;
		_distortionEnabled = value.materialType == MaterialType.Distortion;
		// A distortion material can render only while distortion is globally enabled. A Default
		// material can always render.
		_canBeRendered = !_distortionEnabled || Saber.GlobalConfig.IsDistortionEnabled();
		UpdateActive();
	}

	private void OnSpawnSettingsChanged(VFXSpawnSettings value, ObservableValueState state)
	{
		_instance.SetSpawnSettings(value);
	}

	private void OnPhysicsSettingsChanged(VFXPhysicsSettings value, ObservableValueState state)
	{
		_instance.SetPhysicsSettings(value);
	}

	protected override void OnVisibilityStateChanged(VisibilitySettings value, ObservableValueState state)
	{
		base.OnVisibilityStateChanged(value, state);
		// Only a distortion material affects the screen distortion effect, so only then is that
		// manager told to rebuild after a visibility change.
		if (_distortionEnabled)
		{
			ScreenDistortionManager.Instance.MarkEffectDirty();
		}
	}

	/// <summary>
	/// The distortion multiplier only matters for the distortion material. Example: material
	/// Distortion, global distortion on, particle multiplier 1 and distortion multiplier 0 give
	/// inactive. The same tweaks with a Default material stay active.
	/// </summary>
	private void UpdateActive()
	{
		bool shouldBeActive = _canBeRendered;
		shouldBeActive = shouldBeActive && _hasParticles;
		if (_distortionEnabled)
		{
			shouldBeActive = shouldBeActive && _hasDistortion;
		}
		_instance.gameObject.SetActive(shouldBeActive);
	}
}
