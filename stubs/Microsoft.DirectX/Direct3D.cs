// Stand-in for Managed DirectX Direct3D (Microsoft.DirectX.Direct3D), a renderer not available here.
// Has: Device (Transform, RenderState, SamplerState, TextureState, Lights, ClipPlanes, Viewport,
// Material, stream/texture/index slots, draw calls, render targets), PresentParameters, Manager,
// SwapChain, Resource, Surface, Texture, VertexBuffer, IndexBuffer, CustomVertex.*, Viewport,
// Material, Light, SurfaceDescription, DisplayMode and the enums the callers use.
// Devices draw nothing: they keep what is handed to them (buffers, textures, states, matrices)
// so callers read it back; draw calls and Present do nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware, Reference }

    [Flags]
    public enum CreateFlags
    {
        FpuPreserve = 1,
        PureDevice = 2,
        SoftwareVertexProcessing = 4,
        HardwareVertexProcessing = 8,
        MixedVertexProcessing = 16
    }

    public enum Format { A8R8G8B8, X8R8G8B8, L8 }
    public enum DepthFormat { D16Lockable, D32, D15S1, D24S8, D24X8, D24X4S4, D16, L16, D32SingleLockable, D24SingleS8 }
    public enum MultiSampleType { None }
    public enum SwapEffect { Discard }
    [Flags] public enum PresentFlag { None = 0 }
    public enum PresentInterval { Immediate }
    public enum BackBufferType { Mono }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    [Flags] public enum Usage { None = 0, WriteOnly = 1, Points = 2 }
    public enum Pool { Managed, SystemMemory }
    [Flags] public enum LockFlags { None = 0, Discard = 1, ReadOnly = 16 }
    public enum PrimitiveType { PointList, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum FillMode { Point, WireFrame, Solid }
    public enum Cull { None }
    public enum ShadeMode { Phong }
    public enum Blend { SourceAlpha, InvSourceAlpha }
    public enum BlendOperation { Min }
    public enum ColorSource { Material }
    public enum LightType { Directional }
    public enum TextureFilter { None, Point, Linear, Anisotropic }
    public enum TextureAddress { Clamp }
    public enum TextureOperation { SelectArg1 }
    public enum TextureArgument { Diffuse, TextureColor }
    public enum SamplerStageStates { AddressU, AddressV, MagFilter, MinFilter }

    [Flags]
    public enum VertexFormats { Position = 1, Normal = 2, PointSize = 4, Diffuse = 8, Texture1 = 16 }

    public static class CustomVertex
    {
        public struct PositionOnly
        {
            public float X, Y, Z;
        }

        public struct PositionColored
        {
            public float X, Y, Z;
            public int Color;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }

        public struct PositionNormalColored
        {
            public float X, Y, Z;
            public float Nx, Ny, Nz;
            public int Color;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;

            public PositionNormalColored(Vector3 position, Vector3 normal, int color)
                : this(position.X, position.Y, position.Z, normal.X, normal.Y, normal.Z, color) { }

            public PositionNormalColored(float x, float y, float z, float nx, float ny, float nz, int color)
            {
                X = x; Y = y; Z = z; Nx = nx; Ny = ny; Nz = nz; Color = color;
            }

            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }

            public Vector3 Normal
            {
                get { return new Vector3(Nx, Ny, Nz); }
                set { Nx = value.X; Ny = value.Y; Nz = value.Z; }
            }
        }

        public struct PositionTextured
        {
            public float X, Y, Z;
            public float Tu, Tv;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;
            public Vector3 Position
            {
                get { return new Vector3(X, Y, Z); }
                set { X = value.X; Y = value.Y; Z = value.Z; }
            }
        }
    }

    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinZ;
        public float MaxZ;
    }

    public struct Material
    {
        public Color Diffuse;
        public Color Ambient;
        public Color Emissive;
    }

    public struct SurfaceDescription
    {
        public MultiSampleType MultiSampleType;
        public int MultiSampleQuality;
        public int Width;
        public int Height;
    }

    public struct DisplayMode
    {
        public Format Format;
    }

    public class Light
    {
        public LightType Type;
        public Color Diffuse;
        public Color Ambient;
        public Vector3 Position;
        public Vector3 Direction;
        public bool Enabled;
    }

    public class ClipPlane
    {
        public bool Enabled;
        public Plane Plane;
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;
    }

    public class RenderStateManager
    {
        public bool AlphaBlendEnable;
        public BlendOperation AlphaBlendOperation;
        public Blend SourceBlend;
        public Blend DestinationBlend;
        public bool Lighting;
        public bool Clipping;
        public Cull CullMode;
        public FillMode FillMode;
        public ShadeMode ShadeMode;
        public ColorSource DiffuseMaterialSource;
        public Color Ambient;
    }

    public class SamplerStateManager
    {
        public TextureFilter MagFilter;
        public TextureFilter MinFilter;
        public TextureFilter MipFilter;
        internal TextureAddress AddressU;
        internal TextureAddress AddressV;
    }

    public class TextureStateManager
    {
        public TextureOperation AlphaOperation;
        public TextureArgument AlphaArgument1;
    }

    // Numbered slots (lights, clip planes, sampler and texture stages) created on first use.
    public class StateList<T> where T : new()
    {
        private readonly Dictionary<int, T> items = new Dictionary<int, T>();

        public T this[int index]
        {
            get
            {
                if (!items.TryGetValue(index, out T item)) { items[index] = item = new T(); }
                return item;
            }
        }
    }

    public class PresentParameters : ICloneable
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public int BackBufferCount;
        public MultiSampleType MultiSample;
        public int MultiSampleQuality;
        public SwapEffect SwapEffect;
        public bool Windowed;
        public bool EnableAutoDepthStencil;
        public DepthFormat AutoDepthStencilFormat;
        public PresentFlag PresentFlag;
        public int FullScreenRefreshRateInHz;
        public PresentInterval PresentationInterval;

        public object Clone() { return MemberwiseClone(); }
    }

    public class AdapterInformation
    {
        public DisplayMode CurrentDisplayMode
        {
            get
            {
                // A fixed X8R8G8B8 mode in this stub, whereas Direct3D reports the format the
                // display is actually using.
                return new DisplayMode { Format = Format.X8R8G8B8 };
            }
        }
    }

    public static class Manager
    {
        public static IList<AdapterInformation> Adapters { get; } = new[] { new AdapterInformation() };

        // The stand-in device takes every format.
        public static bool CheckDeviceType(int adapter, DeviceType checkType, Format displayFormat, Format backBufferFormat, bool windowed) { return true; }
        public static bool CheckDepthStencilMatch(int adapter, DeviceType deviceType, Format adapterFormat, Format renderTargetFormat, DepthFormat depthStencilFormat) { return true; }
    }

    public class Device : IDisposable
    {
        private readonly PresentParameters presentParameters;

        public Device(int adapter, DeviceType deviceType, System.Windows.Forms.Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            presentParameters = presentationParameters[0];
            ResetViewport();
        }

        public event EventHandler DeviceReset;

        public bool Disposed { get; private set; }
        public Transforms Transform { get; } = new Transforms();
        public RenderStateManager RenderState { get; } = new RenderStateManager();
        public StateList<SamplerStateManager> SamplerState { get; } = new StateList<SamplerStateManager>();
        public StateList<TextureStateManager> TextureState { get; } = new StateList<TextureStateManager>();
        public StateList<Light> Lights { get; } = new StateList<Light>();
        public StateList<ClipPlane> ClipPlanes { get; } = new StateList<ClipPlane>();
        public Viewport Viewport { get; set; }
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }
        public Surface DepthStencilSurface { get; set; }

        public Rectangle ScissorRectangle
        {
            // Always mirrors the current viewport and cannot be set in this stub, whereas Direct3D
            // keeps a scissor rectangle that callers set independently of the viewport.
            get { return new Rectangle(Viewport.X, Viewport.Y, Viewport.Width, Viewport.Height); }
        }

        public DisplayMode DisplayMode { get { return Manager.Adapters[0].CurrentDisplayMode; } }

        private readonly Dictionary<int, BaseTexture> textures = new Dictionary<int, BaseTexture>();
        private readonly Dictionary<int, VertexBuffer> streams = new Dictionary<int, VertexBuffer>();
        private readonly Dictionary<int, Surface> renderTargets = new Dictionary<int, Surface>();

        public void SetTexture(int stage, BaseTexture texture) { textures[stage] = texture; }
        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { streams[streamNumber] = streamData; }

        public void SetSamplerState(int stage, SamplerStageStates state, int value)
        {
            SamplerStateManager s = SamplerState[stage];
            switch (state)
            {
                case SamplerStageStates.AddressU: s.AddressU = (TextureAddress)value; break;
                case SamplerStageStates.AddressV: s.AddressV = (TextureAddress)value; break;
                case SamplerStageStates.MagFilter: s.MagFilter = (TextureFilter)value; break;
                case SamplerStageStates.MinFilter: s.MinFilter = (TextureFilter)value; break;
            }
        }

        public void SetRenderTarget(int renderTargetIndex, Surface renderTarget) { renderTargets[renderTargetIndex] = renderTarget; }

        public Surface GetRenderTarget(int renderTargetIndex)
        {
            if (!renderTargets.TryGetValue(renderTargetIndex, out Surface s))
            {
                renderTargets[renderTargetIndex] = s = new Surface(presentParameters.BackBufferWidth, presentParameters.BackBufferHeight);
            }
            return s;
        }

        public Surface CreateRenderTarget(int width, int height, Format format, MultiSampleType multiSample, int multiSampleQuality, bool lockable)
        {
            return new Surface(width, height) { MultiSampleType = multiSample, MultiSampleQuality = multiSampleQuality };
        }

        public Surface CreateDepthStencilSurface(int width, int height, DepthFormat format, MultiSampleType multiSample, int multiSampleQuality, bool discard)
        {
            return new Surface(width, height) { MultiSampleType = multiSample, MultiSampleQuality = multiSampleQuality };
        }

        public Surface CreateOffscreenPlainSurface(int width, int height, Format format, Pool pool)
        {
            return new Surface(width, height);
        }

        // Copies the render target's pixels into the destination surface.
        public void GetRenderTargetData(Surface renderTarget, Surface destSurface)
        {
            // Surfaces of different sizes copy only as many pixels as the smaller holds in this
            // stub, whereas Direct3D rejects the call unless both surfaces have the same size and
            // format.
            Buffer.BlockCopy(renderTarget.Pixels, 0, destSurface.Pixels, 0, Math.Min(renderTarget.Pixels.Length, destSurface.Pixels.Length) * 4);
        }

        public bool CheckCooperativeLevel(out int result)
        {
            // Always reports the device as usable with result 0 in this stub, whereas Direct3D
            // returns false and an error code once the device is lost, for example after another
            // application takes the display.
            result = 0;
            return true;
        }

        public void Reset(params PresentParameters[] presentationParameters)
        {
            PresentParameters p = presentationParameters[0];
            // Only the back buffer size is taken over from the new parameters in this stub,
            // whereas a real Reset applies every presentation parameter.
            presentParameters.BackBufferWidth = p.BackBufferWidth;
            presentParameters.BackBufferHeight = p.BackBufferHeight;
            renderTargets.Clear();
            ResetViewport();
            DeviceReset?.Invoke(this, EventArgs.Empty);
        }

        private void ResetViewport()
        {
            Viewport = new Viewport { Width = presentParameters.BackBufferWidth, Height = presentParameters.BackBufferHeight, MaxZ = 1 };
        }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            // Only render target 0 is filled, over its whole area, and the depth and stencil
            // arguments are ignored in this stub, whereas Direct3D clears the viewport area and
            // also clears the depth buffer when ZBuffer is set.
            if ((flags & ClearFlags.Target) != 0) { GetRenderTarget(0).Fill(color.ToArgb()); }
        }

        public void BeginScene() { }
        public void EndScene() { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount) { }

        public void Dispose() { Disposed = true; }
    }

    public class SwapChain : IDisposable
    {
        private readonly Surface backBuffer;

        public SwapChain(Device device, PresentParameters presentationParameters)
        {
            backBuffer = new Surface(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
        }

        public Surface GetBackBuffer(int backBuffer, BackBufferType type) { return this.backBuffer; }
        public void Present() { }
        public void Dispose() { }
    }

    public abstract class Resource : IDisposable
    {
        public bool Disposed { get; private set; }
        public virtual void Dispose() { Disposed = true; }
    }

    // A surface of 32-bit pixels; it stays as cleared, since nothing is drawn.
    public class Surface : Resource
    {
        internal readonly int[] Pixels;

        internal Surface(int width, int height)
        {
            Description = new SurfaceDescription { Width = Math.Max(width, 1), Height = Math.Max(height, 1) };
            Pixels = new int[Description.Width * Description.Height];
        }

        public SurfaceDescription Description { get; private set; }

        internal MultiSampleType MultiSampleType { set { var d = Description; d.MultiSampleType = value; Description = d; } }
        internal int MultiSampleQuality { set { var d = Description; d.MultiSampleQuality = value; Description = d; } }

        internal void Fill(int argb)
        {
            for (int i = 0; i < Pixels.Length; i++) { Pixels[i] = argb; }
        }

        // No native surface stands behind this one.
        public IntPtr GetObjectByValue(int uniqueKey) { return IntPtr.Zero; }

        internal Bitmap ToBitmap()
        {
            var bmp = new Bitmap(Description.Width, Description.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
            for (int y = 0; y < bmp.Height; y++)
            {
                Marshal.Copy(Pixels, y * bmp.Width, data.Scan0 + y * data.Stride, bmp.Width);
            }
            bmp.UnlockBits(data);
            return bmp;
        }
    }

    public abstract class BaseTexture : Resource
    {
    }

    // A texture keeps its pixel bytes (4 per pixel, or 1 for L8); LockRectangle hands out a copy
    // of the requested type and UnlockRectangle writes it back.
    public class Texture : BaseTexture
    {
        private readonly SurfaceDescription description;
        private readonly byte[] data;
        private Array locked;

        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
        {
            description = new SurfaceDescription { Width = width, Height = height };
            data = new byte[width * height * (format == Format.L8 ? 1 : 4)];
        }

        public Texture(Device device, Bitmap image, Usage usage, Pool pool)
            : this(device, image.Width, image.Height, 1, usage, Format.A8R8G8B8, pool)
        {
            using (var copy = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(copy))
                {
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                var bits = copy.LockBits(new Rectangle(0, 0, copy.Width, copy.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, copy.PixelFormat);
                for (int y = 0; y < copy.Height; y++)
                {
                    Marshal.Copy(bits.Scan0 + y * bits.Stride, data, y * copy.Width * 4, copy.Width * 4);
                }
                copy.UnlockBits(bits);
            }
        }

        public static Texture FromBitmap(Device device, Bitmap image, Usage usage, Pool pool) { return new Texture(device, image, usage, pool); }

        /// <summary>
        /// The same full size is returned for every level and numLevels is ignored in this stub,
        /// whereas a Direct3D texture with a mipmap chain halves the width and height at each
        /// level.
        /// </summary>
        public SurfaceDescription GetLevelDescription(int level) { return description; }

        public Array LockRectangle(Type typeLock, int level, LockFlags flags, params int[] ranks)
        {
            locked = Array.CreateInstance(typeLock, ranks);
            Copy(locked, false);
            return locked;
        }

        public void UnlockRectangle(int level)
        {
            if (locked != null) { Copy(locked, true); }
            locked = null;
        }

        private void Copy(Array array, bool toTexture)
        {
            int bytes = Math.Min(data.Length, Buffer.ByteLength(array));
            GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                if (toTexture) { Marshal.Copy(handle.AddrOfPinnedObject(), data, 0, bytes); }
                else { Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), bytes); }
            }
            finally
            {
                handle.Free();
            }
        }
    }

    // Keeps its vertices in an array of the vertex type; Lock hands out that array itself.
    public class VertexBuffer : Resource
    {
        private readonly Array data;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            data = Array.CreateInstance(typeVertexType, numVerts);
        }

        public Array Lock(int offsetToLock, LockFlags flags) { return data; }

        // A copy of the vertices read as another vertex type of the same layout start.
        public Array Lock(int offsetToLock, Type typeVertex, LockFlags flags, params int[] ranks)
        {
            Array result = Array.CreateInstance(typeVertex, ranks);
            int size = Marshal.SizeOf(typeVertex), srcSize = Marshal.SizeOf(data.GetType().GetElementType());
            GCHandle src = GCHandle.Alloc(data, GCHandleType.Pinned), dst = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                var buffer = new byte[Math.Min(size, srcSize)];
                for (int i = 0; i < Math.Min(result.Length, data.Length - offsetToLock); i++)
                {
                    // offsetToLock counts whole vertices in this stub, so an offset of 2 skips two
                    // vertices, whereas Direct3D gives this offset in bytes.
                    Marshal.Copy(src.AddrOfPinnedObject() + (offsetToLock + i) * srcSize, buffer, 0, buffer.Length);
                    Marshal.Copy(buffer, 0, dst.AddrOfPinnedObject() + i * size, buffer.Length);
                }
            }
            finally
            {
                src.Free();
                dst.Free();
            }
            return result;
        }

        public void Unlock() { }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            var source = (Array)data;
            // lockAtOffset counts elements here, whereas Direct3D gives it in bytes.
            Array.Copy(source, 0, this.data, lockAtOffset, Math.Min(source.Length, this.data.Length - lockAtOffset));
        }
    }

    public class IndexBuffer : Resource
    {
        private readonly Array data;

        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
        {
            data = Array.CreateInstance(typeIndexType, numberIndices);
        }

        public void SetData(object data, int lockAtOffset, LockFlags flags)
        {
            var source = (Array)data;
            // lockAtOffset counts indices here, whereas Direct3D gives it in bytes.
            Array.Copy(source, 0, this.data, lockAtOffset, Math.Min(source.Length, this.data.Length - lockAtOffset));
        }
    }
}
