/*
 * Checks what a level builds from saved presets. WritePreset saves a group holding a points VFX
 * module and a vanilla saber module under a name, then reloads the main config. StartApp and
 * StartLevel bring up the game's contexts, and the assertions read the built objects, the particle
 * buffers and the camera command buffers. Cameras is a static array registered once and shared by
 * every test here. ForgetDistortionManager surrounds the distortion test, because that manager
 * outlives scenes.
 */
using System.Linq;
using BelbeVo._4_Modules.SolvarenPointsVFX;
using BelbeVo._4_Modules.SolvarenVanillaSaber;
using BelbeVo.ParticleSystems;
using BelbeVo.PostProcessing;
using BelbeVo.Rendering;
using BelbeVo.Storages;
using CameraUtils.Core;
using IPA.Loader;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;
using Zenject;

namespace BelbeVo.Tests
{
    /// <summary>
    /// Unlike GameHookTests, no input devices are connected here, so Stop does not disconnect any.
    /// </summary>
    public class LevelModuleTests : HostTest
    {
        /// <summary>
        /// Each hand points at a named preset. The presets are written after StartPlugin, because
        /// StartPlugin deletes the mod folder.
        /// </summary>
        private const string HandPresets = @"{""LeftSaber"": [{""PresetId"": ""Left""}], ""RightSaber"": [{""PresetId"": ""Right""}]}";

        [Fact]
        public void BothGameSabersGetTheirHandsModules()
        {
            var plugin = StartPlugin(HandPresets);
            WritePreset("Left", withTrail: true, MaterialType.Default);
            WritePreset("Right", withTrail: false, MaterialType.Default);
            var app = StartApp();
            var level = StartLevel(app);
            var sabers = level.Container.Resolve<SaberManager>();
            var notes = level.Container.Resolve<BeatmapObjectManager>();

            foreach (var (saber, withTrail) in new[] { (sabers.leftSaber, true), (sabers.rightSaber, false) })
            {
                var group = saber.GetComponentInChildren<ZenroRexController>().GetComponentInChildren<ModuleGroupController>();
                // The module managers are expected in the order the preset added them: points VFX
                // first, then vanilla saber.
                Assert.Equal(new[] { "ixlanix.points-vfx", "ixlanix.vanilla-saber" },
                    group.GetComponentsInChildren<IModuleManager>().Select(manager => ((Component)manager).name));
                // The vanilla module holds its own copy of the model, while the game's model stays
                // a direct child of the saber and is checked to be the only other one.
                var copy = group.GetComponentInChildren<VanillaSaberManager>().GetComponentInChildren<SaberModelController>();
                Assert.Single(saber.GetComponentsInChildren<SaberModelController>(), model => model.transform.parent == saber.transform && model != copy);
                Assert.True(copy.GetComponentInChildren<Renderer>().enabled);
                Assert.Equal(Vector3.one, copy.transform.lossyScale);
                // The copy's trail shares the saber's movement data, and its enabled state follows
                // the preset's WithTrail.
                Assert.Same(saber.movementData, copy._saberTrail._movementData);
                Assert.Equal(withTrail, copy._saberTrail.enabled);
            }

            notes.CutNote(notes.SpawnNote(new NoteData(DriversController.SongTime + 0.5f, ColorType.ColorA)), new NoteCutInfo(SaberType.SaberA, true));
            EngineLoop.RunFrames(20);
            // Only the left saber cut a note, so only its buffer should hold live particles. The
            // preset's burst settings are expected to give 10, and the 100 lifetime keeps them
            // alive through the 20 frames.
            Assert.Equal((10, 0), (Spawned(sabers.leftSaber), Spawned(sabers.rightSaber)));
            Stop(plugin, app);
        }

        [Fact]
        public void DistortionEffectsRegisterThePostEffectOnTheAllowedCameras()
        {
            // Distortion is visible on the headset and in reflections but not on the desktop; the
            // right hand has no groups.
            var plugin = StartPlugin(@"{""Global"": {""DistortionVisibility"": {""hmd"": true, ""desktop"": false, ""reflections"": true}}, ""LeftSaber"": [{""PresetId"": ""Left""}], ""RightSaber"": []}");
            ForgetDistortionManager();
            WritePreset("Left", withTrail: false, MaterialType.Distortion);
            var app = StartApp();
            var saber = StartLevel(app).Container.Resolve<SaberManager>().leftSaber;
            EngineLoop.RunFrames(15);

            // The distortion mesh renderer stays disabled and is drawn only through each camera's
            // command buffer.
            var renderer = saber.GetComponentInChildren<ScreenDistortionRenderer>().MeshRenderer;
            Assert.False(renderer.enabled);
            // In Cameras order (desktop, headset, mirror), the desktop has no pass and the other
            // two draw the renderer once each.
            Assert.Equal(new[] { -1, 1, 1 }, Cameras.Select(camera => DrawnRenderers(camera, renderer)));

            // Switching to desktop-only must move the pass within ten frames.
            MainPluginConfig.Global.DistortionVisibility.SetValue(new VisibilitySettings(0) { hmd = false, reflections = false }, null);
            EngineLoop.RunFrames(10);
            Assert.Equal(new[] { 1, -1, -1 }, Cameras.Select(camera => DrawnRenderers(camera, renderer)));

            // Removing the first module, the points module with the distortion material, must
            // clear every camera's pass.
            var group = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            group.ModuleConfigs.RemoveItem(group.ModuleConfigs.Items[0]);
            EngineLoop.RunFrame();
            Assert.Equal(new[] { -1, -1, -1 }, Cameras.Select(camera => DrawnRenderers(camera, renderer)));
            Stop(plugin, app);
            ForgetDistortionManager();
        }

        /// <summary>
        /// The desktop, headset and mirror cameras, registered once as the game's are.
        /// </summary>
        private static readonly Camera[] Cameras = new[] { CameraFlags.Desktop, CameraFlags.HMD, CameraFlags.Mirror }.Select(flags =>
        {
            // One camera per flag, kept across scene loads because the static array lives for the
            // whole run.
            var camera = new GameObject(flags + "Camera").AddComponent<Camera>();
            Object.DontDestroyOnLoad(camera.gameObject);
            CamerasManager.RegisterCamera(camera, flags);
            return camera;
        }).ToArray();

        /// <summary>
        /// How many times the camera's distortion pass draws the renderer; -1 without a pass.
        /// </summary>
        private static int DrawnRenderers(Camera camera, Renderer renderer)
        {
            var buffers = camera.GetCommandBuffers(CameraEvent.BeforeImageEffects);
            // Single expects at most one buffer at this event. The count covers only DrawRenderer
            // commands whose first argument is this renderer.
            return buffers.Length == 0 ? -1 : buffers.Single().Commands.Count(command => command.Name == "DrawRenderer" && ReferenceEquals(command.Arguments[0], renderer));
        }

        /// <summary>
        /// The distortion manager is a singleton kept across scenes that listens to the global
        /// config of the run that made it, so each run here starts and ends without one.
        /// </summary>
        private static void ForgetDistortionManager()
        {
            var flag = typeof(ScreenDistortionManager).GetField("_hasInstance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            // Nothing to tear down when no instance exists.
            if (!(bool)flag.GetValue(null)) return;
            // The object is destroyed and the private flag cleared together, so the next access
            // does not find a stale instance.
            Object.DestroyImmediate(ScreenDistortionManager.Instance.gameObject);
            flag.SetValue(null, false);
        }

        private static void WritePreset(string name, bool withTrail, MaterialType materialType)
        {
            var group = new ModuleGroupConfig();
            ModulesManager.TryGetModuleById(PointsVFXConfig.Id, out var pointsModule);
            // The module's default config is the base, and only the settings these tests depend on
            // are changed.
            var points = (PointsVFXConfig)pointsModule.CreateDefaultConfigInternal();
            points.MeshSettings.SetValue(new VFXMeshSettings(0) { ParticlesCount = 21 }, null);
            points.SpawnSettings.SetValue(new VFXSpawnSettings(0) { MinLifetime = 100f, MaxLifetime = 100f }, null);
            points.TriggerSettings.SetValue(new SpawnTrigger.Settings(0) { type = SpawnTriggerType.Burst, percentage = 0.5f, period = 0.1f }, null);
            // The material settings are read, changed and passed back through SetValue so the
            // config records the new material type.
            var material = points.MaterialSettings.Value;
            material.materialType = materialType;
            points.MaterialSettings.SetValue(material, null);
            group.ModuleConfigs.AddItem(points);

            ModulesManager.TryGetModuleById(VanillaSaberConfig.Id, out var vanillaModule);
            var vanilla = (VanillaSaberConfig)vanillaModule.CreateDefaultConfigInternal();
            vanilla.WithTrail.SetValue(withTrail, null);
            group.ModuleConfigs.AddItem(vanilla);

            // The main config already references this name, so MassReload makes it pick up the new
            // preset.
            PresetsStorage.Instance.TryWritePreset(group.CreatePreset(), name);
            MainPluginConfig.MassReload();
        }

        private static int Spawned(Saber saber)
        {
            var effect = saber.GetComponentInChildren<PointsPS>();
            // SpawnController is a non-public field of the base particle system type, so it is
            // read through reflection.
            var field = typeof(AbstractSaberParticleSystem).GetField("SpawnController", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var buffer = ((BufferedSpawnController)field.GetValue(effect)).CPUDataBuffer;
            var data = new BufferedSpawnController.CPUParticleData[buffer.count];
            buffer.GetData(data);
            // The buffer is copied into a CPU array, and any particle with a non-zero state counts
            // as spawned.
            return data.Count(particle => particle.state != 0);
        }

        private static SceneContext StartApp()
        {
            var app = SceneContext.Run<PCAppInit>("App", null, init => init.vrPlatformSDK = VRPlatformSDK.OpenVR);
            Object.DontDestroyOnLoad(app);
            return app;
        }

        private static SceneContext StartLevel(SceneContext app)
        {
            EngineLoop.LoadScene("GameCore");
            var level = SceneContext.Run<GameplayCoreInstaller>("Level", app);
            EngineLoop.RunFrames(5);
            return level;
        }

        private static void Stop(LoadedPlugin plugin, SceneContext app)
        {
            EngineLoop.LoadScene("Empty");
            Object.DestroyImmediate(app.gameObject);
            plugin.Exit();
        }
    }
}
