// Stand-in for UnityEngine.Input's keys: the host's part presses and releases them.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only these key codes exist in this stub, with Unity's numbers.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        Mouse0 = 323,
        Mouse1 = 324
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);

        /// <summary>
        /// Stand-in only.
        /// </summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) HeldKeys.Add(key);
            else HeldKeys.Remove(key);
        }
    }
}
