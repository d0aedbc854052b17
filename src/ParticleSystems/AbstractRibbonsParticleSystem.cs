/*
 * Simulates ribbon trails on the GPU. Each particle owns a chain of control points, which are
 * turned into a spline and then resampled into render nodes that the material reads. Buffer sizes
 * depend on the trail settings and the target FPS through _curvedSegmentsPerTrail. A change to
 * either marks buffers, renderers and material properties dirty so they are rebuilt. The update
 * command buffer records seven dispatches in a fixed order, sized per control point, per particle,
 * per curved segment or per node.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.ParticleSystems {
  internal class AbstractRibbonsParticleSystem : AbstractSaberParticleSystem {
    private int _spawnEventKernelId;
    private int _physicsTickKernelId;
    private int _updateControlPointsKernelId;
    private int _recalculateTensionKernelId;
    private int _updateSplineHeadKernelId;
    private int _updateSplineTailKernelId;
    private int _recalculateNodesKernelId;

    /// <summary>
    /// These ids are set as compute shader ints that every kernel shares, rather than as per-kernel
    /// bindings.
    /// </summary>
    protected static readonly int ControlPointsPerTrailPropertyId = Shader.PropertyToID("_ControlPointsPerTrail");
    protected static readonly int CurvedSegmentsPerTrailPropertyId = Shader.PropertyToID("_CurvedSegmentsPerTrail");
    protected static readonly int NodesPerTrailPropertyId = Shader.PropertyToID("_NodesPerTrail");

    protected static readonly int DynamicDataBufferPropertyId = Shader.PropertyToID("_DynamicDataBuffer");
    protected static readonly int RibbonsDataBufferPropertyId = Shader.PropertyToID("_RibbonsDataBuffer");
    protected static readonly int SplineBufferPropertyId = Shader.PropertyToID("_SplineBuffer");
    protected static readonly int ControlPointsBufferPropertyId = Shader.PropertyToID("_ControlPointsBuffer");
    protected static readonly int NodesBufferPropertyId = Shader.PropertyToID("_NodesBuffer");

    [SerializeField] private VFXTrailSettings trailSettings;

    private void FindKernels() {
      _spawnEventKernelId = library.FindKernel("spawn_event");
      _physicsTickKernelId = library.FindKernel("physics_tick");
      _updateControlPointsKernelId = library.FindKernel("update_control_points");
      _recalculateTensionKernelId = library.FindKernel("recalculate_tension");
      _updateSplineHeadKernelId = library.FindKernel("update_spline_head");
      _updateSplineTailKernelId = library.FindKernel("update_spline_tail");
      _recalculateNodesKernelId = library.FindKernel("recalculate_nodes");
    }

    public VFXTrailSettings TrailSettings {
      get => trailSettings;
      set {
        // Assigning an equal value returns early, which avoids rebuilding buffers, renderers and
        // material properties for no change.
        if (trailSettings.Equals(value)) {
          return;
        }

        trailSettings = value;
        MarkBuffersDirty();
        MarkRenderersDirty();
        MarkMaterialPropertiesDirty();
      }
    }

    /// <summary>
    /// Strides are in bytes per element: 8 bytes per particle for dynamic data and 16 bytes per
    /// control point for ribbon data. SplineNodeStride is 4 + 4 * 10 = 44 bytes, and it is shared
    /// by the spline, control point and node buffers.
    /// </summary>
    private const int DynamicDataStride = 8;
    private const int RibbonsDataStride = 16;
    private const int SplineNodeStride = sizeof(int) + sizeof(float) * 10;
    
    /// <summary>
    /// Per particle, the spline buffer holds 2 nodes for the linear part plus 4 for each curved
    /// segment. For example, 3 curved segments give 2 + 3 * 4 = 14 spline nodes.
    /// </summary>
    private const int NodesPerLinear = 2;
    private const int NodesPerCurved = 4;

    /// <summary>
    /// There is one node more than the vertical resolution. For example, a resolution of 16 gives
    /// 17 nodes per trail.
    /// </summary>
    private int NodesPerTrail => meshSettings.VerticalResolution + 1;
    private int TotalNodes => ParticlesCount * NodesPerTrail;
    /// <summary>
    /// Set only in InitializeBuffers from the trail settings and the target FPS. The sizes derived
    /// from it stay fixed until the buffers are initialized again.
    /// </summary>
    private int _curvedSegmentsPerTrail;
    /// <summary>
    /// Control points are the curved segments plus 2. For example, 3 segments give 5 points per
    /// trail, so with 100 particles the physics data buffer has 500 entries: one per control point,
    /// not one per particle.
    /// </summary>
    private int ControlPointsPerTrail => _curvedSegmentsPerTrail + 2;
    protected override int PhysicsDataBufferSize => ParticlesCount * ControlPointsPerTrail;
    private int ControlPointsBufferSize => PhysicsDataBufferSize;
    private int CurvedSegmentsTotalCount => ParticlesCount * _curvedSegmentsPerTrail;
    
    /// <summary>
    /// Subscribes to target FPS changes. OnDestroy removes the listener.
    /// </summary>
    protected virtual void Awake() {
      PluginState.TargetFps.AddStateListener(OnTargetFpsWasChanged, this);
    }

    protected override void OnDestroy() {
      PluginState.TargetFps.RemoveStateListener(OnTargetFpsWasChanged);
      base.OnDestroy();
    }

    /// <summary>
    /// The target FPS feeds GetCurvedSegmentsPerTrail, which sets every buffer size, so a change
    /// marks everything dirty to force reallocation.
    /// </summary>
    private void OnTargetFpsWasChanged(int framesPerSecond, ObservableValueState state) {
      MarkBuffersDirty();
      MarkRenderersDirty();
      MarkMaterialPropertiesDirty();
    }

    private ComputeBuffer _dynamicDataBuffer;
    private ComputeBuffer _splineBuffer;
    private ComputeBuffer _controlPointsBuffer;
    private ComputeBuffer _nodesBuffer;
    private ComputeBuffer _ribbonsDataBuffer;

    /// <summary>
    /// Example: 100 particles with 3 curved segments give 100 * (2 + 3 * 4) = 1400 elements of 44
    /// bytes each.
    /// </summary>
    private static ComputeBuffer CreateSplineBuffer(int particlesCount, int curvedSegmentsPerTrail) {
      return new ComputeBuffer(particlesCount * (NodesPerLinear + curvedSegmentsPerTrail * NodesPerCurved), SplineNodeStride);
    }

    protected override void InitializeBuffers() {
      // Has to come first, because every size used by the allocations below is derived from
      // _curvedSegmentsPerTrail.
      _curvedSegmentsPerTrail = TrailSettings.GetCurvedSegmentsPerTrail(PluginState.TargetFps.Value);
      
      _dynamicDataBuffer = new ComputeBuffer(ParticlesCount, DynamicDataStride);
      _splineBuffer = CreateSplineBuffer(ParticlesCount, _curvedSegmentsPerTrail);
      _controlPointsBuffer = new ComputeBuffer(ControlPointsBufferSize, SplineNodeStride);
      _nodesBuffer = new ComputeBuffer(TotalNodes, SplineNodeStride);
      _ribbonsDataBuffer = new ComputeBuffer(PhysicsDataBufferSize, RibbonsDataStride);
      
      // The PhysicsDataBufferSize override reads _curvedSegmentsPerTrail, and that field is
      // already set when the base call runs.
      base.InitializeBuffers();
    }

    protected override void DisposeBuffers() {
      // Releases the five buffers allocated in InitializeBuffers before the base class disposes
      // its own.
      _dynamicDataBuffer.Release();
      _splineBuffer.Release();
      _controlPointsBuffer.Release();
      _nodesBuffer.Release();
      _ribbonsDataBuffer.Release();
      
      base.DisposeBuffers();
    }

    protected override void UpdateMaterialProperties(Material materialInstance) {
      // The node buffer is the final output of the update passes, and it is what the material
      // draws from.
      materialInstance.SetBuffer(NodesBufferPropertyId, _nodesBuffer);
      base.UpdateMaterialProperties(materialInstance);
    }

    protected override CommandBuffer BuildUpdateBuffer() {
      // Kernel ids are refreshed before SetParameters binds buffers to them.
      FindKernels();
      CommandBuffer commandBuffer = new CommandBuffer();
      
      SetParameters(commandBuffer);
      
      // The Huge dispatch variant is used for counts that scale with control points, segments or
      // nodes, and the plain one for per-particle counts. With 100 particles, 3 curved segments
      // and 17 nodes per trail, the passes run 500, 100, 500, 500, 100, 300 and 1700 items in this
      // recorded order.
      SolvarenUtils.DispatchComputeX64Huge(commandBuffer, library, _physicsTickKernelId, PhysicsDataBufferSize);
      SolvarenUtils.DispatchComputeX64(commandBuffer, library, _spawnEventKernelId, ParticlesCount);
      SolvarenUtils.DispatchComputeX64Huge(commandBuffer, library, _updateControlPointsKernelId, ControlPointsBufferSize);
      SolvarenUtils.DispatchComputeX64Huge(commandBuffer, library, _recalculateTensionKernelId, ControlPointsBufferSize);
      SolvarenUtils.DispatchComputeX64(commandBuffer, library, _updateSplineHeadKernelId, ParticlesCount);
      SolvarenUtils.DispatchComputeX64Huge(commandBuffer, library, _updateSplineTailKernelId, CurvedSegmentsTotalCount);
      SolvarenUtils.DispatchComputeX64Huge(commandBuffer, library, _recalculateNodesKernelId, TotalNodes);
      
      return commandBuffer;
    }

    private void SetParameters(CommandBuffer commandBuffer) {
      // These four ints apply to the whole compute shader, so every kernel reads the same layout
      // counts.
      commandBuffer.SetComputeIntParam(library, ParticlesCountPropertyId, ParticlesCount);
      commandBuffer.SetComputeIntParam(library, ControlPointsPerTrailPropertyId, ControlPointsPerTrail);
      commandBuffer.SetComputeIntParam(library, CurvedSegmentsPerTrailPropertyId, _curvedSegmentsPerTrail);
      commandBuffer.SetComputeIntParam(library, NodesPerTrailPropertyId, NodesPerTrail);
      
      // Buffers are bound per kernel, so a buffer used by several kernels has to be bound once for
      // each of them, as with PhysicsDataBuffer here.
      commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, CPUDataBufferPropertyId, SpawnController.CPUDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, EmitterBufferPropertyId, SpawnController.EmitterBuffer);
      commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, SpawnDataBufferPropertyId, SpawnController.SpawnDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, SpawnSettingsBufferPropertyId, SpawnSettingsBuffer);
      commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, PhysicsDataBufferPropertyId, PhysicsDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, DynamicDataBufferPropertyId, _dynamicDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _spawnEventKernelId, RibbonsDataBufferPropertyId, _ribbonsDataBuffer);

      commandBuffer.SetComputeBufferParam(library, _physicsTickKernelId, PhysicsSettingsBufferPropertyId, PhysicsSettingsBuffer);
      commandBuffer.SetComputeBufferParam(library, _physicsTickKernelId, PhysicsDataBufferPropertyId, PhysicsDataBuffer);

      commandBuffer.SetComputeBufferParam(library, _updateControlPointsKernelId, DynamicDataBufferPropertyId, _dynamicDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _updateControlPointsKernelId, PhysicsDataBufferPropertyId, PhysicsDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _updateControlPointsKernelId, ControlPointsBufferPropertyId, _controlPointsBuffer);
      commandBuffer.SetComputeBufferParam(library, _updateControlPointsKernelId, RibbonsDataBufferPropertyId, _ribbonsDataBuffer);

      commandBuffer.SetComputeBufferParam(library, _recalculateTensionKernelId, ControlPointsBufferPropertyId, _controlPointsBuffer);
      
      commandBuffer.SetComputeBufferParam(library, _updateSplineHeadKernelId, ControlPointsBufferPropertyId, _controlPointsBuffer);
      commandBuffer.SetComputeBufferParam(library, _updateSplineHeadKernelId, SplineBufferPropertyId, _splineBuffer);
      
      commandBuffer.SetComputeBufferParam(library, _updateSplineTailKernelId, ControlPointsBufferPropertyId, _controlPointsBuffer);
      commandBuffer.SetComputeBufferParam(library, _updateSplineTailKernelId, SplineBufferPropertyId, _splineBuffer);
      
      // Node recalculation is the last pass. It has the most bindings, including _nodesBuffer,
      // which the material reads.
      commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, SpawnDataBufferPropertyId, SpawnController.SpawnDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, NodesBufferPropertyId, _nodesBuffer);
      commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, PhysicsDataBufferPropertyId, PhysicsDataBuffer);
      commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, SplineBufferPropertyId, _splineBuffer);
      commandBuffer.SetComputeBufferParam(library, _recalculateNodesKernelId, DynamicDataBufferPropertyId, _dynamicDataBuffer);
    }
  }
}
