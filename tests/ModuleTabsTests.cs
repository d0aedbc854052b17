/*
 * Runs the preset editor inside a started menu and checks, tab by tab, that edits made through its
 * controls reach the live config, the preview saber's objects and the saved preset file. Each test
 * goes through InEditor, which starts the menu and opens the editor before the test body runs. The
 * bodies then add modules, select modules and tabs, and click or type into fields that the helpers
 * look up by component type and label text. Most helpers wait two engine frames after a click so
 * that the editor can rebuild its panels before anything is read back. Picker helpers such as
 * Modal and EnterNumber expect exactly one picker of a kind to be open at a time.
 */
using System;
using System.IO;
using System.Linq;
using BelbeVo._4_Modules;
using BelbeVo._4_Modules.SolvarenBlurSaber;
using BelbeVo._4_Modules.SolvarenSimpleTrail;
using BelbeVo.Rendering;
using BelbeVo.Sabers;
using BelbeVo.Storages;
using BelbeVo.UI;
using BelbeVo.UI.ControllerBindings;
using HMUI;
using IPA.Loader;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.XR;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace BelbeVo.Tests
{
    /// <summary>
    /// The module editor tabs, driven through the preset editor of a running menu: fields are found
    /// by their type and label and edited with clicks, as the player does.
    /// </summary>
    public class ModuleTabsTests : MenuTest
    {
        /// <summary>
        /// Module ids in the order AddAllModules adds them, so an index here is also the module's
        /// index in the list, in Manager and in the per-module expectations below. The last id is
        /// never looked up; it only gives the failed-to-load entry a place in the order.
        /// </summary>
        private static readonly string[] ModuleIds =
        {
            "ixlanix.blur-saber", "ixlanix.simple-trail", "ixlanix.points-vfx", "ixlanix.ribbons-vfx", "ixlanix.sparks-vfx",
            "ixlanix.vanilla-saber", "ixlanix.error"
        };

        [Fact]
        public void EachModuleKindShowsItsControllersTabs() => InEditor(() =>
        {
            // Expected tab captions per module, in ModuleIds order. The vanilla saber and the
            // failed entry show only the Module tab.
            var expected = new[]
            {
                "Module,Mesh,Material,Drivers", "Module,Mesh,Material,Drivers,Texture", "Module,Mesh,Material,Drivers,Texture,Spawn,Physics",
                "Module,Mesh,Material,Drivers,Texture,Spawn,Physics", "Module,Mesh,Material,Drivers,Texture,Spawn,Physics", "Module", "Module"
            };
            // For every tab except Module, the type name of the settings list it opens. The two
            // entries with only a Module tab expect an empty string, because joining an empty
            // sequence gives "".
            var settings = new[]
            {
                "BlurSaberMeshTab,BlurSaberMaterialTab,DriversArrayTab", "SimpleTrailMeshTab,SimpleTrailMaterialTab,DriversArrayTab,SimpleTrailTextureTab",
                "PointsVFXMeshTab,PointsVFXMaterialTab,DriversArrayTab,ParticleTextureTab,ParticlesSpawnTab,ParticlesBehaviorTab",
                "RibbonsVFXMeshTab,TrailParticlesMaterialTab,DriversArrayTab,ParticleTextureTab,ParticlesSpawnTab,ParticlesBehaviorTab",
                "SparksVFXMeshTab,TrailParticlesMaterialTab,DriversArrayTab,ParticleTextureTab,ParticlesSpawnTab,ParticlesBehaviorTab", "", ""
            };
            AddAllModules();

            // Each pass selects one module, compares its tab names, opens every tab after Module
            // to record the settings list shown, and finally checks that Module opens the default
            // tab.
            for (var i = 0; i < ModuleIds.Length; i++)
            {
                SelectModule(i);
                var tabs = Tabs();
                Assert.Equal(expected[i], string.Join(",", tabs));
                // Skip(1) leaves out Module, whose list type is checked separately on the next
                // line.
                Assert.Equal(settings[i], string.Join(",", tabs.Skip(1).Select(tab => SelectTab(tab).GetType().Name)));
                Assert.IsType<ModuleDefaultTab>(SelectTab("Module"));
            }

            // A kind without the selected tab opens on its first tab after Module.
            SelectModule(2);
            // Physics exists only on the particle modules, so selecting the blur saber next must
            // fall back to its first tab after Module, which is Mesh.
            SelectTab("Physics");
            SelectModule(0);
            Assert.Equal("Mesh", EditorState.SelectedTab.Value);
            // Checks both the stored tab name and the list actually shown, since either one alone
            // could go stale when modules are switched.
            Assert.IsType<SolvarenBlurSaber.BlurSaberMeshTab>(Settings().GetComponentInChildren<AbstractSettingsList>());
            SelectModule(2);
            SelectTab("Physics");
            SelectModule(5);
            // The vanilla saber has no tab after Module, so the fallback ends on Module itself.
            Assert.Equal("Module", EditorState.SelectedTab.Value);
        });

        [Fact]
        public void ModuleTabEditsReachThePreviewSaberAndTheSavedPreset() => InEditor(() =>
        {
            AddAllModules();

            // Applies the same Module-tab edits to all seven entries. Then checks the preview
            // saber at once and the saved file after the loop.
            for (var i = 0; i < ModuleIds.Length; i++)
            {
                SelectModule(i);
                SelectTab("Module");
                var manager = Manager(i);

                // The keyboard's text component is set directly instead of being typed key by key.
                // Enter then commits it as the new module name.
                Click(Find(Field("StringField", "Module Name"), "ValueButton"));
                Find(Field("StringField", "Module Name"), "KeyboardText").GetComponent<TextMeshProUGUI>().text = "Renamed " + i;
                Click(Find(Field("StringField", "Module Name"), "Enter"));
                // Each vector edit changes one component only: X of position, Y of rotation, Z of
                // scale. The asserts below therefore expect the other components to keep their
                // defaults (zero position, unit scale).
                EnterNumber(Field("Vector3Field", "Position"), "XButton", "0.25");
                EnterNumber(Field("Vector3Field", "Rotation"), "YButton", "90");
                EnterNumber(Field("Vector3Field", "Scale"), "ZButton", "2");
                // One click turns Override Group Color on, which the saved file later expects as
                // ForceColorOverride true.
                Click(Find(Field("BoolField", "Override Group Color"), "ValueButton"));
                Click(Find(Settings(), "ColorOnClick"));
                // TypeButton switches the color transform to the hue-override kind. The saved file
                // is checked for HueOverride, and hue 0.5 is then entered on the picker's slider.
                Click(Find(Modal<ColorTransformPicker>(), "TypeButton"));
                EnterNumber(Slider(Modal<ColorTransformPicker>(), "Hue"), "EditButton", "0.5");
                Click(Find(Modal<ColorTransformPicker>(), "ApplyButton"));
                // Two frames let the new transform and material values reach the preview objects
                // before they are read.
                EngineLoop.RunFrames(2);

                Assert.Equal("Renamed " + i, ModuleCell(i).text);
                Assert.Equal(new Vector3(0.25f, 0f, 0f), manager.transform.localPosition);
                // Euler angles are compared to three decimal places because reading them back from
                // the rotation is not exact.
                Assert.Equal(90f, manager.transform.localEulerAngles.y, 3);
                Assert.Equal(new Vector3(1f, 1f, 2f), manager.transform.localScale);
                var effect = manager.GetComponentsInChildren<Renderer>().FirstOrDefault();
                // Only the first five modules are checked for the hue keyword and the
                // _HSBTransform vector (0.5 hue, other channels one). The vanilla saber and the
                // failed entry are left out.
                if (i < 5)
                {
                    Assert.True(effect.sharedMaterial.IsKeywordEnabled("SOLVAREN_OVERRIDE_HUE"));
                    Assert.Equal(new Vector4(0.5f, 1f, 1f, 1f), effect.sharedMaterial.GetVector("_HSBTransform"));
                }

                // Turning Enabled off last keeps every earlier edit visible on an active object
                // while it was being checked.
                Click(Find(Field("BoolField", "Enabled"), "ValueButton"));
                EngineLoop.RunFrame();
                Assert.False(manager.activeSelf);
            }

            // The editor's save button opens a dialog, and the dialog's own save button writes the
            // preset. The file name read below is the dialog's default.
            Click(Find(Editor().gameObject, "SaveOnClick"));
            Click(Find(Modal<UI.Dialogs.SavePresetDialog>(), "SaveOnClick"));
            var saved = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(ModFolder, "Presets", "NewPreset.json")))["Modules"];
            // The first five entries are checked in full: name, disabled state, color override and
            // one transformed component each.
            for (var i = 0; i < 5; i++)
            {
                var config = saved[i]["Config"];
                Assert.Equal(("Renamed " + i, false, true), ((string)config["Name"], (bool)config["Enabled"], (bool)config["ForceColorOverride"]));
                Assert.Equal(((int)ColorTransformType.HueOverride, 0.5f), ((int)config["ColorOverride"]["type"], (float)config["ColorOverride"]["hue"]));
                Assert.Equal((0.25f, 90f, 2f), ((float)config["LocalTransform"]["Position"]["x"], (float)config["LocalTransform"]["Rotation"]["y"],
                    (float)config["LocalTransform"]["Scale"]["z"]));
            }
            // For the vanilla saber only the renamed name is checked.
            Assert.Equal("Renamed 5", (string)saved[5]["Config"]["Name"]);
            // The entry that failed to load is written back as an empty object, the same empty
            // JObject it was added from.
            Assert.Equal("{}", saved[6].ToString(Newtonsoft.Json.Formatting.None));
        });

        [Fact]
        public void BlurSaberFieldsOfEveryKindReachTheBlade() => InEditor(() =>
        {
            AddModule("ixlanix.blur-saber");
            var config = (BlurSaberConfig)EditorState.SelectedConfig.Value;
            // The blade, its mesh and its material are taken before any edit, so the later asserts
            // can tell rebuilt objects from edited ones.
            var blade = Manager(0).GetComponentInChildren<BlurSaber>();
            var mesh = blade.GetComponent<MeshFilter>().mesh;
            var material = blade.GetComponent<MeshRenderer>().sharedMaterial;
            // A copy of the mask pixels before the mask edits, compared with the pixels
            // afterwards.
            var handleMask = Pixels(material, "_BladeMask");

            SelectTab("Mesh");
            // The Diameter field does not store the number as typed. Entering 44.8 is expected to
            // land as a thickness of 2.
            EnterNumber(Field("NumberField", "Diameter"), "ValueButton", "44.8");
            EnterNumber(Field("Vector2Field", "Z Range"), "XButton", "0.5");
            Click(Find(Field("BoolField", "End Cap"), "ValueButton"));
            EngineLoop.RunFrame();

            var settings = config.SaberSettings.Value;
            Assert.Equal(2f, settings.thickness, 3);
            Assert.Equal((0.5f, false), (settings.zOffsetFrom, settings.endCap));
            // Changing mesh settings replaces the blade's mesh instead of editing it. The new
            // instance is then taken to check its vertices.
            Assert.NotSame(mesh, blade.GetComponent<MeshFilter>().mesh);
            mesh = blade.GetComponent<MeshFilter>().mesh;
            // With the Z range starting at 0.5, no vertex of the rebuilt mesh may lie below z =
            // 0.5.
            Assert.Equal(0.5f, mesh.vertices.Min(vertex => vertex.z), 3);

            SelectTab("Material");
            // A render queue of 20 is rejected: the picker's Apply stays disabled, so the picker
            // is cancelled and 3500 is entered instead.
            EnterNumber(Field("NumberField", "Render Queue"), "ValueButton", "20");
            Assert.False(Find(Modal<NumberPicker>(), "ApplyButton").GetComponent<UnityEngine.UI.Selectable>().interactable);
            Click(Find(Modal<NumberPicker>(), "CancelOnClick"));
            EnterNumber(Field("NumberField", "Render Queue"), "ValueButton", "3500");
            // One click on a short enum moves it to the next value in place, here from the default
            // cull mode to Front.
            Click(Find(Field("EnumField", "Cull Mode"), "ValueButton"));
            EnterNumber(Field("SliderField", "Glow Multiplier"), "EditButton", "1.5");
            Click(Find(Field("ColorField", "Handle Color"), "ImageObject"));
            // The color picker's Value slider at 1 makes the brightest channel of the handle color
            // exactly 1, which the max-channel assert checks.
            EnterNumber(Slider(Modal<ColorPicker>(), "Value"), "EditButton", "1");
            Click(Find(Modal<ColorPicker>(), "ApplyButton"));
            // The interpolation button changes only the curve's interpolation type. The asserts
            // check that the type now differs from the starting one.
            Click(Find(Field("CurveField", "Handle Mask"), "ValueButton"));
            Click(Find(Modal<CurvePicker>(), "InterpolationButton"));
            Click(Find(Modal<CurvePicker>(), "ApplyButton"));
            Click(Find(FieldIn(Settings(), "GradientField", "Color"), "ValueButton"));
            Click(Find(Modal<GradientPicker>(), "InterpolationButton"));
            Click(Find(Modal<GradientPicker>(), "ApplyButton"));
            // Taken before the resolution change, so that the assert at the end can show that this
            // texture object was destroyed and replaced.
            var bladeMask = material.GetTexture("_BladeMask");
            EnterNumber(Field("NumberField", "Main resolution"), "ValueButton", "128");
            EngineLoop.RunFrame();

            settings = config.SaberSettings.Value;
            // The render queue is checked both in the settings and on the material.
            Assert.Equal((3500, 3500), (settings.renderQueue, material.renderQueue));
            Assert.Equal(BlurSaberCullMode.Front, settings.cullMode);
            Assert.Equal((int)UnityEngine.Rendering.CullMode.Front, material.GetInt("_Cull"));
            Assert.Equal(1.5f, material.GetFloat("_GlowMultiplier"), 3);
            Assert.Equal(settings.handleColor, material.GetColor("_ReflectionColor"));
            Assert.Equal(1f, Math.Max(settings.handleColor.r, Math.Max(settings.handleColor.g, settings.handleColor.b)), 3);
            Assert.NotEqual(InterpolationType.Constant, settings.maskSettings.handleMask.interpolationType);
            Assert.NotEqual(SolvarenMaterialMappings.Identity.colorOverValue.interpolationType, settings.maskSettings.bladeMappings.colorOverValue.interpolationType);
            Assert.NotEqual(handleMask, Pixels(material, "_BladeMask"));
            Assert.Equal(128, material.GetTexture("_BladeMask").width);
            // Unity's overloaded equality reports a destroyed object as equal to null. So this
            // passes only if changing the resolution destroyed the old mask texture.
            Assert.True(bladeMask == null);
        });

        [Fact]
        public void TrailAndParticleTabsReachTheirEffects() => InEditor(() =>
        {
            // Modules are added one after another, so the trail, points, ribbons and sparks
            // effects are Manager indices 0 to 3.
            AddModule("ixlanix.simple-trail");
            var trail = Manager(0).GetComponentInChildren<MeshRenderer>().sharedMaterial;
            SelectTab("Mesh");
            EnterNumber(Field("NumberField", "Width"), "ValueButton", "0.3");
            // A single click moves the trail type on from the blade trail, which turns the
            // SOLVAREN_BLADE_TRAIL keyword off.
            Click(Find(Field("EnumField", "Trail Type"), "ValueButton"));
            SelectTab("Material");
            // One click on Blending Mode gives Subtract, the first value in the cycle that the
            // enum test below also walks.
            Click(Find(Field("EnumField", "Blending Mode"), "ValueButton"));
            EngineLoop.RunFrame();
            Assert.Equal(0.3f, trail.GetFloat("_Width"), 3);
            Assert.False(trail.IsKeywordEnabled("SOLVAREN_BLADE_TRAIL"));
            Assert.True(trail.IsKeywordEnabled("SOLVAREN_SUBTRACT"));

            AddModule("ixlanix.points-vfx");
            var points = Manager(1).GetComponentInChildren<ParticleSystems.PointsPS>();
            // Vertex total before the count change. Raising the particle count must increase it.
            var vertices = Vertices(points);
            SelectTab("Mesh");
            EnterNumber(Field("NumberField", "Particle Size"), "ValueButton", "0.05");
            SelectTab("Spawn");
            EnterNumber(Field("NumberField", "Particles Count"), "ValueButton", "16384");
            EnterNumber(Field("Vector2Field", "Spawn Z Offset"), "YButton", "0.8");
            SelectTab("Physics");
            EnterNumber(Field("Vector3Field", "Gravity"), "YButton", "-2");
            SelectTab("Drivers");
            Click(Find(Field("EnumField", "SampleMode"), "ValueButton"));
            EngineLoop.RunFrame();
            Assert.Equal(0.05f, points.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetFloat("_Size"), 3);
            Assert.True(Vertices(points) > vertices);
            // Every mesh must stay within 65535 vertices, the limit of Unity's default 16-bit
            // index format, so many particles are spread over several mesh filters.
            Assert.All(points.GetComponentsInChildren<MeshFilter>(), filter => Assert.True(filter.mesh.vertices.Length <= 65535));
            // The Y component of Spawn Z Offset is stored as the spawn settings' MaxBladeOffset,
            // read from the effect's private field.
            Assert.Equal(0.8f, Serialized<ParticleSystems.VFXSpawnSettings>(points, "spawnSettings").MaxBladeOffset, 3);
            Assert.Equal(-2f, Serialized<ParticleSystems.VFXPhysicsSettings>(points, "physicsSettings").Gravity.y, 3);
            Assert.Equal(DriversSampleMode.Quality, points.MaterialSettings.maskSettings.driversSampleMode);

            AddModule("ixlanix.ribbons-vfx");
            var ribbons = Manager(2).GetComponentInChildren<ParticleSystems.RibbonsPS>();
            SelectTab("Mesh");
            EnterNumber(Field("NumberField", "Trail Width"), "ValueButton", "0.02");
            EnterNumber(Field("NumberField", "Trail Length"), "ValueButton", "0.5");
            SelectTab("Material");
            // The Enabled toggle on the ribbons Material tab is expected to switch the material
            // type to Distortion.
            Click(Find(Field("BoolField", "Enabled"), "ValueButton"));
            EngineLoop.RunFrame();
            Assert.Equal(0.02f, ribbons.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetFloat("_TrailWidth"), 3);
            Assert.Equal(0.5f, ribbons.TrailSettings.Length, 3);
            Assert.Equal(MaterialType.Distortion, ribbons.MaterialSettings.materialType);

            AddModule("ixlanix.sparks-vfx");
            var sparks = Manager(3).GetComponentInChildren<ParticleSystems.SparksPS>();
            SelectTab("Mesh");
            EnterNumber(Field("NumberField", "Trail Width"), "ValueButton", "0.03");
            EngineLoop.RunFrame();
            Assert.Equal(0.03f, sparks.GetComponentInChildren<MeshRenderer>().sharedMaterial.GetFloat("_TrailWidth"), 3);
        });

        [Fact]
        public void TextureTabsShowTheChosenTextureOnTheEffectAndThePreview() => InEditor(() =>
        {
            // Writes a 4x2 PNG into the mod's Textures folder, with one red pixel at column 1, row
            // 1, so the storage browser can list it as Sparkle.
            Directory.CreateDirectory(Path.Combine(ModFolder, "Textures"));
            using (var image = new System.Drawing.Bitmap(4, 2))
            {
                image.SetPixel(1, 1, System.Drawing.Color.Red);
                image.Save(Path.Combine(ModFolder, "Textures", "Sparkle.png"), System.Drawing.Imaging.ImageFormat.Png);
            }

            // Each of the three modules with a Texture tab gets the same checks: its default
            // texture first, then the chosen file on both the preview and the effect.
            foreach (var id in new[] { "ixlanix.simple-trail", "ixlanix.points-vfx", "ixlanix.ribbons-vfx" })
            {
                AddModule(id);
                SelectTab("Texture");
                EngineLoop.RunFrame();
                // The preview panel's image material is what the Texture tab displays. It is read
                // again whenever the tab is rebuilt.
                var preview = Editor().previewPanel.GetComponentInChildren<AbstractModulePreview>().GetComponentInChildren<ImageView>().material;
                if (id == "ixlanix.simple-trail")
                {
                    // A simple trail with no chosen file previews its built-in trail texture.
                    // After the trail type changes, it previews the tip texture.
                    Assert.Same(BundleLoader.Textures.defaultBladeTrailTexture, preview.GetTexture("_Texture"));
                    SelectTab("Mesh");
                    Click(Find(Field("EnumField", "Trail Type"), "ValueButton"));
                    SelectTab("Texture");
                    EngineLoop.RunFrame();
                    preview = Editor().previewPanel.GetComponentInChildren<AbstractModulePreview>().GetComponentInChildren<ImageView>().material;
                    Assert.Same(BundleLoader.Textures.defaultTipTrailTexture, preview.GetTexture("_Texture"));
                }
                else
                {
                    Assert.False(preview.IsKeywordEnabled("SOLVAREN_CUSTOM_TEXTURE"));
                    // Texture scale X 0.5 is expected in the m02 entry of the matrix stored under
                    // the _Texture property id.
                    EnterNumber(Field("Vector2Field", "Scale"), "XButton", "0.5");
                    EngineLoop.RunFrames(2);
                    Assert.Equal(0.5f, preview.GetMatrix(Shader.PropertyToID("_Texture")).m02);
                }

                Click(Find(Field("StorageField", "Image File"), "ValueButton"));
                // Single requires exactly one browser cell with this text.
                Click(Modal<StorageBrowser>().GetComponentsInChildren<SimpleTextTableCell>().Single(cell => cell.text == "Sparkle").gameObject);
                Click(Find(Modal<StorageBrowser>(), "ApplyButton"));
                EngineLoop.RunFrames(2);

                Assert.Equal("Sparkle", Find(Field("StorageField", "Image File"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text);
                var shown = (Texture2D)preview.GetTexture("_Texture");
                // The System.Drawing bitmap counts rows from the top and the Unity texture from
                // the bottom. So the red pixel at row 1 of the two-row image reads back at row 0.
                Assert.Equal(("Sparkle", Color.red), (shown.name, shown.GetPixel(1, 0)));
                Assert.True(preview.IsKeywordEnabled("SOLVAREN_CUSTOM_TEXTURE"));
                // The module just added is the last one in the group, so its index is the module
                // count minus one.
                var effect = Manager(EditorState.GroupConfig.ModuleConfigs.Items.Count - 1).GetComponentInChildren<MeshRenderer>().sharedMaterial;
                Assert.True(effect.IsKeywordEnabled("SOLVAREN_CUSTOM_TEXTURE"));
                Assert.Equal("Sparkle", effect.GetTexture("_MainTex").name);
            }

            // A chosen file that is gone shows as missing; None turns the custom texture off.
            File.Delete(Path.Combine(ModFolder, "Textures", "Sparkle.png"));
            // The storage has to be refreshed before it notices the deleted file.
            CustomTexturesStorage.Instance.Refresh();
            // Switching away and back rebuilds the Texture tab, so the field reads the storage
            // again and shows the file as missing.
            SelectTab("Spawn");
            SelectTab("Texture");
            Assert.Equal("<color=#FF8888>Missing (Sparkle)</color>",
                Find(Field("StorageField", "Image File"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text);
            Click(Find(Field("StorageField", "Image File"), "ValueButton"));
            Click(Modal<StorageBrowser>().GetComponentsInChildren<SimpleTextTableCell>().Single(cell => cell.text == "None").gameObject);
            Click(Find(Modal<StorageBrowser>(), "ApplyButton"));
            EngineLoop.RunFrames(2);
            // Index 2 is the ribbons module, the last one added and still selected when None is
            // applied.
            Assert.False(Manager(2).GetComponentInChildren<MeshRenderer>().sharedMaterial.IsKeywordEnabled("SOLVAREN_CUSTOM_TEXTURE"));
            Assert.False(Editor().previewPanel.GetComponentInChildren<ImageView>().material.IsKeywordEnabled("SOLVAREN_CUSTOM_TEXTURE"));
        });

        [Fact]
        public void MeshAndSpawnTabsShowGizmosWhileGizmosAreOn() => InEditor(() =>
        {
            AddModule("ixlanix.blur-saber");
            AddModule("ixlanix.simple-trail");
            AddModule("ixlanix.points-vfx");
            var gizmosToggle = Find(Editor().GetComponentInChildren<BottomMiddlePanel>().gameObject, "ImageComponent");
            // The gizmos setting can start in either state, so it is switched on only when it is
            // off.
            if (!EditorState.GizmosEnabled.Value) Click(gizmosToggle);

            // Each tuple gives the module index, the tab that shows gizmos, and one field on that
            // tab whose change must reshape them.
            foreach (var (index, tab, type, label, button) in new[]
                     { (0, "Mesh", "Vector2Field", "Z Range", "XButton"), (1, "Mesh", "NumberField", "Width", "ValueButton"), (2, "Spawn", "Vector2Field", "Spawn Z Offset", "XButton") })
            {
                SelectModule(index);
                SelectTab("Material");
                // The Material tab draws no gizmos, so the gizmo mesh is expected to be empty
                // there.
                Assert.Empty(Gizmos(index).mesh.vertices);

                SelectTab(tab);
                var gizmos = Gizmos(index).mesh.vertices;
                Assert.NotEmpty(gizmos);
                Assert.True(Gizmos(index).GetComponent<MeshRenderer>().enabled);

                EnterNumber(Field(type, label), button, "0.5");
                EngineLoop.RunFrame();
                // After the edit the gizmo vertices must differ from the ones taken when the tab
                // opened.
                Assert.NotEqual(gizmos, Gizmos(index).mesh.vertices);
            }

            Click(gizmosToggle);
            Assert.False(EditorState.GizmosEnabled.Value);
            // Switching gizmos off disables the gizmo renderer instead of clearing its mesh.
            Assert.False(Gizmos(2).GetComponent<MeshRenderer>().enabled);
            // Clicking once more returns gizmos to on, the state set at the start of this test.
            Click(gizmosToggle);
        });

        [Fact]
        public void DriverPickerSetsTheWholeDriverAndDefaultResetsIt() => InEditor(() =>
        {
            AddModule("ixlanix.blur-saber");
            var config = (BlurSaberConfig)EditorState.SelectedConfig.Value;
            var blade = Manager(0).GetComponentInChildren<BlurSaber>();
            SelectTab("Drivers");

            // Driver B is the second entry of the drivers array, so it is read back at index 1.
            Click(Find(Field("DriverSettingsField", "Driver B"), "ValueButton"));
            var picker = Modal<DriverSettingsPicker>();
            Click(Find(FieldIn(picker, "EnumField", "Driver Type"), "ValueButton"));
            // ComboOnClick in the driver type picker picks the Combo driver type.
            Click(Find(Modal<DriverPicker>(), "ComboOnClick"));
            EnterNumber(FieldIn(picker, "Vector2Field", "Driver Resistance"), "XButton", "0.25");
            EnterNumber(FieldIn(picker, "Vector2Field", "Driver Resistance"), "YButton", "0.75");
            Click(Find(FieldIn(picker, "GradientField", "Color Over Driver"), "ValueButton"));
            // Setting the gradient's green to 0 turns its first color point into magenta, which
            // assumes red and blue were at one.
            EnterNumber(Slider(Modal<GradientPicker>(), "Green"), "EditButton", "0");
            Click(Find(Modal<GradientPicker>(), "ApplyButton"));
            foreach (var label in new[] { "Opacity Over Driver", "Scale Over Driver" })
            {
                Click(Find(FieldIn(picker, "CurveField", label), "ValueButton"));
                Click(Find(Modal<CurvePicker>(), "InterpolationButton"));
                Click(Find(Modal<CurvePicker>(), "ApplyButton"));
            }
            EnterNumber(FieldIn(picker, "Vector2Field", "Driver Range"), "YButton", "10");
            // The driver type is already in the config before the settings picker is applied, so
            // the type picker writes through as soon as it is chosen.
            Assert.Equal(DriverValueType.Combo, Drivers(config)[1].valueType);
            Click(Find(picker, "ApplyButton"));
            EngineLoop.RunFrame();

            var driver = Drivers(config)[1];
            var mappings = SolvarenMaterialMappings.Identity;
            Assert.Equal((DriverValueType.Combo, 0.25f, 0.75f, 0f, 10f), (driver.valueType, driver.increaseResistance, driver.decreaseResistance, driver.mappings.valueFrom, driver.mappings.valueTo));
            Assert.Equal(Color.magenta, driver.mappings.colorOverValue.controlPoints[0].value);
            Assert.NotEqual(mappings.alphaOverValue.interpolationType, driver.mappings.alphaOverValue.interpolationType);
            Assert.NotEqual(mappings.scaleOverValue.interpolationType, driver.mappings.scaleOverValue.interpolationType);
            // Driver A, at index 0, must stay at the None type.
            Assert.Equal(DriverSettings.None.valueType, Drivers(config)[0].valueType);
            Assert.Equal("Combo", Find(Field("DriverSettingsField", "Driver B"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text);
            // The blade's private settings hold the very same drivers array as the config, not a
            // copy.
            Assert.Same(config.SaberSettings.Value.maskSettings.drivers, Serialized<BlurSaber.Settings>(blade, "settings").maskSettings.drivers);

            Click(Find(Field("DriverSettingsField", "Driver B"), "ValueButton"));
            picker = Modal<DriverSettingsPicker>();
            Assert.Equal("Combo", Find(FieldIn(picker, "EnumField", "Driver Type"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("To: 10", Find(FieldIn(picker, "Vector2Field", "Driver Range"), "YButton").GetComponentInChildren<TextMeshProUGUI>().text);
            // Default resets only the values shown in the picker. Cancelling afterwards must leave
            // the stored Combo driver and its range of 10 as they were.
            Click(Find(picker, "DefaultOnClick"));
            Assert.Equal("None", Find(FieldIn(picker, "EnumField", "Driver Type"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text);
            Click(Find(picker, "CancelOnClick"));
            Assert.Equal((DriverValueType.Combo, 10f), (Drivers(config)[1].valueType, Drivers(config)[1].mappings.valueTo));
        });

        [Fact]
        public void ControllerBindingsApplyToTheGlobalConfigAndCancelReverts() => InEditor(() =>
        {
            AddModule("ixlanix.blur-saber");
            SelectTab("Drivers");
            // The input drivers before any edit. They are used to check that unapplied edits stay
            // out of the final value and that driver A is left alone.
            var saved = MainPluginConfig.Global.InputDrivers.Value;

            var bindings = OpenControllerBindings();
            // ButtonC selects input driver C. The fields that follow edit only that driver.
            Click(Find(bindings, "ButtonC"));
            // One click moves Input Source on to LeftController, which the asserts after Apply
            // expect.
            Click(Find(FieldIn(bindings, "EnumField", "Input Source"), "ValueButton"));
            Click(Find(bindings, "InputFeatureButton"));
            Click(Modal<InputFeatureSelector>().GetComponentsInChildren<SimpleTextTableCell>().Single(cell => cell.text == "Numpad 3").gameObject);
            Click(Find(Modal<InputFeatureSelector>(), "ApplyButton"));
            Click(Find(FieldIn(bindings, "BoolField", "Invert"), "ValueButton"));
            Click(Find(FieldIn(bindings, "BoolField", "Use as Toggle"), "ValueButton"));
            EnterNumber(FieldIn(bindings, "SliderField", "Threshold"), "EditButton", "0.4");
            // Before Apply the edits are only a preview: the last final value still holds the
            // driver C that was saved.
            Assert.Equal(saved.inputDriverC, ((ObservableValue<InputDriversConfig>)MainPluginConfig.Global.InputDrivers).LastFinalValue.inputDriverC);
            Click(Find(bindings, "ApplyOnClick"));

            var driverC = MainPluginConfig.Global.InputDrivers.Value.inputDriverC;
            // Apply commits the edited value, so the observable is back in the Final state.
            Assert.Equal(ObservableValueState.Final, MainPluginConfig.Global.InputDrivers.State);
            Assert.Equal(("Numpad 3", InputDriverSource.LeftController, true, true, 0.4f), (driverC.inputFeatureName, driverC.source, driverC.invert, driverC.isToggle, driverC.toggleThreshold));
            Assert.Equal(saved.inputDriverA, MainPluginConfig.Global.InputDrivers.Value.inputDriverA);

            bindings = OpenControllerBindings();
            Click(Find(bindings, "ButtonC"));
            Click(Find(FieldIn(bindings, "BoolField", "Invert"), "ValueButton"));
            Click(Find(bindings, "ButtonD"));
            Click(Find(FieldIn(bindings, "BoolField", "Invert"), "ValueButton"));
            // While the modal is open, edits show in the current value. Cancel must then undo them
            // for both driver C and driver D.
            Assert.True(MainPluginConfig.Global.InputDrivers.Value.inputDriverD.invert);
            Click(Find(bindings, "CancelOnClick"));
            Assert.Equal(driverC, MainPluginConfig.Global.InputDrivers.Value.inputDriverC);
            Assert.False(MainPluginConfig.Global.InputDrivers.Value.inputDriverD.invert);

            // Reopening the bindings must show what was applied earlier, not the cancelled edits.
            bindings = OpenControllerBindings();
            Click(Find(bindings, "ButtonC"));
            Assert.Equal("Numpad 3", Find(bindings, "InputFeatureButton").GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("LeftController", Find(FieldIn(bindings, "EnumField", "Input Source"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal(("On", "On"), (Find(FieldIn(bindings, "BoolField", "Invert"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text,
                Find(FieldIn(bindings, "BoolField", "Use as Toggle"), "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text));
            // The threshold slider is shown because Use as Toggle is on for driver C.
            Assert.True(Find(bindings, "ThresholdSliderContainer").activeSelf);
            Click(Find(bindings, "CancelOnClick"));
        });

        [Fact]
        public void LongEnumsOpenTheListPickerAndShortOnesCycleInPlace() => InEditor(() =>
        {
            AddModule("ixlanix.simple-trail");
            var config = (SimpleTrailConfig)EditorState.SelectedConfig.Value;
            SelectTab("Material");
            var blending = Find(Field("EnumField", "Blending Mode"), "ValueButton");
            // Blending Mode has few values, so each click moves to the next one in place. Three
            // clicks run Subtract, AlphaBlend, Add and come back to the starting value.
            foreach (var expected in new[] { BlendingMode.Subtract, BlendingMode.AlphaBlend, BlendingMode.Add })
            {
                Click(blending);
                Assert.Equal(expected, config.MaterialSettings.Value.generalSettings.blendingMode);
                Assert.Equal(expected.ToString(), blending.GetComponentInChildren<TextMeshProUGUI>().text);
            }
            // No list picker is opened while cycling a short enum.
            Assert.Empty(Object.FindObjectsOfType<EnumPicker>());

            // A standalone field for the longer SaberPreviewType enum, built on the settings
            // panel, opens the list picker instead of cycling.
            var context = new EnumInputContext(SaberPreviewType.Disabled) { Header = "Preview", Label = "Preview" };
            var field = SolvarenUIComponentV2.Instantiate<EnumField>(Settings().transform);
            field.SetContext(context);
            Click(Find(field.gameObject, "ValueButton"));
            EngineLoop.RunFrame();
            var cells = Modal<EnumPicker>().GetComponentsInChildren<SimpleTextTableCell>();
            // The picker lists the enum's names in declaration order.
            Assert.Equal(Enum.GetNames(typeof(SaberPreviewType)), cells.Select(cell => cell.text));
            Click(cells.Single(cell => cell.text == "RightHand").gameObject);
            // Clicking a cell only previews the value. Apply commits it and sets the state to
            // Final.
            Assert.Equal((SaberPreviewType.RightHand, ObservableValueState.Preview), ((SaberPreviewType)context.Value, context.State));
            Click(Find(Modal<EnumPicker>(), "ApplyButton"));
            EngineLoop.RunFrame();
            Assert.Equal((SaberPreviewType.RightHand, ObservableValueState.Final), ((SaberPreviewType)context.Value, context.State));
            Assert.Equal("RightHand", Find(field.gameObject, "ValueButton").GetComponentInChildren<TextMeshProUGUI>().text);
        });

        /// <summary>
        /// Starts the plug-in, the app and the menu, opens the editor on a new preset and runs the
        /// body there; everything is stopped afterwards.
        /// </summary>
        private void InEditor(Action body)
        {
            // Global and editor sections are empty, and each saber starts with a single empty
            // module entry.
            StartMenu(@"{""Global"": {}, ""Editor"": {}, ""LeftSaber"": [{}], ""RightSaber"": [{}]}");
            OpenEditor();
            body();
        }

        /// <summary>
        /// Kept out of InEditor, which starts the plug-in: EditorState must not be touched before.
        /// </summary>
        private static void OpenEditor()
        {
            // Opened with "None" to start a new preset. Two frames let the editor screen build
            // before tests read it.
            PresetEditor.OpenEditor("None");
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// One module of each kind, in the order of ModuleIds; the last is an entry that failed to load.
        /// </summary>
        private static void AddAllModules()
        {
            // Take(6) adds the real modules and leaves the last id out. The seventh entry comes
            // from deserializing an empty object, which gives a config that failed to load.
            foreach (var id in ModuleIds.Take(6))
            {
                ModulesManager.TryGetModuleById(id, out var module);
                PresetEditor.AddModule(module);
            }
            PresetEditor.AddModuleConfig(ModulesManager.DeserializeModuleConfig(new JObject()));
            EngineLoop.RunFrames(2);
        }

        private static void AddModule(string id)
        {
            ModulesManager.TryGetModuleById(id, out var module);
            PresetEditor.AddModule(module);
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// The live drivers array of the config's current saber settings, read again on every call.
        /// </summary>
        private static DriverSettings[] Drivers(BlurSaberConfig config) => config.SaberSettings.Value.maskSettings.drivers;

        /// <summary>
        /// Opens the controller bindings from the first driver field through the driver type picker's
        /// gear button, leaving the pickers below it closed.
        /// </summary>
        private static GameObject OpenControllerBindings()
        {
            // Up to two pickers may be stacked, a driver type picker over a driver settings
            // picker. Each pass cancels the first one found, so two passes close both before the
            // chain is opened again from Driver A.
            foreach (var modal in new[] { "CancelOnClick", "CancelOnClick" })
            {
                var open = Object.FindObjectsOfType<Component>().FirstOrDefault(c => c is DriverPicker || c is DriverSettingsPicker);
                if (open != null) Click(Find(open.gameObject, modal));
            }
            Click(Find(Field("DriverSettingsField", "Driver A"), "ValueButton"));
            Click(Find(FieldIn(Modal<DriverSettingsPicker>(), "EnumField", "Driver Type"), "ValueButton"));
            // ImageComponent on the driver type picker is the button that opens the controller
            // bindings.
            Click(Find(Modal<DriverPicker>(), "ImageComponent"));
            return Modal<ControllerBindingsModal>();
        }

        /// <summary>
        /// Total vertex count over all mesh filters under the effect. It is used to see that more
        /// particles build bigger meshes.
        /// </summary>
        private static int Vertices(Component effect) =>
            effect.GetComponentsInChildren<MeshFilter>().Sum(filter => filter.mesh.vertices.Length);

        /// <summary>
        /// A serialized field the effect keeps its settings in.
        /// </summary>
        private static T Serialized<T>(Component effect, string field)
        {
            // Walks up the base types, because reflection with NonPublic finds a private field
            // only on the type that declares it. If the field is found on no type,
            // ArgumentException is thrown with its name.
            for (var type = effect.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                if (info != null) return (T)info.GetValue(effect);
            }
            throw new ArgumentException(field);
        }

        /// <summary>
        /// Copies the texture's pixels, so a later read can be compared with the values before an
        /// edit.
        /// </summary>
        private static Color[] Pixels(Material material, string texture) => ((Texture2D)material.GetTexture(texture)).GetPixels();

        private static EditorScreenViewController Editor() => EditorScreenViewController.Instance;

        private static GameObject Settings() => Editor().settingsPanel.gameObject;

        /// <summary>
        /// The overlay is used to pick module list cells out of all table cells in the editor.
        /// Single fails unless exactly one such cell has the index.
        /// </summary>
        private static SimpleTextTableCell ModuleCell(int index) =>
            Editor().GetComponentsInChildren<SimpleTextTableCell>().Single(cell => cell.idx == index && cell.GetComponentInChildren<ModuleCellOverlay>() != null);

        private static void SelectModule(int index)
        {
            Click(ModuleCell(index).gameObject);
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Tab names are the child object names of the segmented control, in display order.
        /// </summary>
        private static string[] Tabs() =>
            Enumerable.Range(0, Editor().tabsPanel.GetComponentInChildren<TextSegmentedControl>().transform.childCount)
                .Select(i => Editor().tabsPanel.GetComponentInChildren<TextSegmentedControl>().transform.GetChild(i).name).ToArray();

        private static AbstractSettingsList SelectTab(string tab)
        {
            // The tab button is found by its object name, which equals the caption returned by
            // Tabs. The settings list is read after the panel has rebuilt.
            Click(Find(Editor().tabsPanel.gameObject, tab));
            EngineLoop.RunFrames(2);
            return Settings().GetComponentInChildren<AbstractSettingsList>();
        }

        /// <summary>
        /// The first preview-saber module object of the module at the given place in the list.
        /// </summary>
        private static GameObject Manager(int index) =>
            ModuleObjects().Where(child => child.GetComponents<Component>().Any(c => c is IModuleManager)).ElementAt(index);

        private static System.Collections.Generic.IEnumerable<GameObject> ModuleObjects()
        {
            // Single fails unless exactly one controller is flagged as the editor saber. Module
            // objects are the direct children of its group.
            var saber = Object.FindObjectsOfType<ZenroRexController>().Single(controller => controller.EditorSaber);
            var group = saber.GetComponentInChildren<ModuleGroupController>().transform;
            return Enumerable.Range(0, group.childCount).Select(i => group.GetChild(i).gameObject);
        }

        /// <summary>
        /// Gizmo objects are counted on their own, in group order, so index 2 is the gizmo of the
        /// third module that has one.
        /// </summary>
        private static MeshFilter Gizmos(int index) =>
            ModuleObjects().Where(child => child.GetComponents<Component>().Any(c => c is IModuleGizmosManager)).ElementAt(index).GetComponent<MeshFilter>();

        /// <summary>
        /// The first field of the open tab with the given component type and label.
        /// </summary>
        private static GameObject Field(string type, string label) => FieldIn(Settings(), type, label);

        private static GameObject FieldIn(GameObject root, string type, string label) =>
            root.GetComponentsInChildren<Transform>().Select(t => t.gameObject)
                .First(go => go.name == type && go.GetComponentsInChildren<TextMeshProUGUI>().First(text => text.name == "LabelText").text == label);

        private static GameObject Slider(GameObject modal, string label) => FieldIn(modal, "SliderField", label);

        /// <summary>
        /// Exactly one instance of the picker must be open, or Single throws.
        /// </summary>
        private static GameObject Modal<T>() where T : Component => Object.FindObjectsOfType<T>().Single().gameObject;

        /// <summary>
        /// Opens the number picker with the field's button, types the number and applies it.
        /// </summary>
        private static void EnterNumber(GameObject field, string button, string number)
        {
            Click(Find(field, button));
            var picker = Modal<NumberPicker>();
            // Clear empties the picker before typing, so any earlier value does not run into the
            // new digits.
            Click(Find(picker, "ClearOnClick"));
            var keys = new[] { "ZeroOnClick", "OneOnClick", "TwoOnClick", "ThreeOnClick", "FourOnClick", "FiveOnClick", "SixOnClick", "SevenOnClick", "EightOnClick", "NineOnClick" };
            foreach (var symbol in number)
            {
                // Each character maps to a key: a dot to DotOnClick, a minus to SignOnClick, and
                // digits by their offset from '0'. For example, "-2" clicks Sign and then Two, and
                // "0.25" clicks Zero, Dot, Two, Five.
                Click(Find(picker, symbol == '.' ? "DotOnClick" : symbol == '-' ? "SignOnClick" : keys[symbol - '0']));
            }
            Click(Find(picker, "ApplyButton"));
        }
    }
}
