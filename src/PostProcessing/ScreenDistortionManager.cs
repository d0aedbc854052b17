/*
 * Gathers every active distortion renderer and, for each camera the camera registry hands it,
 * attaches a command buffer that draws those renderers and composites the result over the image
 * before image effects run. Renderers join and leave through AddRenderer and RemoveRenderer; the
 * first addition enables the component, and the last removal disables it. Each LateUpdate first
 * applies any visibility change, by re-registering with CamerasManager under new exclusion flags.
 * It then rebuilds the buffers of the cameras already tracked if the renderer set changed.
 * Per-camera buffers live in _commandBuffers, and each buffer is released whenever it is detached.
 */
using CameraUtils.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.XR;

namespace BelbeVo.PostProcessing
{
    public class ScreenDistortionManager : MonoBehaviour, ICameraEffect
    {
        private static ScreenDistortionManager _instance;
        private static bool _hasInstance;
        /// <summary>
        /// Created lazily on first access as a new GameObject that survives scene loads;
        /// _hasInstance records that this has happened.
        /// </summary>
        public static ScreenDistortionManager Instance
        {
            get
            {
                if (_hasInstance)
                {
                    return _instance;
                }
                var parent = new GameObject("ScreenDistortionManager");
                _instance = parent.AddComponent<ScreenDistortionManager>();
                DontDestroyOnLoad(parent);
                _hasInstance = true;
                return _instance;
            }
        }

        private static readonly int ScreenshotTempRTPropertyId = Shader.PropertyToID("_ScreenshotTempRT");
        private static readonly int DistortionTempRTPropertyId = Shader.PropertyToID("_DistortionTempRT");
        private static readonly int ScreenshotTexturePropertyId = Shader.PropertyToID("_ScreenshotTexture");
        private static readonly int SourceTexPropertyId = Shader.PropertyToID("_SourceTex");
        private readonly List<ScreenDistortionRenderer> _renderers = new List<ScreenDistortionRenderer>();
        private CameraFlags _excludeFlags;
        private VisibilitySettings _visibilitySettings = VisibilitySettings.EverythingExceptMirror;
        /// <summary>
        /// Starts true, so the first enabled LateUpdates perform the initial registration with
        /// CamerasManager.
        /// </summary>
        private bool _effectDirty = true;
        private bool _buffersDirty = true;
        /// <summary>
        /// One buffer per camera currently served; it is the buffer that was attached to that
        /// camera, so it can be removed and released later.
        /// </summary>
        private readonly Dictionary<Camera, CommandBuffer> _commandBuffers = new Dictionary<Camera, CommandBuffer>();
        private int _counter;

        public void AddRenderer(ScreenDistortionRenderer screenDistortionRenderer)
        {
            // A List allows the same renderer twice, and Remove drops only the first match.
            _renderers.Add(screenDistortionRenderer);
            // Enabling triggers OnEnable, which marks the effect dirty, so registration follows in
            // later LateUpdates.
            enabled = true;
            MarkBuffersDirty();
        }

        public void RemoveRenderer(ScreenDistortionRenderer screenDistortionRenderer)
        {
            _renderers.Remove(screenDistortionRenderer);
            // With no renderers left the component disables itself, and OnDisable unregisters it
            // from CamerasManager.
            enabled = _renderers.Count > 0;
            MarkBuffersDirty();
        }

        private void Awake()
        {
            MainPluginConfig.Global.DistortionVisibility.AddStateListener(OnDistortionVisibilityChanged, this);
        }

        private void OnDestroy()
        {
            MainPluginConfig.Global.DistortionVisibility.RemoveStateListener(OnDistortionVisibilityChanged);
        }

        private void OnDistortionVisibilityChanged(VisibilitySettings value, ObservableValueState state)
        {
            _visibilitySettings = value;
            MarkEffectDirty();
        }

        private void OnEnable()
        {
            MarkEffectDirty();
        }

        private void OnDisable()
        {
            CamerasManager.UnRegisterCameraEffect(this);
        }

        private void LateUpdate()
        {
            UpdateEffectIfDirty();
            UpdateBuffersIfDirty();
        }

        public void MarkEffectDirty()
        {
            _effectDirty = true;
            // wait for 10 frames in a hope that the game finished rendering all the cameras
            _counter = 10;
        }

        private void UpdateEffectIfDirty()
        {
            // The decrement runs only while dirty, thanks to short-circuiting. With _counter set
            // to 10, the first nine dirty LateUpdates leave it at 9 through 1 and return, and the
            // tenth brings it to 0 and proceeds.
            if (!_effectDirty || --_counter > 0)
            {
                return;
            }

            // Unregistering before the flags change and registering afterwards makes the
            // registration reflect the new _excludeFlags.
            CamerasManager.UnRegisterCameraEffect(this);

            // Example: with hmd true, desktop false and reflections false, this yields Desktop |
            // Mirror, so only cameras carrying neither flag stay suitable.
            _excludeFlags = 0;
            if (!_visibilitySettings.hmd)
            {
                _excludeFlags |= CameraFlags.HMD;
            }

            if (!_visibilitySettings.desktop)
            {
                _excludeFlags |= CameraFlags.Desktop;
            }

            if (!_visibilitySettings.reflections)
            {
                _excludeFlags |= CameraFlags.Mirror;
            }

            CamerasManager.RegisterCameraEffect(this);
            _effectDirty = false;
        }

        public void MarkBuffersDirty()
        {
            _buffersDirty = true;
        }

        private void UpdateBuffersIfDirty()
        {
            if (!_buffersDirty)
            {
                return;
            }

            // The keys are snapshotted because AddOrUpdateCameraBuffer writes back into the
            // dictionary during the loop. Only cameras already served are rebuilt; new cameras
            // arrive through HandleAddedToCamera.
            foreach (var camera in _commandBuffers.Keys.ToList())
            {
                AddOrUpdateCameraBuffer(camera);
            }

            _buffersDirty = false;
        }

        public bool IsSuitableForCamera(RegisteredCamera registeredCamera)
        {
            // A camera is accepted only if it shares no flag with the exclusion set.
            return (registeredCamera.CameraFlags & _excludeFlags) == 0;
        }

        public void HandleAddedToCamera(RegisteredCamera registeredCamera)
        {
            AddOrUpdateCameraBuffer(registeredCamera.Camera);
        }

        public void HandleRemovedFromCamera(RegisteredCamera registeredCamera)
        {
            RemoveCameraBuffer(registeredCamera.Camera);
        }

        private void RemoveCameraBuffer(Camera camera)
        {
            if (!_commandBuffers.ContainsKey(camera))
            {
                return;
            }

            DeactivateBuffer(_commandBuffers[camera], camera);
            _commandBuffers.Remove(camera);
        }

        private void AddOrUpdateCameraBuffer(Camera camera)
        {
            // The old buffer is detached and released before the new one is attached, so a camera
            // never carries two of these buffers.
            if (_commandBuffers.ContainsKey(camera))
            {
                DeactivateBuffer(_commandBuffers[camera], camera);
            }

            var newCommandBuffer = BuildCommandBuffer(camera);
            ActivateBuffer(newCommandBuffer, camera);
            _commandBuffers[camera] = newCommandBuffer;
        }

        private static void ActivateBuffer(CommandBuffer commandBuffer, Camera camera)
        {
            camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, commandBuffer);
        }

        private static void DeactivateBuffer(CommandBuffer commandBuffer, Camera camera)
        {
            camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, commandBuffer);
            commandBuffer.Release();
        }

        private CommandBuffer BuildCommandBuffer(Camera cam)
        {
            return BuildCommandBuffer(cam, _renderers);
        }

        private static RenderTextureDescriptor GetDescriptor(Camera cam)
        {
            // Stereo cameras reuse the XR eye texture description. Otherwise a full-size float
            // RGBA 2D texture without depth is used.
            if (cam.stereoEnabled)
            {
                return XRSettings.eyeTextureDesc;
            }

            return new RenderTextureDescriptor(cam.pixelWidth, cam.pixelHeight,
                UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat, 0)
            {
                dimension = TextureDimension.Tex2D,
                vrUsage = VRTextureUsage.None
            };
        }

        private static CommandBuffer BuildCommandBuffer(Camera cam, IReadOnlyList<ScreenDistortionRenderer> renderers)
        {
            var cullingMask = cam.cullingMask;
            bool CullingMaskContains(ScreenDistortionRenderer renderer)
            {
                // Example: a renderer on layer 8 gives mask 256, and it counts only if bit 8 is
                // set in the camera's culling mask.
                var layerMask = 1 << renderer.gameObject.layer;
                return (cullingMask & layerMask) > 0;
            }
            var commandBuffer = new CommandBuffer();
            // When no renderer is visible to this camera, an empty buffer is returned; it is still
            // attached and tracked like any other.
            if (!renderers.Any(CullingMaskContains))
            {
                return commandBuffer;
            }

            var rtDescriptor = GetDescriptor(cam);
            commandBuffer.GetTemporaryRT(ScreenshotTempRTPropertyId, rtDescriptor, FilterMode.Bilinear);
            commandBuffer.GetTemporaryRT(DistortionTempRTPropertyId, rtDescriptor, FilterMode.Bilinear);
            commandBuffer.GetTemporaryRT(ScreenshotTempRTPropertyId, rtDescriptor, FilterMode.Bilinear);
            // The camera image is saved to the screenshot texture before the target is cleared, so
            // the blit material can still read the undistorted scene afterwards.
            commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, ScreenshotTempRTPropertyId);
            commandBuffer.Blit(ScreenshotTempRTPropertyId, BuiltinRenderTextureType.CameraTarget);
            // Depth slice -1 targets every slice, which covers stereo array targets.
            commandBuffer.SetRenderTarget(BuiltinRenderTextureType.CameraTarget, 0, CubemapFace.Unknown, -1);
            // Only color is cleared, to transparent, and depth is kept for the renderer draws that
            // follow.
            commandBuffer.ClearRenderTarget(false, true, Color.clear);
            foreach (var screenDistortionRenderer in renderers)
            {
                if (!CullingMaskContains(screenDistortionRenderer))
                {
                    continue;
                }

                // Each visible renderer is drawn with its shared material. The manager draws it
                // here because the renderer hides its own MeshRenderer.
                commandBuffer.DrawRenderer(screenDistortionRenderer.MeshRenderer,
                    screenDistortionRenderer.Material);
            }
            // The drawn distortion layer is copied out so it can be read as _SourceTex, while the
            // camera target receives the final composite.
            commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, DistortionTempRTPropertyId);
            commandBuffer.SetGlobalTexture(SourceTexPropertyId, DistortionTempRTPropertyId);
            commandBuffer.SetGlobalTexture(ScreenshotTexturePropertyId, ScreenshotTempRTPropertyId);
            // The blit material combines _SourceTex (the distortion layer) with _ScreenshotTexture
            // (the saved scene) into the camera target.
            commandBuffer.Blit(DistortionTempRTPropertyId, BuiltinRenderTextureType.CameraTarget,
                BundleLoader.Materials.screenDistortionBlit);
            commandBuffer.ReleaseTemporaryRT(ScreenshotTempRTPropertyId);
            commandBuffer.ReleaseTemporaryRT(DistortionTempRTPropertyId);
            return commandBuffer;
        }
    }
}
