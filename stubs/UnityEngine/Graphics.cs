// Stand-in for UnityEngine's Graphics, Camera and render texture descriptions: nothing is drawn; executing a
// command buffer counts it, a camera keeps its command buffers, and the host's part sets camera and eye sizes.
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void ExecuteCommandBuffer(CommandBuffer buffer) => buffer.ExecutedCount++;

        public static void ExecuteCommandBufferAsync(CommandBuffer buffer, ComputeQueueType queueType) => buffer.ExecutedCount++;
    }

    public sealed class Camera : Behaviour
    {
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> _commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        /// <summary>
        /// Unlike Unity, where these values are read-only and come from the render target and
        /// display, this stub lets them be set. It starts the pixel size at a fixed 1920 by 1080.
        /// </summary>
        public int cullingMask { get; set; } = -1;
        public bool stereoEnabled { get; set; }
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!_commandBuffers.TryGetValue(evt, out var buffers)) _commandBuffers[evt] = buffers = new List<CommandBuffer>();
            buffers.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (_commandBuffers.TryGetValue(evt, out var buffers)) buffers.Remove(buffer);
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) =>
            _commandBuffers.TryGetValue(evt, out var buffers) ? buffers.ToArray() : new CommandBuffer[0];
    }

    public enum VRTextureUsage
    {
        None
    }

    public enum CubemapFace
    {
        Unknown = -1
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            dimension = TextureDimension.Tex2D;
            vrUsage = VRTextureUsage.None;
        }

        public int width { get; set; }
        public int height { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public int depthBufferBits { get; set; }
        public TextureDimension dimension { get; set; }
        public VRTextureUsage vrUsage { get; set; }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R32G32B32A32_SFloat = 52
    }
}

namespace UnityEngine.XR
{
    public static class XRSettings
    {
        /// <summary>
        /// The host's part sets the eye texture of a stereo display.
        /// </summary>
        public static RenderTextureDescriptor eyeTextureDesc { get; set; }
    }
}
