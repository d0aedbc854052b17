/*
 * Builds static meshes that give each particle a grid of vertices, UVs and triangles, splitting
 * the particles across as many meshes as the 65535-vertex limit needs. CreateMeshesArray fixes
 * each mesh's particle share and the global index of its first particle. The private constructor
 * fills the vertex and UV arrays, then the triangles, then sets fixed bounds. Vertex indices
 * restart at 0 in every mesh, while the second UV channel carries the global particle index.
 */
using System;

namespace BelbeVo.ParticleSystems
{
    /// <summary>
    /// Builds static grid meshes with one (h+1)×(v+1) vertex patch per particle. Particles are
    /// split across several meshes so that no mesh exceeds 65535 vertices.
    /// </summary>
    public class VFXMesh
    {
        /// <summary>
        /// This is the vertex limit of meshes with 16-bit indices, Unity's default mesh index
        /// format.
        /// </summary>
        private const int MaxVerticesPerMesh = 65535;
        /// <summary>
        /// Vertices in this mesh: its particle count times (h+1)×(v+1).
        /// </summary>
        public readonly int VertexCount;
        public readonly UnityEngine.Mesh Mesh;

        /// <summary>
        /// For h = 3, v = 1 and 20000 particles: 8 vertices per particle, 8191 particles per mesh,
        /// and 3 meshes of 8191, 8191 and 3618 particles.
        /// </summary>
        public static VFXMesh[] CreateMeshesArray(int particlesCount, int horizontalResolution, int verticalResolution)
        {
            int verticesPerParticle = (horizontalResolution + 1) * (verticalResolution + 1);
            // Throws when even one particle's grid cannot fit in a single mesh.
            if (verticesPerParticle > MaxVerticesPerMesh)
            {
                throw new Exception("Too many vertices per particle!");
            }

            int maxParticlesPerMesh = UnityEngine.Mathf.FloorToInt((float)MaxVerticesPerMesh / verticesPerParticle);
            // A particle count of 0 gives 0 meshes and an empty array.
            int meshesCount = UnityEngine.Mathf.CeilToInt((float)particlesCount / maxParticlesPerMesh);

            VFXMesh[] result = new VFXMesh[meshesCount];
            int particlesLeft = particlesCount;

            for (int i = 0; i < meshesCount; i++)
            {
                int particlesInThisMesh = particlesLeft > maxParticlesPerMesh
                    ? maxParticlesPerMesh
                    : particlesLeft;

                // Every mesh before the last is full, so the global index of this mesh's first
                // particle is i times the per-mesh maximum.
                int indexOffset = i * maxParticlesPerMesh;

                result[i] = new VFXMesh(particlesInThisMesh, horizontalResolution, verticalResolution, indexOffset);

                particlesLeft -= particlesInThisMesh;
            }

            return result;
        }

        private VFXMesh(int particlesCount, int horizontalResolution, int verticalResolution, int indexOffset)
        {
            _particlesCount = particlesCount;
            _horizontalResolution = horizontalResolution;
            _verticalResolution = verticalResolution;

            _columnsPerParticle = horizontalResolution + 1;
            _rowsPerParticle = verticalResolution + 1;
            _verticesPerParticle = _columnsPerParticle * _rowsPerParticle;

            VertexCount = _particlesCount * _verticesPerParticle;

            CreateVertexDataArrays(indexOffset, out var vertices, out var uv, out var uv2);

            // Vertices are assigned before triangles so every index already refers to an existing
            // vertex; bounds come last and replace the ones Unity computes from the vertices with
            // a fixed box of size 50 centred on the origin.
            Mesh = new UnityEngine.Mesh
            {
                vertices = vertices,
                triangles = CreateTrianglesArray(),
                uv = uv,
                uv2 = uv2,
                bounds = new UnityEngine.Bounds(UnityEngine.Vector3.zero,
                    UnityEngine.Vector3.one * 50)
            };
        }

        private void CreateVertexDataArrays(
            int indexOffset,
            out UnityEngine.Vector3[] vertices,
            out UnityEngine.Vector2[] uv0,
            out UnityEngine.Vector2[] uv1)
        {
            vertices = new UnityEngine.Vector3[VertexCount];
            uv0 = new UnityEngine.Vector2[VertexCount];
            uv1 = new UnityEngine.Vector2[VertexCount];

            int vertexIndex = 0;

            for (int localParticleIndex = 0; localParticleIndex < _particlesCount; localParticleIndex++)
            {
                // The global index, not the local one, goes into the second UV channel.
                int particleIndex = localParticleIndex + indexOffset;

                for (int rowIndex = 0; rowIndex < _rowsPerParticle; rowIndex++)
                {
                    // Each particle owns rowsPerParticle consecutive rows; with 2 rows, particle 2
                    // row 1 gives 5.
                    int pixelYIndex = particleIndex * _rowsPerParticle + rowIndex;

                    for (int columnIndex = 0; columnIndex < _columnsPerParticle; columnIndex++)
                    {
                        // u and v run from 0 to 1 across the grid; with h = 3, columns 0 to 3 give
                        // u = 0, 1/3, 2/3 and 1.
                        float u = (float)columnIndex / _horizontalResolution;
                        float v = (float)rowIndex / _verticalResolution;

                        // Maps 0..1 to −1..1 in x and y on the z = 0 plane, so every particle's
                        // grid occupies the same square.
                        vertices[vertexIndex] = new UnityEngine.Vector3((u - 0.5f) * 2, (v - 0.5f) * 2, 0);
                        uv0[vertexIndex] = new UnityEngine.Vector2(u, v);
                        // x carries the global particle index and y the row index computed above.
                        uv1[vertexIndex] = new UnityEngine.Vector2(particleIndex, pixelYIndex);

                        vertexIndex += 1;
                    }
                }
            }
        }

        private int[] CreateTrianglesArray()
        {
            // Each grid cell becomes two triangles, so 6 indices per cell; h = 3, v = 1 gives 18
            // per particle.
            int quadsPerParticle = _horizontalResolution * _verticalResolution;
            int[] triangles = new int[_particlesCount * quadsPerParticle * 6];

            for (int localParticleIndex = 0; localParticleIndex < _particlesCount; localParticleIndex++)
            {
                for (int verticalQuadIndex = 0; verticalQuadIndex < _verticalResolution; verticalQuadIndex++)
                {
                    for (int horizontalQuadIndex = 0; horizontalQuadIndex < _horizontalResolution; horizontalQuadIndex++)
                    {
                        int thisQuadIndex = localParticleIndex * quadsPerParticle +
                                            verticalQuadIndex * _horizontalResolution + horizontalQuadIndex;

                        // The four calls fetch the cell's corners at (column, row), (column+1,
                        // row), (column, row+1) and (column+1, row+1).
                        int thisQuadRightIndex = GetVertexIndex(localParticleIndex, horizontalQuadIndex,
                            verticalQuadIndex);

                        int topRightQuadRightIndex = GetVertexIndex(localParticleIndex, horizontalQuadIndex + 1,
                            verticalQuadIndex);

                        int thisQuadTopIndex = GetVertexIndex(localParticleIndex, horizontalQuadIndex,
                            verticalQuadIndex + 1);

                        int topRightQuadTopIndex = GetVertexIndex(localParticleIndex, horizontalQuadIndex + 1,
                            verticalQuadIndex + 1);

                        int quadArrayOffset = thisQuadIndex * 6;

                        // First triangle: (column+1, row+1), (column, row+1), (column, row).
                        triangles[quadArrayOffset] = topRightQuadTopIndex;
                        triangles[quadArrayOffset + 1] = thisQuadTopIndex;
                        triangles[quadArrayOffset + 2] = thisQuadRightIndex;

                        int secondTriangleOffset = quadArrayOffset + 3;

                        // Second triangle: (column, row), (column+1, row), (column+1, row+1); it
                        // shares the diagonal with the first and keeps the same winding.
                        triangles[secondTriangleOffset] = thisQuadRightIndex;
                        triangles[secondTriangleOffset + 1] = topRightQuadRightIndex;
                        triangles[secondTriangleOffset + 2] = topRightQuadTopIndex;
                    }
                }
            }

            return triangles;
        }

        /// <summary>
        /// Local to this mesh, so indices stay below VertexCount; with 4 columns and 8 vertices per
        /// particle, particle 1, row 1, column 2 gives 8 + 4 + 2 = 14.
        /// </summary>
        private int GetVertexIndex(int localParticleIndex, int columnIndex, int rowIndex) =>
            _verticesPerParticle * localParticleIndex + rowIndex * _columnsPerParticle + columnIndex;

        private readonly int _particlesCount;
        private readonly int _horizontalResolution;
        private readonly int _verticalResolution;

        private readonly int _verticesPerParticle;

        private readonly int _columnsPerParticle;
        private readonly int _rowsPerParticle;
    }
}
