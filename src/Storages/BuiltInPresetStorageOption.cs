/*
 * A read-only struct that wraps a preset already held in memory as a storage option. Loading it
 * never fails: it hands back the same preset reference and an empty fail reason.
 */
namespace BelbeVo.Storages
{
    public readonly struct BuiltInPresetStorageOption : IStorageOption<IModuleGroupPreset>
    {
        public readonly IModuleGroupPreset Preset;
        
        public BuiltInPresetStorageOption(string optionId, string displayName, IModuleGroupPreset preset)
        {
            Id = optionId;
            DisplayName = displayName;
            Preset = preset;
        }

        public string Id { get; }
        public string DisplayName { get; }

        /// <summary>
        /// Preset can be the default null when the struct is default-constructed, and it is still
        /// returned with true.
        /// </summary>
        public bool TryLoad(out IModuleGroupPreset result, out string failReason)
        {
            failReason = "";
            result = Preset;
            return true;
        }
    }
}
