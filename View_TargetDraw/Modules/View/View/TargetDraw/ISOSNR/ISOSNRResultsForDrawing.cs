using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TargetDraw;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SmartFrame.Modules.View.View.TargetDraw.ISOSNR
{
    /// <summary>
    /// Owns the surface vertex and index arrays, their Direct3D buffers, and one slice plane per
    /// sensor position for a single ISO-SNR surface.
    /// </summary>
    public class ISOSNRResultsForDrawing : IDisposable
    {
        private CustomVertex.PositionNormalColored[] vertices;
        private uint[] indices;
        private VertexBuffer vb;
        private IndexBuffer ib;
        private Dictionary<SensorPosition, SlicePlaneDrawing> sliceDrawingList;
        /// <summary>
        /// Template that each per-sensor slice plane is copied from. It is configured in
        /// InitializeSlicePlaneDrawing and disposed in Dispose.
        /// </summary>
        private SlicePlaneDrawing slicePlaneDrawingDummy = new SlicePlaneDrawing();

        /// <summary>
        /// Location where various data required for calculation is stored
        /// </summary>
        public ISOSNRIntermediateResults IntermediateResults { get; set; }

        /// <summary>
        /// Settings used for calculation of ISO-SNR surface
        /// </summary>
        public ISOSNRCalculatingSettings CalculationSettings { get; set; }

        /// <summary>
        /// Settings used for drawing of ISO-SNR surface, these are the *actual* drawing settings
        /// </summary>
        public ISOSNRDrawingSettings DrawingSettings { get; set; }

        /// <summary>
        /// ISOSNR settings of the module
        /// </summary>
        public ISOSNRSettings Settings { get { return IntermediateResults.Settings; } }

        /// <summary>
        /// If only visual aspects should be updated, no new buffers should be created (ie vertices and indices haven't changed)
        /// </summary>
        public bool NewBufferCreationNeeded { get; set; }

        /// <summary>
        /// The vertex buffer, which describes every point on the ISOSNR-surface
        /// </summary>
        public CustomVertex.PositionNormalColored[] Vertices
        {
            get { return this.vertices; }
        }

        /// <summary>
        /// The index buffer, which defines how the triangles are created from the vertex buffer
        /// </summary>
        public uint[] Indices
        {
            get { return this.indices; }
        }

        /// <summary>
        /// The direct3D vertex buffer, to be used when rendering
        /// </summary>
        public VertexBuffer VertexBuffer
        {
            get { return this.vb; }
        }

        /// <summary>
        /// The direct3D index buffer, to be used when rendering
        /// </summary>
        public IndexBuffer IndexBuffer
        {
            get { return this.ib; }
        }

        public Vector3 TranslationOffset { get; set; }

        /// <summary>
        /// Number of triangles when rendering (3 in a triangle, but vertexcount should be multiplied with 3) these are the actual number which have been successfully created
        /// </summary>
        public int NrTriangles { get; set; }

        /// <summary>
        /// Suppress the "object needs to be disposed" warning, because it handles this through the Dispose method.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Disposal of ISOSNRResultsForDrawing takes care of this")]
        public ISOSNRResultsForDrawing(ISOSNRSettings settings, SensorBeamTypes sensorType, int iDrawingSettings)
        {
            this.DrawingSettings = settings.DrawingSettingsList[iDrawingSettings];
            // First() throws if no calculation settings have this antenna type, and the list
            // indexer throws if iDrawingSettings is out of range.
            this.CalculationSettings = settings.CalculationSettingsList.Where(x => x.AntennaType == sensorType).First();
            // The Settings property reads through IntermediateResults, so it depends on this
            // assignment.
            this.IntermediateResults = new ISOSNRIntermediateResults(settings, CalculationSettings);
            this.DoResetVerticesColors = false;
        }

        /// <summary>
        /// If the vertices color should be reset
        /// </summary>
        public bool DoResetVerticesColors { get; set; }

        /// <summary>
        /// Reset the colors of the vertices in the buffer
        /// </summary>
        public void ResetVerticesColors()
        {
            // AlphaValue must lie in 0..255, or FromArgb throws.
            int color = System.Drawing.Color.FromArgb((int)DrawingSettings.AlphaValue, DrawingSettings.SurfaceColor).ToArgb();

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Color = color;
            }

            // vb must exist here. RenderISOSurface calls this only after checking that vb is not
            // null.
            lock (vbLock)
            {
                vb.SetData(this.vertices, 0, LockFlags.None);
            }

            DoResetVerticesColors = false;
        }

        /// <summary>
        /// Set the vertices of the ISOSNR-surface from the given positions and normals
        /// </summary>
        /// <param name="vectors">For every triangle, there are three vertices, some of them will have to be included twice due to the difference in normal</param>
        /// <param name="normals">The normal for each vertex</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Lengths are checked before accessing")]
        internal void SetVertices(Vector3[] vectors, Vector3[] normals)
        {
            // Clearing vertices on a length mismatch makes the next CreateBuffers return false
            // without touching the caller's arrays.
            if (vectors.Length != normals.Length)
            {
                this.vertices = null;
                return;
            }

            int color = System.Drawing.Color.FromArgb((int)DrawingSettings.AlphaValue, DrawingSettings.SurfaceColor).ToArgb();

            vertices = new CustomVertex.PositionNormalColored[vectors.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i].Position = vectors[i];
                vertices[i].Normal = normals[i];
                vertices[i].Color = color;
            }

            // Tells the renderer to rebuild the Direct3D buffers. CreateBuffers clears the flag
            // again.
            NewBufferCreationNeeded = true;
        }

        /// <summary>
        /// Set the indices for the triangles, first three index for the first triangle, second three for the second etc.
        /// </summary>
        /// <param name="triangleIndices">The index buffer</param>
        internal void SetIndices(uint[] triangleIndices)
        {
            // Copied so the caller can reuse or change its array afterwards.
            this.indices = new uint[triangleIndices.Length];
            Array.Copy(triangleIndices, this.indices, triangleIndices.Length);
        }

        #region DirectX related

        /// <summary>
        /// Create/update the direct3D buffers needed for rendering
        /// </summary>
        /// <param name="device">Renderblock's direct3D device</param>
        /// <returns>If buffers were correctly created</returns>
        public bool CreateBuffers(Device device)
        {
            // Remove old buffers first
            DisposeBuffers();

            // The old buffers are already gone at this point, so a false return leaves nothing to
            // render and RenderISOSurface returns false.
            if (vertices == null || indices == null)
            {
                return false;
            }

            try
            {
                // Cleared before creation, so a failed attempt is not retried until the flag is
                // set again.
                this.NewBufferCreationNeeded = false;

                // Put vertices in buffer
                lock (vbLock)
                {
                    vb = new VertexBuffer(typeof(CustomVertex.PositionNormalColored), vertices.Length, device, Usage.Points | Usage.WriteOnly, CustomVertex.PositionNormalColored.Format, Pool.Managed);
                    vb.SetData(vertices, 0, LockFlags.None);
                }

                // Put indices in buffer
                lock (ibLock)
                {
                    // typeof(int) selects 32-bit indices, which match the size of the uint
                    // elements.
                    ib = new IndexBuffer(typeof(int), indices.Length, device, Usage.WriteOnly, Pool.Managed);
                    ib.SetData(indices, 0, LockFlags.None);
                }

                return true;
            }
            catch
            {
                // Any Direct3D failure ends here. A vertex buffer created before an index buffer
                // failure stays assigned.
                return false;
            }
        }

        private object vbLock = new object();
        private object ibLock = new object();

        /// <summary>
        /// Dispose the directX buffers
        /// </summary>
        private void DisposeBuffers()
        {
            lock (vbLock)
            {
                if (vb != null && !vb.Disposed)
                {
                    vb.Dispose();
                    vb = null;
                }
            }

            lock (ibLock)
            {
                if (ib != null && !ib.Disposed)
                {
                    ib.Dispose();
                    ib = null;
                }
            }
        }


        /// <summary>
        /// Dispose the vertice buffers
        /// </summary>
        public void Dispose()
        {
            // These arrays belong to the shared IntermediateResults, so that object cannot be used
            // to draw after disposal.
            IntermediateResults.Voxels = null;
            IntermediateResults.ValuesAzimuthPlane = null;
            IntermediateResults.ValuesElevationPlane = null;

            vertices = null;
            indices = null;

            slicePlaneDrawingDummy.Dispose();

            DisposeBuffers();
        }

        /// <summary>
        /// Render the ISOSNR surface using the created buffers, assuming set is done (and therefor shaders, matrizes etc.)
        /// </summary>
        /// <param name="device">Renderblock's direct3D device</param>
        /// <returns>If the drawing could be done, fails if buffers aren't created yet or are disposed</returns>
        public bool RenderISOSurface(Device device)
        {
            // NrTriangles is set by the caller and must not exceed indices.Length / 3.
            if (NrTriangles <= 0 || vb == null || ib == null)
            {
                return false;
            }

            if (DoResetVerticesColors)
            {
                ResetVerticesColors();
            }

            // Render from the buffers
            lock (vbLock)
            {
                device.SetStreamSource(0, vb, 0);
            }
            lock (ibLock)
            {
                device.Indices = ib;
            }
            // vertices.Length is passed as the vertex count, so vertices must still be the array
            // that was uploaded into vb.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertices.Length, 0, NrTriangles);

            return true;
        }

        internal void OnDeviceLost()
        {
            // CreateBuffers has to run again before the surface can be rendered once more.
            DisposeBuffers();
        }


        public void InitializeSlicePlaneDrawing()
        {
            try
            {
                // The translation is in voxel units and is scaled by CommonCellSize. Voxel (i, j)
                // lands at grid X = i + FirstX and Y = j + FirstY - NrValuesY / 2, which is the
                // inverse of GetVoxelValue. Z is set per plane in UpdateSlicePlaneDrawing.
                float startVoxelIndexX = IntermediateResults.FirstXIndexOverMinSNR;
                float startVoxelIndexY = (IntermediateResults.NrValuesY / 2) - IntermediateResults.FirstYIndexOverMinSNR;

                // "Dummy" SlicePlaneDrawing used as a template when creating SlicePlaneDrawings for aircrafts
                slicePlaneDrawingDummy.CreateVertices(IntermediateResults.Voxels.GetLength(0), IntermediateResults.Voxels.GetLength(1), IntermediateResults.Voxels.GetLength(2), 1);
                slicePlaneDrawingDummy.Scaling = new Vector3(Settings.CommonCellSize, Settings.CommonCellSize, Settings.CommonCellSize);
                slicePlaneDrawingDummy.Translation = new Vector3(startVoxelIndexX, -startVoxelIndexY, 0);


                // Empty previous list of SlicePlaneDrawings
                if (sliceDrawingList == null)
                {
                    sliceDrawingList = new Dictionary<SensorPosition, SlicePlaneDrawing>();
                }

                // The existing planes are disposed and removed so they are rebuilt from the new
                // template on their next update.
                foreach (var spd in sliceDrawingList.Values)
                {
                    spd.Dispose();
                }

                sliceDrawingList.Clear();
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Warning);
            }
        }


        // Updates a SlicePlaneDrawing to its current orientation and offset
        public void UpdateSlicePlaneDrawing(SlicePlaneDrawing spd)
        {
            // Rotation of plane => Normal to plane
            float sin = (float)System.Math.Round(System.Math.Sin(spd.ZOriRad), 5);
            float cos = (float)System.Math.Round(System.Math.Cos(spd.ZOriRad), 5);
            Vector3 normal = new Vector3(-sin, 0.0f, cos); // Surface Normal

            // Translate the point (0,0,Z_Offset)
            float locationOffset = (spd.ZOffset - Settings.SlicePlaneZPos); // Distance between aircraft and slicing plane
            float translationX = sin * locationOffset / spd.Scaling.Z;
            float translationY = 0; // No Y-translation required
            float translationZ = (IntermediateResults.NrValuesZ / 2) - IntermediateResults.FirstZIndexOverMinSNR - cos * locationOffset / spd.Scaling.Z;
            Vector3 worldPosition = new Vector3(translationX, translationY, translationZ);

            // Each component is the full index extent on that axis (last - first), not half of it.
            Vector3 planeRadius = new Vector3(IntermediateResults.LastXIndexOverMinSNR - IntermediateResults.FirstXIndexOverMinSNR,
                                             IntermediateResults.LastYIndexOverMinSNR - IntermediateResults.FirstYIndexOverMinSNR,
                                             IntermediateResults.LastZIndexOverMinSNR - IntermediateResults.FirstZIndexOverMinSNR);

            spd.CreatePlane(worldPosition, normal, planeRadius);

            // This reads Voxels directly, so it must not run after Dispose has nulled the grid.
            spd.CalculateValuesAndSetColor(IntermediateResults.Voxels, Settings.SlicePlaneColoringSettings, spd.ZOriRad);
        }

        // Updates the dictionary of SlicePlaneDrawings that will be drawn at aircraft locations
        public bool UpdateSliceDrawingAndGetTranslation(Device device, SensorPosition sensorPosition, ref Vector3 translation, ref Vector3 scaling)
        {
            // Skip if dictionary is null (initialization has not been run)
            if (sliceDrawingList == null)
            {
                return false;
            }


            // Add new object to dictionary if it does not exist
            if (!sliceDrawingList.ContainsKey(sensorPosition))
            {
                // Entries are keyed by SensorPosition, so key equality decides whether an existing
                // plane is reused or a new copy of the template is made.
                sliceDrawingList.Add(sensorPosition, new SlicePlaneDrawing(slicePlaneDrawingDummy));
            }


            // Create new buffer if needed
            if (sliceDrawingList[sensorPosition].NewBufferCreationNeeded)
            {
                // The buffer is created before the plane's first update.
                sliceDrawingList[sensorPosition].CreateVertexBuffer(device);
            }


            // Only update SlicePlaneDrawing if its Z-RotationRad or Z-offset has changed
            if (sliceDrawingList[sensorPosition].ZOriRad != sensorPosition.ElevationAngleRad || sliceDrawingList[sensorPosition].ZOffset != sensorPosition.Position.Z)
            {
                sliceDrawingList[sensorPosition].ZOriRad = (float)sensorPosition.ElevationAngleRad;
                sliceDrawingList[sensorPosition].ZOffset = sensorPosition.Position.Z;

                UpdateSlicePlaneDrawing(sliceDrawingList[sensorPosition]);
            }

            // Update scaling/translation data
            translation = sliceDrawingList[sensorPosition].Translation;
            scaling = sliceDrawingList[sensorPosition].Scaling;
            return true;
        }

        public void RenderSlicePlane(Device device, SensorPosition sensorPosition)
        {
            // Skip if dictionary is null (initialization has not been run) or does not contain the SlicePlaneDrawing we are looking for
            if (sliceDrawingList == null)
            {
                return;
            }

            if (!sliceDrawingList.ContainsKey(sensorPosition))
            {
                return;
            }

            sliceDrawingList[sensorPosition].RenderSlicePlane(device);
        }

        // Updates all SlicePlaneDrawings in dictionary
        public void UpdateSlicePlaneDrawingList()
        {
            // Requires InitializeSlicePlaneDrawing to have run, because a null dictionary is not
            // checked here.
            foreach (var spd in sliceDrawingList.Values)
            {
                UpdateSlicePlaneDrawing(spd);
            }
        }
        #endregion
    }
}
