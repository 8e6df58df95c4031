/*
 * Draws a vertical slice through a voxel volume as a coloured grid mesh with Direct3D.
 * CreateVertices builds a fixed-size grid large enough for any slice, with its triangle indices,
 * and CreateVertexBuffer uploads both arrays to device buffers. CreatePlane intersects a plane
 * with the volume's X-Z footprint to set how many grid cells the slice covers and where it starts.
 * CalculateValuesAndSetColor samples the voxels along that slice into vertex colours.
 * RenderSlicePlane pushes changed colours to the vertex buffer and draws the mesh, and the two
 * lock objects serialise creating, assigning and disposing the buffers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TargetDraw.MDXControl.DXUtil;

namespace SmartFrame.Modules.View.View.TargetDraw.ISOSNR
{
    public class SlicePlaneDrawing
    {
        public Microsoft.DirectX.Direct3D.VertexBuffer VertexBuffer { get { return vb; } }
        public Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[] Vertices { get { return vertices; } }
        public uint[] Indices { get { return indices; } }
        public Microsoft.DirectX.Direct3D.IndexBuffer IndexBuffer { get { return ib; } }

        private object vbLock = new object();
        private object ibLock = new object();
        private Microsoft.DirectX.Plane plane = Microsoft.DirectX.Plane.Empty;

        private Microsoft.DirectX.Direct3D.VertexBuffer vb = null;
        private Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[] vertices = null;
        private uint[] indices = null;
        private Microsoft.DirectX.Direct3D.IndexBuffer ib = null;

        /// <summary>
        /// Cells the current slice covers, set by CreatePlane; both are zero when the plane does
        /// not cut the footprint in exactly two points. They index into a grid of
        /// PlaneGridMaxCellCountX by PlaneGridMaxCellCountY.
        /// </summary>
        public int PlaneGridYCellCount;
        public int PlaneGridXCellCount;
        /// <summary>
        /// First intersection found by CreatePlane; sampling walks from this point.
        /// </summary>
        private Microsoft.DirectX.Vector3 PlaneGridStartPoint = Microsoft.DirectX.Vector3.Empty;

        /// <summary>
        /// Set by CreateVertices and the copy constructor, cleared by CreateVertexBuffer.
        /// </summary>
        public bool NewBufferCreationNeeded { get; set; }
        public int PlaneGridMaxCellCountX { get; set; }
        public int PlaneGridMaxCellCountY { get; set; }
        public float ZOriRad { get; set; }
        public float ZOffset { get; set; }
        public Microsoft.DirectX.Vector3 Translation { get; set; }
        public Microsoft.DirectX.Vector3 Scaling { get; set; }
        public float GridCellSize { get; set; }
        /// <summary>
        /// Set when vertex colours change, so the next RenderSlicePlane re-uploads them.
        /// </summary>
        private bool resetVertexBuffer = false;

        public SlicePlaneDrawing()
            : base()
        {
        }

        /// <summary>
        /// Copies grid sizes, transform and the vertex and index arrays into new arrays, so the
        /// copy can be recoloured on its own. No device buffers are taken over, and
        /// NewBufferCreationNeeded is set for this copy. Cell counts and start point are not copied
        /// and stay zero until CreatePlane runs; ZOriRad and ZOffset start at float.MinValue.
        /// </summary>
        public SlicePlaneDrawing(SlicePlaneDrawing basis)
        {
            this.PlaneGridMaxCellCountX = basis.PlaneGridMaxCellCountX;
            this.PlaneGridMaxCellCountY = basis.PlaneGridMaxCellCountY;
            this.Translation = basis.Translation;
            this.Scaling = basis.Scaling;
            this.GridCellSize = basis.GridCellSize;

            this.vertices = new Microsoft.DirectX.Direct3D.CustomVertex.PositionColored[basis.Vertices.Length];
            Array.Copy(basis.Vertices, this.vertices, this.vertices.Length);
            this.indices = new uint[basis.Indices.Length];
            Array.Copy(basis.Indices, this.indices, this.indices.Length);

            this.NewBufferCreationNeeded = true;

            ZOriRad = float.MinValue;
            ZOffset = float.MinValue;
        }

        public void CreatePlane(Vector3 pos, Vector3 normal, Vector3 voxelCubeOutline)
        {
            plane = Microsoft.DirectX.Plane.FromPointNormal(pos, normal);
            List<Vector3> intersections = new List<Vector3>();
            // Tests the four edges of the footprint rectangle at Y=0: X=0, Z=0, Z=outline.Z and
            // X=outline.X. An intersection counts only if it differs from Vector3.Empty and lies
            // within that edge.
            Vector3 intersection = Microsoft.DirectX.Plane.IntersectLine(plane, new Vector3(0, 0, 0), new Vector3(0, 0, voxelCubeOutline.Z));
            if (Vector3.Empty != intersection && intersection.Z >= 0 && intersection.Z <= voxelCubeOutline.Z)
                intersections.Add(intersection);
            intersection = Microsoft.DirectX.Plane.IntersectLine(plane, new Vector3(0, 0, 0), new Vector3(voxelCubeOutline.X, 0, 0));
            if (Vector3.Empty != intersection && intersection.X >= 0 && intersection.X <= voxelCubeOutline.X)
                intersections.Add(intersection);
            intersection = Microsoft.DirectX.Plane.IntersectLine(plane, new Vector3(0, 0, voxelCubeOutline.Z), new Vector3(voxelCubeOutline.X, 0, voxelCubeOutline.Z));
            if (Vector3.Empty != intersection && intersection.X >= 0 && intersection.X <= voxelCubeOutline.X)
                intersections.Add(intersection);
            intersection = Microsoft.DirectX.Plane.IntersectLine(plane, new Vector3(voxelCubeOutline.X, 0, 0), new Vector3(voxelCubeOutline.X, 0, voxelCubeOutline.Z));
            if (Vector3.Empty != intersection && intersection.Z >= 0 && intersection.Z <= voxelCubeOutline.Z)
                intersections.Add(intersection);

            // A plane through a corner may be reported by two edges at one point, giving more than
            // two entries. Any count other than two leaves the slice empty.
            if (intersections.Count != 2)
            {
                this.PlaneGridYCellCount = 0;
                this.PlaneGridXCellCount = 0;
                return;
            }

            // Example: intersections (10,0,0) and (40,0,40) are 50 apart, so the slice spans 50
            // cells along X and outline.Y cells along Y.
            this.PlaneGridYCellCount = (int)voxelCubeOutline.Y;
            float diffX = intersections[1].X - intersections[0].X;
            float diffZ = intersections[1].Z - intersections[0].Z;
            float dist = (float)Math.Sqrt(diffX * diffX + diffZ * diffZ);
            this.PlaneGridXCellCount = (int)Math.Ceiling(dist);

            this.PlaneGridStartPoint = intersections[0];


            // The horizontal distance from the start point to pos becomes the X of Translation,
            // negated when pos has positive X and Z. The Y of Translation is kept and its Z is set
            // to 0.
            double distMove = Math.Sqrt((pos.X - this.PlaneGridStartPoint.X) * (pos.X - this.PlaneGridStartPoint.X) +
                                        (pos.Z - this.PlaneGridStartPoint.Z) * (pos.Z - this.PlaneGridStartPoint.Z));
            if (pos.X > 0 && pos.Z > 0)
                distMove *= -1;
            this.Translation = new Vector3((float)distMove, Translation.Y, 0);
        }

        /// <summary>
        /// Fills every vertex colour in the order CreateVertices laid them out (x outer, y inner),
        /// so vertices must hold PlaneGridMaxCellCountX * PlaneGridMaxCellCountY entries. Column
        /// planeX steps by GridCellSize from the start point along direction (cos, sin) of zOriRad
        /// in the X-Z plane; row planeZ steps up in Y.
        /// </summary>
        internal void CalculateValuesAndSetColor(float[, ,] voxels, ValueLegendSettings valueLegendSettings, float zOriRad)
        {
            float sin = (float)Math.Sin(zOriRad);
            float cos = (float)Math.Cos(zOriRad);
            int i = 0;
            for (int planeX = 0; planeX < this.PlaneGridMaxCellCountX; planeX++)
            {
                for (int planeZ = 0; planeZ < this.PlaneGridMaxCellCountY; planeZ++)
                {
                    // Points beyond the slice get colour 0. The test uses >, so an index equal to
                    // the cell count is still sampled.
                    if (planeX > PlaneGridXCellCount || planeZ > PlaneGridYCellCount)
                    {
                        this.vertices[i++].Color = 0;
                        continue;
                    }
                    float valX = planeX * cos * this.GridCellSize + this.PlaneGridStartPoint.X;
                    float valZ = planeX * sin * this.GridCellSize + this.PlaneGridStartPoint.Z;
                    float valY = planeZ * this.GridCellSize + this.PlaneGridStartPoint.Y;

                    float val = GetVoxelValue(valX, valY, valZ, voxels);
                    // Values at or above HighLimit take the HighLimit colour, and values below
                    // LowLimit keep 0. A NaN from GetVoxelValue fails both tests and also keeps 0.
                    int color = 0;
                    if (val >= valueLegendSettings.HighLimit) //Ueberfuehrung
                        color = LegendRendering.CalculateColorByValue(valueLegendSettings, Color.Red, valueLegendSettings.HighLimit).ToArgb();
                    else if (val >= valueLegendSettings.LowLimit)
                        color = LegendRendering.CalculateColorByValue(valueLegendSettings, Color.Red, val).ToArgb();
                    this.vertices[i++].Color = color;
                }
            }
            resetVertexBuffer = true;
        }

        /// <summary>
        /// Interpolates bilinearly in X and Z at the truncated Y layer, and returns NaN when a
        /// neighbouring X or Z index is outside the array. Example x=2.25, z=3.5: weights 0.25 and
        /// 0.5 give 0.125 of [3,y,4], 0.375 of [2,y,4], 0.125 of [3,y,3] and 0.375 of [2,y,3].
        /// </summary>
        float GetVoxelValue(float x, float y, float z, float[, ,] voxels)
        {
            int x1 = (int)Math.Floor(x);
            int x2 = (int)Math.Ceiling(x);
            float xWeight = x - x1;
            int z1 = (int)Math.Floor(z);
            int z2 = (int)Math.Ceiling(z);
            float zWeight = z - z1;
            int yPos = (int)y;

            if (x1 < 0 || x2 >= voxels.GetLength(0) ||
                z1 < 0 || z2 >= voxels.GetLength(2))
                return float.NaN;

            return (xWeight) * (zWeight) * voxels[x2, yPos, z2] +
                   (1 - xWeight) * (zWeight) * voxels[x1, yPos, z2] +
                   (xWeight) * (1 - zWeight) * voxels[x2, yPos, z1] +
                   (1 - xWeight) * (1 - zWeight) * voxels[x1, yPos, z1];
        }

        /// <summary>
        /// Solves the plane equation Ax + By + Cz + D = 0 for z at the given x and y.
        /// </summary>
        float GetZOfPlane(float x, float y)
        {
            return ((-this.plane.A * x - this.plane.B * y - this.plane.D) / this.plane.C);
        }

        /// <summary>
        /// Disposes the old buffers first, then creates managed write-only buffers sized to the
        /// current arrays and uploads them. Any exception is swallowed, which can leave vb or ib
        /// null, and RenderSlicePlane then draws nothing.
        /// </summary>
        public void CreateVertexBuffer(Device device)
        {
            DisposeBuffers();

            try
            {
                lock (vbLock)
                {
                    this.NewBufferCreationNeeded = false;
                    this.vb = new VertexBuffer(typeof(CustomVertex.PositionColored), this.vertices.Length,
                        device, Usage.Points | Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
                    this.vb.SetData(this.vertices, 0, LockFlags.None);
                }
                lock (ibLock)
                {
                    this.ib = new IndexBuffer(typeof(int), this.indices.Length, device, Usage.WriteOnly, Pool.Managed);
                    this.ib.SetData(this.indices, 0, LockFlags.None);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sizes the grid for the widest possible slice: Y cells come from the volume height and X
        /// cells from the X-Z diagonal, each divided by the cell size and rounded up. Example: a 30
        /// by 40 footprint, height 20 and cell size 0.5 give 100 by 40 vertices. Only positions are
        /// set here; colours come from CalculateValuesAndSetColor.
        /// </summary>
        internal void CreateVertices(int nrXValues, int nrYValues, int nrZValues, float gridCellSize)
        {
            this.GridCellSize = gridCellSize;
            this.PlaneGridMaxCellCountY = (int)Math.Ceiling(nrYValues / gridCellSize);
            this.PlaneGridMaxCellCountX = (int)Math.Ceiling(Math.Sqrt(nrXValues * nrXValues + nrZValues * nrZValues) / gridCellSize);
            this.vertices = new CustomVertex.PositionColored[this.PlaneGridMaxCellCountX * this.PlaneGridMaxCellCountY];
            // One cell per pair of adjacent columns and rows, six indices each, so the last column
            // and row add no cells below.
            this.indices = new uint[(this.PlaneGridMaxCellCountX - 1) * (this.PlaneGridMaxCellCountY - 1) * 6];
            int i = 0;
            int j = 0;

            for (int x = 0; x < this.PlaneGridMaxCellCountX; x++)
            {
                for (int y = 0; y < this.PlaneGridMaxCellCountY; y++)
                {
                    this.vertices[i++].Position = new Vector3(x, y, -.15f);
                    if (x >= this.PlaneGridMaxCellCountX - 1 || y >= this.PlaneGridMaxCellCountY - 1)
                        continue;
                    // A vertex's index is x * PlaneGridMaxCellCountY + y, and each cell becomes
                    // two triangles (p1, p2, p4) and (p3, p1, p4). Example with 3 rows: cell x=1,
                    // y=1 uses 4, 7, 5 and 8.
                    uint p1 = (uint)(x * this.PlaneGridMaxCellCountY + y);
                    uint p2 = (uint)((x + 1) * this.PlaneGridMaxCellCountY + y);
                    uint p3 = (uint)(x * this.PlaneGridMaxCellCountY + y + 1);
                    uint p4 = (uint)((x + 1) * this.PlaneGridMaxCellCountY + y + 1);
                    this.indices[j++] = p1;
                    this.indices[j++] = p2;
                    this.indices[j++] = p4;
                    this.indices[j++] = p3;
                    this.indices[j++] = p1;
                    this.indices[j++] = p4;
                }
            }
            this.NewBufferCreationNeeded = true;
        }

        public void RenderSlicePlane(Device device)
        {
            // Does nothing until CreateVertexBuffer has succeeded, or after the drawing is
            // disposed.
            if (this.vertices == null ||
                this.vb == null || this.vb.Disposed ||
                this.ib == null || this.ib.Disposed)
                return;
            if (resetVertexBuffer)
            {
                // Discard replaces the whole buffer contents with the recoloured vertices.
                this.vb.SetData(this.vertices, 0, LockFlags.Discard);
                resetVertexBuffer = false;
            }
            device.RenderState.Lighting = false;
            device.VertexFormat = Microsoft.DirectX.Direct3D.CustomVertex.PositionColored.Format;
            device.RenderState.AlphaBlendEnable = true;
            device.SetStreamSource(0, this.vb, 0);
            // Every three indices form one triangle of the list.
            int triCount = this.indices.Length / 3;
            lock (this.ibLock)
            {
                // set indizes
                device.Indices = this.ib;
            }
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.vertices.Length, 0, triCount);
            // Alpha blending is switched off again after drawing, while lighting is left off.
            device.RenderState.AlphaBlendEnable = false;
        }

        public void DisposeBuffers()
        {
            lock (vbLock)
            {
                if (this.vb != null && !this.vb.Disposed)
                {
                    this.vb.Dispose();
                    this.vb = null;
                }
            }
            lock (ibLock)
            {
                if (this.ib != null && !this.ib.Disposed)
                {
                    this.ib.Dispose();
                    this.ib = null;
                }
            }
        }

        /// <summary>
        /// Drops the vertex and index arrays and the device buffers; afterwards RenderSlicePlane
        /// returns early because vertices is null.
        /// </summary>
        internal void Dispose()
        {
            this.vertices = null;
            this.indices = null;
            this.DisposeBuffers();
        }
    }
}
