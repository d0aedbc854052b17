/*
 * Checks how the plug-in starts: over no files, over a valid main config and preferences, over a
 * truncated main config, and when its storage step fails. Each fact ends with Exit, and the last
 * one restores the folder and the static health flag it breaks.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using IPA.Loader;
using UnityEngine;
using Xunit;

namespace BelbeVo.Tests
{
    public class PluginStartTests : HostTest
    {
        [Fact]
        public void StartsWithNoFilesOnDefaults()
        {
            var plugin = StartPlugin();

            // With no files at all, start-up creates both storage folders and the defaults apply:
            // enabled, UI scale 1 and no preset groups.
            Assert.True(Directory.Exists(Path.Combine(ModFolder, "Presets")));
            Assert.True(Directory.Exists(Path.Combine(ModFolder, "Textures")));
            Assert.True(PluginConfig.Instance.EnabledOV.Value);
            Assert.Equal(1f, MainPluginConfig.Editor.EditorUIScale.Value);
            Assert.Empty(MainPluginConfig.LeftHandConfig.PresetGroups.Items);
            Assert.True(PluginState.IsHealthy.Value);
            // Harmony patches under this id exist only while the plug-in runs; Exit removes them.
            Assert.True(Harmony.HasAnyPatches("Ixlanix.BelbeVo"));
            plugin.Exit();
            Assert.False(Harmony.HasAnyPatches("Ixlanix.BelbeVo"));
        }

        [Fact]
        public void ReadsValidConfigs()
        {
            // The second string is the preferences file. The left list holds a group with an
            // unknown preset and a bare 5, and only the object survives as a group.
            var plugin = StartPlugin(
                @"{""Global"": {""Smoothing"": {""positional"": 0.5, ""originOffset"": {""x"": 1, ""y"": 2, ""z"": 3}}},
                   ""Editor"": {""EditorUIScale"": 1.25, ""PreviewBackgroundColor"": {""r"": 0.1, ""g"": 0.2, ""b"": 0.3, ""a"": 0.4}},
                   ""LeftSaber"": [{""PresetId"": ""Missing"", ""IgnoreSmoothing"": true}, 5],
                   ""RightSaber"": []}",
                @"{""Enabled"": false, ""FramerateSettings"": {""VSync"": false, ""OverrideTargetFramerateVR"": 72}}");

            Assert.False(PluginConfig.Instance.EnabledOV.Value);
            Assert.False(PluginConfig.Instance.FramerateSettingsOV.Value.VSync);
            Assert.Equal(72, PluginConfig.Instance.FramerateSettingsOV.Value.OverrideTargetFramerateVR);
            var smoothing = MainPluginConfig.Global.Smoothing.Value;
            Assert.Equal(0.5f, smoothing.positional);
            Assert.Equal(new Vector3(1, 2, 3), smoothing.originOffset);
            // angularVelocityMax is absent from the JSON and keeps its default of 720, while the
            // fields given are read.
            Assert.Equal(720f, smoothing.angularVelocityMax);
            Assert.Equal(1.25f, MainPluginConfig.Editor.EditorUIScale.Value);
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), MainPluginConfig.Editor.PreviewBackgroundColor.Value);
            var group = Assert.Single(MainPluginConfig.LeftHandConfig.PresetGroups.Items);
            Assert.Equal("Missing", group.PresetId.Value);
            Assert.True(group.IgnoreSmoothing.Value);
            Assert.Empty(group.ModuleConfigs.Items);
            plugin.Exit();
        }

        [Fact]
        public void BrokenMainConfigFallsBackAndIsLeftAlone()
        {
            // Truncated JSON: the failure is logged, defaults are used, and after exit the file
            // still holds exactly this text.
            const string broken = @"{""Global"": {""Smoothing"": ";
            var plugin = StartPlugin(broken);

            Assert.Contains(plugin.Logger.Messages, m => m.Contains("Main config load failed"));
            Assert.Equal(1f, MainPluginConfig.Editor.EditorUIScale.Value);
            Assert.Empty(MainPluginConfig.RightHandConfig.PresetGroups.Items);
            plugin.Exit();
            Assert.Equal(broken, File.ReadAllText(Path.Combine(ModFolder, "MainConfig.json")));
        }

        [Fact]
        public void FailedStartUpStepTurnsThePluginOff()
        {
            // A plain file takes the mod folder's path, so the storage step fails and the plug-in
            // reports itself unhealthy and turns off.
            if (Directory.Exists(ModFolder)) Directory.Delete(ModFolder, true);
            File.WriteAllText(ModFolder, "not a folder");
            try
            {
                var plugin = PluginLoader.Start(typeof(Plugin).Assembly);

                Assert.Contains(plugin.Logger.Messages, m => m.Contains("InitializeStorages failed"));
                Assert.False(PluginState.IsHealthy.Value);
                Assert.False(PluginConfig.Instance.EnabledOV.Value);
                plugin.Exit();
            }
            finally
            {
                // IsHealthy is static state, so it is set back for the other tests.
                File.Delete(ModFolder);
                PluginState.IsHealthy.SetValue(true, this);
            }
        }
    }
}
