/*
 * Each fact starts the menu through StartTab, which also stores the preset "Mine", and then works
 * the tab by clicking objects found by name, dragging sliders and typing on the number pad. It
 * checks the config observables, the files saved and the menu sabers. Parts keeps a component's
 * own controls apart from those of nested components, Modal returns the one open dialog or null,
 * and MenuSaber returns the non-editor saber of a hand. Edits made in a dialog show as Preview
 * state on the observable and become Final on apply, while cancel returns the opening value.
 */
using System;
using System.IO;
using System.Linq;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.GameplaySetup;
using BelbeVo._4_Modules.SolvarenBlurSaber;
using BelbeVo.UI;
using BelbeVo.UI.Dialogs;
using BelbeVo.UI.Tweaks;
using HMUI;
using IPA.Loader;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using VRUIControls;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace BelbeVo.Tests
{
    /// <summary>
    /// The mod's tab in the menu, driven by clicks as the game sends them. Each test starts the
    /// plug-in, the app and the menu, and Dispose takes them down again.
    /// </summary>
    public class TabTests : MenuTest
    {
        /// <summary>
        /// A preset holding one blur-saber entry with an empty config; StartTab stores it as
        /// "Mine", and some tests write it again as Other.json.
        /// </summary>
        private const string BladePreset = @"{""Version"": 1, ""LocalTransform"": {}, ""Modules"": [{""ModuleId"": ""ixlanix.blur-saber"", ""Version"": 1, ""Config"": {}}]}";
        /// <summary>
        /// One empty group per hand, with no preset chosen.
        /// </summary>
        private const string OneGroupPerHand = @"{""LeftSaber"": [{}], ""RightSaber"": [{}]}";


        [Fact]
        public void TabShowsTheSabersPageSwitchesPagesReloadsAndSavesOnClose()
        {
            var tab = StartTab(@"{""LeftSaber"": [{""PresetId"": ""Other""}], ""RightSaber"": []}");
            var settings = tab.GetComponentInChildren<GlobalSettingsPanel>(true).gameObject;
            var sabers = tab.GetComponentInChildren<SabersSettingsPanel>(true).gameObject;

            // The tab opens on the sabers page; Styles shows the selected page's button in cyan at
            // size 4 and the other in white at 3.6.
            Assert.True(sabers.activeInHierarchy);
            Assert.False(settings.activeInHierarchy);
            Assert.Equal((Color.cyan, 4f, Color.white, 3.6f), Styles(tab));

            Click(Find(tab, "SettingsButton"));
            Assert.True(settings.activeInHierarchy);
            Assert.False(sabers.activeInHierarchy);
            Assert.Equal((Color.white, 3.6f, Color.cyan, 4f), Styles(tab));
            Click(Find(tab, "SabersButton"));
            Assert.True(sabers.activeInHierarchy);
            Assert.Equal((Color.cyan, 4f, Color.white, 3.6f), Styles(tab));

            // Other.json does not exist yet, so the button shows None and the left saber has no
            // blur manager; after the file is written, Reload and one frame pick it up.
            Assert.Equal("None", Text(Find(tab, "PresetButton")));
            Assert.Null(MenuSaber(SaberType.SaberA).GetComponentInChildren<BlurSaberManager>(true));
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Other.json"), BladePreset);
            Click(Find(tab, "ReloadOnClick"));
            EngineLoop.RunFrame();
            Assert.Equal("Other", Text(Find(tab, "PresetButton")));
            Assert.NotNull(MenuSaber(SaberType.SaberA).GetComponentInChildren<BlurSaberManager>(true));

            // Closing the gameplay setup writes both Preferences.json and MainConfig.json.
            PluginConfig.Instance.InMenuOV.SetValue(true, this);
            GameplaySetup.instance.Close();
            Assert.Contains(@"""InMenu"": true", File.ReadAllText(Path.Combine(ModFolder, "Preferences.json")));
            Assert.Contains(@"""PresetId"": ""Other""", File.ReadAllText(Path.Combine(ModFolder, "MainConfig.json")));
        }

        [Fact]
        public void ErrorPageShowsWhenThePluginFailsAndStays()
        {
            var tab = StartTab(OneGroupPerHand);
            try
            {
                PluginState.IsHealthy.SetValue(false, this);
                // An unhealthy plug-in hides the Root page, shows the error panel, turns itself
                // off and hides the menu saber.
                Assert.False(Find(tab, "Root").activeSelf);
                Assert.True(tab.GetComponentInChildren<OopsPanel>().gameObject.activeInHierarchy);
                Assert.False(PluginConfig.Instance.EnabledOV.Value);
                Assert.False(MenuSaber(SaberType.SaberA).gameObject.activeSelf);

                PluginState.IsHealthy.SetValue(true, this);
                // Turning health back on leaves the error page in place.
                Assert.False(Find(tab, "Root").activeSelf);
                var opened = Application.OpenedURLs.Count;
                Click(Find(tab, "DiscordOnClick"));
                // The Discord button opens exactly one URL.
                Assert.Single(Application.OpenedURLs.Skip(opened));
            }
            finally
            {
                // IsHealthy is static, so it is reset even when an assert fails.
                PluginState.IsHealthy.SetValue(true, this);
            }
        }

        [Fact]
        public void SettingsPageEditsThePreferencesAndOpensTheCredits()
        {
            var tab = StartTab(OneGroupPerHand);
            Click(Find(tab, "SettingsButton"));
            var page = tab.GetComponentInChildren<GlobalSettingsPanel>();
            var left = MenuSaber(SaberType.SaberA);

            // Toggle 1 turns on in-menu sabers, which moves the left saber into the menu handle;
            // toggle 0 turns the plug-in off, switches its icon to HideIcon and hides the saber.
            Click(Parts<IconToggle>(page)[1]);
            Assert.True(PluginConfig.Instance.InMenuOV.Value);
            Assert.True(left.gameObject.activeInHierarchy);
            Assert.Equal("MenuHandle", left.transform.parent.name);
            Click(Parts<IconToggle>(page)[0]);
            Assert.False(PluginConfig.Instance.EnabledOV.Value);
            Assert.Same(BundleLoader.Textures.HideIcon, Parts<IconToggle>(page)[0].GetComponentInChildren<ClickableImage>().sprite);
            Assert.False(left.gameObject.activeSelf);

            // The first ModuleGroupToggles is for the stock sabers and the second for distortion;
            // after one click on each chosen toggle, vanilla hmd is on, vanilla smoothing is no
            // longer ignored and distortion is off on desktop.
            var stock = page.GetComponentsInChildren<ModuleGroupToggles>()[0];
            var distortion = page.GetComponentsInChildren<ModuleGroupToggles>()[1];
            Click(Parts<IconToggle>(stock)[0]);
            Click(Parts<IconToggle>(stock)[3]);
            Click(Parts<IconToggle>(distortion)[1]);
            Assert.True(PluginConfig.Instance.VanillaVisibilityOV.Value.hmd);
            Assert.False(PluginConfig.Instance.VanillaIgnoreSmoothingOV.Value);
            Assert.False(MainPluginConfig.Global.DistortionVisibility.Value.desktop);
            // The first icon button opens the visibility picker; clicking In menu and then Apply
            // clears vanilla inMenu and closes the picker.
            Click(Parts<IconButton>(stock)[0]);
            var picker = Modal<VisibilitySettingsPicker>();
            Click(Find(picker.gameObject, "InMenuButton"));
            Click(Find(picker.gameObject, "ApplyButton"));
            Assert.False(PluginConfig.Instance.VanillaVisibilityOV.Value.inMenu);
            Assert.Null(Modal<VisibilitySettingsPicker>());

            var opened = Application.OpenedURLs.Count;
            Click(Find(page.gameObject, "CreditsOnClick"));
            var credits = Modal<CreditsDialog>().GetComponentsInChildren<Button>();
            foreach (var link in credits.Take(6)) Click(link);
            // The first six credit buttons open six different URLs, and the seventh closes the
            // dialog.
            Assert.Equal(6, Application.OpenedURLs.Skip(opened).Distinct().Count());
            Click(credits[6]);
            Assert.Null(Modal<CreditsDialog>());
        }

        [Fact]
        public void MotionSmoothingModalPreviewsAppliesAndCancels()
        {
            var tab = StartTab(@"{""Global"": {""Smoothing"": {""positional"": 0.5}}, ""LeftSaber"": [], ""RightSaber"": []}");
            Click(Find(tab, "SettingsButton"));
            var smoothing = MainPluginConfig.Global.Smoothing;

            Click(Find(tab, "SmoothingOnClick"));
            Click(Find(Modal<MotionSmoothingModal>().gameObject, "DefaultOnClick"));
            // Default previews positional 0 without committing it; Cancel returns the opening 0.5
            // in Final state and closes the modal.
            Assert.Equal((0f, ObservableValueState.Preview), (smoothing.Value.positional, smoothing.State));
            Click(Find(Modal<MotionSmoothingModal>().gameObject, "CancelOnClick"));
            Assert.Equal((0.5f, ObservableValueState.Final), (smoothing.Value.positional, smoothing.State));
            Assert.Null(Modal<MotionSmoothingModal>());

            Click(Find(tab, "SmoothingOnClick"));
            Click(Find(Modal<MotionSmoothingModal>().gameObject, "DefaultOnClick"));
            Click(Find(Modal<MotionSmoothingModal>().gameObject, "ApplyOnClick"));
            // Default followed by Apply keeps the 0 and makes it Final.
            Assert.Equal((0f, ObservableValueState.Final), (smoothing.Value.positional, smoothing.State));
        }

        [Fact]
        public void SabersPageAddsDeletesAndChoosesPresetsPerHand()
        {
            var tab = StartTab(@"{""LeftSaber"": [], ""RightSaber"": []}");
            var hands = new[] { (MainPluginConfig.LeftHandConfig.PresetGroups, SaberType.SaberA), (MainPluginConfig.RightHandConfig.PresetGroups, SaberType.SaberB) };
            for (var hand = 0; hand < 2; hand++)
            {
                var (groups, type) = hands[hand];
                var panel = tab.GetComponentsInChildren<HandConfigPanel>()[hand].gameObject;
                // Four adds fill the hand and hide the add button; deleting one group shows the
                // button again.
                for (var i = 0; i < 4; i++) Click(Find(panel, "AddButton"));
                EngineLoop.RunFrame();
                Assert.Equal(4, groups.Items.Count);
                Assert.False(Find(panel, "AddButton").activeSelf);

                var second = groups.Items[1];
                // The first icon button on the second group's panel deletes that group.
                Click(Parts<IconButton>(panel.GetComponentsInChildren<ModuleGroupPanel>()[1])[0]);
                EngineLoop.RunFrame();
                Assert.Equal(3, groups.Items.Count);
                Assert.DoesNotContain(second, groups.Items);
                Assert.True(Find(panel, "AddButton").activeSelf);

                // The panel's preset button sets only the first group, so of the three groups on
                // the menu saber just one gets a blur manager.
                Click(Find(panel, "PresetButton"));
                var browser = Modal<StorageBrowser>().gameObject;
                var cells = browser.GetComponentsInChildren<SimpleTextTableCell>();
                Assert.Equal(new[] { "None", "Mine" }, cells.Select(cell => cell.text));
                Click(cells[1]);
                Click(Find(browser, "ApplyButton"));
                EngineLoop.RunFrame();
                Assert.Equal("Mine", groups.Items[0].PresetId.Value);
                Assert.Equal("Mine", Text(Find(panel, "PresetButton")));
                Assert.Equal(3, MenuSaber(type).GetComponentsInChildren<ModuleGroupController>(true).Length);
                Assert.Single(MenuSaber(type).GetComponentsInChildren<BlurSaberManager>(true));
            }
        }

        [Fact]
        public void GroupColourReachesTheMenuSaberAndShowsLiveOnItsButton()
        {
            var tab = StartTab(@"{""LeftSaber"": [{""PresetId"": ""Mine""}], ""RightSaber"": []}");
            var group = tab.GetComponentInChildren<ModuleGroupPanel>();
            var colorButton = Parts<IconButton>(group)[1].GetComponentInChildren<ClickableImage>();
            var saberGroup = MenuSaber(SaberType.SaberA).GetComponentInChildren<ModuleGroupController>(true);
            // An unset colour transform shows as a grey button; ButtonColor applies the button's
            // half alpha and converts to gamma space.
            Assert.Equal(ButtonColor(Color.grey), colorButton.DefaultColor);

            Click(colorButton);
            var picker = Modal<ColorTransformPicker>().gameObject;
            // Three clicks cycle the type to NotesColor.
            for (var i = 0; i < 3; i++) Click(Find(picker, "TypeButton"));
            Assert.Equal("Type: NotesColor", Text(Find(picker, "TypeButton")));
            Click(Find(picker, "ApplyButton"));
            // Note colours come from the player's colour scheme: with green on the left, the
            // group's transform gets hue 1/3 and the button turns green.
            App.Container.Resolve<PlayerDataModel>().playerData.colorSchemesSettings.selectedColorScheme = new ColorScheme(Color.green, Color.blue);
            EngineLoop.RunFrames(2);

            Assert.Equal(ColorTransformType.NotesColor, MainPluginConfig.LeftHandConfig.PresetGroups.Items[0].ColorSettings.Value.type);
            Assert.Equal(new HsbTransform(ColorTransformType.NotesColor, 1f / 3f, 1f, 1f, 1f), saberGroup.ColorController.HsbTransform.Value);
            Assert.Equal(ButtonColor(Color.green), colorButton.DefaultColor);
        }

        [Fact]
        public void GroupTweaksTakeSlidersAndTheNumberPadWithinTheirBounds()
        {
            var tab = StartTab(@"{""LeftSaber"": [{""PresetId"": ""Mine""}], ""RightSaber"": []}");
            var tweaks = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0].Tweaks;
            var blade = MenuSaber(SaberType.SaberA).GetComponentInChildren<MeshFilter>(true);
            var width = blade.mesh.vertices.Max(vertex => vertex.x);
            var tweaksButton = Parts<IconButton>(tab.GetComponentInChildren<ModuleGroupPanel>())[2];

            Click(tweaksButton);
            var picker = Modal<TweaksPicker>().gameObject;
            var sliders = picker.GetComponentsInChildren<SliderField>();
            // Drag positions run from -1 to 1 across a slider. The middle of the thickness slider
            // gives 0.5, and dragging to 1.5, past the end of the trail-length slider, stops at
            // its top value of 2.
            Drag(sliders[0], 0f, 0f);
            Drag(sliders[2], 0f, 1.5f);
            Assert.Equal((0.5f, 2f), (tweaks.Value.thicknessMultiplier, tweaks.Value.trailLengthMultiplier));

            Click(Find(sliders[1].gameObject, "EditButton"));
            var pad = Modal<NumberPicker>().gameObject;
            // Typing 2 previews a blur of 2. Then 20, 200 and 2000 pass the field's maximum of 10,
            // so the pad shows 2000 but disables Apply and the value stays at 2. MaxText then sets
            // 10.
            foreach (var key in new[] { "ClearOnClick", "TwoOnClick", "ZeroOnClick", "ZeroOnClick", "ZeroOnClick" }) Click(Find(pad, key));
            Assert.Equal("2000_<size=70%> %</size>", Text(Find(pad, "ValueText")));
            Assert.False(Find(pad, "ApplyButton").GetComponent<Button>().interactable);
            Assert.Equal(2f, tweaks.Value.blurMultiplier);
            Click(Find(pad, "MaxText"));
            Click(Find(pad, "ApplyButton"));
            Click(Find(picker, "ApplyButton"));
            EngineLoop.RunFrame();
            Assert.Equal((0.5f, 10f, ObservableValueState.Final), (tweaks.Value.thicknessMultiplier, tweaks.Value.blurMultiplier, tweaks.State));
            // Half thickness halves the blade's widest vertex.
            Assert.Equal(width / 2f, blade.mesh.vertices.Max(vertex => vertex.x), 4);
            // Changed tweaks turn the button white, and the identity tweaks return it to grey.
            Assert.Equal(ButtonColor(Color.white), tweaksButton.GetComponentInChildren<ClickableImage>().DefaultColor);

            Click(tweaksButton);
            Click(Find(Modal<TweaksPicker>().gameObject, "DefaultOnClick"));
            EngineLoop.RunFrame();
            // After Default, the first slider reads 100 %.
            Assert.Equal("100<size=70%> %</size>", Text(Find(Modal<TweaksPicker>().GetComponentInChildren<SliderField>().gameObject, "TextComponent")));
            Click(Find(Modal<TweaksPicker>().gameObject, "ApplyButton"));
            EngineLoop.RunFrame();
            Assert.Equal(TweaksConfig.Identity, tweaks.Value);
            Assert.Equal(ButtonColor(Color.grey), tweaksButton.GetComponentInChildren<ClickableImage>().DefaultColor);
        }

        [Fact]
        public void CancelAfterTheNumberPadsMaxReturnsToTheOpeningValue()
        {
            var tab = StartTab(@"{""LeftSaber"": [{""PresetId"": ""Mine"", ""Tweaks"": {""blurMultiplier"": 3.5}}], ""RightSaber"": []}");
            var tweaks = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0].Tweaks;
            Click(Parts<IconButton>(tab.GetComponentInChildren<ModuleGroupPanel>())[2]);
            Click(Find(Modal<TweaksPicker>().GetComponentsInChildren<SliderField>()[1].gameObject, "EditButton"));

            // MaxText previews 10 at once, and cancelling the pad goes back to the 3.5 from the
            // config.
            Click(Find(Modal<NumberPicker>().gameObject, "MaxText"));
            Assert.Equal(10f, tweaks.Value.blurMultiplier);
            Click(Find(Modal<NumberPicker>().gameObject, "CancelOnClick"));
            Assert.Equal(3.5f, tweaks.Value.blurMultiplier);
        }

        [Fact]
        public void GroupVisibilityTogglesReachTheMenuSaber()
        {
            var tab = StartTab(@"{""LeftSaber"": [{""PresetId"": ""Mine""}], ""RightSaber"": []}");
            var config = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0];
            var toggles = tab.GetComponentInChildren<ModuleGroupToggles>();
            var saber = MenuSaber(SaberType.SaberA);
            var group = saber.GetComponentInChildren<ModuleGroupController>(true);
            var module = group.GetComponentInChildren<BlurSaberManager>(true).gameObject;

            // Toggle 2 turns reflections off and moves the module to layer 21; clicking toggles 0
            // and 1 hides the group; toggle 3 sets IgnoreSmoothing and moves the group under
            // NonSmoothieRoot.
            Click(Parts<IconToggle>(toggles)[2]);
            Assert.False(config.Visibility.Value.reflections);
            Assert.Equal(21, module.layer);
            Click(Parts<IconToggle>(toggles)[0]);
            Click(Parts<IconToggle>(toggles)[1]);
            Assert.False(group.gameObject.activeSelf);
            Click(Parts<IconToggle>(toggles)[3]);
            Assert.True(config.IgnoreSmoothing.Value);
            Assert.Same(saber.NonSmoothieRoot, group.transform.parent);

            Click(Parts<IconButton>(toggles)[0]);
            var picker = Modal<VisibilitySettingsPicker>().gameObject;
            // Switching the mode to Advanced shows the group again and shows its layer, 12, in
            // place of toggle 0.
            Click(Find(picker, "ModeButton"));
            Click(Find(picker, "ApplyButton"));
            Assert.Equal(VisibilityMode.Advanced, config.Visibility.Value.mode);
            Assert.True(group.gameObject.activeSelf);
            Assert.True(Find(toggles.gameObject, "LayerTextContainer").activeSelf);
            Assert.Equal("Layer 12", Text(Find(toggles.gameObject, "LayerText")));
            Assert.False(Parts<IconToggle>(toggles)[0].gameObject.activeSelf);
        }

        [Fact]
        public void MenuSabersFloatOnTheSabersPageGoInHandAndHideForTheEditor()
        {
            var tab = StartTab(OneGroupPerHand);
            var left = MenuSaber(SaberType.SaberA).gameObject;
            var player = Menu.Container.Resolve<MenuPlayerController>();
            var leftHandle = player.leftController.transform.Find("MenuHandle/Glowing").GetComponent<MeshRenderer>();
            var rightHandle = player.rightController.transform.Find("MenuHandle/Normal").GetComponent<MeshRenderer>();
            // On the sabers page the left saber floats under its preview object; it hides on the
            // settings page and while the tab is closed, and comes back when the tab opens.
            Assert.True(left.activeInHierarchy);
            Assert.Equal("BelbeVo.LeftSaberPreview", left.transform.parent.name);
            Click(Find(tab, "SettingsButton"));
            Assert.False(left.activeInHierarchy);
            Click(Find(tab, "SabersButton"));
            GameplaySetup.instance.Close();
            Assert.False(left.activeInHierarchy);
            GameplaySetup.instance.OpenTab(ModPanelUIHelper.TabName);
            Assert.True(left.activeInHierarchy);
            Assert.True(leftHandle.enabled);

            // In-menu mode puts the saber in the left controller's handle and turns off both
            // handle meshes.
            PluginConfig.Instance.InMenuOV.SetValue(true, this);
            Assert.Same(player.leftController.transform.Find("MenuHandle"), left.transform.parent);
            Assert.True(left.activeInHierarchy);
            Assert.Equal((false, false), (leftHandle.enabled, rightHandle.enabled));

            // While the editor previews the left hand, the menu saber is hidden and the right
            // handle mesh is back on; leaving the editor restores both.
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.LeftHand, this);
            Click(Find(tab, "EditButton"));
            Assert.False(left.activeInHierarchy);
            Assert.Equal((false, true), (leftHandle.enabled, rightHandle.enabled));
            Click(Find(Object.FindObjectsOfType<EditorScreenViewController>()[0].gameObject, "ExitOnClick"));
            Assert.True(left.activeInHierarchy);
            Assert.Equal((false, false), (leftHandle.enabled, rightHandle.enabled));

            App.Container.Resolve<PlayerDataModel>().playerData.colorSchemesSettings.selectedColorScheme = new ColorScheme(Color.green, Color.magenta);
            EngineLoop.RunFrame();
            // A new colour scheme reaches PluginState's notes colours, in linear space, after one
            // frame.
            Assert.Equal((Color.green.linear, Color.magenta.linear), (PluginState.LeftNotesColor.Value, PluginState.RightNotesColor.Value));
        }

        [Fact]
        public void ModalOverAModalReturnsToItAndCancelRestoresTheOpeningValue()
        {
            var tab = StartTab(@"{""Global"": {""Smoothing"": {""positional"": 0.5, ""rotational"": 0.25}}, ""LeftSaber"": [], ""RightSaber"": []}");
            var smoothing = MainPluginConfig.Global.Smoothing;
            Click(Find(tab, "SettingsButton"));
            Click(Find(tab, "SmoothingOnClick"));
            var modal = Modal<MotionSmoothingModal>().gameObject;
            var fields = modal.GetComponentsInChildren<SliderField>();

            Click(Find(fields[0].gameObject, "EditButton"));
            // The number pad replaces the smoothing modal while it is open and gives it back on
            // apply or cancel.
            Assert.False(modal.activeSelf);
            foreach (var key in new[] { "ClearOnClick", "ZeroOnClick", "DotOnClick", "TwoOnClick", "ApplyButton" }) Click(Find(Modal<NumberPicker>().gameObject, key));
            Assert.True(modal.activeSelf);
            // The applied 0.2 is still only a preview, because the modal keeps its edit open.
            Assert.Equal((0.2f, ObservableValueState.Preview), (smoothing.Value.positional, smoothing.State));

            Click(Find(fields[1].gameObject, "EditButton"));
            foreach (var key in new[] { "ClearOnClick", "ZeroOnClick", "DotOnClick", "NineOnClick" }) Click(Find(Modal<NumberPicker>().gameObject, key));
            // Typed values preview live; Cancel on the pad restores 0.25 but keeps the 0.2 applied
            // earlier.
            Assert.Equal(0.9f, smoothing.Value.rotational);
            Click(Find(Modal<NumberPicker>().gameObject, "CancelOnClick"));
            Assert.Null(Modal<NumberPicker>());
            Assert.True(modal.activeSelf);
            Assert.Equal((0.2f, 0.25f), (smoothing.Value.positional, smoothing.Value.rotational));

            Click(Find(modal, "CancelOnClick"));
            // Cancel on the modal returns both values to the opening 0.5 and 0.25, in Final state.
            Assert.Equal((0.5f, 0.25f, ObservableValueState.Final), (smoothing.Value.positional, smoothing.Value.rotational, smoothing.State));
        }

        [Fact]
        public void StorageBrowserPreviewsRemovesAndCancelsPresets()
        {
            var tab = StartTab(@"{""LeftSaber"": [{""PresetId"": ""Mine""}], ""RightSaber"": []}");
            var presetId = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0].PresetId;
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Other.json"), BladePreset);

            Click(Find(tab, "PresetButton"));
            var browser = Modal<StorageBrowser>().gameObject;
            var cells = browser.GetComponentsInChildren<SimpleTextTableCell>();
            // The list shows None and both files, with the current preset selected; Remove is
            // offered for a stored preset but not for None.
            Assert.Equal(new[] { "None", "Mine", "Other" }, cells.Select(cell => cell.text));
            Assert.True(cells[1].selected);
            Assert.True(Find(browser, "RemoveButton").activeSelf);
            Click(cells[0]);
            // Selecting a cell previews it on PresetId.
            Assert.Equal(("None", ObservableValueState.Preview), (presetId.Value, presetId.State));
            Assert.False(Find(browser, "RemoveButton").activeSelf);

            Click(cells[2]);
            Click(Find(browser, "RemoveButton"));
            // Remove deletes the file and its row; Cancel then restores Mine in Final state, and
            // the saber keeps its one blur manager.
            Assert.False(File.Exists(Path.Combine(ModFolder, "Presets", "Other.json")));
            Assert.Equal(new[] { "None", "Mine" }, browser.GetComponentsInChildren<SimpleTextTableCell>().Select(cell => cell.text));
            Click(Find(browser, "CancelOnClick"));
            EngineLoop.RunFrame();
            Assert.Equal(("Mine", ObservableValueState.Final), (presetId.Value, presetId.State));
            Assert.Single(MenuSaber(SaberType.SaberA).GetComponentsInChildren<BlurSaberManager>(true));
        }

        [Fact]
        public void NumberPadKeepsToTheBoundsAndDecimalsOfItsField()
        {
            var tab = StartTab(OneGroupPerHand);
            var colorSettings = MainPluginConfig.LeftHandConfig.PresetGroups.Items[0].ColorSettings;
            Click(Parts<IconButton>(tab.GetComponentInChildren<ModuleGroupPanel>())[1]);
            var picker = Modal<ColorTransformPicker>().gameObject;
            Click(Find(picker.GetComponentsInChildren<SliderField>()[3].gameObject, "EditButton"));
            var pad = Modal<NumberPicker>().gameObject;
            // ValueText for this field carries a per-second suffix, which Shown strips off.
            string Shown() => Text(Find(pad, "ValueText")).Replace("_<size=70%> /s", "");
            bool Enabled(string key) => Find(pad, key).GetComponent<Button>().interactable;

            foreach (var key in new[] { "ZeroOnClick", "ZeroOnClick", "SevenOnClick" }) Click(Find(pad, key));
            // Leading zeros are dropped; 7 is over the field's maximum of 1, so Apply is disabled
            // and the value stays at 0.
            Assert.Equal(("7", false, 0f), (Shown(), Enabled("ApplyButton"), colorSettings.Value.hueShiftPerSecond));
            Click(Find(pad, "MaxText"));
            Click(Find(pad, "FiveOnClick"));
            Click(Find(pad, "MaxText"));
            // MaxText gives 1; typing 5 and pressing MaxText again still gives 1, which is valid
            // and previewed.
            Assert.Equal(("1", true, 1f), (Shown(), Enabled("ApplyButton"), colorSettings.Value.hueShiftPerSecond));

            foreach (var key in new[] { "ClearOnClick", "ZeroOnClick", "DotOnClick", "FiveOnClick", "OneOnClick", "SignOnClick" }) Click(Find(pad, key));
            // Typing 0.51 and flipping the sign gives -0.51; with two decimals typed, the pad
            // disables further digits such as One, and the dot as well.
            Assert.Equal(("-0.51", false, false), (Shown(), Enabled("OneOnClick"), Enabled("DotOnClick")));
            Click(Find(pad, "ApplyButton"));
            Click(Find(picker, "ApplyButton"));
            Assert.Equal((-0.51f, ObservableValueState.Final), (colorSettings.Value.hueShiftPerSecond, colorSettings.State));
        }

        [Fact]
        public void MenuSabersStayFloatingWithoutAHeadset()
        {
            // Without a headset platform, in-menu preferences leave the saber floating and the
            // handle mesh on.
            StartTab(OneGroupPerHand, @"{""InMenu"": true}", VRPlatformSDK.Unknown);
            var left = MenuSaber(SaberType.SaberA).gameObject;

            Assert.Equal("BelbeVo.LeftSaberPreview", left.transform.parent.name);
            Assert.True(left.activeInHierarchy);
            Assert.True(Menu.Container.Resolve<MenuPlayerController>().leftController.transform.Find("MenuHandle/Glowing").GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void RunningTheMenuAgainKeepsTheOneTabWithItsPages()
        {
            var tab = StartTab(OneGroupPerHand);
            for (var i = 0; i < 3; i++)
            {
                // Opening the menu again returns the same tab object each time.
                OpenMenu();
                Assert.Same(tab, OpenTab());
            }

            // Two panels, one group per hand; the first AddButton adds to the left hand, giving
            // its saber two groups.
            Assert.Equal(2, tab.GetComponentsInChildren<ModuleGroupPanel>().Length);
            Click(Find(tab, "AddButton"));
            EngineLoop.RunFrame();
            Assert.Equal(3, tab.GetComponentsInChildren<ModuleGroupPanel>().Length);
            Assert.Equal(2, MenuSaber(SaberType.SaberA).GetComponentsInChildren<ModuleGroupController>(true).Length);
            Click(Find(tab, "SettingsButton"));
            Assert.True(tab.GetComponentInChildren<GlobalSettingsPanel>().gameObject.activeInHierarchy);
        }

        /// <summary>
        /// The face colour and font size of the sabers button, then of the settings button.
        /// </summary>
        private static (Color, float, Color, float) Styles(GameObject tab)
        {
            var sabers = Find(tab, "SabersButton").GetComponentInChildren<TextMeshProUGUI>();
            var settings = Find(tab, "SettingsButton").GetComponentInChildren<TextMeshProUGUI>();
            return (sabers.faceColor, sabers.fontSize, settings.faceColor, settings.fontSize);
        }

        /// <summary>
        /// Presses the slider at x (-1..1 across it), moves the pointer to toX through the input
        /// module and holds it there until the slider settles, then lets go.
        /// </summary>
        private static void Drag(SliderField slider, float x, float toX)
        {
            var track = Find(slider.gameObject, "ImageObject");
            // at is a position from -1 to 1 across the track, scaled by half its rect width about
            // the track's local origin.
            PointerEventData At(float at) => new PointerEventData
            {
                delta = Vector2.right,
                pointerCurrentRaycast = new RaycastResult
                {
                    gameObject = track,
                    worldPosition = track.transform.TransformPoint(new Vector3(at * ((RectTransform)track.transform).rect.width / 2f, 0f, 0f))
                }
            };
            ExecuteEvents.Execute(track, At(x), ExecuteEvents.pointerDownHandler);
            new GameObject("Pointer").AddComponent<VRInputModule>().ProcessMove(At(toX));
            EngineLoop.RunFrames(150);
            ExecuteEvents.Execute(track, At(toX), ExecuteEvents.pointerUpHandler);
        }

        private static string Text(GameObject label) => label.GetComponentInChildren<TextMeshProUGUI>().text;

        private static Color ButtonColor(Color color) => new Color(color.r, color.g, color.b, 0.5f).gamma;

        /// <summary>
        /// Single throws unless the active scene holds exactly one non-editor saber of that type.
        /// </summary>
        private static ZenroRexController MenuSaber(SaberType type) =>
            SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<ZenroRexController>(true))
                .Single(saber => saber.Type.Value == type && !saber.EditorSaber);

        /// <summary>
        /// The parts a component's own view holds, leaving out those of the components it hosts.
        /// </summary>
        private static T[] Parts<T>(SolvarenUIComponentV2 owner) where T : Component =>
            owner.GetComponentsInChildren<T>(true).Where(part => part.transform.parent.GetComponentInParent<SolvarenUIComponentV2>() == owner).ToArray();

        /// <summary>
        /// FindObjectsOfType leaves out inactive objects, so a closed or hidden dialog gives null.
        /// </summary>
        private static T Modal<T>() where T : Object => Object.FindObjectsOfType<T>().SingleOrDefault();

        /// <summary>
        /// Clicks the first pointer-click handler under the part, inactive ones included, or the
        /// part's own object when there is none.
        /// </summary>
        private static void Click(Component part) =>
            Click(part.GetComponentInChildren<IPointerClickHandler>(true) is Component target ? target.gameObject : part.gameObject);

        /// <summary>
        /// Starts the plug-in over the given configs and the preset "Mine" (a blur blade), the app and
        /// the menu, and opens the mod's tab on the page it starts on.
        /// </summary>
        private GameObject StartTab(string mainConfig, string preferences = null, VRPlatformSDK platform = VRPlatformSDK.OpenVR)
        {
            StartMenu(mainConfig, preferences, platform, ("Mine", BladePreset));
            return OpenTab();
        }
    }
}
