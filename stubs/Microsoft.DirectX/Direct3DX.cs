// Stand-in for Managed DirectX Direct3DX (the D3DX helpers in Microsoft.DirectX.Direct3D), a
// renderer not available here. Has: Font (DrawText, MeasureString measured with GDI+), Sprite,
// Line, Mesh (Box, Sphere, Torus built for real, with ray Intersect), ExtendedMaterial,
// IntersectInformation, TextureLoader (loads images from files), SurfaceLoader (saves surfaces),
// ImageInformation and the enums the callers use. Devices draw nothing: Font, Sprite and Line
// drawing calls do nothing; Mesh.FromFile (.x files) is not supported.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.DirectX.Direct3DX;

namespace Microsoft.DirectX.Direct3D
{
    [Flags] public enum SpriteFlags { None = 0, AlphaBlend = 1, SortTexture = 2 }
    [Flags] public enum DrawTextFormat { NoClip = 1 }
    [Flags] public enum MeshFlags { Managed = 1 }
    public enum Filter { None, Linear }
    public enum ImageFileFormat { Bmp, Jpg, Tga, Png }

    public class Font : IDisposable
    {
        private readonly System.Drawing.Font font;

        public Font(Device device, System.Drawing.Font font) { this.font = font; }

        public bool Disposed { get; private set; }

        public int DrawText(Sprite sprite, string text, Point pos, Color color)
        {
            // Returns the height that MeasureString gives, and the sprite, position and colour are
            // not used. D3DX instead returns the height of the text it actually drew.
            return MeasureString(sprite, text, DrawTextFormat.NoClip, color.ToArgb()).Height;
        }

        public int DrawText(Sprite sprite, string text, Point pos, int color) { return DrawText(sprite, text, pos, Color.FromArgb(color)); }
        public int DrawText(Sprite sprite, string text, int x, int y, Color color) { return DrawText(sprite, text, new Point(x, y), color); }

        // The pixel rectangle the text takes at the origin, measured with GDI+.
        public Rectangle MeasureString(Sprite sprite, string text, DrawTextFormat format, int color)
        {
            using (var bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // The format flags and colour are ignored, and the size comes from GDI+ and this
                // GDI+ font. D3DX uses the format flags when it calculates the rectangle.
                SizeF size = g.MeasureString(text ?? string.Empty, font);
                return new Rectangle(0, 0, (int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            }
        }

        public void OnLostDevice() { }
        public void Dispose() { Disposed = true; }
    }

    public class Sprite : IDisposable
    {
        public Sprite(Device device) { }

        public bool Disposed { get; private set; }
        public Matrix Transform { get; set; } = Matrix.Identity;

        public void Begin(SpriteFlags flags) { }
        public void End() { }
        public void Draw(Texture srcTexture, Vector3 center, Vector3 position, int color) { }
        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, int color) { }
        public void Draw2D(Texture srcTexture, Point rotationCenter, float rotationAngle, Point position, Color color) { }
        public void Draw2D(Texture srcTexture, Rectangle srcRectangle, SizeF destinationSize, Point rotationCenter, float rotationAngle, Point position, Color color) { }
        public void OnLostDevice() { }
        public void Dispose() { Disposed = true; }
    }

    public class Line : IDisposable
    {
        public Line(Device device) { }

        public bool Disposed { get; private set; }
        public float Width { get; set; } = 1;
        public bool Antialias { get; set; }

        public void Begin() { }
        public void End() { }
        public void Draw(Vector2[] vertexList, Color color) { }
        public void DrawTransform(Vector3[] vertexList, Matrix transform, Color color) { }
        public void OnLostDevice() { }
        public void OnResetDevice() { }
        public void Dispose() { Disposed = true; }
    }

    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }

    public struct IntersectInformation
    {
        public int FaceIndex;
        public float U;
        public float V;
        public float Dist;
    }

    // A triangle mesh kept as positions and indices; its VertexBuffer holds position and normal.
    public class Mesh : IDisposable
    {
        private readonly Vector3[] positions;
        private readonly int[] indices;

        internal Mesh(Device device, Vector3[] positions, Vector3[] normals, int[] indices)
        {
            this.positions = positions;
            this.indices = indices;
            var vertices = new PositionNormal[positions.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new PositionNormal { Position = positions[i], Normal = normals[i] };
            }
            VertexBuffer = new VertexBuffer(typeof(PositionNormal), vertices.Length, device, Usage.None, VertexFormats.Position | VertexFormats.Normal, Pool.Managed);
            VertexBuffer.SetData(vertices, 0, LockFlags.None);
        }

        public bool Disposed { get; private set; }
        public int NumberVertices { get { return positions.Length; } }
        private int NumberFaces { get { return indices.Length / 3; } }
        public VertexBuffer VertexBuffer { get; }
        public int NumberBytesPerVertex { get { return Marshal.SizeOf(typeof(PositionNormal)); } }

        // The vertices as raw bytes, one vertex after the other.
        public GraphicsStream LockVertexBuffer(LockFlags flags)
        {
            Array data = VertexBuffer.Lock(0, flags);
            var bytes = new byte[data.Length * NumberBytesPerVertex];
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length); }
            finally { handle.Free(); }
            // The stream wraps a read-only copy of the vertex bytes, so writing to it throws and
            // edits never reach VertexBuffer. In Managed DirectX, the stream from LockVertexBuffer
            // points at the locked buffer itself, so writes change the mesh.
            return new GraphicsStream(bytes);
        }

        public void UnlockVertexBuffer() { VertexBuffer.Unlock(); }

        public static Mesh Box(Device device, float width, float height, float depth) { return MeshBuilder.Box(device, width, height, depth); }
        public static Mesh Sphere(Device device, float radius, int slices, int stacks) { return MeshBuilder.Sphere(device, radius, slices, stacks); }
        public static Mesh Torus(Device device, float innerRadius, float outerRadius, int sides, int rings) { return MeshBuilder.Torus(device, innerRadius, outerRadius, sides, rings); }

        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            if (!File.Exists(filename)) { throw new FileNotFoundException("Mesh file not found.", filename); }
            throw new NotSupportedException("Loading .x mesh files is not supported by this Direct3D stand-in.");
        }

        public void DrawSubset(int attributeId) { }

        // Nearest hit of the ray with the mesh's triangles (Moller-Trumbore), in units of rayDirection.
        public bool Intersect(Vector3 rayPos, Vector3 rayDirection, out IntersectInformation closestHit)
        {
            closestHit = new IntersectInformation();
            bool hit = false;
            for (int f = 0; f < NumberFaces; f++)
            {
                Vector3 p0 = positions[indices[3 * f]];
                Vector3 e1 = positions[indices[3 * f + 1]] - p0, e2 = positions[indices[3 * f + 2]] - p0;
                Vector3 p = Vector3.Cross(rayDirection, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) { continue; }
                Vector3 t = rayPos - p0;
                float u = Vector3.Dot(t, p) / det;
                if (u < 0 || u > 1) { continue; }
                Vector3 q = Vector3.Cross(t, e1);
                float v = Vector3.Dot(rayDirection, q) / det;
                if (v < 0 || u + v > 1) { continue; }
                float dist = Vector3.Dot(e2, q) / det;
                if (dist < 0 || (hit && dist >= closestHit.Dist)) { continue; }
                closestHit = new IntersectInformation { FaceIndex = f, U = u, V = v, Dist = dist };
                hit = true;
            }
            return hit;
        }

        public void Dispose() { Disposed = true; }
    }

    public struct ImageInformation
    {
        public int Width;
        public int Height;
    }

    public static class TextureLoader
    {
        public static Texture FromFile(Device device, string srcFile)
        {
            using (var bmp = new Bitmap(srcFile))
            {
                return new Texture(device, bmp, Usage.None, Pool.Managed);
            }
        }

        // A width or height of 0 keeps the image's own size.
        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            // Only the size is used; mipLevels, format, both filters and colorKey are ignored.
            // D3DX would, among other things, make pixels matching colorKey transparent.
            using (var bmp = new Bitmap(srcFile))
            using (var sized = new Bitmap(bmp, width > 0 ? width : bmp.Width, height > 0 ? height : bmp.Height))
            {
                return new Texture(device, sized, usage, pool);
            }
        }

        public static ImageInformation ImageInformationFromFile(string srcFile)
        {
            using (var img = Image.FromFile(srcFile))
            {
                return new ImageInformation { Width = img.Width, Height = img.Height };
            }
        }
    }

    public static class SurfaceLoader
    {
        public static void Save(string destFile, ImageFileFormat destFormat, Surface srcSurface)
        {
            using (var stream = File.Create(destFile))
            {
                MeshBuilder.WriteImage(stream, destFormat, srcSurface);
            }
        }

        public static GraphicsStream SaveToStream(ImageFileFormat destFormat, Surface srcSurface)
        {
            var stream = new GraphicsStream();
            MeshBuilder.WriteImage(stream, destFormat, srcSurface);
            stream.Position = 0;
            return stream;
        }
    }
}

namespace Microsoft.DirectX.Direct3DX
{
    using Microsoft.DirectX.Direct3D;

    internal struct PositionNormal
    {
        public Vector3 Position;
        public Vector3 Normal;
    }

    // Geometry of the D3DX shapes and image writing, used by Mesh and SurfaceLoader.
    internal static class MeshBuilder
    {
        // A box centred at the origin, 4 vertices and 2 triangles per face.
        internal static Mesh Box(Device device, float width, float height, float depth)
        {
            var half = new Vector3(width / 2, height / 2, depth / 2);
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var indices = new List<int>();
            Vector3[] axes = { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
            for (int a = 0; a < 3; a++)
            {
                for (int sign = -1; sign <= 1; sign += 2)
                {
                    Vector3 n = axes[a] * sign, u = axes[(a + 1) % 3], v = axes[(a + 2) % 3];
                    int start = positions.Count;
                    foreach (var c in new[] { new PointF(-1, -1), new PointF(1, -1), new PointF(1, 1), new PointF(-1, 1) })
                    {
                        Vector3 p = n + u * c.X + v * c.Y;
                        positions.Add(new Vector3(p.X * half.X, p.Y * half.Y, p.Z * half.Z));
                        normals.Add(n);
                    }
                    indices.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
                }
            }
            return new Mesh(device, positions.ToArray(), normals.ToArray(), indices.ToArray());
        }

        // A sphere centred at the origin with its poles on the z axis.
        internal static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            var positions = new List<Vector3>();
            var indices = new List<int>();
            for (int i = 0; i <= stacks; i++)
            {
                double theta = Math.PI * i / stacks;
                for (int j = 0; j <= slices; j++)
                {
                    double phi = 2 * Math.PI * j / slices;
                    positions.Add(new Vector3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)(Math.Sin(theta) * Math.Sin(phi)), (float)Math.Cos(theta)));
                }
            }
            Grid(indices, stacks, slices);
            Vector3[] normals = positions.ToArray();
            return new Mesh(device, positions.ConvertAll(p => p * radius).ToArray(), normals, indices.ToArray());
        }

        // A torus around the z axis: the tube (radius innerRadius) circles the origin at outerRadius.
        internal static Mesh Torus(Device device, float innerRadius, float outerRadius, int sides, int rings)
        {
            var positions = new List<Vector3>();
            var normals = new List<Vector3>();
            var indices = new List<int>();
            for (int i = 0; i <= rings; i++)
            {
                double phi = 2 * Math.PI * i / rings;
                var centre = new Vector3((float)Math.Cos(phi), (float)Math.Sin(phi), 0);
                for (int j = 0; j <= sides; j++)
                {
                    double theta = 2 * Math.PI * j / sides;
                    Vector3 n = centre * (float)Math.Cos(theta) + new Vector3(0, 0, (float)Math.Sin(theta));
                    normals.Add(n);
                    positions.Add(centre * outerRadius + n * innerRadius);
                }
            }
            Grid(indices, rings, sides);
            return new Mesh(device, positions.ToArray(), normals.ToArray(), indices.ToArray());
        }

        // Two triangles per cell of a (rows + 1) x (columns + 1) vertex grid.
        private static void Grid(List<int> indices, int rows, int columns)
        {
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    int a = i * (columns + 1) + j, b = a + columns + 1;
                    indices.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
        }

        internal static void WriteImage(Stream stream, ImageFileFormat format, Surface surface)
        {
            using (Bitmap bmp = surface.ToBitmap())
            {
                if (format != ImageFileFormat.Tga)
                {
                    bmp.Save(stream, format == ImageFileFormat.Jpg ? ImageFormat.Jpeg : format == ImageFileFormat.Png ? ImageFormat.Png : ImageFormat.Bmp);
                    return;
                }
                // Uncompressed 32-bit true-colour TGA, rows from the top.
                var writer = new BinaryWriter(stream);
                writer.Write(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
                writer.Write((short)bmp.Width);
                writer.Write((short)bmp.Height);
                writer.Write(new byte[] { 32, 0x28 });
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        writer.Write(new[] { c.B, c.G, c.R, c.A });
                    }
                }
                writer.Flush();
            }
        }
    }
}
