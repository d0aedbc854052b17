using System;
using System.IO;
using BelbeVo.Storages;
using IPA;
using IPA.Utilities;
using IPALogger = IPA.Logging.Logger;

namespace BelbeVo
{
    /// <summary>
    /// The plug-in class the mod loader starts. Its files live in UserData/BelbeVo.
    /// </summary>
    [Plugin(RuntimeOptions.SingleStartInit)]
    public class Plugin
    {
        internal static IPALogger Log { get; private set; } = null!;

        internal static string UserDataDirectory => Path.Combine(UnityGame.UserDataPath, nameof(BelbeVo));
        internal static string MainConfigPath => Path.Combine(UserDataDirectory, "MainConfig.json");
        internal static string PreferencesConfigPath => Path.Combine(UserDataDirectory, "Preferences.json");

        [Init]
        public Plugin(IPALogger logger)
        {
            Log = logger;
        }

        /// <summary>
        /// A duty that throws is logged and turns PluginState.BoolValue off; the others still run.
        /// </summary>
        [OnStart]
        public void OnApplicationStart()
        {
            RunStartupDuty(InitializeStorages);
            RunStartupDuty(PluginConfig.Load);
            RunStartupDuty(MainPluginConfig.Initialize);
            RunStartupDuty(EditorState.Initialize);
            RunStartupDuty(HarmonyHelper.ApplyPatches);
        }

        [OnExit]
        public void OnApplicationQuit()
        {
            HarmonyHelper.RemovePatches();
        }

        internal static void Error(string message)
        {
            Log.Error(message);
        }

        private static void InitializeStorages()
        {
            Directory.CreateDirectory(UserDataDirectory);
            PresetsStorage.Instance.Refresh();
            CustomTexturesStorage.Instance.Refresh();
        }

        private void RunStartupDuty(Action duty)
        {
            try
            {
                duty();
            }
            catch (Exception e)
            {
                Log.Critical($"Start-up step {duty.Method.Name} failed! {e}");
                PluginState.BoolValue.SetValue(false, this);
            }
        }
    }
}
