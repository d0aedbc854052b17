/*
 * Stores module group presets as JSON files in a Presets folder under the plugin's user data
 * directory, through the AbstractFilesStorage hooks it overrides. TryLoadItem reads a file through
 * TryDeserializePreset, which accepts only the ModuleGroupPresetV1 format. TryRemoveItem deletes a
 * file and marks the option list dirty. TryWritePreset saves a preset and logs any failure instead
 * of throwing. The option list always begins with a shared "None" preset that has an identity
 * transform and no modules, and it is also the default option.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace BelbeVo.Storages
{
    [UsedImplicitly]
    public partial class PresetsStorage : AbstractFilesStorage<IModuleGroupPreset, PresetsStorage>
    {
        /// <summary>
        /// One shared static instance serves as both the default option and the first list entry,
        /// so both refer to the same preset object.
        /// </summary>
        public static readonly BuiltInPresetStorageOption EmptyPresetOption = new BuiltInPresetStorageOption(
            "None",
            "None",
            new ModuleGroupPresetV1(LocalTransformConfig.Identity, Array.Empty<IModuleConfig>())
        );

        /// <summary>
        /// The path is computed once, when the instance is created, from Plugin.UserDataDirectory.
        /// </summary>
        protected override string DirectoryPath { get; } = Path.Combine(Plugin.UserDataDirectory, "Presets");

        public override IStorageOption<IModuleGroupPreset> GetDefaultOption()
        {
            return EmptyPresetOption;
        }

        /// <summary>
        /// For fileName "Glow" this writes Presets/Glow.json and replaces any existing file with
        /// that name. Any exception, from the disk or from Serialize, is logged through
        /// Plugin.Error and becomes a false return.
        /// </summary>
        internal bool TryWritePreset(ModuleGroupPresetV1 preset, string fileName)
        {
            try
            {
                File.WriteAllText(
                    Path.Combine(DirectoryPath, fileName + ".json"),
                    preset.Serialize().ToString()
                );

                return true;
            }
            catch (Exception exception)
            {
                Plugin.Error($"Failed to write preset! {fileName} {exception}");
            }

            return false;
        }

        protected override bool TryLoadItem(string absolutePath, out IModuleGroupPreset result, out string failReason)
        {
            return TryDeserializePreset(absolutePath, out result, out failReason);
        }

        /// <summary>
        /// Read errors, JSON parse errors and version errors are all caught and become false, with
        /// the exception message as the fail reason and preset set to null. Callers must check the
        /// return value before using preset.
        /// </summary>
        public static bool TryDeserializePreset(string absolutePath, out IModuleGroupPreset preset, out string failReason)
        {
            try
            {
                var jObject = JObject.Parse(File.ReadAllText(absolutePath));
                preset = DeserializePreset(jObject);
                failReason = "";
                
                return true;
            }
            catch (Exception exception)
            {
                preset = null!;
                failReason = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Dispatches on the format's Version key; an unknown version throws.
        /// </summary>
        private static IModuleGroupPreset DeserializePreset(JObject jObject)
        {
            // A missing Version key gives null, which never matches, so the message then ends with
            // nothing after the colon. A Version that is not an integer throws from Value<int>,
            // and the caller catches that too.
            var version = jObject.GetValue("Version")?.Value<int>();
            if (version != ModuleGroupPresetV1.Version)
                throw new Exception("Unsupported preset version: " + version);

            return ModuleGroupPresetV1.Deserialize(jObject);
        }

        /// <summary>
        /// MarkOptionsDirty runs only after a successful delete, so a failed delete leaves the
        /// cached options unchanged. File.Delete does not throw when the file is already gone, so
        /// that case still returns true.
        /// </summary>
        protected override bool TryRemoveItem(string absolutePath, out string failReason)
        {
            try
            {
                File.Delete(absolutePath);
                MarkOptionsDirty();
                failReason = "";
                return true;
            }
            catch (Exception exception)
            {
                failReason = exception.Message;
                return false;
            }
        }

        protected override void FillOptionsList()
        {
            // Always add empty preset as first option
            OptionsList.Add(EmptyPresetOption);
            base.FillOptionsList();
        }
    }
}
