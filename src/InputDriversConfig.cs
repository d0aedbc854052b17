/*
 * Serialisable settings for the six input drivers. By default, A to F map to the primary button,
 * secondary button, trigger, grip and the two components of the primary 2D axis. The int
 * constructors are the JSON constructors, so Json.NET starts from these defaults and then
 * overwrites the fields that appear in the data.
 */
using System;
using Newtonsoft.Json;

namespace BelbeVo
{
    [Serializable]
    public struct InputDriversConfig
    {
        public InputDriverSettings inputDriverA;
        public InputDriverSettings inputDriverB;
        public InputDriverSettings inputDriverC;
        public InputDriverSettings inputDriverD;
        public InputDriverSettings inputDriverE;
        public InputDriverSettings inputDriverF;

        /// <summary>
        /// The parameter is unused; it only gives the struct a constructor that Json.NET can call.
        /// </summary>
        [JsonConstructor]
        public InputDriversConfig(int _)
        {
            inputDriverA = DefaultA();
            inputDriverB = DefaultB();
            inputDriverC = DefaultC();
            inputDriverD = DefaultD();
            inputDriverE = DefaultE();
            inputDriverF = DefaultF();
        }

        public static InputDriversConfig Default()
        {
            // Uses the object initializer rather than the int constructor, but yields the same six
            // defaults.
            return new InputDriversConfig
            {
                inputDriverA = DefaultA(),
                inputDriverB = DefaultB(),
                inputDriverC = DefaultC(),
                inputDriverD = DefaultD(),
                inputDriverE = DefaultE(),
                inputDriverF = DefaultF()
            };
        }

        public static InputDriverSettings DefaultA() => CreateDefault("PrimaryButton");

        public static InputDriverSettings DefaultB() => CreateDefault("SecondaryButton");

        public static InputDriverSettings DefaultC() => CreateDefault("Trigger");

        public static InputDriverSettings DefaultD() => CreateDefault("Grip");

        public static InputDriverSettings DefaultE() => CreateDefault("Primary2DAxis.x");

        public static InputDriverSettings DefaultF() => CreateDefault("Primary2DAxis.y");

        /// <summary>
        /// Each default uses the automatic source and is neither inverted nor a toggle; threshold 1
        /// means that, if toggling is switched on, the input must reach 1 to count as pressed.
        /// </summary>
        private static InputDriverSettings CreateDefault(string featureName)
        {
            return new InputDriverSettings
            {
                inputFeatureName = featureName,
                source = InputDriverSource.Auto,
                invert = false,
                isToggle = false,
                toggleThreshold = 1f
            };
        }
    }

    [Serializable]
    public struct InputDriverSettings
    {
        public string inputFeatureName;
        public InputDriverSource source;
        public bool invert;
        public bool isToggle;
        public float toggleThreshold;

        [JsonConstructor]
        public InputDriverSettings(int _)
        {
            // A standalone settings value gets an empty feature name, unlike the per-slot defaults
            // above.
            inputFeatureName = string.Empty;
            source = InputDriverSource.Auto;
            invert = false;
            isToggle = false;
            toggleThreshold = 1f;
        }
    }
}
