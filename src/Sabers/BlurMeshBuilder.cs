/*
 * Builds a closed tube mesh along local z for the blurred saber, with a cross-section radius that
 * follows a gradient profile. GenerateMesh first samples the profile into an array of slices in z
 * order. It then sizes one shared BlurMeshData from the slice count and the vertical resolution.
 * Each slice writes its own vertex and UV block into that data, each slice but the last stitches a
 * ring of quads to the next one, and the first and last slices can add flat caps. The filled
 * arrays go into a Unity Mesh, which is optimized and given normals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.Sabers
{
    public static class BlurMeshBuilder
    {
        /// <summary>
        /// Geometry inputs for GenerateMesh. zOffsetFrom and zOffsetTo bound the tube along z,
        /// thickness scales the profile through ThicknessToRadius, verticalResolution sets rows per
        /// half cross-section, and horizontalResolution sets the target slice spacing.
        /// </summary>
        [Serializable]
        public struct Settings
        {
            public float zOffsetFrom;
            public float zOffsetTo;
            public float thickness;
            public FloatGradient saberProfile;
            public bool startCap;
            public bool endCap;
            public int verticalResolution;
            public int horizontalResolution;

            /// <summary>
            /// Newtonsoft calls this constructor when deserializing, so fields absent from the JSON
            /// keep these defaults; the argument itself is never read. A struct made with new
            /// Settings() skips this constructor and gets all-zero fields.
            /// </summary>
            [JsonConstructor]
            public Settings(int a)
            {
                zOffsetFrom = -0.17f;
                zOffsetTo = 1f;
                thickness = 1f;
                saberProfile = DefaultSaberProfile;
                startCap = true;
                endCap = true;
                verticalResolution = 20;
                horizontalResolution = 10;
            }
        }

        /// <summary>
        /// With thickness 1, the radius is 0.0112 times the profile value, so the default profile
        /// is widest (0.0112) where it reaches 1 at ratio 0.135.
        /// </summary>
        public const float ThicknessToRadius = 0.0112f;
        public const float RadiusToThickness = 1 / ThicknessToRadius;

        /// <summary>
        /// A new gradient is built on each read, so callers can change the returned list without
        /// altering the default. Times run 0..1 along the tube and values are relative radius.
        /// </summary>
        public static FloatGradient DefaultSaberProfile => new FloatGradient
        {
            interpolationType = InterpolationType.Linear,
            controlPoints = new List<FloatGradient.ControlPoint>
            {
                new FloatGradient.ControlPoint(0f, 0.458f),
                new FloatGradient.ControlPoint(0.004f, 0.722f),
                new FloatGradient.ControlPoint(0.021f, 0.861f),
                new FloatGradient.ControlPoint(0.029f, 0.694f),
                new FloatGradient.ControlPoint(0.08f, 0.917f),
                new FloatGradient.ControlPoint(0.135f, 1f),
                new FloatGradient.ControlPoint(0.145f, 0.847f),
                new FloatGradient.ControlPoint(0.27f, 0.722f),
                new FloatGradient.ControlPoint(0.99f, 0.361f),
                new FloatGradient.ControlPoint(1f, 0.069f)
            }
        };

        public static Mesh GenerateMesh(Settings settings)
        {
            // Slices come back sorted by z, with each slice index equal to its array position,
            // which the vertex and ring indexing below relies on.
            var slices = AnalyzeCurve(settings, settings.horizontalResolution);

            var data = new BlurMeshData(settings.verticalResolution, slices.Length);

            foreach (var slice in slices)
            {
                slice.FillVertices(data);
            }

            // Only slices 0..n-2 create rings, since each ring joins a slice to the next one; a
            // single slice gives no rings.
            for (var ring = 0; ring < slices.Length - 1; ring++)
            {
                slices[ring].CreateRing(data);
            }

            // When a cap is off, its quad slots in Triangles are still allocated and keep index 0,
            // so they become degenerate triangles on vertex 0.
            if (settings.startCap)
            {
                slices.First().CreateStartCap(data);
            }

            if (settings.endCap)
            {
                slices.Last().CreateEndCap(data);
            }

            var mesh = new Mesh
            {
                name = "BlurMesh",
                vertices = data.Vertices,
                triangles = data.Triangles,
                uv = data.Uv0
            };
            mesh.Optimize();
            mesh.RecalculateNormals();

            return mesh;
        }

        private static BlurMeshSlice[] AnalyzeCurve(Settings settings, int horizontalResolution)
        {
            // Each point is a (z, radius) pair: x holds the z position within the settings range,
            // and y holds the profile value at that ratio times the radius.
            var xRange = new Range(settings.zOffsetFrom, settings.zOffsetTo);
            var points = new List<Vector2>();

            var radius = settings.thickness * ThicknessToRadius;

            void AddPoint(float ratio)
            {
                points.Add(new Vector2(xRange.GetValue(ratio), settings.saberProfile.Evaluate(ratio) * radius));
            }

            // Both ends are always sampled. The loop below skips control points at or before 0,
            // and for non-constant interpolation also those at or after 1, so these ends aren't
            // repeated.
            AddPoint(0f);
            AddPoint(1f);

            foreach (var cp in settings.saberProfile.controlPoints)
            {
                if (cp.time <= 0f)
                {
                    continue;
                }

                // With Constant interpolation the profile jumps at each control point. A sample
                // just before the point and one at it give a sharp step rather than a slope across
                // a whole slice. In this mode, control points at or past 1 are still added.
                if (settings.saberProfile.interpolationType == InterpolationType.Constant)
                {
                    AddPoint(cp.time - 0.000001f);
                }
                else if (cp.time >= 1f)
                {
                    continue;
                }

                AddPoint(cp.time);
            }

            // Sorting is needed before gap filling, because the ends were added first and the
            // control points may be listed in any order.
            points.Sort((a, b) => a.x.CompareTo(b.x));

            // Each gap gets floor(gap / sliceSize) evenly spaced extra samples. Example: a gap
            // covering 0.72 of the range with horizontalResolution 10 gets floor(7.2) = 7 points,
            // at 1/8 … 7/8 of the gap. A gap shorter than sliceSize gets none.
            var sliceSize = xRange.Amplitude / horizontalResolution;
            // The loop walks backwards from the last original point. New samples are appended past
            // the end of the list, so indices i-1 and i still refer to the sorted originals.
            for (var i = points.Count - 1; i > 0; i--)
            {
                var gap = new Range(points[i - 1].x, points[i].x);
                var count = Mathf.FloorToInt(gap.Amplitude / sliceSize);
                for (var j = 0; j < count; j++)
                {
                    var xValue = gap.GetValue((j + 1f) / (count + 1f));
                    // The z value is turned back into a ratio so AddPoint can evaluate the profile
                    // there.
                    AddPoint(xRange.GetRatio(xValue));
                }
            }

            // The second sort merges the appended samples into z order.
            points.Sort((a, b) => a.x.CompareTo(b.x));

            var result = new BlurMeshSlice[points.Count];
            for (var i = 0; i < result.Length; i++)
            {
                var point = points[i];
                // t is the slice's 0..1 position along the tube and becomes UV x. The list index
                // becomes the slice index, which places the slice's vertices in the shared arrays.
                var t = xRange.GetRatio(point.x);
                result[i] = new BlurMeshSlice(t, point.x, point.y, i);
            }

            return result;
        }
    }

    /// <summary>
    /// Holds the shared buffers and index arithmetic for the whole mesh. Each slice owns
    /// VerticesPerSlice consecutive vertices laid out as a loop: local indices 0..RowsCount-1 climb
    /// column 0 from row 0 to the top, and the rest come back down column 1. Example with
    /// verticalResolution 20: 21 rows and 42 vertices per slice, where index 21 is row 20 and index
    /// 41 is row 0 of column 1.
    /// </summary>
    internal class BlurMeshData
    {
        public readonly int RowsCount;
        public readonly int VerticesPerSlice;
        public readonly int TotalRings;

        public readonly int QuadsPerRing;
        public readonly int QuadsPerCap;

        public readonly Vector3[] Vertices;
        public readonly Vector2[] Uv0;
        public readonly int[] Triangles;

        public BlurMeshData(int verticalResolution, int slicesCount)
        {
            RowsCount = verticalResolution + 1;
            VerticesPerSlice = RowsCount * 2;
            QuadsPerRing = VerticesPerSlice;
            QuadsPerCap = verticalResolution;
            TotalRings = slicesCount - 1;

            // Triangles holds all ring quads first, in slice order, then the start cap and the end
            // cap, at six indices per quad. Example with verticalResolution 20 and 12 slices: 20*2
            // + 11*42 = 502 quads, or 3012 indices.
            var totalQuads = QuadsPerCap * 2 + TotalRings * QuadsPerRing;
            var verticesCount = VerticesPerSlice * slicesCount;
            Vertices = new Vector3[verticesCount];
            Uv0 = new Vector2[verticesCount];
            Triangles = new int[totalQuads * 2 * 3];
        }

        /// <summary>
        /// Caps come after every ring quad: capIndex 0 is the start cap and 1 is the end cap.
        /// </summary>
        public int GetTriangleArrayOffsetCap(int capIndex, int localQuadIndex)
        {
            return (QuadsPerRing * TotalRings + QuadsPerCap * capIndex + localQuadIndex) * 2 * 3;
        }

        public int GetTriangleArrayOffsetRing(int ringIndex, int localQuadIndex)
        {
            return (QuadsPerRing * ringIndex + localQuadIndex) * 2 * 3;
        }

        /// <summary>
        /// Folds a loop index back to a row. Indices below RowsCount map to themselves and higher
        /// ones count down, so with 21 rows, index 30 is row 11.
        /// </summary>
        public int GetRowIndex(int vertexLocalIndex)
        {
            return vertexLocalIndex < RowsCount ? vertexLocalIndex : VerticesPerSlice - 1 - vertexLocalIndex;
        }

        public int GetVertexGlobalIndex(int sliceIndex, int vertexLocalIndex)
        {
            return VerticesPerSlice * sliceIndex + vertexLocalIndex;
        }

        /// <summary>
        /// Row and column addressing into the same layout: column 0 is the rising half of the loop
        /// and column 1 the falling half. Any other column value throws.
        /// </summary>
        public int GetVertexGlobalIndexAlt(int sliceIndex, int rowIndex, int columnIndex)
        {
            return columnIndex switch
            {
                0 => VerticesPerSlice * sliceIndex + rowIndex,
                1 => VerticesPerSlice * sliceIndex + VerticesPerSlice - 1 - rowIndex,
                _ => throw new IndexOutOfRangeException()
            };
        }

        /// <summary>
        /// Wraps an index past the last vertex back to 0, so the ring quad at the last local index
        /// joins the bottom of column 1 back to the start of column 0.
        /// </summary>
        public int LoopVertexLocalIndex(int vertexLocalIndex)
        {
            return vertexLocalIndex % VerticesPerSlice;
        }
    }

    /// <summary>
    /// One cross-section of the tube at a fixed z. It writes its own vertex block and the triangles
    /// that start at it, using its slice index to locate both.
    /// </summary>
    internal class BlurMeshSlice
    {
        private readonly float _t;
        private readonly float _z;
        private readonly float _radius;
        private readonly int _sliceIndex;

        private const float Exponent = 4f;

        public BlurMeshSlice(float t, float z, float radius, int sliceIndex)
        {
            _t = t;
            _z = z;
            _radius = radius;
            _sliceIndex = sliceIndex;
        }

        public void FillVertices(BlurMeshData data)
        {
            for (var i = 0; i < data.VerticesPerSlice; i++)
            {
                var vertexGlobalIndex = data.GetVertexGlobalIndex(_sliceIndex, i);
                var rowIndex = data.GetRowIndex(i);

                // y runs from 0 at row 0 to 1 at the top row and also serves as the UV v
                // coordinate. The first RowsCount indices (column 0) sit on +x and the rest
                // (column 1) on -x.
                var y = (float)rowIndex / (data.RowsCount - 1);
                var x = i < data.RowsCount ? 1f : -1f;

                // beautify
                var radians = -1f + 2f * y;
                // Raising the angle to the 4th power packs rows near angle 0, the widest part of
                // each side, and the 1.5 factor stops the angle short of ±π/2. With 20 rows: row
                // 10 gives angle 0 (x = ±radius, height 0), row 15 gives 0.5^4*1.5 ≈ 0.094 rad,
                // and row 20 gives 1.5 rad, where x is about ±0.07 of the radius.
                radians = Mathf.Pow(Mathf.Abs(radians), Exponent) * Mathf.Sign(radians) * 1.5f;

                x *= Mathf.Cos(radians) * _radius;
                var height = Mathf.Sin(radians) * _radius;

                data.Vertices[vertexGlobalIndex] = new Vector3
                {
                    x = x,
                    y = height,
                    z = _z
                };

                data.Uv0[vertexGlobalIndex] = new Vector2
                {
                    x = _t,
                    y = y
                };
            }
        }

        /// <summary>
        /// Joins this slice to the next with one quad per loop edge, including the two edges that
        /// cross between the columns at the top and bottom, so the tube is closed all the way
        /// round. Each quad is split into the triangles (v0, v1, v3) and (v3, v2, v0).
        /// </summary>
        public void CreateRing(BlurMeshData data)
        {
            for (var i = 0; i < data.QuadsPerRing; i++)
            {
                var i0 = data.LoopVertexLocalIndex(i);
                var i1 = data.LoopVertexLocalIndex(i + 1);

                var v0 = data.GetVertexGlobalIndex(_sliceIndex, i0);
                var v1 = data.GetVertexGlobalIndex(_sliceIndex, i1);
                var v2 = data.GetVertexGlobalIndex(_sliceIndex + 1, i0);
                var v3 = data.GetVertexGlobalIndex(_sliceIndex + 1, i1);

                var triangleOffset = data.GetTriangleArrayOffsetRing(_sliceIndex, i);
                data.Triangles[triangleOffset + 0] = v0;
                data.Triangles[triangleOffset + 1] = v1;
                data.Triangles[triangleOffset + 2] = v3;

                data.Triangles[triangleOffset + 3] = v3;
                data.Triangles[triangleOffset + 4] = v2;
                data.Triangles[triangleOffset + 5] = v0;
            }
        }

        /// <summary>
        /// Fills the first slice with quads spanning the two columns, row by row. It starts from
        /// column 1 while CreateEndCap starts from column 0, which reverses the winding so the two
        /// caps face opposite ways.
        /// </summary>
        public void CreateStartCap(BlurMeshData data)
        {
            for (var i = 0; i < data.QuadsPerCap; i++)
            {
                var v0 = data.GetVertexGlobalIndexAlt(_sliceIndex, i, 1);
                var v1 = data.GetVertexGlobalIndexAlt(_sliceIndex, i + 1, 1);
                var v2 = data.GetVertexGlobalIndexAlt(_sliceIndex, i, 0);
                var v3 = data.GetVertexGlobalIndexAlt(_sliceIndex, i + 1, 0);

                var triangleOffset = data.GetTriangleArrayOffsetCap(0, i);
                data.Triangles[triangleOffset + 0] = v0;
                data.Triangles[triangleOffset + 1] = v1;
                data.Triangles[triangleOffset + 2] = v3;

                data.Triangles[triangleOffset + 3] = v3;
                data.Triangles[triangleOffset + 4] = v2;
                data.Triangles[triangleOffset + 5] = v0;
            }
        }

        public void CreateEndCap(BlurMeshData data)
        {
            for (var i = 0; i < data.QuadsPerCap; i++)
            {
                var v0 = data.GetVertexGlobalIndexAlt(_sliceIndex, i, 0);
                var v1 = data.GetVertexGlobalIndexAlt(_sliceIndex, i + 1, 0);
                var v2 = data.GetVertexGlobalIndexAlt(_sliceIndex, i, 1);
                var v3 = data.GetVertexGlobalIndexAlt(_sliceIndex, i + 1, 1);

                var triangleOffset = data.GetTriangleArrayOffsetCap(1, i);
                data.Triangles[triangleOffset + 0] = v0;
                data.Triangles[triangleOffset + 1] = v1;
                data.Triangles[triangleOffset + 2] = v3;

                data.Triangles[triangleOffset + 3] = v3;
                data.Triangles[triangleOffset + 4] = v2;
                data.Triangles[triangleOffset + 5] = v0;
            }
        }
    }
}
