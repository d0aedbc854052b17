/*
 * Round-trips plugin settings through disk. Each test starts the plugin with StartPlugin, then
 * changes or supplies configuration and checks what is read back, and calls Exit at the end. The
 * first two tests set values on PluginConfig and MainPluginConfig, save, reload and compare the
 * results field by field. The third starts from hand-written JSON in which some sections have the
 * wrong shape. It checks that only those sections fall back to defaults, with errors logged for
 * the editor and hand sections.
 */
using System.Collections.Generic;
using BelbeVo.Rendering;
using UnityEngine;
using Xunit;

namespace BelbeVo.Tests
{
    public class ConfigTests : HostTest
    {
        [Fact]
        public void PreferencesSurviveSaveAndLoad()
        {
            var plugin = StartPlugin();
            PluginConfig.Instance.InMenuOV.SetValue(true, this);
            PluginConfig.Instance.VanillaVisibilityOV.SetValue(VisibilitySettings.EverythingExceptMirror, this);
            // A nested object value: both overridden fields must come back after the reload, not
            // the defaults from the constructor.
            PluginConfig.Instance.FramerateSettingsOV.SetValue(new FramerateSettings(0) { OverrideTargetFramerateFPFC = 144, ForceFPFCFramerate = true }, this);

            // Save then Load: the asserts below pass only if every value written here is read back
            // with the same content.
            PluginConfig.Save();
            PluginConfig.Load();

            Assert.True(PluginConfig.Instance.InMenuOV.Value);
            Assert.Equal(VisibilitySettings.EverythingExceptMirror, PluginConfig.Instance.VanillaVisibilityOV.Value);
            Assert.Equal(144, PluginConfig.Instance.FramerateSettingsOV.Value.OverrideTargetFramerateFPFC);
            Assert.True(PluginConfig.Instance.FramerateSettingsOV.Value.ForceFPFCFramerate);
            plugin.Exit();
        }

        [Fact]
        public void MainConfigSurvivesSaveAndLoad()
        {
            var plugin = StartPlugin();
            // Starts from NoSmoothing and changes a float, a Vector3 and a two-point gradient, so
            // the saved JSON must carry nested Unity and list values.
            var smoothing = SmoothingSettings.NoSmoothing;
            smoothing.rotational = 0.7f;
            smoothing.originOffset = new Vector3(0.1f, 0.2f, 0.3f);
            smoothing.rotationalCurve = new FloatGradient
            {
                interpolationType = InterpolationType.Constant,
                controlPoints = new List<FloatGradient.ControlPoint> { new(0f, 0.25f), new(0.5f, 0.75f) }
            };
            MainPluginConfig.Global.Smoothing.SetValue(smoothing, this);
            var drivers = InputDriversConfig.Default();
            // Only invert is changed on driver C; inputFeatureName keeps the value Default() gave
            // it and is checked after the reload as "Trigger".
            drivers.inputDriverC.invert = true;
            MainPluginConfig.Global.InputDrivers.SetValue(drivers, this);
            MainPluginConfig.Editor.PreviewBackgroundColor.SetValue(new Color(1f, 0.5f, 0.25f, 0.5f), this);
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.LeftHand, this);
            var group = new ModuleGroupConfig();
            // The sixth argument, 3, is the only one checked below, as distortionMultiplier.
            group.Tweaks.SetValue(new TweaksConfig(2, 1, 1, 1, 1, 3), this);
            // saturation is never set here, yet it is expected back as 1 after the reload.
            group.ColorSettings.SetValue(new ColorControllerSettings(0) { type = ColorTransformType.HueShift, hueShiftPerSecond = 0.5f }, this);
            // Added to the right hand only, so the left hand's list must still be empty after the
            // reload.
            MainPluginConfig.RightHandConfig.PresetGroups.AddItem(group);

            // SaveConfig writes the file and Initialize loads it again; the reads below come from
            // the reloaded objects.
            MainPluginConfig.SaveConfig();
            MainPluginConfig.Initialize();

            var loaded = MainPluginConfig.Global.Smoothing.Value;
            Assert.Equal(0.7f, loaded.rotational);
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), loaded.originOffset);
            Assert.Equal(InterpolationType.Constant, loaded.rotationalCurve.interpolationType);
            // Only the values of the two control points are compared, not their times.
            Assert.Equal(new[] { 0.25f, 0.75f }, loaded.rotationalCurve.controlPoints.ConvertAll(p => p.value));
            Assert.True(MainPluginConfig.Global.InputDrivers.Value.inputDriverC.invert);
            Assert.Equal("Trigger", MainPluginConfig.Global.InputDrivers.Value.inputDriverC.inputFeatureName);
            Assert.Equal(new Color(1f, 0.5f, 0.25f, 0.5f), MainPluginConfig.Editor.PreviewBackgroundColor.Value);
            Assert.Equal(SaberPreviewType.LeftHand, MainPluginConfig.Editor.PreviewType.Value);
            // Assert.Single fails unless the right hand has exactly one group, and returns it.
            var loadedGroup = Assert.Single(MainPluginConfig.RightHandConfig.PresetGroups.Items);
            Assert.Equal(3f, loadedGroup.Tweaks.Value.distortionMultiplier);
            Assert.Equal(ColorTransformType.HueShift, loadedGroup.ColorSettings.Value.type);
            Assert.Equal(1f, loadedGroup.ColorSettings.Value.saturation);
            Assert.Empty(MainPluginConfig.LeftHandConfig.PresetGroups.Items);
            plugin.Exit();
        }

        [Fact]
        public void WronglyTypedSectionAloneFallsBack()
        {
            // Editor is an array and LeftSaber an object, while the valid RightSaber is a list of
            // groups; Global gives only hmd.
            var plugin = StartPlugin(@"{""Global"": {""DistortionVisibility"": {""hmd"": false}}, ""Editor"": [1], ""LeftSaber"": {}, ""RightSaber"": [{}]}");

            Assert.Contains(plugin.Logger.Messages, m => m.Contains("Unable to deserialize editor config!"));
            Assert.Contains(plugin.Logger.Messages, m => m.Contains("Unable to deserialize hand config!"));
            // Global is read in part: the given hmd is false, while the absent desktop keeps its
            // default of true.
            Assert.False(MainPluginConfig.Global.DistortionVisibility.Value.hmd);
            Assert.True(MainPluginConfig.Global.DistortionVisibility.Value.desktop);
            // The broken Editor section falls back to defaults, with a curvature of 0.5.
            Assert.Equal(0.5f, MainPluginConfig.Editor.EditorUICurvature.Value);
            // The failed left section ends up with no groups, while the valid right list keeps its
            // one empty group.
            Assert.Empty(MainPluginConfig.LeftHandConfig.PresetGroups.Items);
            Assert.Single(MainPluginConfig.RightHandConfig.PresetGroups.Items);
            plugin.Exit();
        }
    }
}
