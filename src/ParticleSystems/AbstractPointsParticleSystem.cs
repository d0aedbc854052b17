/*
 * Builds the GPU update work for point particles by recording one command buffer. It binds the
 * shared spawn and physics buffers to two compute kernels, then dispatches a spawn pass followed
 * by an update pass over every particle. The material also gets the physics data buffer, so
 * rendering reads the same per-particle data the kernels work on.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.ParticleSystems {
  internal abstract class AbstractPointsParticleSystem : AbstractSaberParticleSystem {
    private int _spawnEventKernelId;
    private int _updateEventKernelId;

    /// <summary>
    /// Looks up the kernel indices by name. BuildUpdateBuffer calls this every time it runs, before
    /// any binding, because each SetComputeBufferParam call below targets one of these ids.
    /// </summary>
    private void FindKernels() {
      _spawnEventKernelId = library.FindKernel("spawn_event");
      _updateEventKernelId = library.FindKernel("update_event");
    }

    protected override void UpdateMaterialProperties(Material materialInstance) {
      materialInstance.SetBuffer(PhysicsDataBufferPropertyId, PhysicsDataBuffer);
      base.UpdateMaterialProperties(materialInstance);
    }

    protected override CommandBuffer BuildUpdateBuffer() {
      CommandBuffer commandBuffer = new CommandBuffer();
      // Must run before PrepareKernels. Otherwise the buffers would be bound to stale or zero
      // kernel ids.
      FindKernels();
      
      PrepareKernels(commandBuffer);
      
      // A command buffer runs its commands in the order they were recorded, so on every execution
      // the spawn pass finishes before the update pass starts. Both passes are sized to
      // ParticlesCount.
      SolvarenUtils.DispatchComputeX64(commandBuffer, library, _spawnEventKernelId, ParticlesCount);
      SolvarenUtils.DispatchComputeX64(commandBuffer, library, _updateEventKernelId, ParticlesCount);
      
      return commandBuffer;
    }

    private void PrepareKernels(CommandBuffer buffer) {
      // The int parameter is set once on the compute shader rather than per kernel, so both
      // kernels see the same particle count.
      buffer.SetComputeIntParam(library, ParticlesCountPropertyId, ParticlesCount);
      
      buffer.SetComputeBufferParam(library, _spawnEventKernelId, CPUDataBufferPropertyId, SpawnController.CPUDataBuffer);
      buffer.SetComputeBufferParam(library, _spawnEventKernelId, EmitterBufferPropertyId, SpawnController.EmitterBuffer);
      buffer.SetComputeBufferParam(library, _spawnEventKernelId, SpawnDataBufferPropertyId, SpawnController.SpawnDataBuffer);
      buffer.SetComputeBufferParam(library, _spawnEventKernelId, SpawnSettingsBufferPropertyId, SpawnSettingsBuffer);
      buffer.SetComputeBufferParam(library, _spawnEventKernelId, PhysicsDataBufferPropertyId, PhysicsDataBuffer);

      buffer.SetComputeBufferParam(library, _updateEventKernelId, CPUDataBufferPropertyId, SpawnController.CPUDataBuffer);
      buffer.SetComputeBufferParam(library, _updateEventKernelId, PhysicsSettingsBufferPropertyId, PhysicsSettingsBuffer);
      buffer.SetComputeBufferParam(library, _updateEventKernelId, PhysicsDataBufferPropertyId, PhysicsDataBuffer);
    }
  }
}
