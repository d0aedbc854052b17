using System;
using System.IO;
using BelbeVo;
using IPA.Loader;
using IPA.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelbeVo.Tests
{
    /// <summary>
    /// The plug-in keeps static state, as in the game, so every test shares one UserData folder and
    /// starts the plug-in through the loader stand-in the way the game does.
    /// </summary>
    public abstract class HostTest
    {
        private static readonly string UserData = Path.Combine(Path.GetTempPath(), "BelbeVo.Tests." + Guid.NewGuid().ToString("N"));

        protected static string ModFolder => Path.Combine(UserData, "BelbeVo");

        protected HostTest()
        {
            UnityGame.UserDataPath = UserData;
        }

        /// <summary>
        /// Starts the plug-in over a mod folder holding only the given files.
        /// </summary>
        protected static LoadedPlugin StartPlugin(string mainConfig = null, string preferences = null)
        {
            if (Directory.Exists(ModFolder)) Directory.Delete(ModFolder, true);
            Directory.CreateDirectory(ModFolder);
            if (mainConfig != null) File.WriteAllText(Path.Combine(ModFolder, "MainConfig.json"), mainConfig);
            if (preferences != null) File.WriteAllText(Path.Combine(ModFolder, "Preferences.json"), preferences);
            return PluginLoader.Start(typeof(Plugin).Assembly);
        }
    }
}
