/*
 * Keeps one trail whose geometry is computed on the GPU. Each AddNewNode call feeds one node from
 * the subclass into a compute shader, then runs a prebuilt async command buffer. That buffer adds
 * the node to a spline buffer and recalculates the node buffer that the trail material reads.
 * Changes to mesh settings, target FPS or the length tweak only raise dirty flags, and AddNewNode
 * then rebuilds the compute buffers and command buffer, the mesh, the material instance and the
 * material properties, in that order. The order matters because the mesh is sized by the vertical
 * resolution computed with the buffers, and the properties bind the new nodes buffer to the
 * current material instance.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace BelbeVo.Trails
{
    /// <summary>
    /// Both components are fetched in Awake: the filter receives the generated mesh and the
    /// renderer receives this trail's own material copy.
    /// </summary>
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    internal abstract class AbstractComputeTrail : MonoBehaviour
    {
        /// <summary>
        /// Holds the add_new_node and recalculate_nodes kernels; per-node inputs are set on it
        /// directly for each node, while counts and buffer bindings are recorded into the command
        /// buffer.
        /// </summary>
        [SerializeField]
        private ComputeShader library = null!;
        
        /// <summary>
        /// Template only: it is copied per trail, and all property writes go to that copy.
        /// </summary>
        [SerializeField]
        private Material baseMaterial = null!;
        
        /// <summary>
        /// TrailLength is divided by a frame time in GetCurvedSegmentsPerTrail, so together with
        /// the frame rate it sets the curved segment count; the two resolutions size the mesh.
        /// </summary>
        [SerializeField]
        private TrailMeshSettings meshSettings;

        private MeshFilter _meshFilter = null!;
        private MeshRenderer _meshRenderer = null!;
        
        private int _addNewNodeKernelId;
        private int _recalculateNodesKernelId;
        
        /// <summary>
        /// Byte size of one element; the same stride is used for both the nodes buffer and the
        /// spline buffer.
        /// </summary>
        private const int SplineNodeStride = 60;

        /// <summary>
        /// Holds _nodesCount elements, while the spline buffer below holds
        /// GetSplineBufferSize(_curvedSegmentsCount); both are recreated together on each rebuild.
        /// </summary>
        private ComputeBuffer _nodesBuffer = null!;
        private ComputeBuffer _splineBuffer = null!;

        /// <summary>
        /// Bakes in counts, buffer bindings and both dispatches, so it is rebuilt on every buffer
        /// rebuild to stay in step with them.
        /// </summary>
        private CommandBuffer _updateCommandBuffer = null!;

        /// <summary>
        /// True only while the buffers and command buffer exist, so they are released only after
        /// they have been created.
        /// </summary>
        private bool _buffersInitialized;
        
        /// <summary>
        /// Recomputed on every buffer rebuild; _nodesCount is always _verticalResolution + 1.
        /// </summary>
        private int _curvedSegmentsCount;
        private int _verticalResolution;
        private int _nodesCount;

        /// <summary>
        /// Called while recording the command buffer, because SetParams and the dispatches need
        /// these ids.
        /// </summary>
        private void FindKernels()
        {
            _addNewNodeKernelId = library.FindKernel("add_new_node");
            _recalculateNodesKernelId = library.FindKernel("recalculate_nodes");
        }

        private Mesh _mesh = null!;
        private Material _materialInstance = null!;

        /// <summary>
        /// An equal value does nothing; a different one marks buffers, mesh and material properties
        /// dirty, so the next AddNewNode rebuilds them with the new sizes.
        /// </summary>
        public TrailMeshSettings MeshSettings
        {
            get => meshSettings;
            set
            {
                if (Equals(meshSettings, value))
                {
                    return;
                }

                meshSettings = value;

                MarkBuffersDirty();
                MarkMeshDirty();
                MarkMaterialPropertiesDirty();
            }
        }

        /// <summary>
        /// Scales both the FPS used for the curved segment count and the vertical resolution; 1
        /// leaves the mesh settings as they are.
        /// </summary>
        private float _lengthMultiplier = 1;
        /// <summary>
        /// All flags start true, so the first AddNewNode builds everything.
        /// </summary>
        private bool _buffersDirty = true;
        private bool _meshDirty = true;
        private bool _materialInstanceDirty = true;
        private bool _materialPropertiesDirty = true;

        /// <summary>
        /// Subscribes to target FPS changes, because the FPS sets the curved segment count.
        /// </summary>
        protected virtual void Awake()
        {
            _meshFilter = gameObject.GetComponent<MeshFilter>();
            _meshRenderer = gameObject.GetComponent<MeshRenderer>();
            
            PluginState.TargetFps.AddStateListener(OnTargetFpsWasChanged, this);
        }
        
        protected virtual void OnDestroy()
        {
            PluginState.TargetFps.RemoveStateListener(OnTargetFpsWasChanged);

            // Buffers are released only if they were ever created; the mesh and material copy are
            // checked for null separately.
            if (_buffersInitialized)
            {
                DisposeBuffers();
            }
            
            DisposeMesh();
            if (_materialInstance != null)
            {
                Object.Destroy(_materialInstance);
            }
        }

        /// <summary>
        /// A new FPS changes the curved segment count, so everything is rebuilt on the next node.
        /// </summary>
        private void OnTargetFpsWasChanged(int framesPerSecond, ObservableValueState state)
        {
            MarkBuffersDirty();
            MarkMeshDirty();
            MarkMaterialPropertiesDirty();
        }

        /// <summary>
        /// Only trailLengthMultiplier is read here, and an exactly equal value returns early.
        /// Example: multiplier 2 at 90 FPS with VerticalResolution 60 gives ceil(0.16 × 180) = 29
        /// curved segments, vertical resolution 120 and 121 nodes.
        /// </summary>
        public virtual void ApplyTweaks(in TweaksConfig value)
        {
            if (Equals(_lengthMultiplier, value.trailLengthMultiplier))
            {
                return;
            }

            _lengthMultiplier = value.trailLengthMultiplier;

            MarkBuffersDirty();
            MarkMeshDirty();
            MarkMaterialPropertiesDirty();
        }

        public void MarkBuffersDirty()
        {
            _buffersDirty = true;
        }

        /// <summary>
        /// Example with TargetFps 90, multiplier 1, TrailLength 0.16 and VerticalResolution 60: the
        /// curved segments are ceil(0.16 × 90) = ceil(14.4) = 15, the spline buffer holds 2 + 2 + 4
        /// × 15 = 64 elements, and the nodes buffer holds 61.
        /// </summary>
        private void UpdateBuffersIfDirty()
        {
            if (!_buffersDirty)
            {
                return;
            }

            // The old GPU buffers are released before the fields are overwritten by new ones.
            if (_buffersInitialized)
            {
                DisposeBuffers();
                _buffersInitialized = false;
            }
            
            _curvedSegmentsCount = MeshSettings
                .GetCurvedSegmentsPerTrail(Mathf.RoundToInt(PluginState.TargetFps.Value * _lengthMultiplier));
            
            _verticalResolution = Mathf.RoundToInt(MeshSettings.VerticalResolution * _lengthMultiplier);
            
            _nodesCount = _verticalResolution + 1;

            // A rebuilt spline starts empty, so the curved counter restarts with it.
            ResetCurvedCount();
            InitializeBuffers();
            
            _buffersInitialized = true;
            _buffersDirty = false;
        }

        /// <summary>
        /// The command buffer records these buffer objects, so it is built after them.
        /// </summary>
        private void InitializeBuffers()
        {
            _nodesBuffer = new ComputeBuffer(_nodesCount, SplineNodeStride);
            _splineBuffer = new ComputeBuffer(MeshSettings.GetSplineBufferSize(_curvedSegmentsCount), SplineNodeStride);

            _updateCommandBuffer = BuildUpdateCommandBuffer();
        }

        private void DisposeBuffers()
        {
            _nodesBuffer.Release();
            _splineBuffer.Release();
            _updateCommandBuffer.Release();
        }

        private void MarkMeshDirty()
        {
            _meshDirty = true;
        }

        /// <summary>
        /// Must run after UpdateBuffersIfDirty, which sets the _verticalResolution the mesh is
        /// sized by; the previous mesh is destroyed before the new one is assigned.
        /// </summary>
        private void UpdateMeshIfDirty()
        {
            if (!_meshDirty)
            {
                return;
            }
            
            DisposeMesh();
            
            _mesh = ComputeTrailMesh.CreateNewMesh(meshSettings.HorizontalResolution, _verticalResolution);
            _meshFilter.mesh = _mesh;
            
            _meshDirty = false;
        }

        /// <summary>
        /// Does nothing before any mesh exists; clearing the field stops a later call from
        /// destroying the same mesh again.
        /// </summary>
        private void DisposeMesh()
        {
            if (_mesh == null)
            {
                return;
            }
            
            Object.Destroy(_mesh);
            _mesh = null!;
        }

        public void MarkMaterialInstanceDirty()
        {
            _materialInstanceDirty = true;
        }

        /// <summary>
        /// A new instance holds only the base material's values, so properties are marked dirty to
        /// be pushed in the same AddNewNode.
        /// </summary>
        private void UpdateMaterialInstanceIfDirty()
        {
            if (!_materialInstanceDirty)
            {
                return;
            }
            
            InitializeMaterialInstance();
            MarkMaterialPropertiesDirty();
            
            _materialInstanceDirty = false;
        }

        /// <summary>
        /// Destroys the previous copy before making a fresh copy of baseMaterial for this renderer.
        /// </summary>
        private void InitializeMaterialInstance()
        {
            if (_materialInstance != null)
            {
                Object.Destroy(_materialInstance);
            }
            _materialInstance = Object.Instantiate(baseMaterial);
            _meshRenderer.sharedMaterial = _materialInstance;
        }

        public void MarkMaterialPropertiesDirty()
        {
            _materialPropertiesDirty = true;
        }
        
        /// <summary>
        /// Binds the current nodes buffer, which each rebuild replaces, then lets the subclass add
        /// its own values; it needs the instance from UpdateMaterialInstanceIfDirty.
        /// </summary>
        private void UpdateMaterialPropertiesIfDirty()
        {
            if (!_materialPropertiesDirty)
            {
                return;
            }
            
            _materialInstance.SetBuffer(NodesBufferPropertyId, _nodesBuffer);
            UpdateMaterialProperties(_materialInstance);
            
            _materialPropertiesDirty = false;
        }

        /// <summary>
        /// Called with this trail's material copy whenever properties are dirty; the default adds
        /// nothing.
        /// </summary>
        protected virtual void UpdateMaterialProperties(Material material) { }

        /// <summary>
        /// The AsyncCompute flag is required for Graphics.ExecuteCommandBufferAsync. The buffer
        /// dispatches add_new_node with a count of 1, then recalculate_nodes with _nodesCount.
        /// </summary>
        private CommandBuffer BuildUpdateCommandBuffer()
        {
            var commandBuffer = new CommandBuffer();
            commandBuffer.SetExecutionFlags(CommandBufferExecutionFlags.AsyncCompute);
            
            FindKernels();
            SetParams(commandBuffer);
            
            SolvarenUtils.DispatchComputeX64(commandBuffer, library, _addNewNodeKernelId, 1);
            SolvarenUtils.DispatchComputeX64(commandBuffer, library, _recalculateNodesKernelId, _nodesCount);

            return commandBuffer;
        }

        /// <summary>
        /// Property ids are resolved once for the type and reused on every call.
        /// </summary>
        private static readonly int ShiftIndexPropertyId = Shader.PropertyToID("_ShiftIndex");
        private static readonly int TrailsCountPropertyId = Shader.PropertyToID("_TrailsCount");
        private static readonly int NodesPerTrailPropertyId = Shader.PropertyToID("_NodesPerTrail");
        private static readonly int TotalNodesPropertyId = Shader.PropertyToID("_TotalNodes");
        private static readonly int CurvedSegmentsCountPropertyId = Shader.PropertyToID("_CurvedSegmentsCount");
        
        private static readonly int PositionPropertyId = Shader.PropertyToID("_Position");
        private static readonly int Data0PropertyId = Shader.PropertyToID("_Data0");
        private static readonly int Data1PropertyId = Shader.PropertyToID("_Data1");
        private static readonly int Data2PropertyId = Shader.PropertyToID("_Data2");

        private static readonly int CurvedCountPropertyId = Shader.PropertyToID("_CurvedCount");
        
        private static readonly int NodesBufferPropertyId = Shader.PropertyToID("_NodesBuffer");
        private static readonly int SplineBufferPropertyId = Shader.PropertyToID("_SplineBuffer");
        
        /// <summary>
        /// There is a single trail, so nodes per trail and total nodes are both _nodesCount.
        /// add_new_node is bound only to the spline buffer, and recalculate_nodes to both buffers.
        /// </summary>
        private void SetParams(CommandBuffer commandBuffer)
        {
            commandBuffer.SetComputeIntParam(library, TrailsCountPropertyId, 1);
            commandBuffer.SetComputeIntParam(library, NodesPerTrailPropertyId, _nodesCount);
            commandBuffer.SetComputeIntParam(library, TotalNodesPropertyId, _nodesCount);
            commandBuffer.SetComputeIntParam(library, CurvedSegmentsCountPropertyId, _curvedSegmentsCount);
            
            commandBuffer.SetComputeBufferParam(library, _addNewNodeKernelId, SplineBufferPropertyId, _splineBuffer);

            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, NodesBufferPropertyId, _nodesBuffer);
            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, SplineBufferPropertyId, _splineBuffer);
        }

        /// <summary>
        /// Sent as _CurvedCount; it is -2 after each rebuild and rises by one per node until it
        /// reaches _curvedSegmentsCount.
        /// </summary>
        private int _curvedSegmentsAdded;

        private void ResetCurvedCount()
        {
            _curvedSegmentsAdded = -2;
        }
        
        /// <summary>
        /// Pre-incremented for each node, so the first node sends 1; a buffer rebuild doesn't reset
        /// it.
        /// </summary>
        private int _shiftIndex;
        
        /// <summary>
        /// Called by subclasses once per new node. The four update steps run in this order because
        /// each uses state the one before builds.
        /// </summary>
        [UsedImplicitly]
        protected void AddNewNode(ComputeTrailNode node)
        {
            UpdateBuffersIfDirty();
            UpdateMeshIfDirty();
            UpdateMaterialInstanceIfDirty();
            UpdateMaterialPropertiesIfDirty();
            
            // Node values go onto the compute shader itself just before the command buffer runs,
            // because the recorded buffer holds only counts and bindings.
            SetInputNode(node);
            Graphics.ExecuteCommandBufferAsync(_updateCommandBuffer, ComputeQueueType.Default);
        }
        
        /// <summary>
        /// Example after a rebuild with 15 curved segments: successive nodes send _CurvedCount -2,
        /// -1, 0, 1, … 15, and every later node keeps sending 15.
        /// </summary>
        private void SetInputNode(ComputeTrailNode node)
        {
            library.SetVector(PositionPropertyId, node.Position);
            library.SetVector(Data0PropertyId, node.Data0);
            library.SetVector(Data1PropertyId, node.Data1);
            library.SetVector(Data2PropertyId, node.Data2);
            library.SetInt(ShiftIndexPropertyId, ++_shiftIndex);
            
            library.SetInt(CurvedCountPropertyId, _curvedSegmentsAdded);
            
            if (_curvedSegmentsAdded < _curvedSegmentsCount)
            {
                _curvedSegmentsAdded++;
            }
        }
    }
}
