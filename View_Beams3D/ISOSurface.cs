using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Settings.Module.Beams3D.Settings;
using SmartFrame.Generic;
using System;
using System.Linq;

namespace SmartFrame.Modules.View.Beams3D
{
    using SmartFrame.Basic;
    using System.Drawing;
    using System.Drawing.Printing;

    /// <summary>
    /// Class defining a Iso-SNR surface
    /// </summary>
    public class ISOSurface : GridSurface<CustomVertex.PositionNormalColored>
    {
        /// <summary>
        /// Normal set for all points
        /// </summary>
        private static Microsoft.DirectX.Vector3 NTemplate = new Microsoft.DirectX.Vector3(-1.0f, 0.0f, 0.0f);

        /// <summary>
        /// Container to store cached colors for the surface
        /// </summary>
        protected int surfaceColor;

        /// <summary>
        /// Surface color
        /// </summary>
        public Color Color
        {
            get => _color;
            set
            {
                // Only a real change marks the colour dirty, so setting the same colour again
                // triggers no vertex rewrite.
                if(_color == value)
                    return;
                _color = value;
                dirtyColor = true;
            }
        }

        /// <summary>
        /// Surface color
        /// </summary>
        private Color _color = Color.Gold;

        /// <summary>
        /// Context to update vertices
        /// </summary>
        public class Context
        {
            /// <summary>
            /// Intermediate Results
            /// </summary>
            public SNRIntermediateResults intermediateResults;
            /// <summary>
            /// SNR value at which the surface is drawn
            /// </summary>
            public float atSNR;

            /// <summary>
            /// Constructor
            /// </summary>
            public Context(SNRIntermediateResults iR, float snr)
            {
                intermediateResults = iR;
                atSNR = snr;
            }
        }

        /// <summary>
        /// Creator of the Surface
        /// </summary>
        /// <param name="device">DX Device</param>
        /// <param name="size">size in pixels</param>
        /// <param name="intermediateResults">Intermediate results of the surface</param>
        /// <param name="settings">Setting of the surface</param>
        /// <returns></returns>
        public static ISOSurface Create(Device device, Size size, SNRIntermediateResults intermediateResults, ISOSNRDrawingSettings settings)
        {
            var result = new ISOSurface(settings.SurfaceColor, settings.AlphaValue);
            result.Update(device, size, new Context(intermediateResults, settings.DrawSurfaceAtSNR));
            return result;
        }

        /// <summary>
        /// Protected constructor to manage device life-span and picking
        /// </summary>
        protected ISOSurface(Color color, byte alpha) : base(alpha)
        {
            this.Color = color;
        }

        public override bool Render(Device device, SurfaceRenderMode renderMode)
        {
            // A false return means there is nothing to draw yet; the caller then rebuilds the
            // surface from the intermediate results.
            if (nbIndices <= 0 || vertexBuffer == null || indexBuffer == null)
                return false;

            try
            {
                device.RenderState.Lighting = true;
                return base.Render(device, renderMode);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Method to allocate a vertex at given offset
        /// </summary>
        /// <param name="offset">Offset to allocated at</param>
        /// <param name="context">Context to allocate it</param>
        protected override void initItem(int offset, object context)
        {
            var vc = Coord(offset);
            initItem(vc.Item1, vc.Item2, context);
        }

        /// <summary>
        /// Method to allocate a vertex at given coordinates
        /// </summary>
        /// <param name="x">x-abscissa</param>
        /// <param name="y">y-ordinate</param>
        /// <param name="context">Context to allocate it</param>
        protected override void initItem(int x, int y, object context)
        {
            if (!(context is Context ctxt))
                return;

            var pos = new Microsoft.DirectX.Vector3(0, 0, 0);

            // Level factor in (0,1] for positive SNR values, e.g. atSNR = 20 gives 0.98; it
            // shrinks both the angular spread and the maximum range as the threshold grows.
            double cLevel = 1.0f - ctxt.atSNR / 1000.0;

            // The two outer rings of the grid keep the origin as position; updateNormals later
            // overwrites ring 1 to close the surface.
            if (1 < x && 1 < y && size.Width - 2 > x && size.Height - 2 > y)
            {
                var aPhase = x - size.Width / 2;
                // Grid columns are degrees of azimuth around the centre column; columns beyond the
                // clipping angle stay at the origin.
                if (Math.Abs(aPhase) <= (int)Math.Ceiling(Math.Abs(ctxt.intermediateResults.AntennaPars.AzimuthClipping)))
                {
                    var ePhase = y - size.Height / 2;
                    if (Math.Abs(ePhase) <= (int)Math.Ceiling(Math.Abs(ctxt.intermediateResults.AntennaPars.ElevationClipping)))
                    {
                        // Fourth root of the level over the linear threshold, e.g. atSNR = 20
                        // divides by 100, so a level of 1600 gives a radius of 2.
                        var valueSurface = Math.Sqrt(Math.Sqrt(ctxt.intermediateResults.GetLevel(ePhase, aPhase) / Math.Pow(10.0, ctxt.atSNR / 10.0)));

                        var valueMaxRange = ctxt.intermediateResults.AntennaPars.GetMaxRange(new Angle180180(aPhase)) * cLevel;

                        // The surface never reaches past the scaled maximum range for this
                        // azimuth, even where the level would allow it.
                        var cVal = Math.Min(valueSurface, valueMaxRange);

                        var xR = Math.Tan(BaseAngle.Deg2Rad(aPhase * cLevel));
                        var uN = -Math.Tan(BaseAngle.Deg2Rad(ePhase * cLevel));
                        // Splits the radius cVal along a direction whose Y/X ratio is xR and Z/X
                        // ratio is uN, so the vertex lies at distance cVal from the origin.
                        var xN = Math.Sqrt(cVal * cVal / (1 + xR * xR + uN * uN));

                        pos = new Microsoft.DirectX.Vector3(Convert.ToSingle(xN), Convert.ToSingle(xR * xN), Convert.ToSingle(uN * xN));
                    }
                }
            }

            var offs = Offset(x, y);
            vertices[offs].Position = pos;
            vertices[offs].Normal = NTemplate;
            vertices[offs].Color = surfaceColor;
        }

        /// <summary>
        /// Method to update normals
        /// </summary>
        protected override void updateNormals()
        {
            for (var abscissa = 2; abscissa < size.Width - 2; abscissa++)
            {
                // Border ring 1 copies its inner neighbour scaled to 1%, pulling the edge toward
                // the origin so the open surface closes like a cap.
                vertices[Offset(abscissa, 1)].Position = vertices[Offset(abscissa, 2)].Position * 0.01f;
                vertices[Offset(abscissa, size.Height - 2)].Position = vertices[Offset(abscissa, size.Height - 3)].Position * 0.01f;
            }
            // This pass also covers the corners of ring 1, so it must run after the first loop to
            // copy already-collapsed values.
            for (var ordinate = 1; ordinate < size.Height - 1; ordinate++)
            {
                vertices[Offset(1, ordinate)].Position = vertices[Offset(2, ordinate)].Position * 0.01f;
                vertices[Offset(size.Width - 2, ordinate)].Position = vertices[Offset(size.Width - 3, ordinate)].Position * 0.01f;
            }

            // Positions must be final before this loop, because each normal sums the cross
            // products of the four neighbour edges around the vertex.
            for (var ordinate = 1; ordinate < size.Height - 1; ordinate++)
            {
                for (var abscissa = 1; abscissa < size.Width - 1; abscissa++)
                {
                    var lP = vertices[Offset(abscissa - 1, ordinate)].Position;
                    var rP = vertices[Offset(abscissa + 1, ordinate)].Position;
                    var tP = vertices[Offset(abscissa, ordinate + 1)].Position;
                    var bP = vertices[Offset(abscissa, ordinate - 1)].Position;
                    var cP = vertices[Offset(abscissa, ordinate)].Position;
                    var N = Microsoft.DirectX.Vector3.Cross(lP - cP, tP - cP)
                          + Microsoft.DirectX.Vector3.Cross(tP - cP, rP - cP)
                          + Microsoft.DirectX.Vector3.Cross(rP - cP, bP - cP)
                          + Microsoft.DirectX.Vector3.Cross(bP - cP, lP - cP);
                    N.Normalize();
                    vertices[Offset(abscissa, ordinate)].Normal = N;
                }
            }
        }

        /// <summary>
        /// Updating color for vertex at given offset
        /// </summary>
        /// <param name="offset"></param>
        protected override void updateColor(int offset)
        {
            if (offset >= 0 && offset < vertices.Length)
                vertices[offset].Color = surfaceColor;
        }

        /// <summary>
        /// Method to ensure color
        /// </summary>
        protected override void ensureColor()
        {
            // Alpha from the settings replaces the alpha of the chosen colour; the value is cached
            // as ARGB for every vertex.
            surfaceColor = Color.FromArgb(AlphaValue, _color).ToArgb();
        }
    }
}
