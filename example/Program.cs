// The start: plays the host's part. It points the game's UserData folder at a folder (the first
// argument, or ./UserData; a main config with one preset group per hand is written there when it has
// none), loads BelbeVo.dll the way the mod loader does, starts the game's app on a headset, opens the
// menu, the mod's tab and the preset editor (a preset with a blur saber and sparks is made, saved and
// given to the left hand), plays one level, returns to the menu and quits. The log goes to the console.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BeatSaberMarkupLanguage.GameplaySetup;
using BelbeVo;
using BelbeVo.UI;
using BelbeVo.UI.Dialogs;
using IPA.Loader;
using IPA.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR;
using Zenject;
using Object = UnityEngine.Object;

internal static class Program
{
    private static int Main(string[] args)
    {
        UnityGame.UserDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "UserData");
        Console.WriteLine("UserData: " + UnityGame.UserDataPath);
        var mainConfig = Path.Combine(UnityGame.UserDataPath, "BelbeVo", "MainConfig.json");
        Directory.CreateDirectory(Path.GetDirectoryName(mainConfig));
        if (!File.Exists(mainConfig)) File.WriteAllText(mainConfig, @"{""Global"": {}, ""Editor"": {}, ""LeftSaber"": [{}], ""RightSaber"": [{}]}");

        var plugin = PluginLoader.Start(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelbeVo.dll")));

        // The app starts on a 120 Hz headset with two controllers; the mod's postfix on PCAppInit adds
        // its frame-rate and input managers, and the input manager lists the controllers' features
        // after its first second.
        XRSubsystemHelper.CurrentDisplaySubsystem = new XRDisplaySubsystem(120f);
        foreach (var hand in new[] { XRNode.LeftHand, XRNode.RightHand })
        {
            var controller = InputDevices.Connect(hand);
            controller.Values["Trigger"] = 0f;
            controller.Values["PrimaryButton"] = false;
            controller.Values["Primary2DAxis"] = Vector2.zero;
        }
        var app = SceneContext.Run<PCAppInit>("AppCoreSceneContext", null, init => init.vrPlatformSDK = VRPlatformSDK.OpenVR);
        Object.DontDestroyOnLoad(app);
        EngineLoop.RunFrames(100);
        Console.WriteLine($"App: {Children(app)}; in FPFC: {PluginState.InFPFC.Value}, target FPS: {PluginState.TargetFps.Value}");

        Menu(app);

        PlayLevel(app);

        plugin.Exit();

        Console.WriteLine(EngineLoop.Exceptions.Count == 0 ? "Done." : $"Done with {EngineLoop.Exceptions.Count} exception(s).");
        return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
    }

    /// <summary>
    /// The menu: the mod's postfix on its installer adds the mod's tab, the editor's two screens and
    /// the menu sabers. The tab opens; the left group's Edit button opens the editor on a new preset,
    /// which gets a blur saber and sparks and is saved as "Example"; Exit closes the editor, and the
    /// left group takes the preset from the preset browser. Closing the tab saves the configs.
    /// </summary>
    private static void Menu(SceneContext app)
    {
        EngineLoop.LoadScene("MainMenu");
        var menu = SceneContext.Run<MainSettingsMenuViewControllersInstaller>("MenuSceneContext", app);
        var tab = GameplaySetup.instance.OpenTab("BelbeVo");
        EngineLoop.RunFrames(10);
        var handle = menu.Container.Resolve<MenuPlayerController>().leftController.transform.Find("MenuHandle/Glowing").GetComponent<MeshRenderer>();
        Console.WriteLine($"Menu: {Children(menu)}; the tab shows " +
                          $"{tab.GetComponentsInChildren<ModuleGroupPanel>().Length} preset group(s), left stock handle {(handle.enabled ? "shown" : "hidden")}");

        MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.LeftHand, app);
        Click(Find(tab, "EditButton")[0]);
        EngineLoop.RunFrames(5);
        var editor = Object.FindObjectsOfType<EditorScreenViewController>()[0];
        var preview = Object.FindObjectsOfType<PreviewScreenViewController>()[0];
        Console.WriteLine($"Editor opened on {EditorState.PresetName.Value}: editor screen {(editor.gameObject.activeInHierarchy ? "shown" : "hidden")}, " +
                          $"preview screen {(preview.gameObject.activeInHierarchy ? "shown" : "hidden")}, " +
                          $"Edit button {(Find(tab, "EditButton")[0].GetComponent<Button>().interactable ? "enabled" : "disabled")}, " +
                          $"left stock handle {(handle.enabled ? "shown" : "hidden")}");

        foreach (var module in new[] { "Blur Saber", "Sparks VFX" })
        {
            Click(Find(editor.gameObject, "AddModuleOnClick")[0]);
            EngineLoop.RunFrame();
            ClickCell(Object.FindObjectsOfType<AddModuleDialog>()[0].gameObject, module);
            EngineLoop.RunFrames(2);
        }
        Console.WriteLine("Editor modules: " + string.Join(", ", EditorState.GroupConfig.ModuleConfigs.Items.Select(config => config.DisplayName)));

        Click(Find(editor.gameObject, "SaveOnClick")[0]);
        EngineLoop.RunFrame();
        var saveDialog = Object.FindObjectsOfType<SavePresetDialog>()[0].gameObject;
        Click(Find(saveDialog, "ValueButton")[0]);
        Find(saveDialog, "KeyboardText")[0].GetComponent<TMPro.TextMeshProUGUI>().text = "Example";
        Click(Find(saveDialog, "Enter")[0]);
        Click(Find(saveDialog, "SaveOnClick")[0]);
        EngineLoop.RunFrame();
        Console.WriteLine("Saved presets: " + string.Join(", ", Directory.GetFiles(Path.Combine(UnityGame.UserDataPath, "BelbeVo", "Presets")).Select(Path.GetFileName)));

        Click(Find(editor.gameObject, "ExitOnClick")[0]);
        EngineLoop.RunFrames(2);
        Console.WriteLine($"Editor closed: editor screen {(editor.gameObject.activeInHierarchy ? "shown" : "hidden")}, left stock handle {(handle.enabled ? "shown" : "hidden")}");

        Click(Find(tab, "PresetButton")[0]);
        EngineLoop.RunFrame();
        var browser = Object.FindObjectsOfType<StorageBrowser>()[0].gameObject;
        ClickCell(browser, "Example");
        Click(Find(browser, "ApplyButton")[0]);
        EngineLoop.RunFrames(2);
        Console.WriteLine($"Left group's preset: {MainPluginConfig.LeftHandConfig.PresetGroups.Items[0].PresetId.Value}");
        GameplaySetup.instance.Close();
    }

    private static void ClickCell(GameObject list, string text) =>
        Click(list.GetComponentsInChildren<HMUI.SimpleTextTableCell>().First(cell => cell.text == text).gameObject);

    private static System.Collections.Generic.List<GameObject> Find(GameObject root, string name) =>
        root.GetComponentsInChildren<Transform>(true).Where(t => t.name == name).Select(t => t.gameObject).ToList();

    private static void Click(GameObject target) =>
        ExecuteEvents.Execute(target, new PointerEventData(), ExecuteEvents.pointerClickHandler);

    /// <summary>
    /// Three notes: one cut by each saber and one missed, with the score, combo, energy and
    /// multiplier changes the game would make, and a recolour of the left saber half-way through.
    /// </summary>
    private static void PlayLevel(SceneContext app)
    {
        EngineLoop.LoadScene("GameCore");
        var level = SceneContext.Run<GameplayCoreInstaller>("GameplayCoreSceneContext", app);
        var sabers = level.Container.Resolve<SaberManager>();
        var notes = level.Container.Resolve<BeatmapObjectManager>();
        var score = level.Container.Resolve<ScoreController>();
        var combo = level.Container.Resolve<ComboController>();
        var energy = level.Container.Resolve<GameEnergyCounter>();
        var audio = level.Container.Resolve<IAudioTimeSource>();
        sabers.leftSaber.transform.localPosition = new Vector3(-0.3f, 1f, 0f);
        sabers.rightSaber.transform.localPosition = new Vector3(0.3f, 1f, 0f);
        EngineLoop.RunFrames(5);
        Console.WriteLine($"Level: {Children(level)}");
        foreach (var saber in new[] { sabers.leftSaber, sabers.rightSaber })
        {
            var modSaber = saber.GetComponentInChildren<ZenroRexController>();
            var modules = string.Join(", ", modSaber.GetComponentsInChildren<IModuleManager>().Select(manager => manager.GetType().Name));
            var stockBlade = saber.GetComponentInChildren<SaberModelController>().GetComponentInChildren<Renderer>();
            Console.WriteLine($"{saber.name}: {modSaber.GetComponentsInChildren<ModuleGroupController>().Length} preset group(s) on the mod's saber " +
                              $"({(modules.Length > 0 ? modules : "no modules")}), stock blade {(stockBlade.enabled ? "shown" : "hidden")}");
        }

        var cuts = 0;
        void Cut(NoteController note, Saber saber)
        {
            for (var i = 0; i <= 10; i++)
            {
                saber.transform.localRotation = Quaternion.Euler(-60f + 12f * i, 0f, 0f);
                EngineLoop.RunFrame();
            }
            var cutInfo = new NoteCutInfo(saber.saberType, true);
            notes.CutNote(note, cutInfo);
            var scoring = new GoodCutScoringElement(new CutScoreBuffer(cutInfo, 70, 12, 30));
            score.StartScoring(scoring);
            combo.ChangeCombo(++cuts);
            energy.ChangeEnergy(0.5f + 0.01f * cuts);
            if (cuts == 2) score.ChangeMultiplier(2, 0f);
            EngineLoop.RunFrames(10);
            score.FinishScoring(scoring);
            score.ChangeScore(112 * cuts, 112 * cuts, 115 * cuts);
        }

        var first = notes.SpawnNote(new NoteData(audio.songTime + 0.2f, ColorType.ColorA));
        var second = notes.SpawnNote(new NoteData(audio.songTime + 0.5f, ColorType.ColorB));
        var third = notes.SpawnNote(new NoteData(audio.songTime + 0.8f, ColorType.ColorA));
        Cut(first, sabers.leftSaber);
        Cut(second, sabers.rightSaber);
        PrintDrivers("After two cuts");

        var setColor = PluginManager.GetPluginFromId("SiraUtil").Assembly.GetType("SiraUtil.Extras.SaberExtensions")
                                    .GetMethod("SetColor", BindingFlags.Static | BindingFlags.NonPublic);
        setColor.Invoke(null, new object[] { sabers.leftSaber.GetComponentInChildren<SaberModelController>(), Color.green });
        Console.WriteLine($"Left notes colour after SetColor: {PluginState.LeftNotesColor.Value}");

        EngineLoop.RunFrames(20);
        notes.MissNote(third);
        combo.ChangeCombo(0);
        score.ChangeMultiplier(1, 0f);
        energy.ChangeEnergy(0.37f);
        score.ChangeScore(224, 224, 345);
        EngineLoop.RunFrames(10);
        PrintDrivers("After a miss");

        EngineLoop.LoadScene("MainMenu");
        SceneContext.Run<MainSettingsMenuViewControllersInstaller>("MenuSceneContext", app);
        EngineLoop.RunFrames(5);
        PrintDrivers("Back in the menu");
        var tab = GameplaySetup.instance.OpenTab("BelbeVo");
        EngineLoop.RunFrames(5);
        Console.WriteLine($"The tab shows {tab.GetComponentsInChildren<ModuleGroupPanel>().Length} preset group(s) again, " +
                          $"beside {Object.FindObjectsOfType<ZenroRexController>().Count(saber => !saber.EditorSaber)} menu saber(s)");
        GameplaySetup.instance.Close();
    }

    private static string Children(Component context) =>
        string.Join(", ", Enumerable.Range(0, context.transform.childCount).Select(i => context.transform.GetChild(i).name));

    private static void PrintDrivers(string when)
    {
        var left = DriversController.GetCutCounter(SaberType.SaberA);
        var right = DriversController.GetCutCounter(SaberType.SaberB);
        Console.WriteLine($"{when}: score {DriversController.ScorePercentage:F1}%, combo {DriversController.Combo}, misses {DriversController.Misses}, " +
                          $"energy {DriversController.Energy:F2}, multiplier {DriversController.Multiplier}, cut scores {left.CutScore}/{right.CutScore}, " +
                          $"left cuts per second {left.CutsPerSecond:F1}, next left note " +
                          (left.ClosestNoteTime < float.MaxValue ? $"in {left.ClosestNoteTime - DriversController.SongTime:F2} s" : "none"));
    }
}
