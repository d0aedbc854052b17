/*
 * Drives a GPU particle system attached to a saber. Each LateUpdate it rebuilds whatever a setter
 * marked dirty, adds particles to a spawn budget, updates the CPU-side spawn controller, and runs
 * a command buffer of compute work that a subclass builds. Setters only compare values and raise
 * dirty flags. The rebuild then happens in LateUpdate in a fixed order, so ParticlesCount and the
 * buffers exist before the renderers, material bindings and settings uploads that read them. The
 * compute buffers, child renderer objects, meshes and material copy are all owned here, and they
 * are freed on rebuild or in OnDestroy.
 */
using System;
using BelbeVo.PostProcessing;
using BelbeVo.Rendering;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.ParticleSystems
{
    internal abstract class AbstractSaberParticleSystem : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are resolved once per type, so per-frame and per-rebuild bindings pass
        /// integers instead of strings.
        /// </summary>
        protected static readonly int ParticlesCountPropertyId = Shader.PropertyToID("_ParticlesCount");
        protected static readonly int DeltaTimePropertyId = Shader.PropertyToID("_DeltaTime");
        protected static readonly int EmitterBufferPropertyId = Shader.PropertyToID("_EmitterBuffer");
        protected static readonly int CPUDataBufferPropertyId = Shader.PropertyToID("_CPUDataBuffer");
        protected static readonly int SpawnDataBufferPropertyId = Shader.PropertyToID("_SpawnDataBuffer");
        protected static readonly int SpawnSettingsBufferPropertyId = Shader.PropertyToID("_SpawnSettingsBuffer");
        protected static readonly int PhysicsSettingsBufferPropertyId = Shader.PropertyToID("_PhysicsSettingsBuffer");
        protected static readonly int PhysicsDataBufferPropertyId = Shader.PropertyToID("_PhysicsDataBuffer");

        /// <summary>
        /// This is the compute shader that the update command buffer dispatches; LateUpdate sets
        /// delta time on it directly each frame.
        /// </summary>
        [SerializeField] protected ComputeShader library;
        [SerializeField] protected VFXMeshSettings meshSettings;
        [SerializeField] protected VFXSpawnSettings spawnSettings;
        [SerializeField] protected VFXPhysicsSettings physicsSettings;
        [SerializeField] private bool distortionEnabled;
        [SerializeField] protected DriverSettings[] driversArray = Array.Empty<DriverSettings>();
        /// <summary>
        /// _countMultiplier scales meshSettings.ParticlesCount. _driverValues and _spawnMultiplier
        /// keep their defaults of zero and 1 while no DriversController is found.
        /// </summary>
        private float _countMultiplier = 1f;
        private Vector4 _driverValues = Vector4.zero;
        private float _spawnMultiplier = 1f;
        
        /// <summary>
        /// Each frame it is asked for the fraction of ParticlesCount to add to the spawn budget.
        /// </summary>
        public readonly SpawnTrigger SpawnTrigger = new();

        #region Set By Behaviour

        /// <summary>
        /// Particle count and mesh resolutions shape the buffers, meshes and material bindings, so
        /// a changed value rebuilds all three. An equal value does nothing.
        /// </summary>
        public void SetMeshSettings(VFXMeshSettings value)
        {
            if (meshSettings.Equals(value)) return;
            meshSettings = value;
            MarkBuffersDirty();
            MarkRenderersDirty();
            MarkMaterialPropertiesDirty();
        }

        /// <summary>
        /// Buffer sizes do not depend on these values, so only the spawn settings upload is redone
        /// on the next LateUpdate.
        /// </summary>
        public void SetSpawnSettings(VFXSpawnSettings value)
        {
            if (spawnSettings.Equals(value)) return;
            spawnSettings = value;
            MarkSpawnSettingsBufferDirty();
        }

        public void SetPhysicsSettings(VFXPhysicsSettings value)
        {
            if (physicsSettings.Equals(value)) return;
            physicsSettings = value;
            MarkPhysicsSettingsBufferDirty();
        }

        /// <summary>
        /// The value is applied at once when renderers exist. Otherwise it is stored, and
        /// UpdateRenderersIfDirty applies it when it creates them.
        /// </summary>
        public void SetDistortionEnabled(bool value)
        {
            if (distortionEnabled == value) return;
            distortionEnabled = value;
            UpdateDistortionRenderers();
        }
        
        /// <summary>
        /// UpdateDriverValues reads the drivers every frame, so swapping the array needs no dirty
        /// flag.
        /// </summary>
        public void SetDrivers(DriverSettings[] drivers) => driversArray = drivers;

        #endregion

        /// <summary>
        /// Only particlesCountMultiplier is used here. A different value changes ParticlesCount, so
        /// buffers, renderers and material bindings are rebuilt, as after a mesh settings change.
        /// </summary>
        public virtual void ApplyTweaks(in TweaksConfig value)
        {
            if (Equals(_countMultiplier, value.particlesCountMultiplier)) return;
            _countMultiplier = value.particlesCountMultiplier;
            
            MarkBuffersDirty();
            MarkRenderersDirty();
            MarkMaterialPropertiesDirty();
        }

        #region Drivers

        private DriversController _driversController = null!;
        private bool _hasDriversController;
        private bool _driversInitialized;
        
        /// <summary>
        /// The parent lookup runs once. If no DriversController is found then,
        /// _hasDriversController stays false for the life of this component.
        /// </summary>
        private void LazyInitDrivers()
        {
            if (_driversInitialized) return;
            _driversController = GetComponentInParent<DriversController>();
            _hasDriversController = _driversController != null;
            _driversInitialized = true;
        }

        private float _spawnDriverValue;
        
        /// <summary>
        /// Without a controller this returns early, leaving the driver values at zero and the spawn
        /// multiplier at 1. Otherwise the drivers array fills the four driver values, and the spawn
        /// driver's value becomes the multiplier for the spawn count.
        /// </summary>
        private void UpdateDriverValues(float deltaTime)
        {
            LazyInitDrivers();
            if (!_hasDriversController) return;
            
            _driversController.UpdateVector4(ref _driverValues, driversArray, deltaTime);
            
            _driversController.UpdateSpawnDriverValue(ref _spawnDriverValue, spawnSettings.SpawnDriver, deltaTime);
            _spawnMultiplier = spawnSettings.SpawnDriver.EvaluateMultiplier(_spawnDriverValue);
        }

        #endregion

        /// <summary>
        /// Adds ParticlesCount × percentage × spawn multiplier to the controller's budget, then
        /// lets the controller assign that budget to free slots. Example: 200 particles, a
        /// percentage of 0.05 and a multiplier of 2 add 20 particles. Update gets Time.time, the
        /// same value LateUpdate passes in as currentTime.
        /// </summary>
        private void SpawnNewParticles(float currentTime, float deltaTime)
        {
            UpdateDriverValues(deltaTime);
            float percentage = SpawnTrigger.GetPercentageToSpawn(currentTime, deltaTime);
            float count = ParticlesCount * percentage * _spawnMultiplier;
            
            SpawnController.Spawn(count);
            SpawnController.Update(transform, _driverValues, Time.time);
        }
        
        #region Buffers

        /// <summary>
        /// This is the byte size of one SpawnSettingsStruct: six floats plus a Vector2, 32 bytes.
        /// It has to equal that struct's layout for SetData to fill the buffer.
        /// </summary>
        protected const int SpawnSettingsStride = 0
            + sizeof(float) + sizeof(float)
            + sizeof(float) + sizeof(float)
            + sizeof(float) + sizeof(float)
            + 2 * sizeof(float); // SizeVariation;
        
        /// <summary>
        /// This is the byte size of VFXPhysicsSettings as uploaded: four floats plus a Vector3, 28
        /// bytes.
        /// </summary>
        protected const int PhysicsSettingsStride = 0
            + sizeof(float) + sizeof(float)
            + sizeof(float) + sizeof(float)
            + 3 * sizeof(float); // Gravity
        
        /// <summary>
        /// Each physics data element is seven floats, 28 bytes; PhysicsDataBufferSize gives the
        /// element count.
        /// </summary>
        protected const int PhysicsDataStride = 7 * sizeof(float);
        
        /// <summary>
        /// InitializeBuffers calls this after the base buffers exist, so the recorded commands can
        /// bind them. It is rebuilt whenever the buffers are.
        /// </summary>
        protected abstract CommandBuffer BuildUpdateBuffer();

        protected int ParticlesCount { get; private set; }
        /// <summary>
        /// Subclasses can override the physics data element count, which defaults to one element
        /// per particle.
        /// </summary>
        protected virtual int PhysicsDataBufferSize => ParticlesCount;
        
        protected BufferedSpawnController SpawnController = null!;
        
        protected ComputeBuffer SpawnSettingsBuffer = null!;
        protected ComputeBuffer PhysicsSettingsBuffer = null!;
        protected ComputeBuffer PhysicsDataBuffer = null!;
        protected CommandBuffer UpdateBuffer = null!;

        #region Lazy Buffers

        private bool _buffersDirty = true;
        private bool _buffersInitialized;

        public void MarkBuffersDirty() => _buffersDirty = true;

        /// <summary>
        /// The old set is released first so that a rebuild does not leak GPU memory. ParticlesCount
        /// is then meshSettings.ParticlesCount × _countMultiplier, rounded, with a floor of 1.
        /// Example: 1000 × 0.35 gives 350, while 3 × 0.1 gives 0, which is raised to 1, so every
        /// buffer has at least one element.
        /// </summary>
        private void UpdateBuffersIfDirty()
        {
            if (!_buffersDirty) return;
            if (_buffersInitialized)
            {
                DisposeBuffers();
                _buffersInitialized = false;
            }

            ParticlesCount = Mathf.RoundToInt(meshSettings.ParticlesCount * _countMultiplier);
            if (ParticlesCount <= 0) ParticlesCount = 1;
            
            InitializeBuffers();
            _buffersInitialized = true;
            _buffersDirty = false;
        }

        #endregion

        /// <summary>
        /// The spawn controller and the one-element settings buffers are created before
        /// BuildUpdateBuffer, which binds them. Fresh buffers hold no data and the material still
        /// points at the old ones, so the settings uploads and material bindings are flagged for
        /// the same LateUpdate.
        /// </summary>
        protected virtual void InitializeBuffers()
        {
            SpawnController = new BufferedSpawnController(ParticlesCount);
            SpawnSettingsBuffer = new ComputeBuffer(1, SpawnSettingsStride);
            PhysicsSettingsBuffer = new ComputeBuffer(1, PhysicsSettingsStride);
            PhysicsDataBuffer = new ComputeBuffer(PhysicsDataBufferSize, PhysicsDataStride);
            
            UpdateBuffer = BuildUpdateBuffer();

            MarkSpawnSettingsBufferDirty();
            MarkPhysicsSettingsBufferDirty();
            MarkMaterialPropertiesDirty();
        }
        
        /// <summary>
        /// This releases the same set that InitializeBuffers creates. Subclass overrides release
        /// their own buffers and then call this.
        /// </summary>
        protected virtual void DisposeBuffers()
        {
            SpawnController.Dispose();
            
            SpawnSettingsBuffer.Release();
            PhysicsSettingsBuffer.Release();
            PhysicsDataBuffer.Release();
            
            UpdateBuffer.Release();
        }

        #endregion
        
        #region Renderers

        /// <summary>
        /// These are parallel arrays with one entry per generated mesh and its child object.
        /// </summary>
        private Mesh[] _meshes = null!;
        private MeshRenderer[] _renderers = null!;
        private ScreenDistortionRenderer[] _distortionRenderers = null!;

        #region Lazy Renderers

        private bool _renderersDirty = true;
        private bool _renderersInitialized;

        public void MarkRenderersDirty() => _renderersDirty = true;

        /// <summary>
        /// This runs after UpdateBuffersIfDirty in LateUpdate, so the meshes are built for the
        /// current ParticlesCount. The child objects are new, so the material and distortion state
        /// are applied to them again.
        /// </summary>
        private void UpdateRenderersIfDirty()
        {
            if (!_renderersDirty) return;
            
            DisposeRenderers();
            InitializeRenderers();
            UpdateRenderersMaterial();
            UpdateDistortionRenderers();
            
            _renderersDirty = false;
        }

        #endregion

        /// <summary>
        /// VFXMesh.CreateMeshesArray may split the particles into several meshes. Each mesh gets
        /// its own child object on this object's layer, parented without keeping world position,
        /// with a mesh filter, a mesh renderer and a distortion renderer.
        /// </summary>
        private void InitializeRenderers()
        {
            if (_renderersInitialized) return;
            _renderersInitialized = true;
            
            VFXMesh[] vfxMeshesArray = VFXMesh.CreateMeshesArray(
                ParticlesCount, meshSettings.HorizontalResolution, meshSettings.VerticalResolution);

            _meshes = new Mesh[vfxMeshesArray.Length];
            _renderers = new MeshRenderer[vfxMeshesArray.Length];
            _distortionRenderers = new ScreenDistortionRenderer[vfxMeshesArray.Length];
            
            for (int i = 0; i < vfxMeshesArray.Length; i++)
            {
                VFXMesh vfxMesh = vfxMeshesArray[i];
                
                GameObject rendererObject = new GameObject("ParticleSystemRenderer");
                rendererObject.transform.SetParent(transform, false);
                rendererObject.layer = gameObject.layer;
                MeshFilter meshFilter = rendererObject.AddComponent<MeshFilter>();
                MeshRenderer meshRenderer = rendererObject.AddComponent<MeshRenderer>();
                ScreenDistortionRenderer screenDistortionRenderer = rendererObject.AddComponent<ScreenDistortionRenderer>();
                
                meshFilter.mesh = vfxMesh.Mesh;
                
                _meshes[i] = vfxMesh.Mesh;
                _renderers[i] = meshRenderer;
                _distortionRenderers[i] = screenDistortionRenderer;
            }
        }
        
        /// <summary>
        /// Destroying the child objects removes their components, but the meshes are separate
        /// objects, so they are destroyed on their own.
        /// </summary>
        private void DisposeRenderers()
        {
            if (!_renderersInitialized) return;
            _renderersInitialized = false;
            
            foreach (MeshRenderer meshRenderer in _renderers)
            {
                Destroy(meshRenderer.gameObject);
            }

            foreach (Mesh mesh in _meshes)
            {
                Destroy(mesh);
            }
        }
        
        /// <summary>
        /// sharedMaterial makes all renderers use the one material copy. Before the first copy
        /// exists this assigns null, and InitializeMaterialInstance assigns the material again once
        /// it is made.
        /// </summary>
        private void UpdateRenderersMaterial()
        {
            if (!_renderersInitialized) return;
            foreach (MeshRenderer meshRenderer in _renderers)
            {
                meshRenderer.sharedMaterial = _materialInstance;
            }
        }

        private void UpdateDistortionRenderers()
        {
            if (!_renderersInitialized) return;
            foreach (ScreenDistortionRenderer screenDistortionRenderer in _distortionRenderers)
            {
                screenDistortionRenderer.enabled = distortionEnabled;
            }
        }

        #endregion
        
        #region Material

        /// <summary>
        /// baseMaterial is only read by Instantiate, so property edits stay on this component's
        /// copy.
        /// </summary>
        [SerializeField] private Material baseMaterial = null!;
        
        private Material _materialInstance = null!;

        #region Lazy Materials

        private bool _materialInstanceDirty = true;
        private bool _materialPropertiesDirty = true;

        public void MarkMaterialInstanceDirty() => _materialInstanceDirty = true;

        private void UpdateMaterialInstanceIfDirty()
        {
            if (!_materialInstanceDirty) return;
            
            InitializeMaterialInstance();
            
            _materialInstanceDirty = false;
        }
        
        public void MarkMaterialPropertiesDirty() => _materialPropertiesDirty = true;

        /// <summary>
        /// This runs after the buffers and the material copy are current, because it binds
        /// SpawnController's buffers into _materialInstance.
        /// </summary>
        private void UpdateMaterialPropertiesIfDirty()
        {
            if (!_materialPropertiesDirty) return;
            
            UpdateMaterialProperties(_materialInstance);
            
            _materialPropertiesDirty = false;
        }

        #endregion

        /// <summary>
        /// Any previous copy is destroyed before a new one is made, and the new copy goes to
        /// existing renderers. Buffer bindings do not carry over to the new copy, so its properties
        /// are flagged.
        /// </summary>
        private void InitializeMaterialInstance()
        {
            if (_materialInstance != null) Destroy(_materialInstance);
            _materialInstance = Instantiate(baseMaterial);
            UpdateRenderersMaterial();
            MarkMaterialPropertiesDirty();
        }

        /// <summary>
        /// Subclasses add their own bindings and call this for the spawn controller's two buffers.
        /// </summary>
        protected virtual void UpdateMaterialProperties(Material materialInstance)
        {
            materialInstance.SetBuffer(CPUDataBufferPropertyId, SpawnController.CPUDataBuffer);
            materialInstance.SetBuffer(SpawnDataBufferPropertyId, SpawnController.SpawnDataBuffer);
        }

        #endregion
        
        #region Lazy Spawn Settings Buffer

        private bool _isSpawnSettingsBufferDirty = true;

        private void MarkSpawnSettingsBufferDirty() => _isSpawnSettingsBufferDirty = true;

        /// <summary>
        /// This one-element array is reused for every upload, so a settings change does not
        /// allocate.
        /// </summary>
        private readonly SpawnSettingsStruct[] _spawnSettingsArray = new SpawnSettingsStruct[1];

        /// <summary>
        /// Lifetimes and the spawning period stay on the CPU in the spawn controller. The remaining
        /// fields go to the GPU as one 32-byte element.
        /// </summary>
        private void UpdateSpawnSettingsBufferIfDirty()
        {
            if (!_isSpawnSettingsBufferDirty) return;
            
            SpawnController.MinimalLifetime = spawnSettings.MinLifetime;
            SpawnController.MaximalLifetime = spawnSettings.MaxLifetime;
            SpawnController.SpawningPeriod = spawnSettings.SpawningPeriod;

            _spawnSettingsArray[0] = new SpawnSettingsStruct
            {
                MinBladeOffset = spawnSettings.MinBladeOffset,
                MaxBladeOffset = spawnSettings.MaxBladeOffset,
                MinParticleMass = spawnSettings.MinParticleMass,
                MaxParticleMass = spawnSettings.MaxParticleMass,
                RandomSpawnVelocity = spawnSettings.RandomSpawnVelocity,
                BladeInertiaMultiplier = spawnSettings.BladeInertiaMultiplier,
                SizeVariation = spawnSettings.SizeVariation
            };
            SpawnSettingsBuffer.SetData(_spawnSettingsArray);
            
            _isSpawnSettingsBufferDirty = false;
        }

        /// <summary>
        /// The field order is the GPU layout, and it matches SpawnSettingsStride.
        /// </summary>
        private struct SpawnSettingsStruct
        {
            public float MinBladeOffset;
            public float MaxBladeOffset;
            public float MinParticleMass;
            public float MaxParticleMass;
            public float RandomSpawnVelocity;
            public float BladeInertiaMultiplier;
            public Vector2 SizeVariation;
        }

        #endregion
        
        #region Lazy Physics Settings Buffer

        private bool _isPhysicsSettingsBufferDirty = true;

        private void MarkPhysicsSettingsBufferDirty() => _isPhysicsSettingsBufferDirty = true;

        private readonly VFXPhysicsSettings[] _physicsSettingsArray = new VFXPhysicsSettings[1];

        /// <summary>
        /// VFXPhysicsSettings is uploaded as it is, so its field order defines what the compute
        /// shader reads.
        /// </summary>
        private void UpdatePhysicsSettingsBufferIfDirty()
        {
            if (!_isPhysicsSettingsBufferDirty) return;

            _physicsSettingsArray[0] = physicsSettings;
            PhysicsSettingsBuffer.SetData(_physicsSettingsArray);
            
            _isPhysicsSettingsBufferDirty = false;
        }

        #endregion

        /// <summary>
        /// This is a hook for per-frame values that a subclass sets on the compute shader just
        /// before dispatch.
        /// </summary>
        protected virtual void OnBeforeExecutingUpdateBuffer() { }

        /// <summary>
        /// The order matters. Buffers set ParticlesCount and create the spawn controller that later
        /// steps read, and the settings uploads must land before the command buffer runs. Spawning
        /// then updates the CPU data buffer, and the recorded command buffer executes with this
        /// frame's delta time.
        /// </summary>
        protected virtual void LateUpdate()
        {
            UpdateBuffersIfDirty();
            UpdateRenderersIfDirty();
            UpdateMaterialInstanceIfDirty();
            UpdateMaterialPropertiesIfDirty();
            UpdateSpawnSettingsBufferIfDirty();
            UpdatePhysicsSettingsBufferIfDirty();

            float currentTime = Time.time;
            float deltaTime = Time.deltaTime;
            
            SpawnNewParticles(currentTime, deltaTime);
            
            OnBeforeExecutingUpdateBuffer();
            library.SetFloat(DeltaTimePropertyId, deltaTime);
            Graphics.ExecuteCommandBuffer(UpdateBuffer);
        }

        /// <summary>
        /// Buffers are released only if they were created. DisposeRenderers checks its own flag,
        /// and the material copy is destroyed if it exists.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (_buffersInitialized) DisposeBuffers();
            DisposeRenderers();
            if (_materialInstance != null) Destroy(_materialInstance);
        }
    }
}
