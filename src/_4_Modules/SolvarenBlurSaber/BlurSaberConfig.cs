/*
 * Stores the blur saber module's saved settings as one observable value that Json.NET writes
 * through that value type's own converter. Each new config seeds the value from a freshly built
 * default set.
 */
using Newtonsoft.Json;
using BelbeVo.Sabers;

namespace BelbeVo._4_Modules.SolvarenBlurSaber
{
    internal class BlurSaberConfig : AbstractModuleConfig
    {
        /// <summary>
        /// The module class returns this same constant as its ModuleId, so both report one
        /// identifier.
        /// </summary>
        public const string Id = "ixlanix.blur-saber";
        public override string ModuleId => Id;
        public override int Version => 1;

        /// <summary>
        /// The attribute makes Json.NET use the observable value's own converter for this readonly
        /// member.
        /// </summary>
        [JsonConverter(typeof(SlowObservableValue<BlurSaber.Settings>.Converter))] 
        public readonly SlowObservableValue<BlurSaber.Settings> SaberSettings;
        
        [JsonConstructor]
        public BlurSaberConfig()
        {
            SaberSettings = new SlowObservableValue<BlurSaber.Settings>(DefaultSaberSettings);
        }

        /// <summary>
        /// An expression-bodied property with new(), so every read builds a new default settings
        /// value.
        /// </summary>
        private static BlurSaber.Settings DefaultSaberSettings => new()
        {
            zOffsetFrom = -0.17f,
            zOffsetTo = 1f,
            thickness = 1f,
            saberProfile = BlurMeshBuilder.DefaultSaberProfile,
            startCap = true,
            endCap = true,
            verticalResolution = 20,
            horizontalResolution = 10,
            renderQueue = 3002,
            cullMode = BlurSaberCullMode.Back,
            depthWrite = false,
            blurFrames = 2f,
            glowMultiplier = 1f,
            handleRoughness = 2f,
            handleColor = new UnityEngine.Color(0.1f, 0.1f, 0.1f, 0f),
            maskSettings = BlurSaberMask.DefaultSettings,
        };
    }
}
