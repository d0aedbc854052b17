/*
 * Drives the plug-in through the game's own start-up path, from config files to gameplay. Each
 * test writes a main config, and sometimes preferences, with StartPlugin. It then runs the app
 * context for a chosen VR platform, often loads a level on top of it, and checks the plug-in's
 * static state and the components it bound. The helpers at the end keep one order. StartApp keeps
 * the app alive across scene loads, StartLevel loads GameCore and runs the level context as a
 * child of the app, and Stop takes it all down so the next test starts from nothing.
 */
using System.Reflection;
using HarmonyLib;
using IPA.Loader;
using UnityEngine;
using UnityEngine.XR;
using Xunit;
using Zenject;

namespace BelbeVo.Tests
{
    /// <summary>
    /// Tests run one at a time under the assembly attribute in Host.cs, because the PluginState and
    /// DriversController values they check are static and shared.
    /// </summary>
    public class GameHookTests : HostTest
    {
        /// <summary>
        /// One default preset group per hand, so each game saber gets exactly one
        /// ModuleGroupController and a ZenroRexController on both sides.
        /// </summary>
        private const string OneGroupPerHand = @"{""LeftSaber"": [{}], ""RightSaber"": [{}]}";

        [Fact]
        public void AppStartOnAHeadsetFollowsItsRefreshRate()
        {
            var plugin = StartPlugin(OneGroupPerHand);
            // The display and both controllers are set up before the app starts, so the framerate
            // and input managers find them on their first frames.
            XRSubsystemHelper.CurrentDisplaySubsystem = new XRDisplaySubsystem(300f);
            InputDevices.Connect(XRNode.LeftHand).Values["Trigger"] = 0.5f;
            // The stick's Vector2 is expected to show up as two features, Primary2DAxis.x and
            // Primary2DAxis.y, in the list checked below.
            InputDevices.Connect(XRNode.RightHand).Values["Primary2DAxis"] = new Vector2(0.25f, -1f);

            var app = StartApp(VRPlatformSDK.OpenVR);
            // A hundred frames give the managers time to read the display rate and enumerate the
            // device features.
            EngineLoop.RunFrames(100);

            Assert.NotNull(app.GetComponentInChildren<FramerateManager>());
            Assert.False(PluginState.InFPFC.Value);
            // With no override, a 300 refresh rate is expected to give a target of 244, not the
            // raw rate.
            Assert.Equal(244, PluginState.TargetFps.Value);
            // Superset, not Equal, because the list may hold more than these; keyboard keys such
            // as Numpad 0 appear alongside the controller features.
            Assert.Superset(new System.Collections.Generic.HashSet<string> { "Trigger", "Primary2DAxis.x", "Primary2DAxis.y", "Numpad 0" },
                SolvarenInputManager.AvailableFeatures.Value);
            Assert.Equal(-1f, SolvarenInputManager.RightHandDevice.GetFeatureValue("Primary2DAxis.y", false));
            Assert.Equal(0.5f, SolvarenInputManager.LeftHandDevice.GetFeatureValue("Trigger", true));

            // A VR override changed at runtime must reach TargetFps after a single frame, without
            // restarting the app.
            PluginConfig.Instance.FramerateSettingsOV.SetValue(new FramerateSettings(0) { OverrideTargetFramerateVR = 72 }, this);
            EngineLoop.RunFrame();
            Assert.Equal(72, PluginState.TargetFps.Value);
            Stop(plugin, app);
        }

        [Fact]
        public void AppStartWithoutAHeadsetUsesTheDesktopSettings()
        {
            // The second argument goes to Preferences.json, which here forces a 144 desktop
            // framerate with VSync on.
            var plugin = StartPlugin(OneGroupPerHand, @"{""FramerateSettings"": {""OverrideTargetFramerateFPFC"": 144, ""ForceFPFCFramerate"": true, ""VSync"": true}}");
            // VSync is reset first, so the later check of 1 shows that the plug-in turned it on.
            QualitySettings.vSyncCount = 0;

            // An Unknown platform means no headset, so the plug-in should switch to FPFC and use
            // the desktop settings.
            var app = StartApp(VRPlatformSDK.Unknown);
            EngineLoop.RunFrame();

            Assert.True(PluginState.InFPFC.Value);
            Assert.Equal(144, PluginState.TargetFps.Value);
            Assert.Equal(144, Application.targetFrameRate);
            Assert.Equal(1, QualitySettings.vSyncCount);
            // Turning VSync off in the config must bring vSyncCount back to 0 on the next frame.
            PluginConfig.Instance.FramerateSettingsOV.SetValue(new FramerateSettings(0) { VSync = false }, this);
            EngineLoop.RunFrame();
            Assert.Equal(0, QualitySettings.vSyncCount);
            Stop(plugin, app);
        }

        [Fact]
        public void LevelDrivesTheModFromTheGamesEvents()
        {
            var plugin = StartPlugin(OneGroupPerHand);
            var app = StartApp(VRPlatformSDK.OpenVR);
            var level = StartLevel(app);
            var sabers = level.Container.Resolve<SaberManager>();
            var notes = level.Container.Resolve<BeatmapObjectManager>();
            var score = level.Container.Resolve<ScoreController>();

            Assert.Single(sabers.leftSaber.GetComponentInChildren<ZenroRexController>().GetComponentsInChildren<ModuleGroupController>());
            Assert.Equal(SaberType.SaberB, sabers.rightSaber.GetComponentInChildren<ZenroRexController>().Type.Value);
            // The plug-in stores note colours in linear space, so the game's ColorA colour is
            // compared after the same conversion.
            Assert.Equal(level.Container.Resolve<ColorManager>().ColorForSaberType(SaberType.SaberA).linear, PluginState.LeftNotesColor.Value);

            // Two ColorA notes, 0.5 and 0.9 seconds ahead. Cutting the first leaves the second as
            // the closest, which the check at the end of this block reads to one decimal place.
            var note = notes.SpawnNote(new NoteData(DriversController.SongTime + 0.5f, ColorType.ColorA));
            notes.SpawnNote(new NoteData(DriversController.SongTime + 0.9f, ColorType.ColorA));
            var cut = new NoteCutInfo(SaberType.SaberA, true);
            notes.CutNote(note, cut);
            // The buffer is built with 70, 12 and 30, expected back as PreScore, AccScore and
            // PostScore, with CutScore as their sum of 112.
            var scoring = new GoodCutScoringElement(new CutScoreBuffer(cut, 70, 12, 30));
            score.StartScoring(scoring);
            score.FinishScoring(scoring);
            // These values are expected to give a ScorePercentage of 50.
            score.ChangeScore(100, 100, 200);
            score.ChangeMultiplier(2, 0f);
            level.Container.Resolve<ComboController>().ChangeCombo(3);
            level.Container.Resolve<GameEnergyCounter>().ChangeEnergy(0.75f);
            // A ColorB note spawned and missed at once adds the single miss counted below.
            notes.MissNote(notes.SpawnNote(new NoteData(DriversController.SongTime + 1f, ColorType.ColorB)));
            // One frame lets the game events reach DriversController before its values are read.
            EngineLoop.RunFrame();

            var left = DriversController.GetCutCounter(SaberType.SaberA);
            Assert.Equal((50f, 3, 1, 2, 0.75f), (DriversController.ScorePercentage, DriversController.Combo, DriversController.Misses, DriversController.Multiplier, DriversController.Energy));
            Assert.Equal((112, 12, 70, 30), (left.CutScore, left.AccScore, left.PreScore, left.PostScore));
            Assert.Equal(0.9f, left.ClosestNoteTime - DriversController.SongTime, 1);

            // SetColor is non-public, so it is reached through reflection on SiraUtil's
            // SaberExtensions type. Recolouring the right saber this way must still update
            // RightNotesColor.
            var setColor = PluginManager.GetPluginFromId("SiraUtil").Assembly.GetType("SiraUtil.Extras.SaberExtensions")
                .GetMethod("SetColor", BindingFlags.Static | BindingFlags.NonPublic);
            setColor.Invoke(null, new object[] { sabers.rightSaber.GetComponentInChildren<SaberModelController>(), Color.green });
            Assert.Equal(Color.green.linear, PluginState.RightNotesColor.Value);

            // Returning to the menu must reset the level counters: no misses and a multiplier of
            // 1.
            EngineLoop.LoadScene("MainMenu");
            Assert.Equal((0, 1), (DriversController.Misses, DriversController.Multiplier));
            Stop(plugin, app);
        }

        [Fact]
        public void DisabledModBindsNothingInALevel()
        {
            // With Enabled false, the level must bind neither the sabers manager nor any saber
            // controller.
            var plugin = StartPlugin(OneGroupPerHand, @"{""Enabled"": false}");
            var app = StartApp(VRPlatformSDK.OpenVR);
            var level = StartLevel(app);

            Assert.Null(level.Container.TryResolve<GameplaySabersManager>());
            Assert.Null(level.Container.Resolve<SaberManager>().leftSaber.GetComponentInChildren<ZenroRexController>());
            Stop(plugin, app);
        }

        [Fact]
        public void StockSabersFollowTheVanillaPreferences()
        {
            // The default config is expected to hide the stock saber: zero scale, a disabled
            // renderer and no VanillaSmoothie.
            var plugin = StartPlugin(OneGroupPerHand);
            var app = StartApp(VRPlatformSDK.OpenVR);
            var left = StartLevel(app).Container.Resolve<SaberManager>().leftSaber;
            var model = left.GetComponentInChildren<SaberModelController>();

            Assert.Equal(Vector3.zero, model.transform.localScale);
            Assert.False(model.GetComponentInChildren<Renderer>().enabled);
            Assert.Null(model.GetComponent<VanillaSmoothie>());
            // The plug-in is stopped and started again within the test, so the second half reads a
            // different config.
            Stop(plugin, app);

            // Headset-only visibility and smoothing left on.
            plugin = StartPlugin(OneGroupPerHand, @"{""VanillaVisibility"": {""hmd"": true, ""desktop"": false, ""reflections"": false}, ""VanillaIgnoreSmoothing"": false}");
            app = StartApp(VRPlatformSDK.OpenVR);
            left = StartLevel(app).Container.Resolve<SaberManager>().leftSaber;
            model = left.GetComponentInChildren<SaberModelController>();

            // This visibility choice is expected to put the renderer on layer 17 and leave it
            // enabled.
            Assert.Equal(17, model.GetComponentInChildren<Renderer>().gameObject.layer);
            Assert.True(model.GetComponentInChildren<Renderer>().enabled);
            // With smoothing on, the trail takes the VanillaSmoothie as its movement data instead
            // of the saber's own.
            Assert.Same(model.GetComponent<VanillaSmoothie>(), model._saberTrail._movementData);
            Stop(plugin, app);
        }

        [Fact]
        public void InputDriversFollowKeysAndControllers()
        {
            // Driver A reads the Numpad 1 key, B is inverted, and C toggles on the right
            // controller's PrimaryButton.
            var drivers = InputDriversConfig.Default();
            drivers.inputDriverA.inputFeatureName = "Numpad 1";
            drivers.inputDriverB.invert = true;
            drivers.inputDriverC = new InputDriverSettings(0) { inputFeatureName = "PrimaryButton", source = InputDriverSource.RightController, isToggle = true };
            // The edited drivers are serialized into Global.InputDrivers next to the usual one
            // group per hand.
            var plugin = StartPlugin(@"{""Global"": {""InputDrivers"": " + Newtonsoft.Json.JsonConvert.SerializeObject(drivers) + @"}, ""LeftSaber"": [{}], ""RightSaber"": [{}]}");
            var left = InputDevices.Connect(XRNode.LeftHand);
            var right = InputDevices.Connect(XRNode.RightHand);
            left.Values["SecondaryButton"] = true;
            left.Values["Grip"] = 1f;
            right.Values["PrimaryButton"] = false;
            var app = StartApp(VRPlatformSDK.OpenVR);
            // Frames run before the level starts, so both devices are already known when the
            // saber's drivers are built.
            EngineLoop.RunFrames(100);
            var saber = StartLevel(app).Container.Resolve<SaberManager>().leftSaber.GetComponentInChildren<ZenroRexController>().DriversController;

            Input.SetKey(KeyCode.Keypad1, true);
            right.Values["PrimaryButton"] = true;
            EngineLoop.RunFrame();
            // Key down gives A 1. SecondaryButton held reads 0 through B's inversion. The first
            // PrimaryButton press switches C on.
            Assert.Equal((1f, 0f, 1f), (saber.GetDriverValue(DriverValueType.InputDriverA), saber.GetDriverValue(DriverValueType.InputDriverB), saber.GetDriverValue(DriverValueType.InputDriverC)));

            Input.SetKey(KeyCode.Keypad1, false);
            left.Values["SecondaryButton"] = false;
            right.Values["PrimaryButton"] = false;
            EngineLoop.RunFrame();
            // Releasing the key drops A to 0 and B inverts the released button to 1. C stays at 1
            // because a toggle ignores the release.
            Assert.Equal((0f, 1f, 1f), (saber.GetDriverValue(DriverValueType.InputDriverA), saber.GetDriverValue(DriverValueType.InputDriverB), saber.GetDriverValue(DriverValueType.InputDriverC)));

            right.Values["PrimaryButton"] = true;
            EngineLoop.RunFrame();
            // A second press switches the C toggle off.
            Assert.Equal(0f, saber.GetDriverValue(DriverValueType.InputDriverC));

            Assert.Equal(1f, saber.GetDriverValue(DriverValueType.InputDriverD));
            InputDevices.Disconnect(XRNode.LeftHand);
            EngineLoop.RunFrame();
            // Once the left controller disconnects, D falls to 0 and inverted B reads 1.
            Assert.Equal((1f, 0f), (saber.GetDriverValue(DriverValueType.InputDriverB), saber.GetDriverValue(DriverValueType.InputDriverD)));
            Stop(plugin, app);
        }

        [Fact]
        public void TrickSaberInteropMovesTheModsBladesDuringTricks()
        {
            var plugin = StartPlugin(OneGroupPerHand);
            var app = StartApp(VRPlatformSDK.OpenVR);
            StartLevel(app);
            // Without SaberFactory and TrickSaber installed, the interop patches must not be
            // applied.
            Assert.False(Harmony.HasAnyPatches("BelbeVo.TrickSaberInterop"));
            Stop(plugin, app);

            plugin = StartPlugin(OneGroupPerHand);
            // Both mods are marked installed against the PluginManager assembly; the finally block
            // clears them so later tests see neither.
            PluginManager.SetInstalled("SaberFactory", typeof(PluginManager).Assembly);
            PluginManager.SetInstalled("TrickSaber", typeof(PluginManager).Assembly);
            try
            {
                app = StartApp(VRPlatformSDK.OpenVR);
                GameObject sfLeft = null;
                // The hook runs before any level frame, so the interop finds a SaberFactory-named
                // model with a renderer under each saber. ??= keeps only the first one made, the
                // left.
                var sabers = StartLevel(app, manager =>
                {
                    foreach (var saber in new[] { manager.leftSaber, manager.rightSaber })
                    {
                        var model = new GameObject("SfSaberModelController(Clone)", typeof(MeshRenderer));
                        model.transform.SetParent(saber.transform, false);
                        sfLeft ??= model;
                    }
                }).Container.Resolve<SaberManager>();
                var blade = sabers.leftSaber.GetComponentInChildren<ZenroRexController>().transform;
                // Starting a level with both mods present applies the patches.
                Assert.True(Harmony.HasAnyPatches("BelbeVo.TrickSaberInterop"));

                // During a spin the blade must take the trick model's world rotation, then return
                // to identity local rotation when the trick ends.
                var spin = new GameObject("Spin").AddComponent<TrickSaber.Tricks.SpinTrick>();
                spin.Init(new TrickSaber.SaberTrickModel(sfLeft));
                spin.OnTrickStart();
                EngineLoop.RunFrames(10);
                Assert.Equal(sfLeft.transform.rotation, blade.rotation);
                Assert.NotEqual(Quaternion.identity, blade.localRotation);
                spin.EndTrick();
                Assert.Equal(Quaternion.identity, blade.localRotation);

                // During a throw the blade must follow the thrown model's position away from the
                // saber.
                var throwTrick = new GameObject("Throw").AddComponent<TrickSaber.Tricks.ThrowTrick>();
                var trickModel = new TrickSaber.SaberTrickModel(sfLeft);
                throwTrick.Init(trickModel);
                throwTrick.OnTrickStart();
                EngineLoop.RunFrames(10);
                Assert.Equal(trickModel.TrickModel.transform.position, blade.position);
                Assert.NotEqual(sabers.leftSaber.transform.position, blade.position);
                Stop(plugin, app);
                // Stopping the plug-in must remove the patches again.
                Assert.False(Harmony.HasAnyPatches("BelbeVo.TrickSaberInterop"));
            }
            finally
            {
                PluginManager.SetInstalled("SaberFactory", null);
                PluginManager.SetInstalled("TrickSaber", null);
            }
        }

        /// <summary>
        /// DontDestroyOnLoad keeps the app through the GameCore and menu loads, so Stop has to
        /// destroy it explicitly.
        /// </summary>
        private static SceneContext StartApp(VRPlatformSDK platform)
        {
            var app = SceneContext.Run<PCAppInit>("App", null, init => init.vrPlatformSDK = platform);
            Object.DontDestroyOnLoad(app);
            return app;
        }

        /// <summary>
        /// beforeFirstFrame gets the SaberManager after the level context is built but before any
        /// frame runs, so anything it adds is there on the plug-in's first update.
        /// </summary>
        private static SceneContext StartLevel(SceneContext app, System.Action<SaberManager> beforeFirstFrame = null)
        {
            EngineLoop.LoadScene("GameCore");
            var level = SceneContext.Run<GameplayCoreInstaller>("Level", app);
            beforeFirstFrame?.Invoke(level.Container.Resolve<SaberManager>());
            EngineLoop.RunFrames(5);
            return level;
        }

        /// <summary>
        /// The level scene is unloaded before the app it depends on is destroyed. Both hands are
        /// disconnected so devices do not carry into the next test, and the plug-in exits last.
        /// </summary>
        private static void Stop(LoadedPlugin plugin, SceneContext app)
        {
            EngineLoop.LoadScene("Empty");
            Object.DestroyImmediate(app.gameObject);
            InputDevices.Disconnect(XRNode.LeftHand);
            InputDevices.Disconnect(XRNode.RightHand);
            plugin.Exit();
        }
    }
}
