/*
 * Checks the preset and texture storages against files in the mod folder: a preset written through
 * PresetsStorage lists and loads back, hand-written preset files with bad module entries or a
 * newer version, and images saved as PNG and JPEG. After files change, Refresh is called before
 * the storage is read.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BelbeVo._4_Modules.SolvarenErrorModule;
using BelbeVo.Storages;
using Xunit;
using Color = UnityEngine.Color;
using Vector3 = UnityEngine.Vector3;

namespace BelbeVo.Tests
{
    public class StorageTests : HostTest
    {
        [Fact]
        public void WrittenPresetIsListedAndLoadsBack()
        {
            var plugin = StartPlugin();
            var transform = new LocalTransformConfig(new Vector3(0, 0, 0.5f), new Vector3(0, 90, 0), new Vector3(1, 1, 2));
            Assert.True(PresetsStorage.Instance.TryWritePreset(new ModuleGroupPresetV1(transform, new IModuleConfig[0]), "Mine"));

            // Refresh re-reads the folder so the new file is listed.
            PresetsStorage.Instance.Refresh();

            // "None" is listed ahead of the stored presets.
            Assert.Equal(new[] { "None", "Mine" }, PresetsStorage.Instance.GetAllOptionsAbstract(false).Select(o => o.Id));
            Assert.True(PresetsStorage.Instance.GetOptionOrDefault("Mine").TryLoad(out var preset, out _));
            Assert.Equal(transform, preset.LocalTransform);
            // An unknown id falls back to the empty preset option, which loads successfully.
            Assert.Same(PresetsStorage.EmptyPresetOption.Preset, GetPreset("Unknown"));
            plugin.Exit();
        }

        [Fact]
        public void BadModuleEntriesComeBackAsErrorEntries()
        {
            var plugin = StartPlugin();
            // Three bad entries: an unknown module id, a bare number, and an object with an id but
            // no version or config. Each loads as an ErrorModuleConfig carrying its reason, the
            // first with its raw JSON, and the preset as a whole still loads.
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Odd.json"),
                @"{""Version"": 1, ""LocalTransform"": {}, ""Modules"": [{""ModuleId"": ""someone.unknown"", ""Version"": 1, ""Config"": {}}, 42, {""ModuleId"": ""x""}]}");
            File.WriteAllText(Path.Combine(ModFolder, "Presets", "Future.json"), @"{""Version"": 2, ""LocalTransform"": {}, ""Modules"": []}");
            PresetsStorage.Instance.Refresh();

            var modules = GetPreset("Odd").Modules.Cast<ErrorModuleConfig>().ToArray();

            Assert.Equal("Module not found: someone.unknown", modules[0].FailReason);
            Assert.Equal("someone.unknown", modules[0].RawConfig.Value<string>("ModuleId"));
            Assert.StartsWith("Internal error", modules[1].FailReason);
            Assert.Equal("Corrupted config format", modules[2].FailReason);
            Assert.Equal("!Error!", modules[0].DisplayName);
            // An empty LocalTransform object gives a scale of one.
            Assert.Equal(Vector3.one, GetPreset("Odd").LocalTransform.Scale);
            // A preset file at Version 2 is refused, with a reason that mentions the version.
            Assert.False(PresetsStorage.Instance.GetOptionOrDefault("Future").TryLoad(out _, out var reason));
            Assert.Contains("version", reason);
            plugin.Exit();
        }

        [Fact]
        public void CustomTexturesAreListedAndLoaded()
        {
            var plugin = StartPlugin();
            SaveImage("Red.png", 3, 2, System.Drawing.Color.Red, ImageFormat.Png);
            SaveImage("Blue.jpg", 8, 4, System.Drawing.Color.Blue, ImageFormat.Jpeg);
            CustomTexturesStorage.Instance.Refresh();

            // The empty id comes first, then one option per image, named without its extension.
            Assert.Equal(new[] { "", "Blue", "Red" }, CustomTexturesStorage.Instance.GetAllOptionsAbstract(false).Select(o => o.Id));
            var red = CustomTexturesStorage.Instance.LoadOrError("Red");
            Assert.Equal((3, 2), (red.width, red.height));
            // PNG keeps the colour exactly; JPEG is lossy, so the blue image is checked only for a
            // strong blue channel.
            Assert.Equal(Color.red, red.GetPixel(2, 1));
            var blue = CustomTexturesStorage.Instance.LoadOrError("Blue");
            Assert.Equal((8, 4), (blue.width, blue.height));
            Assert.True(blue.GetPixel(4, 2).b > 0.9f);
            // An unknown name returns BundleLoader.Textures.missingTexture itself.
            Assert.Same(BundleLoader.Textures.missingTexture, CustomTexturesStorage.Instance.LoadOrError("Gone"));
            plugin.Exit();
        }

        private static IModuleGroupPreset GetPreset(string id)
        {
            Assert.True(PresetsStorage.Instance.GetOptionOrDefault(id).TryLoad(out var preset, out var reason), reason);
            return preset;
        }

        /// <summary>
        /// Writes a single-colour image of the given size into the Textures folder.
        /// </summary>
        private static void SaveImage(string fileName, int width, int height, System.Drawing.Color color, ImageFormat format)
        {
            using var bitmap = new Bitmap(width, height);
            for (var x = 0; x < width; x++)
            for (var y = 0; y < height; y++)
                bitmap.SetPixel(x, y, color);
            bitmap.Save(Path.Combine(ModFolder, "Textures", fileName), format);
        }
    }
}
