// Plain stand-in for Managed DirectX 9's Direct3D (Microsoft.DirectX.Direct3D). The renderer and
// the device are not rebuilt: the device is made on any window handle, draws nothing and is never
// lost. It keeps the vertex-shader constant registers that it is handed, four floats a register,
// and the buffers keep the data that they are given.
namespace Microsoft.DirectX.Direct3D
{
    using System;
    using System.IO;
    using System.Text;
    using Microsoft.DirectX;

    public enum Format { X8R8G8B8 }
    public enum DepthFormat { D16 }
    public enum SwapEffect { Discard }
    public enum PresentInterval { One }
    public enum DeviceType { Hardware }
    [Flags] public enum CreateFlags { HardwareVertexProcessing = 1, MultiThreaded = 2 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum PrimitiveType { TriangleList }
    [Flags] public enum ShaderFlags { None = 0 }
    [Flags] public enum Usage { WriteOnly = 1 }
    public enum Pool { Managed }
    [Flags] public enum LockFlags { None = 0, ReadOnly = 1 }
    public enum VertexFormats { None }
    public enum DeclarationType { Float2, Unused }
    public enum DeclarationMethod { Default }
    public enum DeclarationUsage { TextureCoordinate }

    public struct DisplayMode
    {
        public Format Format;
    }

    public class AdapterInformation
    {
        public DisplayMode CurrentDisplayMode = new DisplayMode { Format = Format.X8R8G8B8 };
    }

    public static class Manager
    {
        public static readonly AdapterInformation[] Adapters = { new AdapterInformation() };
    }

    public class PresentParameters
    {
        public bool Windowed;
        public SwapEffect SwapEffect;
        public Format BackBufferFormat;
        public PresentInterval PresentationInterval;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
    }

    public class DeviceLostException : Exception { }
    public class DeviceNotResetException : Exception { }

    public class Device
    {
        // vs.1.1 offers at least 96 constant registers; 256 is the most a device gives.
        private readonly float[] vertexShaderConstants = new float[256 * 4];
        private VertexBuffer streamSource;
        private int streamOffset, streamStride;

        public event EventHandler Disposing;

        /// <summary>
        /// The constructor ignores every argument and opens nothing, whereas Managed DirectX
        /// creates a device on the window and throws when it cannot.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle,
                      CreateFlags behaviorFlags, params PresentParameters[] presentationParameters) { }

        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexShader VertexShader { get; set; }
        public IndexBuffer Indices { get; set; }

        public void Dispose() { if (Disposing != null) Disposing(this, EventArgs.Empty); }
        /// <summary>
        /// Never throws, so DeviceLostException and DeviceNotResetException never arise here;
        /// Managed DirectX throws them from TestCooperativeLevel when the device is lost or awaits
        /// Reset.
        /// </summary>
        public void TestCooperativeLevel() { }
        public void Reset(params PresentParameters[] presentationParameters) { }
        /// <summary>
        /// Clear, BeginScene, EndScene, Present and DrawIndexedPrimitives do nothing here, while
        /// the real device renders with them.
        /// </summary>
        public void Clear(ClearFlags flags, int color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
                                          int numVertices, int startIndex, int primCount) { }

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes, int stride)
        {
            streamSource = streamData;
            streamOffset = offsetInBytes;
            streamStride = stride;
        }

        public VertexBuffer GetStreamSource(int streamNumber, out int offsetInBytes, out int stride)
        {
            offsetInBytes = streamOffset;
            stride = streamStride;
            return streamSource;
        }

        public void SetVertexShaderConstant(int startRegister, float[] constantData)
        {
            Array.Copy(constantData, 0, vertexShaderConstants, startRegister * 4, constantData.Length);
        }

        public void SetVertexShaderConstant(int startRegister, Vector4[] constantData)
        {
            for (int i = 0; i < constantData.Length; i++)
            {
                Vector4 v = constantData[i];
                SetVertexShaderConstant(startRegister + i, new float[] { v.X, v.Y, v.Z, v.W });
            }
        }

        public float[] GetVertexShaderSingleConstant(int startRegister, int constantCount)
        {
            float[] data = new float[constantCount * 4];
            Array.Copy(vertexShaderConstants, startRegister * 4, data, 0, data.Length);
            return data;
        }
    }

    /// <summary>Holds the bytes of a shader's source text.</summary>
    public class GraphicsStream : MemoryStream
    {
        public GraphicsStream(byte[] data) : base(data) { }
    }

    public class Include { }

    public static class ShaderLoader
    {
        public static GraphicsStream FromString(string source, Include includeFile, ShaderFlags flags)
        {
            return new GraphicsStream(Encoding.ASCII.GetBytes(source));
        }
    }

    public class VertexShader : IDisposable
    {
        public VertexShader(Device device, GraphicsStream code) { }
        public void Dispose() { }
    }

    public struct VertexElement
    {
        public static readonly VertexElement VertexDeclarationEnd =
            new VertexElement(255, 0, DeclarationType.Unused, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0);

        public VertexElement(short stream, short offset, DeclarationType declType, DeclarationMethod declMethod,
                             DeclarationUsage declUsage, byte usageIndex) { }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(Device device, VertexElement[] elements) { }
    }

    /// <summary>Keeps the array given to SetData and gives it back from Lock.</summary>
    public class VertexBuffer
    {
        private Array data;
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage,
                            VertexFormats vertexFormat, Pool pool) { }
        /// <summary>
        /// SetData ignores its offset and flags and keeps the array itself, and Lock ignores its
        /// offset, type and ranks and returns that array, or null before any SetData, unlike
        /// Managed DirectX, where Lock reads the buffer's contents.
        /// </summary>
        public void SetData(object data, int lockAtOffset, LockFlags flags) { this.data = (Array)data; }
        public Array Lock(int offsetToLock, Type typeVertex, LockFlags flags, params int[] ranks) { return data; }
    }

    /// <summary>Keeps the array given to SetData and gives it back from Lock.</summary>
    public class IndexBuffer
    {
        private Array data;
        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool) { }
        public void SetData(object data, int lockAtOffset, LockFlags flags) { this.data = (Array)data; }
        public Array Lock(int offsetToLock, Type typeIndex, LockFlags flags, params int[] ranks) { return data; }
    }
}
