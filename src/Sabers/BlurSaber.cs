/*
 * Drives one blurred saber: it keeps a generated tube mesh and a private material copy in step
 * with its settings, and each LateUpdate feeds the shader how the saber moved since an earlier
 * frame. ApplySettings and ApplyTweaks only record changes and set dirty flags. LateUpdate then
 * rebuilds the mesh, resets the frame history, creates the material instance and rewrites
 * settings-based properties as flagged, and finally writes the per-frame motion values. Movement
 * is kept in a short history of hilt positions and forward vectors, and the blur blend grows with
 * how far the tip moved across that history.
 */
using System;
using Newtonsoft.Json;
using BelbeVo.Rendering;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.Sabers
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    internal class BlurSaber : MonoBehaviour
    {
        /// <summary>
        /// Maps tip speed (distance over the history span) to blur blend. Its lower bound equals
        /// MinVelocity, so a dummy speed lands at the bottom of the range.
        /// </summary>
        private static readonly Range VelocityRange = new Range(0.04f, 0.24f);

        private static readonly int BlendPropertyId = Shader.PropertyToID("_Blend");
        private static readonly int PositionFromPropertyId = Shader.PropertyToID("_PositionFrom");
        private static readonly int PositionToPropertyId = Shader.PropertyToID("_PositionTo");
        private static readonly int ForwardFromPropertyId = Shader.PropertyToID("_ForwardFrom");
        private static readonly int ForwardToPropertyId = Shader.PropertyToID("_ForwardTo");
        private static readonly int HiltVelocityPropertyId = Shader.PropertyToID("_HiltVelocity");
        private static readonly int TipVelocityPropertyId = Shader.PropertyToID("_TipVelocity");
        private static readonly int DriverValuesPropertyId = Shader.PropertyToID("_DriverValues");
        private static readonly int OriginOffsetsPropertyId = Shader.PropertyToID("_OriginOffsets");

        private static readonly int HandleColorPropertyId = Shader.PropertyToID("_ReflectionColor");
        private static readonly int HandleRoughnessPropertyId = Shader.PropertyToID("_MipLevel");
        private static readonly int GlowMultiplierPropertyId = Shader.PropertyToID("_GlowMultiplier");

        private const string NoBlurKeyword = "SOLVAREN_NO_BLUR";

        /// <summary>
        /// NoBlurBlend is the blend threshold below which surface shaping is skipped; it is also
        /// the small y nudge that keeps a dummy velocity non-zero.
        /// </summary>
        private const float NoBlurBlend = 0.0001f;
        private const float MinVelocity = 0.04f;

        /// <summary>
        /// The mesh fields mirror BlurMeshBuilder.Settings and are copied into it by
        /// ApplyMeshSettings; the remaining fields drive the material and the mask.
        /// </summary>
        [Serializable]
        public struct Settings
        {
            public float zOffsetFrom;
            public float zOffsetTo;
            public float thickness;
            public FloatGradient saberProfile;
            public bool startCap;
            public bool endCap;
            public int verticalResolution;
            public int horizontalResolution;
            
            public int renderQueue;
            public BlurSaberCullMode cullMode;
            public bool depthWrite;
            public float blurFrames;
            public float glowMultiplier;
            public float handleRoughness;
            public Color handleColor;
            public BlurSaberMask.Settings maskSettings;
            
            /// <summary>
            /// Newtonsoft reads through this constructor during deserialization, so missing fields
            /// keep these defaults; the argument is ignored.
            /// </summary>
            [JsonConstructor]
            public Settings(int a)
            {
                zOffsetFrom = -0.17f;
                zOffsetTo = 1f;
                thickness = 1f;
                saberProfile = BlurMeshBuilder.DefaultSaberProfile;
                startCap = true;
                endCap = true;
                verticalResolution = 20;
                horizontalResolution = 10;
                renderQueue = 3002;
                cullMode = BlurSaberCullMode.Back;
                depthWrite = false;
                blurFrames = 2f;
                glowMultiplier = 1f;
                handleRoughness = 2f;
                handleColor = new Color(0.1f, 0.1f, 0.1f, 0f);
                maskSettings = BlurSaberMask.DefaultSettings;
            }
        }

#pragma warning disable CS0649
        [SerializeField] private Material baseMaterial;
        [SerializeField] private Settings settings;
        [SerializeField] private HsbTransform hsbTransform;

        /// <summary>
        /// Owns the mask textures. ApplySettings forwards mask settings to it, and property updates
        /// bind its textures to the material instance.
        /// </summary>
        private readonly BlurSaberMask _mask = new BlurSaberMask();

        private float _blurMultiplier = 1f;
        private float _thicknessMultiplier = 1f;
#pragma warning restore CS0649

        private Transform _origin;
        private MeshFilter _meshFilter;
        private MeshRenderer _meshRenderer;

        /// <summary>
        /// Starts as an all-zero struct, because the parameterless struct constructor skips the
        /// defaults, so a first call with real settings counts as a change and flags a rebuild.
        /// </summary>
        private readonly MutableValue<BlurMeshBuilder.Settings> _meshSettings =
            new MutableValue<BlurMeshBuilder.Settings>(new BlurMeshBuilder.Settings());

        private bool _meshDirty;
        private Mesh _mesh;

        private float _blend;
        private Vector3 _tipVelocity;
        private Vector3 _hiltVelocity;

        // Buffers for graphics uploads and frame swapping
        private readonly Vector3[] _positionsBuffer = new Vector3[2];
        private readonly Vector3[] _directionsBuffer = new Vector3[2];
        /// <summary>
        /// Offsets along the forward vector: index 0 is for the oldest history frame and 1 for the
        /// current one, matching the position and direction buffers.
        /// </summary>
        private readonly float[] _zOffsetsBuffer = new float[2];

        /// <summary>
        /// Frame history, newest at index 0 and oldest at _framesCount-1. UpdateFramesIfDirty sizes
        /// it and must run before UpdateMovement reads it.
        /// </summary>
        private Vector3[] _positions;
        private Vector3[] _forwards;
        /// <summary>
        /// The highest blend the current history length allows; UpdateFramesIfDirty derives it.
        /// </summary>
        private float _blendLimit;
        private int _framesCount;
        private int _updatesCount;
        private bool _framesDirty = true;

        private DriversController _driversController;
        private bool _hasDriversController;
        private bool _driversInitialized;
        private Vector4 _driverValues;

        private Material _materialInstance;
        private bool _materialInstanceDirty = true;
        private bool _materialPropertiesDirty = true;

        private void Awake()
        {
            // Get components
            _origin = transform;
            _meshFilter = gameObject.GetComponent<MeshFilter>();
            _meshRenderer = gameObject.GetComponent<MeshRenderer>();
        }

        /// <summary>
        /// Unity does not destroy runtime-created meshes and materials along with the component, so
        /// both are destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            DisposeMesh();
            if (_materialInstance != null)
            {
                Destroy(_materialInstance);
            }
        }

        public void ApplySettings(Settings newSettings)
        {
            settings = newSettings;

            _mask.ApplySettings(newSettings.maskSettings);

            ApplyMeshSettings();
            MarkFramesDirty();
            MarkMaterialPropertiesDirty();
        }

        /// <summary>
        /// Equals boxes both floats and compares them exactly, so any change triggers work: a blur
        /// change resets the frame history, and a thickness change rebuilds the mesh settings.
        /// </summary>
        public void ApplyTweaks(in TweaksConfig value)
        {
            if (!Equals(_blurMultiplier, value.blurMultiplier))
            {
                _blurMultiplier = value.blurMultiplier;
                MarkFramesDirty();
            }

            if (!Equals(_thicknessMultiplier, value.thicknessMultiplier))
            {
                _thicknessMultiplier = value.thicknessMultiplier;
                ApplyMeshSettings();
            }
        }

        /// <summary>
        /// Thickness is the only field a tweak scales. If the merged value equals the stored one,
        /// the current mesh is kept.
        /// </summary>
        private void ApplyMeshSettings()
        {
            var newValue = new BlurMeshBuilder.Settings
            {
                zOffsetFrom = settings.zOffsetFrom,
                zOffsetTo = settings.zOffsetTo,
                thickness = settings.thickness * _thicknessMultiplier,
                saberProfile = settings.saberProfile,
                startCap = settings.startCap,
                endCap = settings.endCap,
                verticalResolution = settings.verticalResolution,
                horizontalResolution = settings.horizontalResolution
            };

            if (!_meshSettings.TrySetValue(newValue))
            {
                return;
            }

            _meshDirty = true;
        }

        private void UpdateMeshIfDirty()
        {
            if (!_meshDirty)
            {
                return;
            }

            // The old mesh is destroyed before the new one is generated, so a rebuild leaves no
            // orphaned mesh behind.
            DisposeMesh();
            _mesh = BlurMeshBuilder.GenerateMesh(_meshSettings.Value);
            _meshFilter.mesh = _mesh;
            _meshDirty = false;
        }

        private void DisposeMesh()
        {
            if (_mesh == null)
            {
                return;
            }

            Destroy(_mesh);
            _mesh = null;
        }

        public void SetColorTransform(HsbTransform value)
        {
            hsbTransform = value;
            MarkMaterialPropertiesDirty();
        }

        /// <summary>
        /// Compares the current hilt and tip (hilt plus one forward unit) with those of the oldest
        /// stored frame, so the delta spans _framesCount-1 updates. With a one-frame history, the
        /// oldest frame is the current one and the delta is zero.
        /// </summary>
        private void UpdateMovement()
        {
            var hilt = _origin.position;
            var forward = _origin.forward;
            var tip = hilt + forward;

            // This must run before the reads below, because it shifts the new frame into index 0.
            var isHistoryFull = AddFrame(hilt, forward);

            var previousHilt = _positions[_framesCount - 1];
            var previousDirection = _forwards[_framesCount - 1];
            var previousTip = previousHilt + previousDirection;

            // Calculate velocity
            var tipDelta = tip - previousTip;
            var speed = tipDelta.magnitude;
            _hiltVelocity = hilt - previousHilt;

            // Below MinVelocity, the previous tip velocity's direction is kept at MinVelocity
            // length. The tiny y nudge keeps the vector from being zero so normalizing still
            // yields a direction, and speed is pinned to the range's lower bound.
            if (speed > MinVelocity)
            {
                _tipVelocity = tipDelta;
            }
            else
            {
                // Calculate a dummy tip velocity
                _tipVelocity.y += NoBlurBlend;
                _tipVelocity = _tipVelocity.normalized * MinVelocity;

                speed = MinVelocity;
            }

            // Set buffers
            _positionsBuffer[0] = previousHilt;
            _positionsBuffer[1] = hilt;

            _directionsBuffer[0] = previousDirection;
            _directionsBuffer[1] = forward;

            // Blend is speed's clamped position in VelocityRange scaled by _blendLimit, so a
            // one-frame history (limit 0) never blurs.
            _blend = VelocityRange.GetRatioClamped(speed) * _blendLimit;

            // Surface shaping runs only once the history has filled since the last reset and the
            // blend exceeds the threshold; otherwise the offsets and blend are written as zero.
            if (isHistoryFull && _blend > NoBlurBlend)
            {
                // Calculate surface shapes
                BlurSaberUtils.CalculateZOffsets(_positionsBuffer, _directionsBuffer, _zOffsetsBuffer);

                for (var i = 0; i < _zOffsetsBuffer.Length; i++)
                {
                    // Each offset is clamped to ±1 forward unit before its endpoint is slid along
                    // its direction.
                    _zOffsetsBuffer[i] = Mathf.Clamp(_zOffsetsBuffer[i], -1f, 1f);
                    _positionsBuffer[i] += _directionsBuffer[i] * _zOffsetsBuffer[i];
                }

                return;
            }

            for (var i = 0; i < _zOffsetsBuffer.Length; i++)
            {
                _zOffsetsBuffer[i] = 0f;
            }

            _blend = 0f;
        }

        private void MarkFramesDirty()
        {
            _framesDirty = true;
        }

        private void UpdateFramesIfDirty()
        {
            if (!_framesDirty)
            {
                return;
            }

            // History length is blurFrames scaled by the tweak, plus one, clamped to 1..3. For
            // example, blurFrames 2 gives 3 frames and limit (3-1)/2 = 1, blurFrames 0.5 gives
            // value 1.5, 2 frames and limit 0.5, and blurFrames 0 gives 1 frame and limit 0.
            var value = Mathf.Clamp(settings.blurFrames * _blurMultiplier + 1f, 1f, 3f);

            // Resetting the count and reallocating the arrays drops the old history, so blur stays
            // off until _framesCount new updates have been recorded.
            _updatesCount = 0;
            _framesCount = Mathf.CeilToInt(value);
            _blendLimit = _framesCount > 1 ? (value - 1f) / (_framesCount - 1) : 0;

            _positions = new Vector3[_framesCount];
            _forwards = new Vector3[_framesCount];

            _framesDirty = false;
        }

        /// <summary>
        /// Shifts every stored frame one slot older, dropping the oldest, and writes the new frame
        /// at 0. It returns true once at least _framesCount frames have been added since the last
        /// reset, when no slot still holds a zero-initialized entry.
        /// </summary>
        private bool AddFrame(Vector3 position, Vector3 forward)
        {
            for (var i = _framesCount - 1; i >= 1; i--)
            {
                _positions[i] = _positions[i - 1];
                _forwards[i] = _forwards[i - 1];
            }

            _positions[0] = position;
            _forwards[0] = forward;

            _updatesCount++;

            return _updatesCount >= _framesCount;
        }

        /// <summary>
        /// The parent lookup runs only once, and a null result is cached as well, so a
        /// DriversController added later is not found.
        /// </summary>
        private void LazyInitDrivers()
        {
            if (_driversInitialized)
            {
                return;
            }

            _driversController = GetComponentInParent<DriversController>();
            _hasDriversController = _driversController != null;

            _driversInitialized = true;
        }

        private void UpdateDriverValues(float deltaTime)
        {
            LazyInitDrivers();

            // Without a controller, _driverValues keeps its current value, which is zero if it was
            // never updated.
            if (!_hasDriversController)
            {
                return;
            }
            
            _driversController.UpdateVector4(ref _driverValues, settings.maskSettings.drivers, deltaTime);
        }

        /// <summary>
        /// Order matters: the frame history must exist before movement is sampled, and the material
        /// instance must exist before any property is set on it.
        /// </summary>
        private void LateUpdate()
        {
            var deltaTime = Time.deltaTime;

            UpdateMeshIfDirty();
            UpdateFramesIfDirty();
            UpdateMovement();
            UpdateDriverValues(deltaTime);
            
            UpdateMaterialInstanceIfDirty();
            UpdateMaterialPropertiesIfDirty();
            UpdatePerFrameMaterialProperties();
        }

        /// <summary>
        /// This runs once, because the flag starts true and is only cleared here. Copying
        /// baseMaterial gives this saber its own properties without touching the shared asset, and
        /// the new copy then needs its settings-based properties written, hence the dirty mark.
        /// </summary>
        private void UpdateMaterialInstanceIfDirty()
        {
            if (!_materialInstanceDirty)
            {
                return;
            }

            _materialInstance = Instantiate(baseMaterial);
            _meshRenderer.material = _materialInstance;

            MarkMaterialPropertiesDirty();
            _materialInstanceDirty = false;
        }

        /// <summary>
        /// These change every frame and are written every time. Index 0 of each buffer is the
        /// oldest history frame and index 1 the current one, and the two z offsets are packed into
        /// x and y of one vector.
        /// </summary>
        private void UpdatePerFrameMaterialProperties()
        {
            _materialInstance.SetFloat(BlendPropertyId, _blend);

            _materialInstance.SetVector(PositionFromPropertyId, _positionsBuffer[0]);
            _materialInstance.SetVector(PositionToPropertyId, _positionsBuffer[1]);
            _materialInstance.SetVector(ForwardFromPropertyId, _directionsBuffer[0]);
            _materialInstance.SetVector(ForwardToPropertyId, _directionsBuffer[1]);

            _materialInstance.SetVector(TipVelocityPropertyId, _tipVelocity);
            _materialInstance.SetVector(HiltVelocityPropertyId, _hiltVelocity);

            _materialInstance.SetVector(DriverValuesPropertyId, _driverValues);

            _materialInstance.SetVector(OriginOffsetsPropertyId, new Vector4(_zOffsetsBuffer[0], _zOffsetsBuffer[1], 0f, 0f));
        }

        private void MarkMaterialPropertiesDirty()
        {
            _materialPropertiesDirty = true;
        }

        /// <summary>
        /// Writes the properties that change only with settings. It dereferences _materialInstance,
        /// so UpdateMaterialInstanceIfDirty must have run first.
        /// </summary>
        public void UpdateMaterialPropertiesIfDirty()
        {
            if (!_materialPropertiesDirty)
            {
                return;
            }

            _materialInstance.renderQueue = settings.renderQueue;

            // The keyword follows the raw blurFrames setting, not the tweak-scaled value used for
            // the history.
            if (settings.blurFrames <= 0f)
            {
                _materialInstance.EnableKeyword(NoBlurKeyword);
            }
            else
            {
                _materialInstance.DisableKeyword(NoBlurKeyword);
            }

            // Roughness is rounded and clamped to 1..8 before it is sent as _MipLevel: 2.6 becomes
            // 3, and 0 becomes 1.
            _materialInstance.SetInt(HandleRoughnessPropertyId, Mathf.Clamp(Mathf.RoundToInt(settings.handleRoughness), 1, 8));
            _materialInstance.SetColor(HandleColorPropertyId, settings.handleColor);

            _materialInstance.SetFloat(GlowMultiplierPropertyId, settings.glowMultiplier);

            // The mask re-renders its textures if its settings changed, then binds them.
            _mask.SetMaterialProperties(_materialInstance);

            _materialInstance.SetCullMode(settings.cullMode == BlurSaberCullMode.Front ? CullMode.Front : CullMode.Back);

            _materialInstance.SetHsbTransform(hsbTransform);
            _materialInstance.SetZWrite(settings.depthWrite);

            _materialPropertiesDirty = false;
        }
    }
}
