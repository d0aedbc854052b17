using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BeatSaberMarkupLanguage.GameplaySetup;
using BelbeVo.UI;
using IPA.Loader;
using IPA.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelbeVo.Tests
{
    /// <summary>
    /// The plug-in keeps static state, as in the game, so every test shares one UserData folder and
    /// starts the plug-in through the loader stand-in the way the game does.
    /// </summary>
    public abstract class HostTest
    {
        private static readonly string UserData = Path.Combine(Path.GetTempPath(), "BelbeVo.Tests." + Guid.NewGuid().ToString("N"));

        protected static string ModFolder => Path.Combine(UserData, "BelbeVo");

        protected HostTest()
        {
            UnityGame.UserDataPath = UserData;
        }

        /// <summary>
        /// Starts the plug-in over a mod folder holding only the given files and presets.
        /// </summary>
        protected static LoadedPlugin StartPlugin(string mainConfig = null, string preferences = null, params (string Name, string Json)[] presets)
        {
            if (Directory.Exists(ModFolder)) Directory.Delete(ModFolder, true);
            Directory.CreateDirectory(Path.Combine(ModFolder, "Presets"));
            if (mainConfig != null) File.WriteAllText(Path.Combine(ModFolder, "MainConfig.json"), mainConfig);
            if (preferences != null) File.WriteAllText(Path.Combine(ModFolder, "Preferences.json"), preferences);
            foreach (var (name, json) in presets) File.WriteAllText(Path.Combine(ModFolder, "Presets", name + ".json"), json);
            return PluginLoader.Start(typeof(Plugin).Assembly);
        }
    }

    /// <summary>
    /// Tests that run the menu. The game starts the plug-in once and keeps the mod's tab, its host and
    /// the editor state for the whole session; each test here starts the plug-in anew, so it starts
    /// those anew too, and Dispose takes everything down and fails on any exception the engine caught.
    /// </summary>
    public abstract class MenuTest : HostTest, IDisposable
    {
        private readonly int _exceptions = EngineLoop.Exceptions.Count;
        private LoadedPlugin _plugin;

        protected SceneContext App { get; private set; }
        protected SceneContext Menu { get; private set; }

        /// <summary>
        /// Starts the plug-in, the app (on a headset unless told otherwise) and the menu.
        /// </summary>
        protected void StartMenu(string mainConfig, string preferences = null, VRPlatformSDK platform = VRPlatformSDK.OpenVR, params (string Name, string Json)[] presets)
        {
            _plugin = StartPlugin(mainConfig, preferences, presets);
            RenewSessionState();
            App = SceneContext.Run<PCAppInit>("App", null, init => init.vrPlatformSDK = platform);
            Object.DontDestroyOnLoad(App);
            OpenMenu();
        }

        /// <summary>
        /// Loads the menu scene and runs its context, as the game does on each return to the menu.
        /// </summary>
        protected void OpenMenu()
        {
            EngineLoop.LoadScene("MainMenu");
            Menu = SceneContext.Run<MainSettingsMenuViewControllersInstaller>("Menu", App);
            EngineLoop.RunFrames(5);
        }

        protected static GameObject OpenTab()
        {
            var tab = GameplaySetup.instance.OpenTab(ModPanelUIHelper.TabName);
            EngineLoop.RunFrames(5);
            return tab;
        }

        public void Dispose()
        {
            PresetEditor.CloseEditor();
            GameplaySetup.instance.Close();
            GameplaySetup.instance.RemoveTab(ModPanelUIHelper.TabName);
            Object.DestroyImmediate(ModPanelUI.instance.gameObject);
            EngineLoop.LoadScene("Empty");
            if (App != null) Object.DestroyImmediate(App.gameObject);
            _plugin?.Exit();
            Assert.Empty(EngineLoop.Exceptions.Skip(_exceptions));
        }

        /// <summary>
        /// Kept out of the test methods: Mono may run EditorState's initializer when it compiles a
        /// method that names it, and the initializer needs the started plug-in's editor config.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenewSessionState()
        {
            typeof(EditorState).TypeInitializer.Invoke(null, null);
            EditorState.Initialize();
            PluginState.PageIndex.SetValue(1, this);
        }

        protected static GameObject Find(GameObject root, string name) => FindAll(root, name)[0];

        protected static List<GameObject> FindAll(GameObject root, string name) =>
            root.GetComponentsInChildren<Transform>(true).Where(t => t.name == name).Select(t => t.gameObject).ToList();

        protected static void Click(GameObject target) =>
            ExecuteEvents.Execute(target, new PointerEventData(), ExecuteEvents.pointerClickHandler);
    }
}
