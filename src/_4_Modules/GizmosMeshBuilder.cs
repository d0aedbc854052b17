/*
 * Accumulates vertices, per-vertex colors and triangle indices across append calls; WriteTo then
 * replaces a mesh's contents with them, and Clear empties the lists for the next rebuild. Each
 * vertex takes the color set at the moment it is added, so changing color between appends affects
 * only later shapes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    /// <summary>
    /// Collects gizmo shapes as solid geometry in one mesh: lines become thin square tubes and
    /// spheres low-poly globes, every vertex in the current color.
    /// </summary>
    public class GizmosMeshBuilder
    {
        private const float DefaultLineWidth = 0.0005f;
        private const int SphereSegments = 8;
        private const int SphereRings = 4;

        public Color color = Color.white;

        private readonly List<Vector3> _vertices = new List<Vector3>();
        private readonly List<Color> _colors = new List<Color>();
        private readonly List<int> _triangles = new List<int>();

        public void Clear()
        {
            _vertices.Clear();
            _colors.Clear();
            _triangles.Clear();
        }

        public void AppendLine(Vector3 from, Vector3 to, float lineWidth = DefaultLineWidth)
        {
            var direction = to - from;
            // When the direction's y is at least 0.99 in size, the line is near-vertical and is
            // crossed with right instead of up, so the cross product does not collapse to zero.
            var side = Mathf.Abs(direction.normalized.y) < 0.99f ? Vector3.up : Vector3.right;
            // right and up are perpendicular to the line and to each other, each half the width,
            // giving a square cross-section lineWidth wide.
            var right = Vector3.Cross(direction, side).normalized * (lineWidth / 2f);
            var up = Vector3.Cross(right, direction).normalized * (lineWidth / 2f);

            var start = _vertices.Count;
            // The four corners at from come first, then the same four at to, so corner i at to
            // sits at start + 4 + i.
            foreach (var end in new[] { from, to })
            {
                AddVertex(end - right - up);
                AddVertex(end + right - up);
                AddVertex(end + right + up);
                AddVertex(end - right + up);
            }

            // One quad per side of the tube, between corner i and corner i + 1 at both ends.
            for (var i = 0; i < 4; i++)
            {
                // Only the four sides are added; the tube ends stay open.
                var next = (i + 1) % 4;
                AddQuad(start + i, start + next, start + 4 + next, start + 4 + i);
            }
        }

        public void AppendDashedLine(Vector3 from, Vector3 to, float dash, float gap, float lineWidth = DefaultLineWidth)
        {
            var length = Vector3.Distance(from, to);
            var direction = (to - from).normalized;
            // Dashes start every dash + gap and the last one is cut at the end; length 1, dash
            // 0.3, gap 0.2 gives segments 0 to 0.3 and 0.5 to 0.8.
            for (var offset = 0f; offset < length; offset += dash + gap)
            {
                AppendLine(from + direction * offset, from + direction * Mathf.Min(offset + dash, length), lineWidth);
            }
        }

        /// <summary>
        /// The twelve edges of an axis-aligned box.
        /// </summary>
        public void AppendWireCube(Vector3 center, Vector3 size, float lineWidth = DefaultLineWidth)
        {
            var corners = new Vector3[8];
            for (var i = 0; i < 8; i++)
            {
                // Bit 1 of i picks the x side, bit 2 the y side, bit 4 the z side; corner 0 is the
                // minimum corner and corner 7 the maximum.
                corners[i] = center + new Vector3(
                    (i & 1) == 0 ? -size.x / 2f : size.x / 2f,
                    (i & 2) == 0 ? -size.y / 2f : size.y / 2f,
                    (i & 4) == 0 ? -size.z / 2f : size.z / 2f);
            }

            // Corners whose indices differ in one bit share an edge.
            for (var i = 0; i < 8; i++)
            for (var bit = 1; bit < 8; bit <<= 1)
            {
                // Each corner links to its higher-indexed neighbour for each clear bit, so every
                // edge is drawn once: 12 in all.
                if ((i & bit) == 0) AppendLine(corners[i], corners[i | bit], lineWidth);
            }
        }

        public void AppendSphere(Vector3 center, float radius)
        {
            var start = _vertices.Count;
            // Rings run from the top pole at theta 0 to the bottom at theta pi; 5 rings of 9
            // vertices give 45, with the seam vertex doubled at phi 0 and 2 pi so no index wraps.
            for (var ring = 0; ring <= SphereRings; ring++)
            {
                var theta = Mathf.PI * ring / SphereRings;
                for (var segment = 0; segment <= SphereSegments; segment++)
                {
                    var phi = 2f * Mathf.PI * segment / SphereSegments;
                    AddVertex(center + radius * new Vector3(
                        Mathf.Sin(theta) * Mathf.Cos(phi),
                        Mathf.Cos(theta),
                        Mathf.Sin(theta) * Mathf.Sin(phi)));
                }
            }

            const int perRing = SphereSegments + 1;
            for (var ring = 0; ring < SphereRings; ring++)
            for (var segment = 0; segment < SphereSegments; segment++)
            {
                var a = start + ring * perRing + segment;
                // This gives 32 quads, or 64 triangles; at the poles every vertex of a ring
                // coincides, so those quads collapse to triangles.
                AddQuad(a, a + 1, a + perRing + 1, a + perRing);
            }
        }

        public void WriteTo(Mesh mesh)
        {
            // Cleared first so old triangle indices never point past the new, possibly shorter
            // vertex array while it is assigned.
            mesh.Clear();
            mesh.vertices = _vertices.ToArray();
            mesh.colors = _colors.ToArray();
            mesh.triangles = _triangles.ToArray();
            mesh.RecalculateBounds();
        }

        private void AddVertex(Vector3 position)
        {
            _vertices.Add(position);
            _colors.Add(color);
        }

        /// <summary>
        /// Two triangles, a-b-c and a-c-d; the corner order sets which way the face points.
        /// </summary>
        private void AddQuad(int a, int b, int c, int d)
        {
            _triangles.Add(a);
            _triangles.Add(b);
            _triangles.Add(c);
            _triangles.Add(a);
            _triangles.Add(c);
            _triangles.Add(d);
        }
    }
}
