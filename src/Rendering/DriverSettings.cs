using Newtonsoft.Json;
using System;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// One driver of a material: the value it reads, how fast it may rise and fall, and its mappings.
    /// </summary>
    [Serializable]
    public struct DriverSettings
    {
        /// <summary>
        /// When valueType is None the driver reads 0.
        /// </summary>
        public DriverValueType valueType;
        public float increaseResistance;
        public float decreaseResistance;
        public SolvarenMaterialMappings mappings;

        public static DriverSettings None => new DriverSettings(0);

        /// <summary>
        /// Json.NET uses this constructor, so fields absent from the JSON keep these defaults.
        /// </summary>
        [JsonConstructor]
        public DriverSettings(int a)
        {
            valueType = DriverValueType.None;
            increaseResistance = 0f;
            decreaseResistance = 0f;
            mappings = SolvarenMaterialMappings.Identity;
        }
    }
}
