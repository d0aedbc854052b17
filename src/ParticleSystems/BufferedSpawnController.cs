/*
 * Keeps the CPU side of particle spawning: a fractional spawn budget, one lifetime record per
 * particle slot, and a two-sample history of the saber transform. Each Update first uploads an
 * emitter built from the last two samples. It then walks every slot to respawn, age or retire it
 * and uploads the states and normalized ages. Finally it drops whole budget units that found no
 * free slot. Callers add budget with Spawn before Update, as AbstractSaberParticleSystem does each
 * frame.
 */
using System;
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    internal class BufferedSpawnController : IDisposable
    {
        /// <summary>
        /// These state codes are written into the CPU data buffer. QueuedToSpawn marks a slot
        /// claimed this frame, and the next pass replaces it with Spawning or Spawned.
        /// </summary>
        private const int Despawned = 0;
        private const int Spawning = 1;
        private const int Spawned = 2;
        private const int QueuedToSpawn = 10;

        /// <summary>
        /// One int state and one float lifetime make 8 bytes per particle, matching
        /// CPUParticleData.
        /// </summary>
        private const int CPUDataStride = sizeof(int) + sizeof(float);

        /// <summary>
        /// Twelve floats make 48 bytes per particle.
        /// </summary>
        private const int SpawnDataStride = 0
            + 3 * sizeof(float) + sizeof(float)
            + 3 * sizeof(float) + sizeof(float)
            + 3 * sizeof(float) + sizeof(float);

        private readonly CPUParticleData[] _cpuDataArray;
        private readonly LifetimeCounter[] _lifetimeCounters;

        private readonly SaberEmitter[] _emitterArray = new SaberEmitter[1];
        /// <summary>
        /// nodes[0] is the previous sample and nodes[1] is the latest.
        /// </summary>
        private readonly SaberEmitterNode[] _nodes = new SaberEmitterNode[2];
        private int _emitterNodesCount;

        public float MinimalLifetime = 0.1f;
        public float MaximalLifetime = 0.6f;
        public float SpawningPeriod;
        private float _toSpawn;
        public ComputeBuffer EmitterBuffer { get; }
        public ComputeBuffer CPUDataBuffer { get; }
        public ComputeBuffer SpawnDataBuffer { get; }

        public BufferedSpawnController(int particlesCount)
        {
            _cpuDataArray = new CPUParticleData[particlesCount];
            _lifetimeCounters = new LifetimeCounter[particlesCount];
            EmitterBuffer = new ComputeBuffer(1, SaberEmitter.Stride);
            CPUDataBuffer = new ComputeBuffer(particlesCount, CPUDataStride);
            SpawnDataBuffer = new ComputeBuffer(particlesCount, SpawnDataStride);
        }

        public void Dispose()
        {
            EmitterBuffer.Release();
            CPUDataBuffer.Release();
            SpawnDataBuffer.Release();
        }

        /// <summary>
        /// The counter lets the emitter be written only from the third call on. The first sample's
        /// velocities are measured against an empty node, and that sample sits in nodes[0] on the
        /// second call. Until the third call the buffer receives the default emitter.
        /// </summary>
        private void UpdateEmitter(Transform saberTransform, Vector4 driverValues)
        {
            float deltaTime = Time.deltaTime;

            UpdateNodes(_nodes, saberTransform, deltaTime, driverValues);

            if (_emitterNodesCount++ >= 2) _emitterArray[0] = new SaberEmitter(_nodes[0], _nodes[1]);

            EmitterBuffer.SetData(_emitterArray);
        }

        /// <summary>
        /// Velocities are finite differences against the previous sample. The top velocity treats
        /// the tip as one unit along forward, so its extra speed is the angle turned in radians per
        /// second, perpendicular to forward in the plane of the turn. Example: 1.8 degrees in 0.02
        /// s is about 1.57 rad/s.
        /// </summary>
        private static void UpdateNodes(SaberEmitterNode[] nodes, Transform saberTransform, float deltaTime,
            Vector4 driverValues)
        {
            Vector3 bottomPosition = saberTransform.position;
            Vector3 forward = saberTransform.forward;
            Vector3 axis = Vector3.Cross(forward, nodes[1].Forward);
            float tangentialSpeed = Vector3.Angle(forward, nodes[1].Forward) * Mathf.Deg2Rad / deltaTime;
            Vector3 tangential = Quaternion.AngleAxis(-90f, axis) * forward;

            Vector3 bottomVelocity = (bottomPosition - nodes[1].BottomPosition) / deltaTime;
            Vector3 topVelocity = bottomVelocity + tangential * tangentialSpeed;

            nodes[0] = nodes[1];
            nodes[1] = new SaberEmitterNode
            {
                BottomPosition = bottomPosition,
                Forward = forward,
                BottomVelocity = bottomVelocity,
                TopVelocity = topVelocity,
                DriverValues = driverValues
            };
        }

        public void Update(Transform saberTransform, Vector4 driverValues, float currentTime)
        {
            UpdateEmitter(saberTransform, driverValues);
            UpdateStates(currentTime);
            ResetSpawn();
        }

        public void Spawn(float count) => _toSpawn += count;

        /// <summary>
        /// Only the fraction is kept, so budget beyond the free slots is dropped rather than
        /// carried. Example: 2.7 requested with one free slot spawns 1 and carries 0.7.
        /// </summary>
        private void ResetSpawn() => _toSpawn %= 1f;

        /// <summary>
        /// Each successful call uses one budget unit, draws a lifetime between the two bounds, and
        /// resets the lifetime sent to the GPU to 0.
        /// </summary>
        private bool TrySpawn(ref CPUParticleData particleData, int particleIndex,
            float currentTime)
        {
            if (_toSpawn < 1f) return false;

            float lifetime = UnityEngine.Random.Range(MinimalLifetime, MaximalLifetime);
            _lifetimeCounters[particleIndex].Reset(currentTime, lifetime);

            particleData.lifetime = 0f;
            particleData.state = QueuedToSpawn;

            _toSpawn -= 1f;

            return true;
        }

        /// <summary>
        /// Slots are visited by index, so when the budget is short the lowest free slots are filled
        /// first.
        /// </summary>
        private void UpdateStates(float currentTime)
        {
            for (int i = 0; i < _cpuDataArray.Length; i++)
            {
                CPUParticleData particleData = _cpuDataArray[i];

                switch (particleData.state)
                {
                    case Despawned:
                        UpdateDespawnedParticle(ref particleData, i, currentTime);
                        break;

                    case Spawning:
                    case Spawned:
                    case QueuedToSpawn:
                        UpdateSpawnedParticle(ref particleData, i, currentTime);
                        break;
                }

                _cpuDataArray[i] = particleData;
            }

            CPUDataBuffer.SetData(_cpuDataArray);
        }

        private void UpdateDespawnedParticle(ref CPUParticleData particleData, int particleIndex,
            float currentTime) => TrySpawn(ref particleData, particleIndex, currentTime);
        
        /// <summary>
        /// A slot whose normalized age reaches 1 is retired and may be reused at once in the same
        /// pass. Example: a particle spawned at 10.0 with a lifetime of 0.5 has an age of 0.5 at
        /// 10.25.
        /// </summary>
        private void UpdateSpawnedParticle(ref CPUParticleData particleData, int particleIndex,
            float currentTime)
        {
            particleData.lifetime = _lifetimeCounters[particleIndex].GetNormalizedAge(currentTime);

            if (particleData.lifetime >= 1f)
            {
                particleData.state = Despawned;
                TrySpawn(ref particleData, particleIndex, currentTime);
                return;
            }

            // A particle counts as Spawning during the first SpawningPeriod seconds of its life.
            particleData.state = currentTime - _lifetimeCounters[particleIndex].SpawnTime < SpawningPeriod ? Spawning : Spawned;
        }
        
        public struct CPUParticleData
        {
            public int state;
            public float lifetime;
        }

        private struct LifetimeCounter
        {
            public float SpawnTime;
            public float Lifetime;

            public float GetNormalizedAge(float currentTime) => (currentTime - SpawnTime) / Lifetime;
            
            public void Reset(float spawnTime, float lifetime)
            {
                SpawnTime = spawnTime;
                Lifetime = lifetime;
            }
        }
    }
}
