using UnityEngine;

// ReSharper disable InconsistentNaming
// ReSharper disable FieldCanBeMadeReadOnly.Global

namespace BelbeVo.Trails
{
    /// <summary>
    /// Four Vector4 fields make 4 × 16 = 64 bytes per node; field order sets the memory layout.
    /// </summary>
    internal struct ComputeTrailNode 
    {
        public Vector4 Position;
        public Vector4 Data0;
        public Vector4 Data1;
        public Vector4 Data2;
    }
}
