/*
 * Physics settings are uploaded byte for byte as one 28-byte GPU element, so the field order is
 * the layout the compute shader reads. The JSON constructor sets defaults.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    [Serializable]
    public struct VFXPhysicsSettings
    {
        [JsonConstructor]
        public VFXPhysicsSettings(int a)
        {
            DampingCoefficient = 1f;
            TurbulenceScale = 2f;
            TurbulenceTimeScale = 0.2f;
            TurbulencePower = 1f;
            Gravity = Vector3.zero;
        }
        
        public float DampingCoefficient;
        public float TurbulenceScale;
        public float TurbulenceTimeScale;
        public float TurbulencePower;
        public Vector3 Gravity;
    }
}
