/*
 * Sizes the particle system by particle count and mesh resolutions; the JSON constructor sets all
 * three to 1.
 */
using System;
using Newtonsoft.Json;

namespace BelbeVo.ParticleSystems
{
    [Serializable]
    public struct VFXMeshSettings
    {
        [JsonConstructor]
        public VFXMeshSettings(int a)
        {
            ParticlesCount = 1;
            HorizontalResolution = 1;
            VerticalResolution = 1;
        }
        
        public int ParticlesCount;
        public int HorizontalResolution;
        public int VerticalResolution;
    }
}
