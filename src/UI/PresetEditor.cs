/*
 * Static entry points that edit the shared editor state: module list, selection, preset name,
 * transform and the open flag. OpenEditor clears the list and then loads the stored preset. It
 * falls back to defaults when the id is unknown, is "None", or fails to load. It selects the first
 * module before raising IsOpened, so listeners see a filled list when the editor appears. Adding a
 * module selects it, and removing one reselects the first remaining module.
 */
using System.Collections.Generic;
using System.Linq;
using BelbeVo.Storages;

namespace BelbeVo.UI
{
    internal static class PresetEditor
    {
        public static void AddModule(ISaberModule module)
        {
            AddModuleConfig(module.CreateDefaultConfigInternal());
        }

        public static void AddModuleConfig(IModuleConfig config)
        {
            EditorState.GroupConfig.ModuleConfigs.AddItem(config);
            EditorState.SelectedConfig.SetValue(config, null);
        }

        public static void ClearConfig()
        {
            EditorState.GroupConfig.ModuleConfigs.Clear();
        }

        public static void MergeLoad(IEnumerable<IModuleConfig> moduleConfigs)
        {
            EditorState.GroupConfig.ModuleConfigs.AddFrom(moduleConfigs);
        }

        private static void SelectFirstAvailableModule()
        {
            EditorState.SelectedConfig.SetValue(
                EditorState.GroupConfig.ModuleConfigs.Items.FirstOrDefault(), null);
        }

        public static void RemoveModule(IModuleConfig moduleConfig)
        {
            EditorState.GroupConfig.ModuleConfigs.RemoveItem(moduleConfig);
            // Selection falls back to the first module, or to null when the list is now empty.
            SelectFirstAvailableModule();
        }

        public static void SavePresetFile()
        {
            PresetsStorage.Instance.TryWritePreset(
                EditorState.GroupConfig.CreatePreset(), EditorState.PresetName.Value);
            // The result of TryWritePreset is ignored, so the reload runs whether or not the write
            // succeeded.
            MainPluginConfig.MassReload();
        }

        public static void ReopenEditor()
        {
            // Raises the flag without clearing or reloading, so the current list and name are
            // kept.
            EditorState.IsOpened.SetValue(true, null);
        }

        public static void OpenEditor(string presetId)
        {
            ClearConfig();

            IStorageOption<IModuleGroupPreset> existingOption
                = PresetsStorage.Instance.GetOptionOrDefault(presetId);
            // Fallback path: an empty list, the identity transform and the name "NewPreset".
            if (existingOption != null &&
                existingOption.Id != "None" &&
                existingOption.TryLoad(out IModuleGroupPreset preset, out _))
            {
                MergeLoad(preset.Modules);
                EditorState.GroupConfig.LocalTransform.SetValue(preset.LocalTransform, null);
                EditorState.PresetName.SetValue(existingOption.DisplayName, null);

            }
            else
            {
                EditorState.GroupConfig.LocalTransform.SetValue(LocalTransformConfig.Identity, null);
                EditorState.PresetName.SetValue("NewPreset", null);
            }
            
            SelectFirstAvailableModule();
            EditorState.IsOpened.SetValue(true, null);
        }

        public static void CloseEditor()
        {
            EditorState.IsOpened.SetValue(false, null);
        }
    }
}
