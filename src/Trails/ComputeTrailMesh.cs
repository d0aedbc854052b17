using BelbeVo.ParticleSystems;
using UnityEngine;

namespace BelbeVo.Trails
{
    internal static class ComputeTrailMesh
    {
        /// <summary>
        /// The grid of a single particle: one vertex row per node of the trail.
        /// </summary>
        public static Mesh CreateNewMesh(int horizontalResolution, int verticalResolution) =>
            VFXMesh.CreateMeshesArray(1, horizontalResolution, verticalResolution)[0].Mesh;
    }
}
