/*
 * Spawn settings are split between CPU and GPU. The lifetimes and spawning period go to the spawn
 * controller, the other floats go into the GPU settings struct, and SpawnDriver yields a spawn
 * multiplier.
 */
using System;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    [Serializable]
    public struct VFXSpawnSettings
    {
        /// <summary>
        /// Lifetimes and SpawningPeriod are in seconds; SpawningPeriod is compared with the time
        /// since the particle spawned.
        /// </summary>
        [JsonConstructor]
        public VFXSpawnSettings(int a)
        {
            MinLifetime = 0f;
            MaxLifetime = 1f;
            SpawningPeriod = 0f;
            MinBladeOffset = 0f;
            MaxBladeOffset = 1f;
            MinParticleMass = 1f;
            MaxParticleMass = 1f;
            RandomSpawnVelocity = 0f;
            BladeInertiaMultiplier = 1f;
            SizeVariation = Vector2.zero;
            SpawnDriver = SpawnDriverSettings.None;
        }
        
        /// <summary>
        /// Each particle's lifetime is drawn with Random.Range between these two values.
        /// </summary>
        public float MinLifetime;
        public float MaxLifetime;
        public float SpawningPeriod;
        public float MinBladeOffset;
        public float MaxBladeOffset;
        public float MinParticleMass;
        public float MaxParticleMass;
        public float RandomSpawnVelocity;
        public float BladeInertiaMultiplier;
        /// <summary>
        /// This is uploaded as two floats at the end of the GPU settings struct.
        /// </summary>
        public Vector2 SizeVariation;
        public SpawnDriverSettings SpawnDriver;
    }
}
