/*
 * Drives the saber modules through a plug-in run by the host. Most facts start it over LeftPreset,
 * then call WritePresetOfEveryKind to store a preset and mass-reload the config, then build the
 * left saber with InstantiateLeftSaber. The preset holds a blur blade, a simple trail, three
 * particle effects and an unknown module entry. The facts then edit the group's observable
 * configs, step EngineLoop frames and read back meshes, shared materials, particle state from GPU
 * buffers and a compute-shader parameter, the last two through reflection on non-public fields.
 * Module configs are picked by their index in the preset, 0 for blur up to 5 for the unknown
 * entry, and Effects returns the built components in the same order. Three facts work on drivers
 * or a spawn controller alone.
 */
using System.Collections.Generic;
using System.Linq;
using BelbeVo._4_Modules;
using BelbeVo._4_Modules.SolvarenBlurSaber;
using BelbeVo._4_Modules.SolvarenErrorModule;
using BelbeVo._4_Modules.SolvarenPointsVFX;
using BelbeVo._4_Modules.SolvarenRibbonsVFX;
using BelbeVo._4_Modules.SolvarenSimpleTrail;
using BelbeVo._4_Modules.SolvarenSparksVFX;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using BelbeVo.Sabers;
using BelbeVo.Storages;
using BelbeVo.Trails;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace BelbeVo.Tests
{
    public class ModuleTests : HostTest
    {
        /// <summary>
        /// Main config with one left group naming the preset id "Every Kind" and no right groups;
        /// the preset itself is written only after the plug-in has started, which is why
        /// WritePresetOfEveryKind reloads the config at its end.
        /// </summary>
        private const string LeftPreset = @"{""LeftSaber"": [{""PresetId"": ""Every Kind""}], ""RightSaber"": []}";
        /// <summary>
        /// Trigger shared by the three particle effects: one note cut releases half of each
        /// effect's ParticlesCount, so 33, 23 and 11 particles give 16, 11 and 5 spawned, the
        /// halves rounded down.
        /// </summary>
        private static readonly SpawnTrigger.Settings Burst = new() { type = SpawnTriggerType.Burst, percentage = 0.5f, period = 0.1f, burstSpread = 0.4f };
        /// <summary>
        /// Module entry whose id no module is registered under, kept with its version and config;
        /// it becomes the sixth module, index 5, and must serialize back to exactly this JSON.
        /// </summary>
        private const string UnknownEntry = @"{""ModuleId"": ""someone.unknown"", ""Version"": 3, ""Config"": {""glow"": [1, 2]}}";

        [Fact]
        public void PresetOfEveryKindBecomesASaber()
        {
            var plugin = StartPlugin(LeftPreset);
            WritePresetOfEveryKind();
            // Counted after the preset is in place, so the closing check covers only building the
            // saber and reading it back, none of which may log an exception.
            var exceptions = EngineLoop.Exceptions.Count;
            var saber = InstantiateLeftSaber();

            var blur = saber.GetComponentInChildren<BlurSaber>();
            var blurMesh = blur.GetComponent<MeshFilter>().mesh;
            // verticalResolution 6 yields six distinct z positions, and the mesh holds 14 vertices
            // at each of them, 84 in all, with horizontalResolution 4.
            Assert.Equal((6, 6 * 14), (blurMesh.vertices.Select(v => v.z).Distinct().Count(), blurMesh.vertices.Length));
            // The profile is flat at 0.25 from end to end, so the widest vertex sits at 0.25 ×
            // ThicknessToRadius, checked to five decimals.
            Assert.Equal(0.25f * BlurMeshBuilder.ThicknessToRadius, blurMesh.vertices.Max(v => v.x), 5);
            Assert.Equal(3101, MaterialOf(blur).renderQueue);
            // The LocalTransform offset of 0.1 along z lands on the blur's parent object, not on
            // the blur component's own transform.
            Assert.Equal(new Vector3(0f, 0f, 0.1f), blur.transform.parent.localPosition);

            var trail = saber.GetComponentInChildren<SimpleTrail>();
            // The curved segment count is the trail length of 0.3 s times the target frame rate,
            // rounded up, read from the int parameter the update command buffer sets.
            Assert.Equal(Mathf.CeilToInt(0.3f * PluginState.TargetFps.Value), ComputeParameter(trail, "_CurvedSegmentsCount"));
            Assert.Equal(3102, MaterialOf(trail).renderQueue);

            // Vertex totals over every mesh filter under each effect: 33 points at 4 vertices each
            // with both resolutions at 1, 23 ribbons at 2 × 51, and 11 sparks at 2 × 11.
            Assert.Equal(33 * 4, Vertices(saber.GetComponentInChildren<PointsPS>()));
            Assert.Equal(23 * 2 * 51, Vertices(saber.GetComponentInChildren<RibbonsPS>()));
            Assert.Equal(11 * 2 * 11, Vertices(saber.GetComponentInChildren<SparksPS>()));
            // Each effect was given its own render queue, 3101 to 3105 in preset order, so these
            // checks tie each material to its config.
            Assert.Equal(3103, MaterialOf(saber.GetComponentInChildren<PointsPS>()).renderQueue);
            Assert.Equal(3104, MaterialOf(saber.GetComponentInChildren<RibbonsPS>()).renderQueue);
            Assert.Equal(3105, MaterialOf(saber.GetComponentInChildren<SparksPS>()).renderQueue);

            var error = saber.GetComponentInChildren<ErrorModuleManager>();
            // The unknown entry yields an error manager with no child objects.
            Assert.Equal(0, error.transform.childCount);
            var group = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            // Serializing a preset made from the reloaded group gives back the unknown entry
            // unchanged as Modules[5].
            Assert.True(JToken.DeepEquals(JObject.Parse(UnknownEntry), group.CreatePreset().Serialize()["Modules"][5]));
            Assert.Equal(exceptions, EngineLoop.Exceptions.Count);
            Stop(plugin);
        }

        [Fact]
        public void GroupColourAndNotesColourGiveEachEffectsHsbTransform()
        {
            var plugin = StartPlugin(LeftPreset);
            WritePresetOfEveryKind();
            var saber = InstantiateLeftSaber();
            var group = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            var effects = Effects(saber);

            // Green has hue 1/3 at full saturation and brightness, so with NotesColor and a fake
            // glow multiplier of 2 every effect's transform becomes (1/3, 1, 1, 2) after one
            // frame, the glow in w.
            PluginState.LeftNotesColor.SetValue(Color.green, null);
            group.ColorSettings.SetValue(new ColorControllerSettings(0) { type = ColorTransformType.NotesColor, fakeGlowMultiplier = 2f }, null);
            EngineLoop.RunFrame();
            Assert.All(effects, effect => Assert.Equal(new Vector4(1f / 3f, 1f, 1f, 2f), Hsb(effect)));
            Assert.All(effects, effect => Assert.True(MaterialOf(effect).IsKeywordEnabled("SOLVAREN_OVERRIDE_HUE")));

            var points = (PointsVFXConfig)group.ModuleConfigs.Items[2];
            // Index 2 is the points config; setting its ColorOverride alone leaves the points on
            // the group colour, as the next check shows.
            points.ColorOverride.SetValue(new ColorControllerSettings(0) { type = ColorTransformType.HueShift, hue = 0.75f, saturation = 0.5f }, null);
            EngineLoop.RunFrame();
            Assert.Equal(new Vector4(1f / 3f, 1f, 1f, 2f), Hsb(effects[2]));
            // Only with ForceColorOverride on do the points take their own hue shift, (0.75, 0.5,
            // 1, 1) with the SOLVAREN_SHIFT_HUE keyword, while the ribbons at index 3 stay on the
            // group's transform.
            points.ForceColorOverride.SetValue(true, null);
            EngineLoop.RunFrame();
            Assert.Equal(new Vector4(0.75f, 0.5f, 1f, 1f), Hsb(effects[2]));
            Assert.True(MaterialOf(effects[2]).IsKeywordEnabled("SOLVAREN_SHIFT_HUE"));
            Assert.Equal(new Vector4(1f / 3f, 1f, 1f, 2f), Hsb(effects[3]));

            // Blue has hue 2/3; once the override is no longer forced, all five effects follow the
            // group again.
            PluginState.LeftNotesColor.SetValue(Color.blue, null);
            points.ForceColorOverride.SetValue(false, null);
            EngineLoop.RunFrame();
            Assert.All(effects, effect => Assert.Equal(new Vector4(2f / 3f, 1f, 1f, 2f), Hsb(effect)));
            // PluginState is reached through static members, so the notes colour is set back to
            // red here rather than left blue for later tests.
            PluginState.LeftNotesColor.SetValue(Color.red, null);
            Stop(plugin);
        }

        [Fact]
        public void ZeroTweaksHideTheEffectsTheyScale()
        {
            var plugin = StartPlugin(LeftPreset);
            WritePresetOfEveryKind();
            var saber = InstantiateLeftSaber();
            var group = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            var effects = Effects(saber);

            // Each row pairs a TweaksConfig with the expected activeSelf of blur, trail, points,
            // ribbons and sparks: a zero first argument hides only the blur, a zero third or
            // fourth only the trail, a zero fifth the three particle effects, and a zero sixth
            // nothing while the trail keeps its default material settings.
            var expected = new[]
            {
                (new TweaksConfig(0, 1, 1, 1, 1, 1), new[] { false, true, true, true, true }),
                (new TweaksConfig(1, 1, 0, 1, 1, 1), new[] { true, false, true, true, true }),
                (new TweaksConfig(1, 1, 1, 0, 1, 1), new[] { true, false, true, true, true }),
                (new TweaksConfig(1, 1, 1, 1, 0, 1), new[] { true, true, false, false, false }),
                (new TweaksConfig(1, 1, 1, 1, 1, 0), new[] { true, true, true, true, true }),
                (TweaksConfig.Identity, new[] { true, true, true, true, true })
            };
            foreach (var (tweaks, shown) in expected)
            {
                group.Tweaks.SetValue(tweaks, null);
                // Read without running a frame, so visibility has to follow straight from
                // SetValue.
                Assert.Equal(shown, effects.Select(effect => effect.gameObject.activeSelf));
            }

            var trail = (SimpleTrailConfig)group.ModuleConfigs.Items[1];
            var distortion = trail.MaterialSettings.Value;
            // With the trail on the Distortion material, the sixth tweak at zero hides the trail
            // as well, and the identity tweaks show it again.
            distortion.materialType = MaterialType.Distortion;
            trail.MaterialSettings.SetValue(distortion, null);
            group.Tweaks.SetValue(new TweaksConfig(1, 1, 1, 1, 1, 0), null);
            Assert.Equal(new[] { true, false, true, true, true }, effects.Select(effect => effect.gameObject.activeSelf));
            group.Tweaks.SetValue(TweaksConfig.Identity, null);
            Assert.True(effects[1].gameObject.activeSelf);

            // With distortion hidden globally, the trail stays shown on settings built by the (0)
            // constructor and is hidden as soon as the Distortion material comes back, whatever
            // the tweaks.
            MainPluginConfig.Global.DistortionVisibility.SetValue(VisibilitySettings.Nothing, null);
            trail.MaterialSettings.SetValue(new SimpleTrailMaterialManager.Settings(0), null);
            Assert.True(effects[1].gameObject.activeSelf);
            trail.MaterialSettings.SetValue(distortion, null);
            Assert.False(effects[1].gameObject.activeSelf);
            Stop(plugin);
        }

        [Fact]
        public void NoteCutsStartBurstsAndStreamsSpawnTheirShare()
        {
            var plugin = StartPlugin(LeftPreset);
            WritePresetOfEveryKind();
            var saber = InstantiateLeftSaber();
            var group = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            // Skipping blur and trail leaves points, ribbons and sparks, all particle systems;
            // none of them has spawned before a note is cut.
            var particles = Effects(saber).Skip(2).Cast<AbstractSaberParticleSystem>().ToArray();
            Assert.Equal(new[] { 0, 0, 0 }, particles.Select(Spawned));

            saber.NotifyNoteWasCut();
            EngineLoop.RunFrames(20);
            // Twenty frames after one cut, the bursts of half of 33, 23 and 11 have spawned 16, 11
            // and 5.
            Assert.Equal(new[] { 16, 11, 5 }, particles.Select(Spawned));

            var points = (PointsVFXConfig)group.ModuleConfigs.Items[2];
            // The burst queued 33 × 0.5 = 16.5; two frames of stream add 33 × 0.5 × 0.125 / 0.5 = 4.125.
            points.TriggerSettings.SetValue(new SpawnTrigger.Settings { type = SpawnTriggerType.Stream, percentage = 0.5f, period = 0.5f }, null);
            EngineLoop.RunFrames(2, 0.0625f);
            // 16.5 + 4.125 = 20.625 queued, of which 20 have spawned; the fraction carries over.
            Assert.Equal(20, Spawned(particles[0]));

            // A spawn driver whose multiplier reads 2 doubles that: 8.25 more in two frames.
            var spawnSettings = points.SpawnSettings.Value;
            // The gradient has a single control point at 2, so the multiplier is 2 whatever the
            // saber type reads.
            spawnSettings.SpawnDriver = new SpawnDriverSettings(0) { valueType = DriverValueType.SaberType, multiplierOverValue = new FloatGradient { controlPoints = new List<FloatGradient.ControlPoint> { new(0f, 2f) } } };
            points.SpawnSettings.SetValue(spawnSettings, null);
            EngineLoop.RunFrames(2, 0.0625f);
            // 20.625 + 8.25 = 28.875, so 28 have spawned in all.
            Assert.Equal(28, Spawned(particles[0]));
            Stop(plugin);
        }

        [Fact]
        public void ParticlesStayLinkedForTheLinkDurationInSeconds()
        {
            // One-slot controller with a fixed 2 s lifetime and a 0.5 s spawning period, driven
            // without a preset or a running plug-in.
            var controller = new BufferedSpawnController(1) { MinimalLifetime = 2f, MaximalLifetime = 2f, SpawningPeriod = 0.5f };
            var saber = new GameObject("Saber").transform;
            var data = new BufferedSpawnController.CPUParticleData[1];
            controller.Spawn(1f);
            // Update takes the time in seconds: 0 and 0.25 fall inside the 0.5 s spawning period
            // and 0.75 falls past it, and the slot's state is copied back from the CPU buffer
            // after each call.
            var states = new[] { 0f, 0.25f, 0.75f }.Select(time =>
            {
                controller.Update(saber, Vector4.zero, time);
                controller.CPUDataBuffer.GetData(data);
                return data[0].state;
            }).ToArray();
            Assert.Equal(new[] { 10, 1, 2 }, states);
            Assert.Equal(0.375f, data[0].lifetime);
            controller.Dispose();
        }

        [Fact]
        public void DriversMapAndSmoothTheirValues()
        {
            var plugin = StartPlugin(@"{""LeftSaber"": [], ""RightSaber"": []}");
            var drivers = InstantiateLeftSaber().DriversController;
            var settings = new[]
            {
                new DriverSettings(0) { valueType = DriverValueType.Combo, mappings = new SolvarenMaterialMappings(0) { valueTo = 60f } },
                new DriverSettings(0) { valueType = DriverValueType.Energy, increaseResistance = 10f, mappings = new SolvarenMaterialMappings(0) { valueFrom = 0.5f } },
                new DriverSettings(0) { valueType = DriverValueType.TimeLoop, mappings = new SolvarenMaterialMappings(0) { valueTo = 0.5f } }
            };
            // Combo and Energy are static gameplay inputs on DriversController, set before the
            // updates and cleared by ResetGameplayDrivers at the end.
            DriversController.Combo = 30;
            DriversController.Energy = 0.75f;

            var values = new Vector4(0f, 0f, 0f, 7f);
            drivers.UpdateVector4(ref values, settings, 0.1f);
            // Combo 30 over a 0..60 mapping gives 0.5; energy 0.75 starting from 0 moves a tenth
            // of the way to its target 0.5 and reaches 0.05; TimeLoop over 0..0.5 gives Time.time
            // × 2; w has no setting and keeps its 7.
            Assert.Equal(new Vector4(0.5f, 0.05f, Time.time * 2f, 7f), values);
            DriversController.Combo = 120;
            drivers.UpdateVector4(ref values, settings, 0.1f);
            // Combo 120 is past 60 and maps to 1, while energy moves another tenth of the
            // remaining gap: 0.05 + 0.1 × 0.45 = 0.095.
            Assert.Equal((1f, 0.095f), (values.x, values.y));
            DriversController.Energy = 0.5f;
            drivers.UpdateVector4(ref values, settings, 0.1f);
            // Energy 0.5 maps to 0, and the drop shows at once because increaseResistance holds
            // back only rises.
            Assert.Equal(0f, values.y);

            DriversController.ResetGameplayDrivers();
            Stop(plugin);
        }

        [Fact]
        public void SwingCurveFollowsACurvedSwingOnly()
        {
            var plugin = StartPlugin(@"{""LeftSaber"": [], ""RightSaber"": []}");
            var drivers = InstantiateLeftSaber().DriversController;

            Swing(drivers.transform.parent, 0f);
            // A swing in one vertical plane reads close to 0; the same swing leaning 30° to the
            // side reads about -30, checked to one decimal.
            Assert.Equal(0f, drivers.GetDriverValue(DriverValueType.SwingCurve), 2);
            Swing(drivers.transform.parent, 30f);
            Assert.Equal(-30f, drivers.GetDriverValue(DriverValueType.SwingCurve), 1);
            Stop(plugin);
        }

        /// <summary>
        /// Swings the saber down from above, on a plane at lean 0 or on a cone leaning to the side.
        /// </summary>
        private static void Swing(Transform saber, float lean)
        {
            lean *= Mathf.Deg2Rad;
            // Sixteen poses from 60° above to 60° below in 8° steps, with one frame run for each.
            for (var angle = 60f; angle >= -60f; angle -= 8f)
            {
                var pitch = angle * Mathf.Deg2Rad;
                // The forward vector has unit length and its x stays at sin(lean), so at lean 0 it
                // stays in the y-z plane and otherwise sweeps a cone around the x axis.
                saber.rotation = Quaternion.LookRotation(new Vector3(Mathf.Sin(lean), Mathf.Cos(lean) * Mathf.Sin(pitch), Mathf.Cos(lean) * Mathf.Cos(pitch)));
                EngineLoop.RunFrame();
            }
        }

        [Fact]
        public void ChangingTheModuleListRebuildsTheManagers()
        {
            var plugin = StartPlugin(LeftPreset);
            WritePresetOfEveryKind();
            var saber = InstantiateLeftSaber();
            var group = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            var managers = saber.GetComponentsInChildren<IModuleManager>();
            var points = saber.GetComponentInChildren<PointsPS>();
            // Five module managers plus the error module's.
            Assert.Equal(6, managers.Length);

            group.ModuleConfigs.RemoveItem(group.ModuleConfigs.Items[2]);
            EngineLoop.RunFrame();
            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // not see; the casts to Component below rely on the same rule.
            Assert.True(points == null);
            Assert.Null(saber.GetComponentInChildren<PointsPS>(true));
            // Every old manager is destroyed, not only the points one: removing a module rebuilds
            // the whole list, in config order without the points.
            Assert.All(managers, manager => Assert.True((Component)manager == null));
            Assert.Equal(new[] { "ixlanix.blur-saber", "ixlanix.simple-trail", "ixlanix.ribbons-vfx", "ixlanix.sparks-vfx", "ixlanix.error" },
                saber.GetComponentsInChildren<IModuleManager>().Select(manager => ((Component)manager).name));

            // The re-added default points config goes to the end of the list, and one frame later
            // there are six managers and a points system again.
            ModulesManager.TryGetModuleById(PointsVFXConfig.Id, out var module);
            group.ModuleConfigs.AddItem(module.CreateDefaultConfigInternal());
            EngineLoop.RunFrame();
            Assert.Equal(6, saber.GetComponentsInChildren<IModuleManager>().Length);
            Assert.NotNull(saber.GetComponentInChildren<PointsPS>());
            Stop(plugin);
        }

        private static void WritePresetOfEveryKind()
        {
            // A fresh group stands in for the editor: default configs go in the order blur, trail,
            // points, ribbons, sparks (the indices 0 to 4 the tests use), then the unknown entry
            // goes through DeserializeModuleConfig as index 5.
            var editorGroup = new ModuleGroupConfig();
            foreach (var id in new[] { BlurSaberConfig.Id, SimpleTrailConfig.Id, PointsVFXConfig.Id, RibbonsVFXConfig.Id, SparksVFXConfig.Id })
            {
                ModulesManager.TryGetModuleById(id, out var module);
                editorGroup.ModuleConfigs.AddItem(module.CreateDefaultConfigInternal());
            }
            editorGroup.ModuleConfigs.AddItem(ModulesManager.DeserializeModuleConfig(JObject.Parse(UnknownEntry)));

            var configs = editorGroup.ModuleConfigs.Items;
            var blur = (BlurSaberConfig)configs[0];
            // Each setting is changed by reading Value, editing it and passing the result back
            // through SetValue.
            var blurSettings = blur.SaberSettings.Value;
            blurSettings.verticalResolution = 6;
            blurSettings.horizontalResolution = 4;
            blurSettings.saberProfile = new FloatGradient { interpolationType = InterpolationType.Linear, controlPoints = new List<FloatGradient.ControlPoint> { new(0f, 0.25f), new(1f, 0.25f) } };
            blurSettings.renderQueue = 3101;
            blur.SaberSettings.SetValue(blurSettings, null);
            blur.LocalTransform.SetValue(new LocalTransformConfig(new Vector3(0f, 0f, 0.1f), Vector3.zero, Vector3.one), null);

            var trail = (SimpleTrailConfig)configs[1];
            trail.MeshSettings.SetValue(new TrailMeshSettings(0) { TrailLength = 0.3f }, null);
            var trailMaterial = trail.MaterialSettings.Value;
            trailMaterial.generalSettings.renderQueue = 3102;
            trail.MaterialSettings.SetValue(trailMaterial, null);

            var points = (PointsVFXConfig)configs[2];
            points.MeshSettings.SetValue(new VFXMeshSettings { ParticlesCount = 33, HorizontalResolution = 1, VerticalResolution = 1 }, null);
            var pointsMaterial = points.MaterialSettings.Value;
            pointsMaterial.generalSettings.renderQueue = 3103;
            points.MaterialSettings.SetValue(pointsMaterial, null);

            var ribbons = (RibbonsVFXConfig)configs[3];
            SetTrailParticles(ribbons.MeshSettings, ribbons.MaterialSettings, 23, 3104);
            var sparks = (SparksVFXConfig)configs[4];
            SetTrailParticles(sparks.MeshSettings, sparks.MaterialSettings, 11, 3105);
            // Skip(2).Take(3) picks the three particle configs, each given a fixed 100 s lifetime.
            foreach (var vfx in configs.Skip(2).Take(3).Cast<AbstractVFXConfig>())
            {
                vfx.SpawnSettings.SetValue(new VFXSpawnSettings(0) { MinLifetime = 100f, MaxLifetime = 100f }, null);
            }
            points.TriggerSettings.SetValue(Burst, null);
            ribbons.TriggerSettings.SetValue(Burst, null);
            sparks.TriggerSettings.SetValue(Burst, null);
            // Stored under the id the left group names; MassReload then reloads the config so the
            // group loads the new preset.
            Assert.True(PresetsStorage.Instance.TryWritePreset(editorGroup.CreatePreset(), "Every Kind"));
            MainPluginConfig.MassReload();
        }

        /// <summary>
        /// Shared by ribbons and sparks: sets the particle count in the mesh settings and the
        /// render queue in the material's general settings.
        /// </summary>
        private static void SetTrailParticles(ObservableValue<VFXMeshSettings> mesh, SlowObservableValue<TrailParticleMaterialManager.Settings> material, int count, int renderQueue)
        {
            var meshSettings = mesh.Value;
            meshSettings.ParticlesCount = count;
            mesh.SetValue(meshSettings, null);
            var materialSettings = material.Value;
            materialSettings.generalSettings.renderQueue = renderQueue;
            material.SetValue(materialSettings, null);
        }

        /// <summary>
        /// Builds the left saber the way GameplaySabersManager does, and runs its first frames.
        /// </summary>
        private static ZenroRexController InstantiateLeftSaber()
        {
            var saber = ZenroRexController.Instantiate(
                new GameObject("LeftSaber").transform,
                MainPluginConfig.Global,
                MainPluginConfig.LeftHandConfig.PresetGroups,
                SaberType.SaberA,
                false
            );
            EngineLoop.RunFrames(2);
            return saber;
        }

        /// <summary>
        /// Fixed order blur, trail, points, ribbons, sparks, which the tests index into; inactive
        /// objects are included so effects hidden by tweaks are still returned.
        /// </summary>
        private static Component[] Effects(ZenroRexController saber) => new Component[]
        {
            saber.GetComponentInChildren<BlurSaber>(true), saber.GetComponentInChildren<SimpleTrail>(true),
            saber.GetComponentInChildren<PointsPS>(true), saber.GetComponentInChildren<RibbonsPS>(true), saber.GetComponentInChildren<SparksPS>(true)
        };

        private static Vector4 Hsb(Component effect) => MaterialOf(effect).GetVector("_HSBTransform");

        /// <summary>
        /// Reads the private SpawnController by reflection, copies its whole CPU buffer and counts
        /// the slots whose state is not 0.
        /// </summary>
        private static int Spawned(AbstractSaberParticleSystem effect)
        {
            var field = typeof(AbstractSaberParticleSystem).GetField("SpawnController", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var buffer = ((BufferedSpawnController)field.GetValue(effect)).CPUDataBuffer;
            var data = new BufferedSpawnController.CPUParticleData[buffer.count];
            buffer.GetData(data);
            return data.Count(particle => particle.state != 0);
        }

        /// <summary>
        /// The first renderer under the effect, inactive ones included, and its shared material
        /// rather than a per-renderer instance.
        /// </summary>
        private static Material MaterialOf(Component effect) => effect.GetComponentInChildren<Renderer>(true).sharedMaterial;

        private static int Vertices(Component effect) => effect.GetComponentsInChildren<MeshFilter>(true).Sum(filter => filter.mesh.vertices.Length);

        /// <summary>
        /// The value the trail's update pass hands its compute shader.
        /// </summary>
        private static object ComputeParameter(SimpleTrail trail, string property)
        {
            var field = typeof(AbstractComputeTrail).GetField("_updateCommandBuffer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // Single throws unless exactly one SetComputeIntParam command in the recorded buffer
            // targets that property id; argument 1 holds the id and argument 2 the value.
            return ((UnityEngine.Rendering.CommandBuffer)field.GetValue(trail)).Commands
                .Single(command => command.Name == "SetComputeIntParam" && (int)command.Arguments[1] == Shader.PropertyToID(property)).Arguments[2];
        }

        /// <summary>
        /// Loading the empty scene first clears the saber objects the test built while the plug-in
        /// is still running; only then does it exit.
        /// </summary>
        private static void Stop(IPA.Loader.LoadedPlugin plugin)
        {
            EngineLoop.LoadScene("Empty");
            plugin.Exit();
        }
    }
}
