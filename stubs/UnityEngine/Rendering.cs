// Stand-in for UnityEngine.Rendering: nothing is drawn; objects keep what is set on them and a command
// buffer records its calls in order.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public enum BlendOp
    {
        Add = 0,
        ReverseSubtract = 2
    }

    public enum BlendMode
    {
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }

    [System.Flags]
    public enum ColorWriteMask
    {
        Alpha = 1,
        Blue = 2,
        Green = 4,
        Red = 8
    }

    public enum CullMode
    {
        Off = 0,
        Front = 1,
        Back = 2
    }

    public enum CompareFunction
    {
        LessEqual = 4,
        Always = 8
    }

    public enum CameraEvent
    {
        BeforeImageEffects = 12
    }

    public enum BuiltinRenderTextureType
    {
        CameraTarget = 2
    }

    public enum TextureDimension
    {
        Tex2D = 2
    }

    [System.Flags]
    public enum CommandBufferExecutionFlags
    {
        None = 0,
        AsyncCompute = 2
    }

    public enum ComputeQueueType
    {
        Default = 0
    }

    /// <summary>
    /// A render target named by a built-in target or by a temporary texture's property id.
    /// </summary>
    public readonly struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            BuiltinType = type;
            NameID = -1;
        }

        public RenderTargetIdentifier(int nameID)
        {
            BuiltinType = 0;
            NameID = nameID;
        }

        /// <summary>
        /// Stand-in only.
        /// </summary>
        public BuiltinRenderTextureType BuiltinType { get; }

        /// <summary>
        /// Stand-in only: -1 for a built-in target.
        /// </summary>
        public int NameID { get; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
    }

    /// <summary>
    /// Each recording method only appends a Command holding its arguments, without checking them,
    /// and nothing here ever carries the commands out. In Unity the same calls are performed on the
    /// GPU when the buffer is executed.
    /// </summary>
    public sealed class CommandBuffer
    {
        private readonly List<Command> _commands = new List<Command>();

        /// <summary>
        /// Stand-in only: the recorded calls, in order.
        /// </summary>
        public IReadOnlyList<Command> Commands => _commands;

        /// <summary>
        /// Stand-in only.
        /// </summary>
        public CommandBufferExecutionFlags ExecutionFlags { get; private set; }

        /// <summary>
        /// Stand-in only: how many times Graphics executed this buffer.
        /// </summary>
        public int ExecutedCount { get; internal set; }

        /// <summary>
        /// Stand-in only: true once Release ran.
        /// </summary>
        public bool Released { get; private set; }

        private void Record(string name, params object[] arguments) => _commands.Add(new Command(name, arguments));

        public void SetExecutionFlags(CommandBufferExecutionFlags flags) => ExecutionFlags = flags;

        public void SetComputeIntParam(ComputeShader computeShader, int nameID, int val) =>
            Record(nameof(SetComputeIntParam), computeShader, nameID, val);

        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, int nameID, ComputeBuffer buffer) =>
            Record(nameof(SetComputeBufferParam), computeShader, kernelIndex, nameID, buffer);

        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) =>
            Record(nameof(DispatchCompute), computeShader, kernelIndex, threadGroupsX, threadGroupsY, threadGroupsZ);

        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc, FilterMode filter) =>
            Record(nameof(GetTemporaryRT), nameID, desc, filter);

        public void ReleaseTemporaryRT(int nameID) => Record(nameof(ReleaseTemporaryRT), nameID);

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => Record(nameof(Blit), source, dest, null);

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => Record(nameof(Blit), source, dest, mat);

        public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel, CubemapFace cubemapFace, int depthSlice) =>
            Record(nameof(SetRenderTarget), rt, mipLevel, cubemapFace, depthSlice);

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) =>
            Record(nameof(ClearRenderTarget), clearDepth, clearColor, backgroundColor);

        public void DrawRenderer(Renderer renderer, Material material) => Record(nameof(DrawRenderer), renderer, material);

        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => Record(nameof(SetGlobalTexture), nameID, value);

        /// <summary>
        /// Only sets Released, and the recorded commands stay, where Unity frees the buffer's
        /// resources.
        /// </summary>
        public void Release() => Released = true;

        /// <summary>
        /// Stand-in only: one recorded call.
        /// </summary>
        public sealed class Command
        {
            public Command(string name, object[] arguments)
            {
                Name = name;
                Arguments = arguments;
            }

            public string Name { get; }
            public IReadOnlyList<object> Arguments { get; }
        }
    }
}
