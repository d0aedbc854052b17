// Stand-in for UnityEngine's Shader and Material: nothing is drawn; a material keeps every property and
// keyword set on it so that callers and tests can read them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

        /// <summary>
        /// IDs here are given out from 1 in the order names are first asked for, so they differ
        /// from Unity's engine-assigned IDs.
        /// </summary>
        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                if (!PropertyIds.TryGetValue(name, out var id)) PropertyIds[name] = id = PropertyIds.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private Dictionary<int, object> _properties = new Dictionary<int, object>();
        private HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            _properties = new Dictionary<int, object>(source._properties);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 3000;

        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        private void Set(int id, object value) => _properties[id] = value;
        private T Get<T>(int id) => _properties.TryGetValue(id, out var value) && value is T t ? t : default;

        /// <summary>
        /// A property counts as present only once it has been set on this material; Unity checks
        /// the shader's declared properties instead.
        /// </summary>
        public bool HasProperty(int nameID) => _properties.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => Get<float>(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(int nameID, int value) => Set(nameID, value);
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public int GetInt(int nameID) => Get<int>(nameID);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetMatrix(int nameID, Matrix4x4 value) => Set(nameID, value);
        public Matrix4x4 GetMatrix(int nameID) => Get<Matrix4x4>(nameID);

        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void SetBuffer(int nameID, ComputeBuffer value) => Set(nameID, value);

        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };
    }
}
