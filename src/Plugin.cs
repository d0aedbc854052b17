/*
 * The mod loader starts this class. The constructor keeps the logger for the whole mod, start-up
 * runs each set-up step, and exit removes the Harmony patches. The steps run in the listed order:
 * the user-data folder and storages first, then the module registry, the configs and the editor
 * state, with the patches last. Each failure is contained in its own step.
 */
using System;
using System.IO;
using BelbeVo._4_Modules.SolvarenBlurSaber;
using BelbeVo._4_Modules.SolvarenErrorModule;
using BelbeVo._4_Modules.SolvarenPointsVFX;
using BelbeVo._4_Modules.SolvarenRibbonsVFX;
using BelbeVo._4_Modules.SolvarenSimpleTrail;
using BelbeVo._4_Modules.SolvarenSparksVFX;
using BelbeVo._4_Modules.SolvarenVanillaSaber;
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
        /// <summary>
        /// Set in the constructor; null! silences the nullable warning until the loader calls it.
        /// </summary>
        internal static IPALogger Log { get; private set; } = null!;

        /// <summary>
        /// Computed on each access, so a UserDataPath set before start-up is used.
        /// </summary>
        internal static string UserDataDirectory => Path.Combine(UnityGame.UserDataPath, nameof(BelbeVo));
        internal static string MainConfigPath => Path.Combine(UserDataDirectory, "MainConfig.json");
        internal static string PreferencesConfigPath => Path.Combine(UserDataDirectory, "Preferences.json");

        [Init]
        public Plugin(IPALogger logger)
        {
            Log = logger;
        }

        /// <summary>
        /// A duty that throws is logged and turns PluginState.IsHealthy off; the others still run.
        /// </summary>
        [OnStart]
        public void OnApplicationStart()
        {
            RunStartupDuty(InitializeStorages);
            RunStartupDuty(RegisterModules);
            RunStartupDuty(PluginConfig.Load);
            RunStartupDuty(MainPluginConfig.Initialize);
            RunStartupDuty(EditorState.Initialize);
            RunStartupDuty(HarmonyHelper.ApplyPatches);
        }

        [OnExit]
        public void OnApplicationQuit()
        {
            // Removes the patches that the last start-up step applied.
            HarmonyHelper.RemovePatches();
        }

        internal static void Error(string message)
        {
            Log.Error(message);
        }

        private static void InitializeStorages()
        {
            // CreateDirectory leaves an existing folder as it is.
            Directory.CreateDirectory(UserDataDirectory);
            PresetsStorage.Instance.Refresh();
            CustomTexturesStorage.Instance.Refresh();
        }

        /// <summary>
        /// The error module is hidden from the editor; it writes entries that failed to load back
        /// unchanged.
        /// </summary>
        private static void RegisterModules()
        {
            ModulesManager.RegisterModule(new BlurSaberModule());
            ModulesManager.RegisterModule(new VanillaSaberModule());
            ModulesManager.RegisterModule(new SimpleTrailModule());
            ModulesManager.RegisterModule(new PointsVFXModule());
            ModulesManager.RegisterModule(new RibbonsVFXModule());
            ModulesManager.RegisterModule(new SparksVFXModule());
            ModulesManager.RegisterModule(new ErrorModule());
        }

        private void RunStartupDuty(Action duty)
        {
            try
            {
                duty();
            }
            catch (Exception e)
            {
                // duty.Method.Name names the failing step in the log, such as InitializeStorages
                // or Load.
                Log.Critical($"Start-up step {duty.Method.Name} failed! {e}");
                PluginState.IsHealthy.SetValue(false, this);
            }
        }
    }
}
