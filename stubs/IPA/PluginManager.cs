// Stand-in for BSIPA's PluginManager: it answers for the plug-ins that the host's part says are
// installed. SiraUtil always is; its stand-in lives in this assembly.
using System.Collections.Generic;
using System.Reflection;

namespace IPA.Loader
{
    public sealed class PluginMetadata
    {
        internal PluginMetadata(Assembly assembly)
        {
            Assembly = assembly;
        }

        public Assembly Assembly { get; }
    }

    public static class PluginManager
    {
        private static readonly Dictionary<string, PluginMetadata> Installed = new Dictionary<string, PluginMetadata>
        {
            ["SiraUtil"] = new PluginMetadata(typeof(PluginManager).Assembly)
        };

        public static PluginMetadata GetPluginFromId(string id) => Installed.TryGetValue(id, out var plugin) ? plugin : null;

        /// <summary>
        /// Stand-in only: reports the plug-in as installed, with its types in the given assembly, or
        /// as missing when the assembly is null.
        /// </summary>
        public static void SetInstalled(string id, Assembly assembly)
        {
            if (assembly == null) Installed.Remove(id);
            else Installed[id] = new PluginMetadata(assembly);
        }
    }
}
