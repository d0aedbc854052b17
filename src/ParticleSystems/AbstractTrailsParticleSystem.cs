/*
 * Turns each particle into a trail of nodes computed on the GPU. It adds a dynamic data buffer, a
 * node buffer of ParticlesCount × NodesPerTrail elements, and a spline buffer. The spline buffer's
 * size depends on how many curved segments the trail length spans at the target frame rate. The
 * command buffer it builds runs four kernels in order: spawn_event, update_event and add_new_node
 * over particles, then recalculate_nodes over all nodes. A change in trail settings or target
 * frame rate rebuilds buffers, renderers and material bindings, and a shift index rises by one
 * every frame.
 */
using BelbeVo.Rendering;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.ParticleSystems
{
    internal class AbstractTrailsParticleSystem : AbstractSaberParticleSystem
    {
        #region Properties

        protected static readonly int NodesPerTrailPropertyId = Shader.PropertyToID("_NodesPerTrail");
        protected static readonly int ShiftIndexPropertyId = Shader.PropertyToID("_ShiftIndex");
        protected static readonly int CurvedSegmentsPerTrailPropertyId = Shader.PropertyToID("_CurvedSegmentsPerTrail");
        protected static readonly int DynamicDataBufferPropertyId = Shader.PropertyToID("_DynamicDataBuffer");
        protected static readonly int NodesBufferPropertyId = Shader.PropertyToID("_NodesBuffer");
        protected static readonly int SplineBufferPropertyId = Shader.PropertyToID("_SplineBuffer");

        /// <summary>
        /// BuildUpdateBuffer looks up the kernel indices before any parameter is bound.
        /// </summary>
        private int _addNewNodeKernelId;
        private int _recalculateNodesKernelId;
        private int _spawnEventKernelId;
        private int _updateEventKernelId;
        
        [SerializeField] private VFXTrailSettings trailSettings;

        /// <summary>
        /// The dynamic data buffer holds one int per particle.
        /// </summary>
        private const int DynamicDataStride = sizeof(int);

        /// <summary>
        /// This is ten floats and one int, 44 bytes, and it is used for both the nodes buffer and
        /// the spline buffer.
        /// </summary>
        private const int SplineNodeStride = 0
                                             + sizeof(float) + sizeof(float) + sizeof(float)
                                             + sizeof(float) + sizeof(float) + sizeof(float)
                                             + sizeof(float) + sizeof(float) + sizeof(float)
                                             + sizeof(float)
                                             + sizeof(int);

        /// <summary>
        /// These are the spline element counts per trail: two linear, two handle and four per
        /// curved segment.
        /// </summary>
        private const int NodesPerLinear = 2;
        private const int NodesPerHandles = 2;
        private const int NodesPerCurved = 4;

        /// <summary>
        /// InitializeBuffers computes this from Length and the target frame rate. It stays fixed in
        /// the command buffer until the next rebuild.
        /// </summary>
        private int _curvedSegmentsPerTrail;

        private ComputeBuffer _dynamicDataBuffer = null!;
        private ComputeBuffer _nodesBuffer = null!;
        private ComputeBuffer _splineBuffer = null!;
        private int _shiftIndex;
        #endregion

        #region Methods

        private void FindKernels()
        {
            _addNewNodeKernelId = library.FindKernel("add_new_node");
            _recalculateNodesKernelId = library.FindKernel("recalculate_nodes");
            _spawnEventKernelId = library.FindKernel("spawn_event");
            _updateEventKernelId = library.FindKernel("update_event");
        }

        #endregion

        #region Set By Behaviour

        /// <summary>
        /// Any change to Length alters the curved segment count and so the buffer sizes, which
        /// triggers a full rebuild. An equal value does nothing.
        /// </summary>
        public VFXTrailSettings TrailSettings
        {
            get => trailSettings;
            set
            {
                if (trailSettings.Equals(value)) return;
                trailSettings = value;

                MarkBuffersDirty();
                MarkRenderersDirty();
                MarkMaterialPropertiesDirty();
            }
        }

        #endregion

        /// <summary>
        /// Registers for target frame rate changes, passing this component along. OnDestroy removes
        /// the listener before the base cleanup.
        /// </summary>
        protected virtual void Awake() => PluginState.TargetFps.AddStateListener(OnTargetFpsWasChanged, this);

        protected override void OnDestroy()
        {
            PluginState.TargetFps.RemoveStateListener(OnTargetFpsWasChanged);
            base.OnDestroy();
        }

        /// <summary>
        /// The frame rate feeds GetCurvedSegmentsPerTrail, so every change forces the spline buffer
        /// and the recorded command buffer to be rebuilt on the next LateUpdate.
        /// </summary>
        private void OnTargetFpsWasChanged(int framesPerSecond, ObservableValueState state)
        {
            MarkBuffersDirty();
            MarkRenderersDirty();
            MarkMaterialPropertiesDirty();
        }

        /// <summary>
        /// There is one node more than the vertical resolution. Example: a resolution of 15 gives
        /// 16 nodes, and 200 particles give 3200 total nodes.
        /// </summary>
        private int NodesPerTrail => meshSettings.VerticalResolution + 1;
        private int TotalNodes => ParticlesCount * NodesPerTrail;

        /// <summary>
        /// Each particle needs 2 + 2 + 4 × segments elements. Example: 16 segments give 68 per
        /// particle, so 100 particles need 6800 elements of 44 bytes.
        /// </summary>
        private static ComputeBuffer CreateSplineBuffer(int particlesCount, int curvedSegmentsPerTrail) =>
            new ComputeBuffer(particlesCount * (NodesPerLinear + NodesPerHandles + NodesPerCurved * curvedSegmentsPerTrail),
                SplineNodeStride);

        /// <summary>
        /// The segment count must be known first to size the spline buffer. The trail buffers are
        /// made before calling the base, because the base calls BuildUpdateBuffer, which binds
        /// them.
        /// </summary>
        protected override void InitializeBuffers()
        {
            _curvedSegmentsPerTrail = trailSettings.GetCurvedSegmentsPerTrail(PluginState.TargetFps.Value);

            _dynamicDataBuffer = new ComputeBuffer(ParticlesCount, DynamicDataStride);
            _nodesBuffer = new ComputeBuffer(TotalNodes, SplineNodeStride);
            _splineBuffer = CreateSplineBuffer(ParticlesCount, _curvedSegmentsPerTrail);

            base.InitializeBuffers();
        }

        protected override void DisposeBuffers()
        {
            _dynamicDataBuffer.Release();
            _nodesBuffer.Release();
            _splineBuffer.Release();

            base.DisposeBuffers();
        }

        /// <summary>
        /// The material gets the nodes buffer in addition to the base bindings.
        /// </summary>
        protected override void UpdateMaterialProperties(Material materialInstance)
        {
            materialInstance.SetBuffer(NodesBufferPropertyId, _nodesBuffer);
            base.UpdateMaterialProperties(materialInstance);
        }

        /// <summary>
        /// Pre-increment means the first frame sends 1. The value is set directly on the shader
        /// because values recorded in the command buffer stay fixed.
        /// </summary>
        protected override void OnBeforeExecutingUpdateBuffer() =>  library.SetInt(ShiftIndexPropertyId, ++_shiftIndex);

        /// <summary>
        /// Kernels are found first because SetParameters and the dispatches need their indices. The
        /// dispatch order is recorded once and replayed each frame: spawn_event, update_event and
        /// add_new_node over the particle count, then recalculate_nodes over TotalNodes.
        /// </summary>
        protected override CommandBuffer BuildUpdateBuffer()
        {
            FindKernels();
            
            CommandBuffer commandBuffer = new CommandBuffer();
            
            SetParameters(commandBuffer);
            
            SolvarenUtils.DispatchComputeX64(commandBuffer, library, _spawnEventKernelId, ParticlesCount);
            
            SolvarenUtils.DispatchComputeX64(commandBuffer, library, _updateEventKernelId, ParticlesCount);
            
            SolvarenUtils.DispatchComputeX64(commandBuffer, library, _addNewNodeKernelId, ParticlesCount);
            
            SolvarenUtils.DispatchComputeX64Huge(commandBuffer, library, _recalculateNodesKernelId, TotalNodes);

            return commandBuffer;
        }

        /// <summary>
        /// Counts are recorded as values, so a change to ParticlesCount, NodesPerTrail or the
        /// segment count only takes effect after BuildUpdateBuffer runs again. The emitter and
        /// spawn settings buffers are bound to spawn_event alone, and physics settings to
        /// update_event alone.
        /// </summary>
        private void SetParameters(CommandBuffer commandBuffer)
        {
            commandBuffer.SetComputeIntParam(library, ParticlesCountPropertyId, ParticlesCount);
            commandBuffer.SetComputeIntParam(library, NodesPerTrailPropertyId, NodesPerTrail);
            commandBuffer.SetComputeIntParam(library, CurvedSegmentsPerTrailPropertyId, _curvedSegmentsPerTrail);

            commandBuffer.SetComputeBufferParam(library, _addNewNodeKernelId, CPUDataBufferPropertyId,
                SpawnController.CPUDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _addNewNodeKernelId, SplineBufferPropertyId, _splineBuffer);
            commandBuffer.SetComputeBufferParam(library, _addNewNodeKernelId, DynamicDataBufferPropertyId,
                _dynamicDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _addNewNodeKernelId, SpawnDataBufferPropertyId,
                SpawnController.SpawnDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _addNewNodeKernelId, PhysicsDataBufferPropertyId,
                PhysicsDataBuffer);

            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, CPUDataBufferPropertyId,
                SpawnController.CPUDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, SpawnDataBufferPropertyId,
                SpawnController.SpawnDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, NodesBufferPropertyId,
                _nodesBuffer);
            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, PhysicsDataBufferPropertyId,
                PhysicsDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, SplineBufferPropertyId,
                _splineBuffer);
            commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, DynamicDataBufferPropertyId,
                _dynamicDataBuffer);

            commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, CPUDataBufferPropertyId,
                SpawnController.CPUDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, EmitterBufferPropertyId,
                SpawnController.EmitterBuffer);
            commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, SpawnDataBufferPropertyId,
                SpawnController.SpawnDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, SpawnSettingsBufferPropertyId,
                SpawnSettingsBuffer);
            commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, PhysicsDataBufferPropertyId,
                PhysicsDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, DynamicDataBufferPropertyId,
                _dynamicDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, SplineBufferPropertyId, _splineBuffer);

            commandBuffer.SetComputeBufferParam(library, _updateEventKernelId, CPUDataBufferPropertyId,
                SpawnController.CPUDataBuffer);
            commandBuffer.SetComputeBufferParam(library, _updateEventKernelId, PhysicsSettingsBufferPropertyId,
                PhysicsSettingsBuffer);
            commandBuffer.SetComputeBufferParam(library, _updateEventKernelId, PhysicsDataBufferPropertyId,
                PhysicsDataBuffer);
        }
    }
}
