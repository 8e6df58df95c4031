/*
 * Keeps CPU-side vertex and index arrays for a mesh sized by a Size, mirrors them into Direct3D
 * managed vertex and index buffers, and draws them in solid, wireframe or point fill modes. Update
 * must run first: it sizes the arrays for the new Size, fills every vertex through the subclass's
 * initItem, rebuilds the indices and uploads both arrays, all under deviceGate, which also guards
 * disposal and drawing. Render draws only once both buffers exist, and after an alpha change it
 * first recolours each vertex and re-uploads the vertex array. The subclasses fix the primitive
 * type and the vertex and index counts: a triangle-strip grid, a triangle fan and a plain triangle
 * list.
 */
using Microsoft.DirectX.Direct3D;
using System;
using System.Drawing;
using System.Threading.Tasks;

namespace SmartFrame.Generic
{
    public abstract class Surface<VT,DT> : IDisposable where DT : struct, IConvertible
    {
        // Can't be null, defines the type of vertices array
        protected static VT typeDef;
        protected VT[] vertices;
        protected uint[] indices;
        protected VertexBuffer vertexBuffer;
        protected IndexBuffer indexBuffer;
        protected readonly PrimitiveType drawingType;
        protected object deviceGate = new object();
        protected bool disposedValue;
        private byte _alpha = 255;

        protected abstract int nbVerticesOfSize(Size size);
        protected abstract int Offset(int x, int y);

        protected abstract Tuple<int, int> Coord(int offset);

        protected abstract int nbIndicesOfSize(Size size);

        protected abstract void initItem(int offset, object context);
        protected abstract void updateColor(int offset);

        protected abstract void updateIndices();

        protected bool dirtyColor { get; set; } = true;

        public virtual byte AlphaValue
        {
            get { return _alpha; }
            set
            {
                // Changes of less than 3 are dropped without marking colours dirty: from 255,
                // setting 253 is ignored while 252 is stored. The constructor also goes through
                // this setter, so an initial alpha of 253 or 254 leaves 255.
                if (Math.Abs(_alpha - value) < 3) { return; }
                _alpha = value;
                dirtyColor = true;
            }
        }

        /// <summary>
        /// Both counts come from the current size through the subclass formulas, so they change
        /// only when updateData assigns a new size.
        /// </summary>
        protected int nbIndices { get { return nbIndicesOfSize(size); } }
        protected int nbVertices { get { return nbVerticesOfSize(size); } }

        protected Size size = new Size(0, 0);

        protected Surface(byte alpha, DT dType)
        {
            AlphaValue = alpha;
            // The enum argument is converted through its integer value to a PrimitiveType; the
            // subclasses pass a PrimitiveType directly.
            drawingType = (PrimitiveType)Convert.ToInt32(dType);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The buffers are released under deviceGate so they are not freed while Render or
            // Update hold the lock; a second call does nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (deviceGate)
                    {
                        vertexBuffer?.Dispose();
                        vertexBuffer = null;
                        indexBuffer?.Dispose();
                        indexBuffer = null;
                    }
                    vertices = null;
                    indices = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public void Update(Device device, Size newSize, object context)
        {
            // Holding the lock across both steps keeps Render from drawing between the array
            // rebuild and the buffer upload.
            lock (deviceGate)
            {
                updateData(device, newSize, context);
                updateDeviceBuffer(device);
            }
        }

        protected void updateData(Device device, Size newSize, object context)
        {
            // Vertex Data
            if (nbVertices != nbVerticesOfSize(newSize)) 
            {
                // nbVertices still reflects the old size here. The array is dropped whenever the
                // count changes, but the vertex buffer is recreated only when the count grows; a
                // smaller array is written into the existing larger buffer.
                vertices = null;
                if (nbVertices < nbVerticesOfSize(newSize))
                {
                    vertexBuffer?.Dispose();
                    vertexBuffer = null;
                }
            }
            if (nbIndices != nbIndicesOfSize(newSize))
            {
                // Unlike the vertex buffer, the index buffer is recreated on any change in count,
                // larger or smaller.
                indices = null;
                indexBuffer?.Dispose();
                indexBuffer = null;
            }

            // From here on nbVertices and nbIndices report the new counts used by the allocations
            // below.
            size = newSize;

            if (null == vertices) { vertices = new VT[nbVertices]; }
            if (null == indices) { indices = new uint[nbIndices]; }
            ensureColor();
            updateVertices(context);
            // Clearing the flag after the vertices are filled stops Render from running its
            // separate recolour pass right after an Update.
            dirtyColor = false;
            updateNormals();
            updateIndices();
        }

        public virtual bool Render(Device device, SurfaceRenderMode renderMode)
        {
            // Returns false until Update has created both buffers, or when the size yields no
            // indices, such as a grid of height 0.
            if (nbIndices <= 0 || null == vertexBuffer || null == indexBuffer)
            {
                return false;
            }
            if (dirtyColor)
            {
                ensureColor();
                updateSurfaceColor();
            }
            // Rendering
            lock (deviceGate)
            {
                device.SetStreamSource(0, vertexBuffer, 0);
                device.Indices = indexBuffer;
                // The first switch draws the filled pass with Min blending for the three solid
                // modes. The second returns for Solid, or sets wireframe or point fill and draws
                // the same indices again with blending and lighting off, so the OnSolid modes draw
                // twice and the Only modes once.
                switch (renderMode)
                {
                    case SurfaceRenderMode.PointsOnSolid:
                    case SurfaceRenderMode.WireFrameOnSolid:
                    case SurfaceRenderMode.Solid:
                        device.RenderState.AlphaBlendEnable = true;
                        device.RenderState.AlphaBlendOperation = BlendOperation.Min;
                        device.RenderState.FillMode = FillMode.Solid;
                        device.DrawIndexedPrimitives(drawingType, 0, 0, vertices.Length, 0, primitiveCount());
                        break;
                }
                switch (renderMode)
                {
                    case SurfaceRenderMode.Solid:
                        return true;
                    case SurfaceRenderMode.WireFrameOnly:
                    case SurfaceRenderMode.WireFrameOnSolid:
                        device.RenderState.FillMode = FillMode.WireFrame;
                        break;
                    case SurfaceRenderMode.PointsOnly:
                    case SurfaceRenderMode.PointsOnSolid:
                        device.RenderState.FillMode = FillMode.Point;
                        break;
                }
                device.RenderState.AlphaBlendEnable = false;
                device.RenderState.Lighting = false;
                device.DrawIndexedPrimitives(drawingType, 0, 0, vertices.Length, 0, primitiveCount());
            }
            return true;
        }

        /// <summary>
        /// Derives the count from the index count: 12 indices give 4 triangles in a list and 10 in
        /// a strip or fan.
        /// </summary>
        private int primitiveCount()
        {
            switch (drawingType)
            {
                case PrimitiveType.TriangleList: return indices.Length / 3;
                case PrimitiveType.TriangleStrip:
                case PrimitiveType.TriangleFan: return indices.Length - 2;
                case PrimitiveType.LineList: return indices.Length / 2;
                case PrimitiveType.LineStrip: return indices.Length - 1;
                default: return indices.Length;
            }
        }

        protected virtual void updateVertices(object context)
        {
            // Vertices are filled on up to four threads in no fixed order, so initItem must not
            // rely on other vertices already being set.
            Parallel.For(0, nbVertices, new ParallelOptions() { MaxDegreeOfParallelism = 4 }, idx => { initItem(idx, context); });
        }

        /// <summary>
        /// A point outside the layout maps to -1, which is passed on to initItem unchanged.
        /// </summary>
        protected virtual void initItem(int x, int y, object context)
        {
            initItem(Offset(x,y), context);
        }

        protected virtual void updateNormals()
        {
        }

        protected virtual void updateColor(int x, int y)
        {
            updateColor(Offset(x,y));
        }

        protected virtual void ensureColor()
        {
        }

        protected void updateDeviceBuffer(Device device)
        {
            lock (deviceGate)
            {
                if (null == vertexBuffer)
                {
                    // The buffer is declared with position, normal and diffuse formats and with
                    // the runtime type of typeDef as the vertex type, in the managed pool.
                    vertexBuffer = new VertexBuffer(typeDef.GetType(), vertices.Length, device, Usage.Points | Usage.WriteOnly,
                                                                                    VertexFormats.Diffuse | VertexFormats.Normal | VertexFormats.Position,
                                                                                    Pool.Managed);
                }
                vertexBuffer.SetData(vertices, 0, LockFlags.None);
                if (null == indexBuffer)
                {
                    indexBuffer = new IndexBuffer(typeof(int), indices.Length, device,
                                                                           Usage.WriteOnly,
                                                                           Pool.Managed);
                }
                indexBuffer.SetData(indices, 0, LockFlags.None);
            }
        }

        private void updateSurfaceColor()
        {
            // Does nothing until Update has created the buffer; otherwise it recolours every
            // vertex and uploads the whole array under the lock.
            if (null == vertexBuffer) return;
            for (int c = 0; c < nbVertices; c++)
            {
                updateColor(c);
            }
            dirtyColor = false;
            lock (deviceGate) vertexBuffer?.SetData(vertices, 0, LockFlags.None);
        }

    }

    public abstract class GridSurface<VT> : Surface<VT, PrimitiveType>
    {
        protected override int nbVerticesOfSize(Size size)
        {
            // The grid is laid out row by row with one vertex per grid point: 2 by 1 cells give 3
            // * 2 = 6 vertices.
            return (size.Width + 1) * (size.Height + 1);
        }
        protected GridSurface(byte alpha) : base(alpha, PrimitiveType.TriangleStrip) {}

        protected override int nbIndicesOfSize(Size size)
        {
            // Each row of cells takes 2 * (Width + 1) strip indices plus 2 joining indices, so a 2
            // by 1 grid needs 8.
            return (2 * size.Width + 4) * size.Height;
        }

        protected override int Offset(int x, int y)
        {
            if (0 > x || x > size.Width || 0 > y || y > size.Height) { return -1; }
            // For Width 2, point (1,1) is offset 1 * 3 + 1 = 4.
            return y * (size.Width + 1) + x;
        }

        protected override Tuple<int,int> Coord(int offset)
        {
            if(offset < 0 || offset >= nbVertices) { return new Tuple<int, int>(-1, -1); }
            // Inverse of Offset: with Width 2, offset 4 gives (4 % 3, 4 / 3) = (1,1).
            return new Tuple<int, int>(offset % (size.Width + 1), offset / (size.Width + 1));
        }

        /// <summary>
        /// For each cell row, alternates the vertex below with the one above, then appends two
        /// indices that form degenerate triangles joining to the next row. In a 2 by 2 grid, row 0
        /// emits 3,0,4,1,5,2 followed by 2,6, and the last row ends with its final index repeated,
        /// giving 16 indices.
        /// </summary>
        protected override void updateIndices()
        {
            uint indicesIdx = 0;
            uint prevRowOffset = 0;
            uint rowOffset = 0;
            for (uint y = 0; y < size.Height; y++)
            {
                prevRowOffset = rowOffset;
                rowOffset += (uint)(size.Width + 1);
                for (uint x = 0; x <= size.Width; x++)
                {
                    indices[indicesIdx] = x + rowOffset;
                    indices[indicesIdx + 1] = x + prevRowOffset;
                    indicesIdx += 2;
                }
                indices[indicesIdx] = indices[indicesIdx - 1];
                indices[indicesIdx + 1] = size.Height - 1 <= y ? indices[indicesIdx] : rowOffset + (uint)(size.Width + 1);
                indicesIdx += 2;
            }
        }
    }

    public abstract class FanSurface<VT> : Surface<VT, PrimitiveType>
    {
        protected override int nbIndicesOfSize(Size size)
        {
            // A centre vertex plus Width + 1 rim vertices: Width 4 gives 6 vertices and 6 indices,
            // drawn as 4 triangles.
            return size.Width + 1 + 1;
        }
        protected override int nbVerticesOfSize(Size size)
        {
            return size.Width + 1 + 1;
        }

        protected FanSurface(byte alpha) : base(alpha, PrimitiveType.TriangleFan) {}

        protected override int Offset(int x, int y)
        {
            // Row 0 is the centre at offset 0 whatever x is; row 1 maps rim point x to x + 1;
            // anything else gives -1.
            if (y == 0) { return 0; }
            if (1 != y || 0 > x || x > size.Width) { return -1; }
            return x + 1;
        }

        protected override Tuple<int, int> Coord(int offset)
        {
            // Offset 3 gives rim point (2,1); offset 0 gives the centre (0,0).
            if (offset != 0) return new Tuple<int,int>(offset - 1,1);
            return new Tuple<int, int>(0, 0);
        }
        protected override void updateIndices()
        {
            // Indices follow the vertex order, so the fan is centred on vertex 0.
            for (uint c = 0; c < (uint)nbIndices; ++c)
            {
                indices[c] = c;
            }
        }

    }

    public abstract class TriangleListSurface<VT> : Surface<VT, PrimitiveType>
    {
        protected TriangleListSurface(byte alpha) : base(alpha, PrimitiveType.TriangleList) { }


        protected override int nbIndicesOfSize(Size size)
        {
            // Width counts triangles, each with three unshared vertices and indices: Width 2 gives
            // 6 of each, drawn as 2 triangles.
            return size.Width * 3;
        }
        protected override int nbVerticesOfSize(Size size)
        {
            return size.Width * 3;
        }

        protected override int Offset(int x, int y)
        {
            // Only row 0 is valid, and x is used directly as the offset.
            if (y != 0 || x >= size.Width * 3) { return -1; }
            return x;
        }

        protected override Tuple<int, int> Coord(int offset)
        {
            return new Tuple<int, int>(offset , 0);
        }
        protected override void updateIndices()
        {
            // Indices are the identity, so each run of three consecutive vertices forms one
            // triangle.
            for (uint c = 0; c < nbIndices; c++)
            {
                indices[c] = c;
            }
        }
    }


}
