/*
 * Sizes one trail: the two resolutions shape the mesh, and the trail length together with the
 * frame rate sets how many curved spline segments are kept.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace BelbeVo.Trails
{
    [Serializable]
    internal struct TrailMeshSettings
    {
        private const int NodesPerLinear = 2;
        private const int NodesPerHandles = 2;
        private const int NodesPerCurved = 4;
        
        public float TrailLength;

        public int HorizontalResolution;
        public int VerticalResolution;
    
        [JsonConstructor]
        public TrailMeshSettings(int a)
        {
            TrailLength = 0.16f;
            HorizontalResolution = 4;
            VerticalResolution = 60;
        }

        /// <summary>
        /// Two linear and two handle entries plus four per curved segment; for example, 15 segments
        /// need 64 entries.
        /// </summary>
        public int GetSplineBufferSize(int curvedSegmentsCount)
        {
            return NodesPerLinear + NodesPerHandles + (NodesPerCurved * curvedSegmentsCount);
        }

        /// <summary>
        /// Works out to TrailLength × fps rounded up: 0.16 at 90 FPS gives ceil(14.4) = 15.
        /// </summary>
        public int GetCurvedSegmentsPerTrail(int framesPerSecond)
        {
            var frameTime = 1 / (float)framesPerSecond;
            return Mathf.CeilToInt(TrailLength / frameTime);
        }
    }
}
