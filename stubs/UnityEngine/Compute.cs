// Stand-in for UnityEngine's ComputeBuffer and ComputeShader: nothing runs on a GPU; a buffer keeps the data
// set on it, a compute shader keeps its kernel names and the values set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeBuffer
    {
        private Array _data;

        public ComputeBuffer(int count, int stride)
        {
            if (count <= 0) throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            this.count = count;
            this.stride = stride;
        }

        public int count { get; }
        public int stride { get; }

        /// <summary>
        /// Stand-in only: true once Release ran.
        /// </summary>
        public bool Released { get; private set; }

        public void SetData(Array data) => _data = (Array)data.Clone();

        public void GetData(Array data)
        {
            if (_data != null) Array.Copy(_data, data, Math.Min(_data.Length, data.Length));
        }

        public void Release() => Released = true;
    }

    public sealed class ComputeShader : Object
    {
        private readonly List<string> _kernels = new List<string>();
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        /// <summary>
        /// The stand-in has every kernel it is asked for; the index is the order of first request.
        /// </summary>
        public int FindKernel(string name)
        {
            var index = _kernels.IndexOf(name);
            if (index >= 0) return index;
            _kernels.Add(name);
            return _kernels.Count - 1;
        }

        public void SetFloat(int nameID, float val) => _values[nameID] = val;
        public void SetInt(int nameID, int val) => _values[nameID] = val;
        public void SetVector(int nameID, Vector4 val) => _values[nameID] = val;

        /// <summary>
        /// Stand-in only: the value last set under a property id, or null.
        /// </summary>
        public object GetValue(int nameID) => _values.TryGetValue(nameID, out var value) ? value : null;
    }
}
