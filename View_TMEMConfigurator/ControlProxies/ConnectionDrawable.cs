/*
 * Draws a link between two points as a Direct3D line with a circle sprite at each end, and wraps
 * it in a proxy that carries integer identifiers. On the first draw, ConnectionDrawable builds
 * three renderer objects (sprite, line, sprite) and registers them with the renderer under itself.
 * Later draws fetch that list and reposition and recolor the objects from Start, End, State and
 * Color. The end sprites take a hue-rotated complement of Color. The proxy's toggleConnection
 * flips State, which the next draw shows as a faded line.
 */
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Point = System.Windows.Point;
using Brush = System.Drawing.Brush;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Microsoft.DirectX;
using DX3DLine = SmartFrame.Generic.DX3D.DX3DLine;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class ConnectionDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        #region CONSTANTS

        /// <summary>
        /// The line width goes to the Direct3D line. The circle radius and thickness feed only the
        /// SimpleCircle endpoints, while the sprites take their size from the texture.
        /// </summary>
        private static int LINE_THICKNESS = 3;

        private static int CIRCLE_THICKNESS = 2;

        private static int CIRCLE_RADIUS = 7;

        public enum ConnectionDrawableStates
        {
            NORMAL = 1,
            /// <summary>
            /// This state lowers the line's alpha to 50 of 255 on the next update.
            /// </summary>
            DICONNECTED = 2
        }

        #endregion

        public SimpleCircle Start { get; set; }

        public SimpleCircle End { get; set; }

        public ConnectionDrawableStates State { get; set; }

        /// <summary>
        /// Property initializers run before the constructor body, so the endpoint circle brushes
        /// are built from this default. Later changes reach the sprites through
        /// updateConnectionDrawableDX3D.
        /// </summary>
        public System.Drawing.Color Color { get; set; } = EMCONSTS.PROXY_TEXT_COLOR_ERROR;

        public ConnectionDrawable()
        {
            Start = new SimpleCircle(ConnectionDrawable.CIRCLE_RADIUS, ConnectionDrawable.CIRCLE_THICKNESS, GetInvertedBrushFromColor(Color), new Point(0, 0));
            End = new SimpleCircle(ConnectionDrawable.CIRCLE_RADIUS, ConnectionDrawable.CIRCLE_THICKNESS, GetInvertedBrushFromColor(Color), new Point(0, 0));
            State = ConnectionDrawableStates.NORMAL;
        }

        /// <summary>
        /// When objects are already registered for this instance, they are updated in place on
        /// every call, whether or not the instance is dirty. Otherwise three objects are built in
        /// the order first sprite, line, second sprite, and the update method reads them by that
        /// index.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {
            if (!DX3DInitialized || renderer == null)
                return;
            
            if (renderer.hasAny(this))
            {
                updateConnectionDrawableDX3D(renderer);
                isDirty = false;
                return;
            }

            SmartFrame.Generic.DX3D.DX3DSprite firstSprite = new SmartFrame.Generic.DX3D.DX3DSprite();
            SmartFrame.Generic.DX3D.DX3DLine line = new SmartFrame.Generic.DX3D.DX3DLine();
            SmartFrame.Generic.DX3D.DX3DSprite secondSprite = new SmartFrame.Generic.DX3D.DX3DSprite();
            try
            {
                firstSprite.Sprite = new Sprite(renderer.DX3Ddevice);
                firstSprite.Texture = new Texture(renderer.DX3Ddevice, Resources.WhiteCircle18, Usage.None, Pool.Managed);
                firstSprite.Size = Resources.WhiteCircle18.Size;
                firstSprite.Center = new Vector3(0f, 0f, 0f);
                firstSprite.Color = System.Drawing.Color.DarkGray;

                line.width = LINE_THICKNESS;
                line.color = Color;
                line.nodeChains = new List<List<Vector3>>();
                // This is one chain of two placeholder points. The update overwrites index 0 with
                // Start and index 1 with End, so the chain must keep exactly these two entries.
                line.nodeChains.Add(new List<Vector3>() { new Vector3(0,0,0), new Vector3(0, 0, 0) });

                secondSprite.Sprite = new Sprite(renderer.DX3Ddevice);
                secondSprite.Texture = new Texture(renderer.DX3Ddevice, Resources.WhiteCircle18, Usage.None, Pool.Managed);
                secondSprite.Size = Resources.WhiteCircle18.Size;
                secondSprite.Center = new Vector3(0f, 0f, 0f);
                secondSprite.Color = System.Drawing.Color.DarkGray;

                // Registering and then updating at once places the new objects correctly on their
                // first frame.
                renderer.update(this, new List<IDX3DObject>() { firstSprite, line, secondSprite });
                updateConnectionDrawableDX3D(renderer);
            }
            catch
            {
                // If any Direct3D allocation fails, the three objects are disposed and the
                // exception is swallowed, so draw returns without reporting it.
                firstSprite.Dispose();
                line.Dispose();
                secondSprite.Dispose();
                return;
            }
        }

        /// <summary>
        /// The method acts only when exactly three objects are registered; any other count leaves
        /// them unchanged. Each slot is type-checked, so a slot of the wrong type is skipped and
        /// the others are still updated.
        /// </summary>
        private void updateConnectionDrawableDX3D(IDX3DRenderer renderer)
        {
            if (renderer == null)
                return;

            List<IDX3DObject> objects = renderer.get(this);
            if (objects != null && objects.Count == 3)
            {
                System.Drawing.Color invertedColor = GetInvertedColor(Color);

                DX3DSprite firstSprite = objects[0] as DX3DSprite;
                if (firstSprite != null)
                {
                    firstSprite.Color = invertedColor;

                    // Subtracting half the sprite size centers the sprite on the endpoint. For
                    // example, a 20-pixel-wide sprite with Start.X = 100 is placed at X = 90.
                    Point posFinal = new Point(Start.Position.X - (firstSprite.Size.Width / 2), Start.Position.Y - (firstSprite.Size.Height / 2));
                    // The position is converted only when the renderer implements IDpiScaling with
                    // a non-null ToUnit; otherwise the unscaled point is kept. The line's
                    // endpoints below use Util.getVector without this transform.
                    Point? posFinalOptional = (renderer as IDpiScaling)?.ToUnit?.Transform(posFinal);
                    posFinal = posFinalOptional.GetValueOrDefault(posFinal);
                    firstSprite.Position = new Vector3(Convert.ToSingle(posFinal.X), Convert.ToSingle(posFinal.Y), 0);
                }

                SmartFrame.Generic.DX3D.DX3DLine line = objects[1] as SmartFrame.Generic.DX3D.DX3DLine;
                if (line != null)
                {
                    List<Vector3> points = line.nodeChains[0];
                    points[0] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(Start.Position);
                    points[1] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(End.Position);

                    // A disconnected link is drawn at about one fifth opacity in the same hue.
                    int alpha = (State == ConnectionDrawableStates.DICONNECTED) ? 50 : 255;
                    line.color = System.Drawing.Color.FromArgb(alpha, Color);
                }

                DX3DSprite secondSprite = objects[2] as DX3DSprite;
                if (secondSprite != null)
                {
                    secondSprite.Color = invertedColor;

                    Point posFinal = new Point(End.Position.X - (secondSprite.Size.Width / 2), End.Position.Y - (secondSprite.Size.Height / 2));
                    Point? posFinalOptional = (renderer as IDpiScaling)?.ToUnit?.Transform(posFinal);
                    posFinal = posFinalOptional.GetValueOrDefault(posFinal);
                    secondSprite.Position = new Vector3(Convert.ToSingle(posFinal.X), Convert.ToSingle(posFinal.Y), 0);
                }
            }
        }

        public void draw(DrawingContext dc)
        {

        }

        public void draw(Graphics graphics)
        {

        }

        /// <summary>
        /// The distance to the segment is scaled by DpiScalingToUnit and counts as a hit under 5.
        /// For example, a distance of 4 at scale 1.5 becomes 6, which is a miss. A hit returns code
        /// 1 and a miss returns -1.
        /// </summary>
        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            double dist = VectorCalc.distancePointToSegment(At, Start.Position, End.Position) * (dpiScaling != null ? dpiScaling.DpiScalingToUnit : 1);
            if (dist < 5)
                return 1;

            return -1;
        }

        public int getNextHit(Point At, IDpiScaling dpiScaling)
        {
            return 0;
        }

        public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
        {
            return Double.PositiveInfinity;
        }

        public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            // The method always returns the origin, and reports success only for HitCode 0.
            succeeded = HitCode == 0;
            return new Point();
        }

        private Brush GetInvertedBrushFromColor(System.Drawing.Color color)
        {
            return new SolidBrush(GetInvertedColor(color));
        }

        /// <summary>
        /// The color's hue is rotated 180 degrees, its saturation and HSV value (brightest channel
        /// / 255) are kept, and the result is converted back to RGB. For pure red (255,0,0), the
        /// hue becomes 180 with saturation 1 and value 1, so hi = 3 and f = 0. That gives case 3
        /// with r = p = 0 and g = q = b = 1, which is cyan (0,255,255).
        /// </summary>
        private System.Drawing.Color GetInvertedColor(System.Drawing.Color color)
        {
            float hue = color.GetHue() + 180;
            // GetHue returns values in [0,360), so after adding 180 a single subtraction brings
            // the hue back into range.
            if (hue >= 360)
                hue -= 360;

            float saturation = color.GetSaturation();
            float value = Math.Max(color.R, Math.Max(color.G, color.B)) / 255f;

            float hi = hue / 60.0f;

            // hiOutcome is the 60-degree sector, from 0 to 5. The default branch handles sector 5.
            int hiOutcome = (int)Math.Floor(hi);
            float f = hi - hiOutcome;

            float p = value * (1 - saturation);
            float q = value * (1 - saturation * f);
            float t = value * (1 - saturation * (1 - f));

            float r, g, b;
            switch (hiOutcome)
            {
                case 0:
                    {
                        r = value;
                        g = t;
                        b = p;
                        break;
                    }
                case 1:
                    {
                        r = q;
                        g = value;
                        b = p;
                        break;
                    }
                case 2:
                    {
                        r = p;
                        g = value;
                        b = t;
                        break;
                    }
                case 3:
                    {
                        r = p;
                        g = q;
                        b = value;
                        break;
                    }
                case 4:
                    {
                        r = t;
                        g = p;
                        b = value;
                        break;
                    }
                default:
                    {
                        r = value;
                        g = p;
                        b = q;
                        break;
                    }
            }

            r *= 255;
            g *= 255;
            b *= 255;

            // The channels are truncated, not rounded, and FromArgb with three arguments makes the
            // result fully opaque whatever Color's alpha was.
            return System.Drawing.Color.FromArgb((int)r, (int)g, (int)b);
        }
    }

    /// <summary>
    /// Key, TMIB and Sensor start at -1.
    /// </summary>
    public class ConnectionDrawableProxy : DrawableProxy
    {
        #region PROPERTIES

        public int Key { get; set; }

        public int TMIB { get; set; }

        public int Sensor { get; set; }

        public ConnectionDrawable Connection
        {
            get
            {
                // This is a direct cast, so any non-ConnectionDrawable stub makes this getter
                // throw InvalidCastException.
                return (ConnectionDrawable)this.Stub;
            }
            set
            {
                this.Stub = value;
            }
        }

        public ConnectionDrawableProxy() : this(new ConnectionDrawable())
        { 
        }

        public ConnectionDrawableProxy(ConnectionDrawable stub) : base(stub)
        {
            Key = -1;
            TMIB = -1;
            Sensor = -1;
        }

        #endregion

        #region FUNCTIONS

        /// <summary>
        /// The change is rendered on the next draw, because ConnectionDrawable refreshes its
        /// registered objects on every call.
        /// </summary>
        public void toggleConnection()
        {
            Connection.State = (Connection.State == ConnectionDrawable.ConnectionDrawableStates.NORMAL) 
                ? ConnectionDrawable.ConnectionDrawableStates.DICONNECTED 
                : ConnectionDrawable.ConnectionDrawableStates.NORMAL;
        }
        #endregion
    }
}
