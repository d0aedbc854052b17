/*
 * Drives the preset editor through its UI in a menu scene started by MenuTest. Tests click objects
 * found by name, advance frames with EngineLoop, and read the shared EditorState,
 * MainPluginConfig, the preview saber and the preset files under ModFolder. xUnit builds a new
 * instance for every test, so the constructor starts a fresh menu with the Mine preset and opens
 * the mod's tab each time. The private helpers at the end wrap repeated steps: opening the editor
 * or a dialog, typing on a keyboard or number pad, and reading private fields through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BeatSaberMarkupLanguage.GameplaySetup;
using BeatSaberMarkupLanguage.FloatingScreen;
using BelbeVo._4_Modules;
using BelbeVo._4_Modules.SolvarenBlurSaber;
using BelbeVo._4_Modules.SolvarenSimpleTrail;
using BelbeVo.UI;
using BelbeVo.UI.Dialogs;
using HMUI;
using IPA.Loader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace BelbeVo.Tests
{
    /// <summary>
    /// The preset editor, opened from the mod's tab in the menu the way the start opens it. The left
    /// hand's group uses the preset "Mine" (a blur saber named Blade); the right hand's uses none.
    /// </summary>
    public class EditorTests : MenuTest
    {
        /// <summary>
        /// Tests write this preset, or edited copies of it, into the Presets folder as Mine.json or
        /// Other.json.
        /// </summary>
        private const string Mine = @"{""Version"": 1, ""LocalTransform"": {}, ""Modules"": [{""ModuleId"": ""ixlanix.blur-saber"", ""Version"": 1, ""Config"": {""Name"": ""Blade""}}]}";

        /// <summary>
        /// Root of the mod's tab, searched for the per-group EditButton objects; index 0 belongs to
        /// the left hand's group and index 1 to the right hand's.
        /// </summary>
        private readonly GameObject _tab;

        public EditorTests()
        {
            // Runs before every test; the right hand's entry {} is a group with no PresetId.
            StartMenu(@"{""Global"": {}, ""Editor"": {}, ""LeftSaber"": [{""PresetId"": ""Mine""}], ""RightSaber"": [{}]}", presets: ("Mine", Mine));
            _tab = OpenTab();
        }

        [Fact]
        public void EditButtonOpensTheEditorOnTheGroupsPreset()
        {
            // With the LeftHand preview, the left controller's glowing handle is expected to be
            // hidden while the editor is open and shown again after it closes.
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.LeftHand, this);
            var handle = Menu.Container.Resolve<MenuPlayerController>().leftController.transform.Find("MenuHandle/Glowing").GetComponent<MeshRenderer>();
            var editButtons = FindAll(_tab, "EditButton");
            Click(editButtons[0]);
            EngineLoop.RunFrames(5);
            var editor = EditorScreen;
            var preview = PreviewScreen;

            Assert.Equal("Mine", EditorState.PresetName.Value);
            Assert.Equal("Blade", Assert.Single(EditorState.GroupConfig.ModuleConfigs.Items).DisplayName);
            Assert.True(editor.gameObject.activeInHierarchy);
            Assert.True(preview.gameObject.activeInHierarchy);
            // Every edit button is expected to be disabled while the editor is open, and enabled
            // again after exit.
            Assert.All(editButtons, button => Assert.False(button.GetComponent<Button>().interactable));
            Assert.False(handle.enabled);

            Click(FindAll(editor.gameObject, "ExitOnClick")[0]);
            EngineLoop.RunFrame();
            Assert.False(editor.gameObject.activeInHierarchy);
            Assert.False(preview.gameObject.activeInHierarchy);
            Assert.True(editButtons[1].GetComponent<Button>().interactable);
            Assert.True(handle.enabled);

            Click(editButtons[1]);
            EngineLoop.RunFrame();
            // A group without a preset opens on a new, empty preset called NewPreset.
            Assert.Equal("NewPreset", EditorState.PresetName.Value);
            Assert.Empty(EditorState.GroupConfig.ModuleConfigs.Items);
        }

        [Fact]
        public void EditingAndSavingAPresetKeepsItsGroupTransform()
        {
            var file = Path.Combine(ModFolder, "Presets", "Mine.json");
            // The file is rewritten before the editor opens, and the preview group shows y = 0.25,
            // so the transform comes from the file read at open.
            File.WriteAllText(file, Mine.Replace(@"""LocalTransform"": {}", @"""LocalTransform"": {""Position"": {""y"": 0.25}}"));
            var editor = OpenEditor();
            Assert.Equal(0.25f, PreviewSaber.GetComponentInChildren<ModuleGroupController>().transform.localPosition.y);
            // Saving must write that transform back unchanged.
            Click(FindAll(OpenSaveDialog(editor).gameObject, "SaveOnClick")[0]);
            Assert.Equal(0.25f, Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file))["LocalTransform"]["Position"].Value<float>("y"));

            Click(FindAll(editor.gameObject, "ExitOnClick")[0]);
            EngineLoop.RunFrame();
            Click(FindAll(_tab, "EditButton")[1]);
            // The right hand's new preset must start at the identity transform, not with the
            // transform of the preset edited before it.
            Assert.Equal(LocalTransformConfig.Identity, EditorState.GroupConfig.LocalTransform.Value);
        }

        [Fact]
        public void ModuleListAddsTogglesRemovesSelectsAndRenamesModules()
        {
            var editor = OpenEditor();
            var blade = EditorState.GroupConfig.ModuleConfigs.Items[0];
            Click(FindAll(editor.gameObject, "AddModuleOnClick")[0]);
            EngineLoop.RunFrame();
            var dialog = Object.FindObjectsOfType<AddModuleDialog>().Single();
            var options = dialog.GetComponentsInChildren<SimpleTextTableCell>();
            // The add dialog lists six module types in this order; index 2 below is Simple Trail.
            Assert.Equal(new[] { "Blur Saber", "Vanilla Saber", "Simple Trail", "Points VFX", "Ribbons VFX", "Sparks VFX" }, options.Select(cell => cell.text));

            Click(options[2].gameObject);
            EngineLoop.RunFrames(2);
            // The new module is appended after Blade and becomes the selected one.
            var trail = Assert.IsType<SimpleTrailConfig>(EditorState.GroupConfig.ModuleConfigs.Items[1]);
            Assert.Same(trail, EditorState.SelectedConfig.Value);
            Assert.Equal(("Simple Trail", true), (trail.DisplayName, trail.Enabled.Value));
            // Unity's overloaded == treats a destroyed object as null, so this checks that the
            // dialog was closed.
            Assert.True(dialog == null);
            // A trail config shows a Texture tab, while the blur saber below does not.
            Assert.Equal(new[] { "Module", "Mesh", "Material", "Drivers", "Texture" }, Tabs(editor));
            Assert.Equal(new[] { "Blade", "Simple Trail" }, Rows(editor).Select(row => row.text));
            var trailManager = PreviewSaber.GetComponentInChildren<SimpleTrailManager>();
            Assert.True(trailManager.gameObject.activeSelf);

            var trailRow = Rows(editor)[1].GetComponentInChildren<ModuleCellOverlay>();
            // The click goes to the icon inside the row's enable toggle; turning it off clears
            // Enabled and deactivates the trail manager's object in the preview.
            Click(IconOf(Field<IconButton>(Field<IconToggle>(trailRow, "_enabledToggle"), "_button")));
            Assert.False(trail.Enabled.Value);
            Assert.False(trailManager.gameObject.activeSelf);
            Click(IconOf(Field<IconButton>(Field<IconToggle>(trailRow, "_enabledToggle"), "_button")));
            Assert.True(trailManager.gameObject.activeSelf);

            Click(Rows(editor)[0].gameObject);
            EngineLoop.RunFrames(2);
            Assert.Same(blade, EditorState.SelectedConfig.Value);
            // Selecting Blade rebuilds the tabs without Texture.
            Assert.Equal(new[] { "Module", "Mesh", "Material", "Drivers" }, Tabs(editor));

            Rename(editor, "Edge");
            EngineLoop.RunFrame();
            Assert.Equal("Edge", blade.DisplayName);
            Assert.Equal(new[] { "Edge", "Simple Trail" }, Rows(editor).Select(row => row.text));

            // Uses the trail row captured above; removing the trail leaves Blade as the only
            // module and keeps it selected.
            Click(IconOf(Field<IconButton>(trailRow, "_removeButton")));
            EngineLoop.RunFrames(2);
            Assert.Same(blade, Assert.Single(EditorState.GroupConfig.ModuleConfigs.Items));
            Assert.Same(blade, EditorState.SelectedConfig.Value);
            Assert.Equal(new[] { "Edge" }, Rows(editor).Select(row => row.text));
            // The true argument also searches inactive objects, so null means the manager is gone,
            // not just hidden.
            Assert.Null(PreviewSaber.GetComponentInChildren<SimpleTrailManager>(true));
        }

        [Fact]
        public void CopiedModuleIsPastedAsAnIndependentCopy()
        {
            var editor = OpenEditor();
            var blade = EditorState.GroupConfig.ModuleConfigs.Items[0];
            var paste = IconOf(Field<IconButton>(editor, "_pasteButton"));
            // Before anything is copied, the paste icon takes no raycasts and its hint carries no
            // name.
            Assert.False(paste.GetComponent<Graphic>().raycastTarget);
            Assert.Equal("Paste Module", paste.GetComponent<HoverHint>().text);

            Click(IconOf(Field<IconButton>(editor, "_copyButton")));
            Assert.True(paste.GetComponent<Graphic>().raycastTarget);
            // After a copy, paste becomes clickable and its hint names the copied module.
            Assert.Equal("Paste Module (Blade)", paste.GetComponent<HoverHint>().text);

            Click(paste);
            Click(paste);
            EngineLoop.RunFrames(2);
            var modules = EditorState.GroupConfig.ModuleConfigs.Items;
            Assert.Equal(3, modules.Count);
            Assert.All(modules.Skip(1), copy => Assert.Equal("Blade", Assert.IsType<BlurSaberConfig>(copy).DisplayName));
            // Two pastes add two more modules, all distinct objects, and the last one pasted is
            // selected.
            Assert.Equal(3, modules.Distinct().Count());
            Assert.Same(modules[2], EditorState.SelectedConfig.Value);
            Assert.Equal(new[] { "Blade", "Blade", "Blade" }, Rows(editor).Select(row => row.text));

            modules[1].DisplayName = "Copy";
            // Renaming one copy leaves the others as they were, so the copies share no state.
            Assert.Equal(new[] { "Blade", "Copy", "Blade" }, modules.Select(module => module.DisplayName));
            // The preview holds one BlurSaberManager per module, including both copies.
            Assert.Equal(3, PreviewSaber.GetComponentsInChildren<BlurSaberManager>().Length);
        }

        [Fact]
        public void SaveWritesThePresetUnderTheTypedNameAndReloadsItsGroups()
        {
            var editor = OpenEditor();
            // Other.json is written after the editor opened, yet the dialog lists it, so the list
            // is read when the dialog opens.
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Other.json"), Mine);
            EditorState.GroupConfig.ModuleConfigs.Items[0].DisplayName = "Edge";
            var dialog = OpenSaveDialog(editor);
            var options = dialog.GetComponentsInChildren<SimpleTextTableCell>();
            Assert.Equal(new[] { "Mine", "Other" }, options.Select(cell => cell.text));
            // The row matching the current preset name starts selected.
            Assert.Equal(new[] { true, false }, options.Select(cell => cell.selected));

            Click(options[1].gameObject);
            EngineLoop.RunFrame();
            // Clicking a row sets the preset name; typing a name below selects the matching row
            // again.
            Assert.Equal("Other", EditorState.PresetName.Value);
            Assert.Equal(new[] { false, true }, options.Select(cell => cell.selected));
            Type(dialog.GetComponentInChildren<StringField>(), "Mine");
            EngineLoop.RunFrame();
            Assert.Equal(new[] { true, false }, options.Select(cell => cell.selected));

            // References taken before saving, to compare with what the hand groups hold
            // afterwards.
            var left = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            var right = MainPluginConfig.RightHandConfig.PresetGroups.Items[0];
            var leftBefore = left.ModuleConfigs.Items[0];
            Click(FindAll(dialog.gameObject, "SaveOnClick")[0]);
            EngineLoop.RunFrame();
            Assert.True(dialog == null);
            Assert.Contains("Edge", File.ReadAllText(Path.Combine(ModFolder, "Presets", "Mine.json")));
            Assert.DoesNotContain("Edge", File.ReadAllText(Path.Combine(ModFolder, "Presets", "Other.json")));
            // Saving reloads the left group with new module objects, separate from the editor's
            // own, that carry the edited name; the right group, which has no preset, stays empty.
            Assert.NotSame(leftBefore, left.ModuleConfigs.Items[0]);
            Assert.NotSame(EditorState.GroupConfig.ModuleConfigs.Items[0], left.ModuleConfigs.Items[0]);
            Assert.Equal("Edge", left.ModuleConfigs.Items[0].DisplayName);
            Assert.Empty(right.ModuleConfigs.Items);

            // An empty name is written as it is, to a file named ".json", listed with an empty name.
            dialog = OpenSaveDialog(editor);
            Type(dialog.GetComponentInChildren<StringField>(), "");
            Click(FindAll(dialog.gameObject, "SaveOnClick")[0]);
            Assert.True(File.Exists(Path.Combine(ModFolder, "Presets", ".json")));
            dialog = OpenSaveDialog(editor);
            // The empty-named preset is listed ahead of Mine and Other.
            Assert.Equal(new[] { "", "Mine", "Other" }, dialog.GetComponentsInChildren<SimpleTextTableCell>().Select(cell => cell.text));
        }

        [Fact]
        public void BottomBarRescalesAndRecurvesTheEditorAndTogglesGizmos()
        {
            var editor = OpenEditor();
            var bar = editor.GetComponentInChildren<BottomMiddlePanel>().gameObject;
            var screen = editor.GetComponentInParent<FloatingScreen>();
            Click(FindAll(bar, "ScaleButton")[0]);
            // Enter presses keys by name, so "One", "Dot", "Two" enter 1.2.
            Enter(Object.FindObjectsOfType<NumberPicker>().Single(), "One", "Dot", "Two");
            Click(FindAll(bar, "CurvatureButton")[0]);
            Enter(Object.FindObjectsOfType<NumberPicker>().Single(), "Zero", "Dot", "Two", "Five");

            // The screen scale is expected to be 0.014 times the entered factor of 1.2, and a
            // curvature of 0.25 is expected to give a radius of 160.
            Assert.Equal(0.014f * 1.2f, screen.transform.localScale.x, 5);
            Assert.Equal(160f, screen.GetComponent<CurvedCanvasSettings>().radius, 3);
            Assert.Equal(new[] { "1.2", "0.25" }, new[] { "ScaleButton", "CurvatureButton" }.Select(button => FindAll(bar, button)[0].GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
            // Closing the gameplay setup tab is expected to have written both editor values to
            // MainConfig.json.
            GameplaySetup.instance.Close();
            var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(ModFolder, "MainConfig.json")))["Editor"];
            Assert.Equal((1.2f, 0.25f), (saved.Value<float>("EditorUIScale"), saved.Value<float>("EditorUICurvature")));

            var gizmos = PreviewSaber.GetComponentInChildren<BlurSaberGizmosManager>().GetComponent<MeshRenderer>();
            Assert.True(gizmos.enabled);
            var toggle = IconOf(Field<IconButton>(Field<IconToggle>(bar.GetComponent<BottomMiddlePanel>(), "_gizmosToggle"), "_button"));
            Click(toggle);
            // The gizmos toggle switches the preview's gizmo renderer and the saved GizmosEnabled
            // flag together.
            Assert.False(gizmos.enabled);
            Assert.False(MainPluginConfig.Editor.GizmosEnabled.Value);
            Click(toggle);
            Assert.True(gizmos.enabled);
        }

        [Fact]
        public void PreviewTypesMoveThePreviewSaberAndAreSaved()
        {
            OpenEditor();
            var preview = PreviewScreen;
            var saber = PreviewSaber;
            var swing = Object.FindObjectsOfType<SaberPreviewController>().Single();
            var player = Menu.Container.Resolve<MenuPlayerController>();
            var rightHandle = player.rightController.transform.Find("MenuHandle/Glowing").GetComponent<MeshRenderer>();
            // Static is the starting mode: the saber hangs from the swing controller's saberRoot.
            Assert.Same(swing.saberRoot, saber.transform.parent);

            Click(IconOf(Field<IconButton>(preview, "_rightHandToggle")));
            EngineLoop.RunFrame();
            // In right-hand mode the saber moves under the right controller's handle and becomes
            // SaberB. That handle's glow is hidden and the swing object is deactivated.
            Assert.Same(player.rightController.transform.Find("MenuHandle"), saber.transform.parent);
            Assert.Equal(SaberType.SaberB, saber.Type.Value);
            Assert.False(rightHandle.enabled);
            Assert.False(swing.gameObject.activeSelf);

            Click(IconOf(Field<IconButton>(preview, "_leftHandToggle")));
            EngineLoop.RunFrame();
            Assert.Same(player.leftController.transform.Find("MenuHandle"), saber.transform.parent);
            Assert.Equal(SaberType.SaberA, saber.Type.Value);
            // Moving to the left hand turns it back into SaberA and shows the right handle's glow
            // again.
            Assert.True(rightHandle.enabled);

            Click(IconOf(Field<IconButton>(preview, "_aboveEditorWindowToggle")));
            EngineLoop.RunFrame();
            Assert.Equal("AboveEditorWindowPreviewRoot", saber.transform.parent.name);
            // Window modes put the saber under a named root that is a child of the chosen floating
            // screen.
            Assert.Same(EditorScreen.GetComponentInParent<FloatingScreen>().transform, saber.transform.parent.parent);

            Click(IconOf(Field<IconButton>(preview, "_abovePreviewWindowToggle")));
            EngineLoop.RunFrame();
            Assert.Equal("AbovePreviewWindowPreviewRoot", saber.transform.parent.name);
            Assert.Same(preview.GetComponentInParent<FloatingScreen>().transform, saber.transform.parent.parent);
            Assert.Equal(SaberType.SaberA, saber.Type.Value);

            Click(IconOf(Field<IconButton>(preview, "_staticToggle")));
            EngineLoop.RunFrame();
            // Back to static: the saber returns to saberRoot and the swing is active again.
            Assert.Same(swing.saberRoot, saber.transform.parent);
            Assert.True(swing.gameObject.activeSelf);
            Assert.True(saber.gameObject.activeSelf);

            Click(IconOf(Field<IconButton>(preview, "_abovePreviewWindowToggle")));
            // An unbound IconButton, created under the preview and selected, must not change the
            // preview type stored below.
            SolvarenUIComponentV2.Instantiate<IconButton>(preview.transform, true).SetSelected(true);
            GameplaySetup.instance.Close();
            var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(ModFolder, "MainConfig.json")))["Editor"];
            Assert.Equal(SaberPreviewType.AbovePreviewWindow, saved["PreviewType"].ToObject<SaberPreviewType>());
        }

        [Fact]
        public void PreviewScreenSetsTheSwingTheBubbleAndTheColours()
        {
            OpenEditor();
            var preview = PreviewScreen;
            var swing = Object.FindObjectsOfType<SaberPreviewController>().Single();
            var cuts = 0;
            PreviewSaber.NoteWasCutEvent += () => cuts++;
            var speed = preview.GetComponentInChildren<SliderField>();
            // The label shows swings per second followed by the matching BPM: 1 gives 60, and 1.5
            // gives 90.
            Assert.Equal("1<size=50%> (60 BPM)</size>", FindAll(speed.gameObject, "TextComponent")[0].GetComponent<TMPro.TextMeshProUGUI>().text);

            Click(FindAll(speed.gameObject, "EditButton")[0]);
            Enter(Object.FindObjectsOfType<NumberPicker>().Single(), "One", "Dot", "Five");
            Assert.Equal("1.5<size=50%> (90 BPM)</size>", FindAll(speed.gameObject, "TextComponent")[0].GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal(1.5f, swing.swingsPerSecond);
            cuts = 0;
            EngineLoop.RunFrames(180);
            // At 1.5 swings per second, 180 frames are expected to give exactly three cuts.
            Assert.Equal(3, cuts);

            Click(IconOf(Field<IconButton>(preview, "_leftHandToggle")));
            EngineLoop.RunFrame();
            cuts = 0;
            EditorState.DoFakeCut();
            // In left-hand mode a fake cut raises no cut event.
            Assert.Equal(0, cuts);

            Click(FindAll(preview.GetComponentInChildren<ColorField>().gameObject, "ImageObject")[0]);
            var picker = Object.FindObjectsOfType<ColorPicker>().Single();
            Click(FindAll(Field<SliderField>(picker, "_valueSlider").gameObject, "EditButton")[0]);
            Enter(Object.FindObjectsOfType<NumberPicker>().Single(), "One");
            // Setting the value slider to 1 changes the bubble's colour before Apply is pressed.
            Assert.Equal(new Color(1f, 1f, 1f, 0.96f), Field<MeshRenderer>(swing, "bubble").material.GetColor(Shader.PropertyToID("_Color")));
            Click(FindAll(picker.gameObject, "ApplyButton")[0]);
            // Only Apply stores the colour in the editor config.
            Assert.Equal(new Color(1f, 1f, 1f, 0.96f), MainPluginConfig.Editor.PreviewBackgroundColor.Value);

            Click(IconOf(Field<IconButton>(preview, "_colorButton")));
            Assert.Single(Object.FindObjectsOfType<ColorTransformPicker>());
        }

        [Fact]
        public void DriversPreviewDrivesThePreviewSaberUntilItCloses()
        {
            var editor = OpenEditor();
            var preview = PreviewScreen;
            // The preview screen's move handle, expected to be hidden while the drivers preview is
            // open.
            var handle = preview.GetComponentInParent<FloatingScreen>().GetComponentInChildren<FloatingScreenHandle>(true).gameObject;
            // The blur saber's material instance, read by reflection; its _DriverValues vector
            // shows what the drivers preview pushes.
            var blade = Field<Material>(PreviewSaber.GetComponentInChildren<Sabers.BlurSaber>(), "_materialInstance");
            var drivers = OpenDriversPreview(preview);
            Assert.True(EditorState.DriversPreviewActive.Value);
            Assert.False(handle.activeSelf);

            Click(FindAll(Field<SliderField>(drivers, "_driverASlider").gameObject, "EditButton")[0]);
            // Opening a slider's number pad over the dialog does not end the drivers preview.
            Assert.True(EditorState.DriversPreviewActive.Value);
            Enter(Object.FindObjectsOfType<NumberPicker>().Single(), "Dot", "Five");
            Assert.True(EditorState.DriversPreviewActive.Value);
            // Driver A goes into the x component; the others stay 0.
            Assert.Equal(new Vector4(0.5f, 0f, 0f, 0f), blade.GetVector(Shader.PropertyToID("_DriverValues")));

            Click(FindAll(drivers.gameObject, "CloseOnClick")[0]);
            EngineLoop.RunFrame();
            Assert.False(EditorState.DriversPreviewActive.Value);
            Assert.True(handle.activeSelf);
            EditorState.DriverAContext.SetValue(0.8f);
            EngineLoop.RunFrame();
            // Once the dialog is closed, later changes to DriverAContext no longer reach the
            // material.
            Assert.Equal(0.5f, blade.GetVector(Shader.PropertyToID("_DriverValues")).x);

            // Closed with the editor, the dialog shows again when the editor opens again.
            drivers = OpenDriversPreview(preview);
            Click(FindAll(editor.gameObject, "ExitOnClick")[0]);
            // Exiting the editor ends the preview, and reopening the editor shows the same dialog
            // and turns the preview on again.
            Assert.False(EditorState.DriversPreviewActive.Value);
            OpenEditor();
            Assert.True(drivers.gameObject.activeInHierarchy);
            Assert.True(EditorState.DriversPreviewActive.Value);

            // The editor closed while a slider's number pad is open over the dialog.
            Click(FindAll(Field<SliderField>(drivers, "_driverBSlider").gameObject, "EditButton")[0]);
            Click(FindAll(editor.gameObject, "ExitOnClick")[0]);
            Assert.False(EditorState.DriversPreviewActive.Value);
            OpenEditor();

            // A dialog opened on the editor screen closes the one on the preview screen.
            OpenSaveDialog(editor);
            // Opening a dialog on the editor screen destroys the drivers dialog and ends the
            // preview.
            Assert.True(drivers == null);
            Assert.False(EditorState.DriversPreviewActive.Value);

            OpenDriversPreview(preview);
            // Loading the GameCore scene also ends the preview.
            EngineLoop.LoadScene("GameCore");
            EngineLoop.RunFrame();
            Assert.False(EditorState.DriversPreviewActive.Value);
        }

        [Fact]
        public void WithoutModulesNothingIsSelected()
        {
            var editor = OpenEditor();
            var copy = IconOf(Field<IconButton>(editor, "_copyButton"));
            // With a module present, the copy button takes raycasts; after the last module is
            // removed it no longer does.
            Assert.True(copy.GetComponent<Graphic>().raycastTarget);
            Click(IconOf(Field<IconButton>(Rows(editor)[0].GetComponentInChildren<ModuleCellOverlay>(), "_removeButton")));
            EngineLoop.RunFrames(2);
            Assert.Null(EditorState.SelectedConfig.Value);
            Assert.Empty(Rows(editor));
            Assert.Empty(Tabs(editor));
            // With nothing selected, the settings panel holds no settings list.
            Assert.Null(editor.settingsPanel.GetComponentInChildren<AbstractSettingsList>());
            Assert.False(copy.GetComponent<Graphic>().raycastTarget);

            // Broken.json is not valid JSON. Opening Other and then Broken without running a frame
            // in between ends on an empty NewPreset, not on Other.
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Broken.json"), "{");
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Other.json"), Mine);
            PresetEditor.OpenEditor("Other");
            PresetEditor.OpenEditor("Broken");
            EngineLoop.RunFrames(2);
            Assert.Equal("NewPreset", EditorState.PresetName.Value);
            Assert.Empty(EditorState.GroupConfig.ModuleConfigs.Items);
            Assert.Null(EditorState.SelectedConfig.Value);
            Assert.Empty(Rows(editor));
        }

        [Fact]
        public void ModulesThatFailToLoadAreListedAndSavedBackUnchanged()
        {
            // A module id that loads as no known module type.
            const string unknown = @"{""ModuleId"": ""someone.glow"", ""Version"": 3, ""Config"": {""Glow"": 2}}";
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Mine.json"), Mine.Replace("}]}", "}, " + unknown + "]}"));
            var editor = OpenEditor();
            // The unknown module is still listed, under the name "!Error!".
            Assert.Equal(new[] { "Blade", "!Error!" }, Rows(editor).Select(row => row.text));

            Click(Rows(editor)[1].gameObject);
            EngineLoop.RunFrames(2);
            // Selecting it shows a config whose ModuleId is ixlanix.error.
            Assert.Equal("ixlanix.error", EditorState.SelectedConfig.Value.ModuleId);
            Click(FindAll(OpenSaveDialog(editor).gameObject, "SaveOnClick")[0]);
            var saved = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(ModFolder, "Presets", "Mine.json")));
            // Saving writes the unknown module's JSON back deep-equal to what was read.
            Assert.True(Newtonsoft.Json.Linq.JToken.DeepEquals(Newtonsoft.Json.Linq.JObject.Parse(unknown), saved["Modules"][1]));
        }

        [Fact]
        public void EditorScreenTakesOnlyAnAppliedScale()
        {
            var editor = OpenEditor();
            var bar = editor.GetComponentInChildren<BottomMiddlePanel>().gameObject;
            var screen = editor.GetComponentInParent<FloatingScreen>().transform;
            var label = FindAll(bar, "ScaleButton")[0].GetComponentInChildren<TMPro.TextMeshProUGUI>();
            Click(FindAll(bar, "ScaleButton")[0]);
            var picker = Object.FindObjectsOfType<NumberPicker>().Single();
            Click(FindAll(picker.gameObject, "ClearOnClick")[0]);
            Click(FindAll(picker.gameObject, "DotOnClick")[0]);
            Click(FindAll(picker.gameObject, "SevenOnClick")[0]);
            EngineLoop.RunFrame();
            Assert.Equal("0.7", label.text);
            // The typed 0.7 shows in the label, but the screen keeps the 0.014 scale, which
            // matches a factor of 1, until the value is applied.
            Assert.Equal(0.014f, screen.localScale.x, 5);

            Click(FindAll(picker.gameObject, "CancelOnClick")[0]);
            EngineLoop.RunFrame();
            Assert.Equal("1", label.text);
            Assert.Equal(0.014f, screen.localScale.x, 5);
            // Cancel restores the label to 1 and leaves the saved scale at 1.
            Assert.Equal(1f, MainPluginConfig.Editor.EditorUIScale.Value);
        }

        /// <summary>
        /// Opens the editor from the left hand's group, on the preset "Mine".
        /// </summary>
        private EditorScreenViewController OpenEditor()
        {
            Click(FindAll(_tab, "EditButton")[0]);
            // Two frames run before the lookup; EditorScreen throws unless exactly one editor
            // screen exists.
            EngineLoop.RunFrames(2);
            return EditorScreen;
        }

        /// <summary>
        /// The single ZenroRexController flagged EditorSaber; Single throws if there is none or
        /// more than one.
        /// </summary>
        private static ZenroRexController PreviewSaber => Object.FindObjectsOfType<ZenroRexController>().Single(saber => saber.EditorSaber);

        /// <summary>
        /// Only table cells that carry a ModuleCellOverlay count as module rows.
        /// </summary>
        private static SimpleTextTableCell[] Rows(EditorScreenViewController editor) =>
            editor.GetComponentsInChildren<ModulesPanel>().Single().GetComponentsInChildren<SimpleTextTableCell>()
                .Where(cell => cell.GetComponentInChildren<ModuleCellOverlay>() != null).ToArray();

        /// <summary>
        /// Tab names, taken in the order of the segmented control's children.
        /// </summary>
        private static string[] Tabs(EditorScreenViewController editor) =>
            Enumerable.Range(0, editor.tabsPanel.GetComponentInChildren<TextSegmentedControl>().transform.childCount)
                .Select(i => editor.tabsPanel.GetComponentInChildren<TextSegmentedControl>().transform.GetChild(i).name).ToArray();

        /// <summary>
        /// Types a name into the selected module's name field, on its Module tab.
        /// </summary>
        private static void Rename(EditorScreenViewController editor, string name)
        {
            Click(FindAll(editor.tabsPanel.gameObject, "Module")[0]);
            // A frame runs after switching to the Module tab, and then the name field is expected
            // to be the panel's only StringField.
            EngineLoop.RunFrame();
            Type(editor.settingsPanel.GetComponentsInChildren<StringField>().Single(), name);
        }

        private static DriversPreviewDialog OpenDriversPreview(PreviewScreenViewController preview)
        {
            Click(IconOf(Field<IconButton>(preview, "_driversButton")));
            EngineLoop.RunFrame();
            // Single throws unless the click produced exactly one drivers dialog.
            return Object.FindObjectsOfType<DriversPreviewDialog>().Single();
        }

        private static SavePresetDialog OpenSaveDialog(EditorScreenViewController editor)
        {
            // Searches only BottomLeftPanel, so the Save button in the editor's bar is clicked and
            // not one inside a dialog.
            Click(FindAll(editor.GetComponentInChildren<BottomLeftPanel>().gameObject, "SaveOnClick")[0]);
            EngineLoop.RunFrame();
            return Object.FindObjectsOfType<SavePresetDialog>().Single();
        }

        /// <summary>
        /// Types a text on the field's keyboard and enters it.
        /// </summary>
        private static void Type(StringField field, string text)
        {
            Click(FindAll(field.gameObject, "ValueButton")[0]);
            // Sets the keyboard's text directly instead of pressing keys, then submits it with
            // Enter.
            FindAll(field.gameObject, "KeyboardText")[0].GetComponent<TMPro.TextMeshProUGUI>().text = text;
            Click(FindAll(field.gameObject, "Enter")[0]);
        }

        /// <summary>
        /// Clears the number pad, presses the named keys and applies.
        /// </summary>
        private static void Enter(NumberPicker picker, params string[] keys)
        {
            // Clearing first keeps the current value from being extended by the keys pressed.
            Click(FindAll(picker.gameObject, "ClearOnClick")[0]);
            foreach (var key in keys) Click(FindAll(picker.gameObject, key + "OnClick")[0]);
            Click(FindAll(picker.gameObject, "ApplyButton")[0]);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Looks up a non-public instance field on the runtime type; GetField returns null for a
        /// missing name, so the GetValue call then throws.
        /// </summary>
        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// The clickable part of an IconButton is its ImageComponent child.
        /// </summary>
        private static GameObject IconOf(IconButton button) => FindAll(button.gameObject, "ImageComponent")[0];

        /// <summary>
        /// Single throws unless exactly one editor screen exists; the same holds for PreviewScreen
        /// below.
        /// </summary>
        private static EditorScreenViewController EditorScreen => Object.FindObjectsOfType<EditorScreenViewController>().Single();

        private static PreviewScreenViewController PreviewScreen => Object.FindObjectsOfType<PreviewScreenViewController>().Single();

    }
}
