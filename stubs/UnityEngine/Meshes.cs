// Stand-in for UnityEngine's Mesh, MeshFilter and renderers: nothing is drawn; a mesh keeps its arrays and
// bounds, a renderer keeps enabled and its material (`material` hands out a per-renderer copy, as in Unity).
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        /// <summary>
        /// Each array property returns the stored array itself, so editing its elements edits the
        /// mesh; Unity returns a fresh copy on every read.
        /// </summary>
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Vector2[] uv2 { get; set; } = Array.Empty<Vector2>();
        public Color[] colors { get; set; } = Array.Empty<Color>();
        /// <summary>
        /// Bounds change only when set or by RecalculateBounds; Unity also recalculates them when
        /// triangles are assigned.
        /// </summary>
        public Bounds bounds { get; set; }

        /// <summary>
        /// Reorders data for the GPU only; the stand-in keeps the arrays as they are.
        /// </summary>
        public void Optimize() {}

        public void RecalculateNormals()
        {
            var result = new Vector3[vertices.Length];
            for (var i = 0; i + 2 < triangles.Length; i += 3)
            {
                var a = triangles[i];
                var b = triangles[i + 1];
                var c = triangles[i + 2];
                var normal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                result[a] += normal;
                result[b] += normal;
                result[c] += normal;
            }
            for (var i = 0; i < result.Length; i++) result[i] = result[i].normalized;
            normals = result;
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var result = new Bounds(vertices[0], Vector3.zero);
            foreach (var vertex in vertices) result.Encapsulate(vertex);
            bounds = result;
        }

        public void Clear()
        {
            vertices = Array.Empty<Vector3>();
            normals = Array.Empty<Vector3>();
            triangles = Array.Empty<int>();
            uv = Array.Empty<Vector2>();
            uv2 = Array.Empty<Vector2>();
            colors = Array.Empty<Color>();
        }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)base.CloneAsset();
            copy.vertices = (Vector3[])vertices.Clone();
            copy.normals = (Vector3[])normals.Clone();
            copy.triangles = (int[])triangles.Clone();
            copy.uv = (Vector2[])uv.Clone();
            copy.uv2 = (Vector2[])uv2.Clone();
            copy.colors = (Color[])colors.Clone();
            return copy;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh _mesh;

        public Mesh mesh
        {
            // Reading gives the assigned mesh itself; Unity's MeshFilter.mesh duplicates a shared
            // mesh on first read.
            get => _mesh;
            set => _mesh = value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool _enabled = true;
        [SerializeField] private Material _sharedMaterial;
        private bool _ownsMaterial;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = false;
            }
        }

        /// <summary>
        /// The first read copies the shared material into one this renderer owns.
        /// </summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial && _sharedMaterial != null)
                {
                    _sharedMaterial = Instantiate(_sharedMaterial);
                    _ownsMaterial = true;
                }
                return _sharedMaterial;
            }
            set
            {
                _sharedMaterial = value;
                _ownsMaterial = true;
            }
        }
    }

    public sealed class MeshRenderer : Renderer {}
}
