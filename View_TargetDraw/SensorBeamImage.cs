/*
 * Loads a sensor beam bitmap into a Direct3D texture, recomputes each texel's alpha from its color
 * channels, and fills four-vertex textured quads that place the image in a drive view. The
 * constructor runs the steps in a fixed order: texture, then vertex buffers, then alpha, then
 * vertex positions, and only then subscribes to the settings' change events. An alpha change
 * re-runs the alpha pass on the same texture. An outline change rewrites every quad and
 * invalidates the render control. Dispose releases the texture and all buffers and detaches both
 * handlers.
 */
namespace SmartFrame.Modules.View.TargetDraw
{
    internal class SensorBeamImage
    {
        /// <summary>
        /// Stays null when the device is null, the bitmap resource is missing, or loading throws;
        /// the alpha pass then does nothing.
        /// </summary>
        public Microsoft.DirectX.Direct3D.Texture ImageTexture { get; set; }
        public Microsoft.DirectX.Direct3D.VertexBuffer ImageAlignmentVertexBuffer { get; set; }
        /// <summary>
        /// Scaled quad drawn just above the last table entry: after the table loop the level has
        /// reached -0.3 + 7 × 0.02 = -0.16.
        /// </summary>
        public Microsoft.DirectX.Direct3D.VertexBuffer ImageAlignmentVertexBufferBOP { get; set; }

        /// <summary>
        /// Pixel size of the loaded bitmap; stays 0 if no bitmap was found.
        /// </summary>
        private uint imageHeight = 0;
        private uint imageWidth = 0;
        private System.Windows.Forms.Control renderControl = null;
        /// <summary>
        /// Kept so the handlers can read current values and so Dispose can detach them.
        /// </summary>
        private SmartFrame.App.Settings.Module.View.SensorBeamImageSettings sensorBeamImageSettings;

        /// <summary>
        ///  Angle value we will use in the Drive View to correct the sensor beam.
        ///  Mostly used to correct RTC.
        /// </summary>
        public float CorrectionAngle { get { return sensorBeamImageSettings.CorrectionAngle; } }

        #region struct
        /// <summary>
        /// The field order b, g, r, a is the byte order the alpha pass assumes for each locked
        /// texel.
        /// </summary>
        public struct ColorType
        {
            public byte b, g, r, a;
            /// <summary>
            /// Alpha defaults to 255, fully opaque.
            /// </summary>
            public ColorType(byte r, byte g, byte b)
            {
                this.r = r;
                this.g = g;
                this.b = b;
                this.a = 255;
            }
            public ColorType(System.Drawing.Color c)
            {
                this.r = c.R;
                this.g = c.G;
                this.b = c.B;
                this.a = c.A;
            }
        }
        #endregion

        #region Dispose patter
        /// <summary>
        /// Each resource is disposed and then set to null, so a second call finds nothing left to
        /// release. Detaching the handlers stops the settings object from calling into this
        /// instance once its buffers are gone.
        /// </summary>
        public void Dispose()
        {
            if (ImageTexture != null)
            {
                ImageTexture.Dispose();
                ImageTexture = null;
            }
            if (ImageAlignmentVertexBuffer != null)
            {
                ImageAlignmentVertexBuffer.Dispose();
                ImageAlignmentVertexBuffer = null;
            }

            if (ImageAlignmentVertexBufferBOP != null)
            {
                ImageAlignmentVertexBufferBOP.Dispose();
                ImageAlignmentVertexBufferBOP = null;
            }
            
            if (sensorBeamImageSettings != null)
            {
                // A new delegate instance still removes the handler, because delegates compare
                // equal by target and method.
                sensorBeamImageSettings.AlphaValuesChanged -= new System.EventHandler(sensorBeamImageSettings_AlphaValuesChanged);
                sensorBeamImageSettings.BeamOutlineChanged -= new System.EventHandler(this.sensorBeamImageSettings_BeamOutlineChanged);
                sensorBeamImageSettings = null;
            }
            for (int i = 0; i < BOPVertexBufferTable.Length; i++)
            {
                if (BOPVertexBufferTable[i] != null)
                {
                    BOPVertexBufferTable[i].Dispose();
                    BOPVertexBufferTable[i] = null;
                }
            }

        }
        #endregion

        /// <summary>
        /// Seven quads at levels -0.30 to -0.18, in steps of 0.02, all filled by
        /// SetVertex(settings).
        /// </summary>
        public Microsoft.DirectX.Direct3D.VertexBuffer[] BOPVertexBufferTable = new Microsoft.DirectX.Direct3D.VertexBuffer[7];

        /// <summary>
        /// The order matters. The texture must exist before SetAlphaValue, which returns early on a
        /// null texture. The buffers must exist before SetVertex, which skips null buffers. A null
        /// settings argument throws at the first line.
        /// </summary>
        public SensorBeamImage(Microsoft.DirectX.Direct3D.Device device, SmartFrame.App.Settings.Module.View.SensorBeamImageSettings sensorBeamImageSettings, System.Windows.Forms.Control renderControl)
        {
            CreateTextureFromFile(device, sensorBeamImageSettings.SensorBeamType);
            CreateImagePositionVertexBuffer(device);
            SetAlphaValue(sensorBeamImageSettings.AlphaStartValue,
                            sensorBeamImageSettings.AlphaMidValue1,
                            sensorBeamImageSettings.AlphaMidValue2,
                            sensorBeamImageSettings.AlphaEndValue
                         );
            SetVertex(sensorBeamImageSettings);
            this.sensorBeamImageSettings = sensorBeamImageSettings;
            sensorBeamImageSettings.AlphaValuesChanged += new System.EventHandler(sensorBeamImageSettings_AlphaValuesChanged);
            sensorBeamImageSettings.BeamOutlineChanged += new System.EventHandler(this.sensorBeamImageSettings_BeamOutlineChanged);
            this.renderControl = renderControl;
        }

        /// <summary>
        /// When the control is a DriveViewMDXControl, it is told to reset its sensor beam rendering
        /// before the quads are rewritten and a repaint is requested.
        /// </summary>
        private void sensorBeamImageSettings_BeamOutlineChanged(object sender, System.EventArgs e)
        {
            (this.renderControl as DriveViewMDXControl)?.ForceSensorBeamRenderingReset();
            SetVertex(this.sensorBeamImageSettings);
            this.renderControl?.Invalidate();
            
        }

        /// <summary>
        /// Rerunning is idempotent per setting: the new alpha comes only from the r, g and b
        /// channels, so earlier alpha values are replaced, not compounded.
        /// </summary>
        void sensorBeamImageSettings_AlphaValuesChanged(object sender, System.EventArgs e)
        {
            SetAlphaValue(
                sensorBeamImageSettings.AlphaStartValue,
                sensorBeamImageSettings.AlphaMidValue1,
                sensorBeamImageSettings.AlphaMidValue2,
                sensorBeamImageSettings.AlphaEndValue
             );
            renderControl?.Invalidate();
        }

        /// <summary>
        /// Despite the name, the bitmap comes from a resource manager under the image name that the
        /// antenna parameters give for the beam type. Every exception, including an
        /// InvalidCastException from a resource that is not a Bitmap, is swallowed, so construction
        /// goes on without a texture.
        /// </summary>
        private void CreateTextureFromFile(Microsoft.DirectX.Direct3D.Device device, SensorBeamTypes beamType)
        {
            try
            {
                //Dispose is done outside

                if (device == null)
                {
                    return;
                }
                SmartFrame.Modules.View.TargetDraw.BeamVis.AntennaConfiguration.AntennaParameters antennaParameters =
                    SmartFrame.Modules.View.TargetDraw.BeamVis.AntennaConfiguration.GetAntennaParameters(beamType, -1);

                object obj = SmartFrame.Basic.LocalizationUtil.GetResourceManager(typeof(SmartFrame.App.Settings.Module.View.TargetDrawSettings))
                    .GetObject(antennaParameters.ImageResourceName);

                if (obj != null)
                {
                    System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)obj;

                    this.imageHeight = (uint)bitmap.Height;
                    this.imageWidth = (uint)bitmap.Width;
                    // The managed pool keeps a system-memory copy, which lets SetAlphaValue lock
                    // and rewrite the texture later.
                    this.ImageTexture = new Microsoft.DirectX.Direct3D.Texture(device, bitmap, Microsoft.DirectX.Direct3D.Usage.None, Microsoft.DirectX.Direct3D.Pool.Managed);
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Each buffer holds one quad of four PositionTextured vertices. An existing buffer is
        /// disposed before it is replaced, so calling this again does not leak the old one.
        /// </summary>
        private void CreateImagePositionVertexBuffer(Microsoft.DirectX.Direct3D.Device device)
        {
            if (this.ImageAlignmentVertexBuffer != null)
            {
                this.ImageAlignmentVertexBuffer.Dispose();
            }
            this.ImageAlignmentVertexBuffer = new Microsoft.DirectX.Direct3D.VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured), 4, device,
                                                                                           Microsoft.DirectX.Direct3D.Usage.WriteOnly,
                                                                                           (Microsoft.DirectX.Direct3D.VertexFormats)(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured.Format),
                                                                                           Microsoft.DirectX.Direct3D.Pool.Managed);

            if (this.ImageAlignmentVertexBufferBOP != null)
            {
                this.ImageAlignmentVertexBufferBOP.Dispose();
            }
            this.ImageAlignmentVertexBufferBOP = new Microsoft.DirectX.Direct3D.VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured), 4, device,
                                                                                           Microsoft.DirectX.Direct3D.Usage.WriteOnly,
                                                                                           (Microsoft.DirectX.Direct3D.VertexFormats)(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured.Format),
                                                                                           Microsoft.DirectX.Direct3D.Pool.Managed);


            for (int i= 0 ; i < BOPVertexBufferTable.Length ; i++)
            {
                if (BOPVertexBufferTable[i] != null)
                {
                    BOPVertexBufferTable[i].Dispose();
                }
                BOPVertexBufferTable[i]= new Microsoft.DirectX.Direct3D.VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured), 4, device,
                                                                                           Microsoft.DirectX.Direct3D.Usage.WriteOnly,
                                                                                           (Microsoft.DirectX.Direct3D.VertexFormats)(Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured.Format),
                                                                                           Microsoft.DirectX.Direct3D.Pool.Managed);
            }
        }

        /// <summary>
        /// Alpha is chosen per texel from its color. If b is 0, the texel gets the start value. If
        /// r &gt; 0, alpha is interpolated from mid1 (at r=0) to start (at r=255). If only g &gt;
        /// 0, it runs from mid2 to mid1. If b &gt; 131, it runs from end (at b=131) to mid2 (at
        /// b=255). Any other texel gets 0.
        /// </summary>
        private void SetAlphaValue(byte alphaValueStart, byte alphaValueMid1, byte alphaValueMid2, byte alphaValueEnd)
        {
            if (this.ImageTexture == null)
            {
                return;
            }
            try
            {
                Microsoft.DirectX.Direct3D.SurfaceDescription ImageTextureSurfaceDescription = this.ImageTexture.GetLevelDescription(0);
                // The lock returns the whole top level as Width × Height texels.
                ColorType[] caps_textures = (ColorType[])this.ImageTexture.LockRectangle(typeof(ColorType), 0, Microsoft.DirectX.Direct3D.LockFlags.None, ImageTextureSurfaceDescription.Width * ImageTextureSurfaceDescription.Height);

                // The two loops together visit indexes 0 to Width × Height − 1 exactly once each.
                // The rule does not depend on position, so the split into width and height only
                // sets the count.
                for (uint w = 0; w < ImageTextureSurfaceDescription.Width; w++)
                {
                    uint xOffset = w * (uint)ImageTextureSurfaceDescription.Height;
                    uint xOffsetEnd = xOffset + (uint)ImageTextureSurfaceDescription.Height;

                    for (uint k = xOffset; k < xOffsetEnd; k++)
                    {
                        if (caps_textures[k].b == 0)
                        {
                            caps_textures[k].a = alphaValueStart;
                        }
                        else if (caps_textures[k].r > 0)
                        {
                            // Example: start=200, mid1=100, r=128 gives 100 + 100×128/255 = 100 +
                            // 50 = 150, with integer division truncating. The result always lies
                            // between the two endpoints, so the byte cast cannot overflow.
                            caps_textures[k].a = (byte)(alphaValueMid1 + (alphaValueStart - alphaValueMid1) * caps_textures[k].r / 255);
                        }
                        else if (caps_textures[k].r == 0 && caps_textures[k].g > 0)
                        {
                            caps_textures[k].a = (byte)(alphaValueMid2 + (alphaValueMid1 - alphaValueMid2) * caps_textures[k].g / 255);
                        }
                        else if (caps_textures[k].b > 131)
                        {
                            // Example: end=0, mid2=60, b=193 gives 0 + 60×62/124 = 30.
                            caps_textures[k].a = (byte)(alphaValueEnd + (alphaValueMid2 - alphaValueEnd) * (caps_textures[k].b - 131) / 124);
                        }
                        else
                        {
                            caps_textures[k].a = 0;
                        }

                    }
                }
                // Unlocking commits the rewritten alpha values to the texture.
                this.ImageTexture.UnlockRectangle(0);
            }
            catch
            { 
            }
        }

        /// <summary>
        /// The main quad uses the configured beam length and width at level -0.22. The table quads
        /// and the BOP quad use the same size multiplied by the beam-type scale. For example, a 10
        /// × 4 beam with scale 1.5 becomes 15 × 6.
        /// </summary>
        private void SetVertex(App.Settings.Module.View.SensorBeamImageSettings sbiSettings)
        {
            this.SetVertex(sbiSettings.BeamLength, sbiSettings.BeamWidth, -0.22f, ImageAlignmentVertexBuffer);

            double sizeScale = Modules.View.TargetDraw.BeamVis.BeamOnPlane.getBeamSizeScale(Modules.View.TargetDraw.BeamVis.AntennaConfiguration.GetAntennaParameters(sbiSettings.SensorBeamType, -1));

            float level = -0.3f;

            // Levels step by 0.02 per entry: -0.30, -0.28, … -0.18.
            for (int i = 0; i < BOPVertexBufferTable.Length; i++)
            {
                this.SetVertex(sbiSettings.BeamLength * (float)sizeScale, sbiSettings.BeamWidth * (float)sizeScale, level, BOPVertexBufferTable[i]);
                level += 0.02f;
            }
            this.SetVertex(sbiSettings.BeamLength * (float)sizeScale, sbiSettings.BeamWidth * (float)sizeScale, level, ImageAlignmentVertexBufferBOP);
        }

        /// <summary>
        /// Locking with size 0 locks the whole buffer. The finally block unlocks it even if filling
        /// the vertices throws.
        /// </summary>
        private void SetVertex(float beamLength, float beamWidth, float level, Microsoft.DirectX.Direct3D.VertexBuffer vb)
        {
            if (null == vb)
            {
                return;
            }

            try
            {
                SetVertex(beamLength, beamWidth, level, (Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[])vb.Lock(0, Microsoft.DirectX.Direct3D.LockFlags.None));
            }
            finally
            {
                vb.Unlock();
            }
        }
        
        /// <summary>
        /// Builds a flat quad at height level. X runs from 0 to beamLength along the beam, and y
        /// runs from -beamWidth/2 to +beamWidth/2. U goes from 0 at the origin to 1 at the far end,
        /// and v goes from 0 on the negative-y edge to 1 on the positive-y edge. Example: length
        /// 10, width 4 gives corners at x 0 and 10, y -2 and 2. The vertex order 0, 1, 2, 3 forms
        /// two triangles when drawn as a strip.
        /// </summary>
        private void SetVertex(float beamLength, float beamWidth, float level, Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[] verts)
        {

            // Bottom Left - 3rd
            verts[3].Position = new Microsoft.DirectX.Vector3(beamLength, -beamWidth / 2f, level);
            verts[3].Tu = 1f;
            verts[3].Tv = 0f;

            // Bottom Right - 2nd
            verts[2].Position = new Microsoft.DirectX.Vector3(0, -beamWidth / 2f, level);
            verts[2].Tu = 0f;
            verts[2].Tv = 0f;

            // Top Right - 1st
            verts[1].Position = new Microsoft.DirectX.Vector3(beamLength, beamWidth / 2f, level);
            verts[1].Tu = 1f;
            verts[1].Tv = 1;

            // Top Left - 0th
            verts[0].Position = new Microsoft.DirectX.Vector3(0f, beamWidth / 2f, level);
            verts[0].Tu = 0f;
            verts[0].Tv = 1;
        }
    }
}
