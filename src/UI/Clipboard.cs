using System;
using Newtonsoft.Json.Linq;

namespace BelbeVo.UI
{
    /// <summary>
    /// Holds one module config, kept as its serialized JSON, so every read deserializes a new,
    /// independent config.
    /// </summary>
    internal static class Clipboard
    {
        private static string? _storedConfig;

        private static event Action? StateChanged;

        public static bool HasStoredConfig => _storedConfig != null;

        public static string StoredConfigName { get; private set; } = string.Empty;

        /// <summary>
        /// The listener is also called at once with the current state.
        /// </summary>
        public static void AddStateListener(Action listener)
        {
            StateChanged += listener;
            listener();
        }

        public static void RemoveStateListener(Action listener)
        {
            StateChanged -= listener;
        }

        /// <summary>
        /// A config whose module is not registered cannot be serialized and is not stored.
        /// </summary>
        public static bool TryWriteModuleConfig(IModuleConfig moduleConfig)
        {
            if (!ModulesManager.TrySerializeModuleConfig(moduleConfig, out JObject json))
            {
                return false;
            }

            _storedConfig = json.ToString();
            StoredConfigName = moduleConfig.DisplayName;
            StateChanged?.Invoke();
            return true;
        }

        public static bool TryReadModuleConfig(out IModuleConfig moduleConfig)
        {
            if (_storedConfig == null)
            {
                moduleConfig = null!;
                return false;
            }

            moduleConfig = ModulesManager.DeserializeModuleConfig(JObject.Parse(_storedConfig));
            return true;
        }
    }
}
