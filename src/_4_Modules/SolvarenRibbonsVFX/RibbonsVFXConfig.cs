/*
 * Holds the saved settings of the ribbon particle effect. Each settings group is wrapped in an
 * observable value, so the manager and UI can subscribe to changes, and each wrapper carries a
 * JSON converter so it can be serialized. The constructor fills every observable, including the
 * base-class mesh and spawn ones, with defaults built by the static properties below.
 */
using Newtonsoft.Json;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenRibbonsVFX;

internal class RibbonsVFXConfig : AbstractVFXConfig
{
	/// <summary>
	/// Returned as ModuleId here and also by RibbonsVFXModule, so the config and the module report
	/// the same identifier.
	/// </summary>
	public const string Id = "ixlanix.ribbons-vfx";

	[JsonConverter(typeof(ObservableValue<VFXTrailSettings>.Converter))]
	public readonly ObservableValue<VFXTrailSettings> TrailSettings;

	[JsonConverter(typeof(SlowObservableValue<TrailParticleMaterialManager.Settings>.Converter))]
	public readonly SlowObservableValue<TrailParticleMaterialManager.Settings> MaterialSettings;

	[JsonConverter(typeof(ObservableValue<SpawnTrigger.Settings>.Converter))]
	public readonly ObservableValue<SpawnTrigger.Settings> TriggerSettings;

	public override string ModuleId => Id;

	public override int Version => 1;

	/// <summary>
	/// These defaults are expression-bodied properties, so every read builds a new value. Two
	/// configs never start from one shared default instance.
	/// </summary>
	private static VFXMeshSettings DefaultVFXMeshSettings => new VFXMeshSettings
	{
		ParticlesCount = 128,
		HorizontalResolution = 1,
		VerticalResolution = 50
	};

	private static VFXTrailSettings DefaultVFXTrailSettings => new VFXTrailSettings
	{
		Length = 0.5f
	};

	private static TrailParticleMaterialManager.Settings DefaultMaterialSettings => new TrailParticleMaterialManager.Settings
	{
		materialType = MaterialType.Default,
		trailWidth = 0.01f,
		distortionMultiplier = 1f,
		generalSettings = SolvarenMaterialManager.DefaultSettings,
		textureSettings = LayeredTexture.TrailWithBackground,
		maskSettings = TrailsPSMask.Identity
	};

	/// <summary>
	/// Lifetime, blade offset and mass are given as min/max pairs. Mass uses equal bounds, both
	/// 0.5.
	/// </summary>
	private static VFXSpawnSettings DefaultSpawnSettings => new VFXSpawnSettings
	{
		SpawningPeriod = 5f,
		MinLifetime = 0.5f,
		MaxLifetime = 1f,
		MinBladeOffset = 0f,
		MaxBladeOffset = 1f,
		MinParticleMass = 0.5f,
		MaxParticleMass = 0.5f,
		RandomSpawnVelocity = 0f,
		BladeInertiaMultiplier = 1f,
		SizeVariation = Vector2.zero,
		SpawnDriver = SpawnDriverSettings.None
	};

	/// <summary>
	/// Newtonsoft uses this parameterless constructor when deserializing, so a deserialized config
	/// starts from the same defaults as CreateDefaultConfig.
	/// </summary>
	[JsonConstructor]
	public RibbonsVFXConfig()
	{
		MeshSettings = new ObservableValue<VFXMeshSettings>(DefaultVFXMeshSettings);
		TrailSettings = new ObservableValue<VFXTrailSettings>(DefaultVFXTrailSettings);
		MaterialSettings = new SlowObservableValue<TrailParticleMaterialManager.Settings>(DefaultMaterialSettings);
		// The trigger default comes from SpawnTrigger itself rather than from a property defined
		// in this class.
		TriggerSettings = new ObservableValue<SpawnTrigger.Settings>(SpawnTrigger.DefaultSettings);
		SpawnSettings = new ObservableValue<VFXSpawnSettings>(DefaultSpawnSettings);
	}
}
