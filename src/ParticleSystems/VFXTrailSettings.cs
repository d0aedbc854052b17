/*
 * Holds the trail length and works out how many curved segments it spans at a given frame rate.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    [Serializable]
    public struct VFXTrailSettings
    {
        [JsonConstructor]
        public VFXTrailSettings(int a)
        {
            Length = 0.2f;
        }
        
        public float Length;

        /// <summary>
        /// Segments equal Length times frames per second, rounded up; 0.25 at 64 fps gives 16.
        /// </summary>
        public int GetCurvedSegmentsPerTrail(int framesPerSecond)
        {
            float deltaTime = 1f / framesPerSecond;
            return Mathf.CeilToInt(Length / deltaTime);
        }
    }
}
