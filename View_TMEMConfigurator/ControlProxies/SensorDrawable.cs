/*
 * Draws a sensor marker in a Direct3D view and exposes it to hit-testing through its dot.
 * SensorDrawable holds a position and a displacement vector, and both setters move its SimpleDot
 * to their sum, so hits are found where the dot sprite is drawn. On its first draw it registers a
 * label, a line and a dot sprite with the renderer and lays them out. Later draws re-lay them out
 * only when isDirty is set. SensorDrawableProxy changes Position and Displacement through the stub
 * and sets the stub's dirty flag, since those setters on the stub do not set it; the Color setter
 * sets it itself.
 */
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Collections.Generic;
using Point = System.Windows.Point;
using Brush = System.Drawing.Brush;
using DX3DLine = SmartFrame.Generic.DX3D.DX3DLine;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Drawable for a sensor: name label, a line from Position to the displaced position, and a dot
    /// at the displaced position.
    /// </summary>
    public class SensorDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable, IHitTest
    {
        #region PROPERTIES

        /// <summary>
        /// Reads and writes the dot's brush. Setting it marks the drawable dirty so the next draw
        /// recolours the dot sprite, which takes its colour only from a SolidBrush.
        /// </summary>
        public Brush Color
        {
            get
            {
                return Dot.Brush;
            }
            set
            {
                Dot.Brush = value;
                isDirty = true;
            }
        }

        /// <summary>
        /// Label offset from the displaced position in unscaled units; the update multiplies it by
        /// the pixel scale before placing the text.
        /// </summary>
        private const int NAME_OFFSET_X = 10;
        private const int NAME_OFFSET_Y = -10;

        public SimpleDot Dot { get; set; }

        public string SensorName { get; set; }

        /// <summary>
        /// Defaults to (0, 0), matching the point the Dot is created at.
        /// </summary>
        private Point position;

        public Point Position
        {
            get
            {
                return position;
            }
            set
            {
                // An unchanged value returns early, so the Dot is not moved.
                if (position.Equals(value))
                    return;

                position = value;
                // The dot follows the displaced position so hit-tests find the sensor where it is
                // drawn. Neither setter marks isDirty; the proxy does that.
                Dot.Position = value + Displacement;
            }
        }

        /// <summary>
        /// Starts at zero, so DisplacedPosition equals Position until a displacement is set.
        /// </summary>
        private Vector displacement = new Vector(0, 0);
        public Vector Displacement
        {
            get
            {
                return displacement;
            }
            set
            {
                if (displacement.Equals(value))
                    return;

                displacement = value;
                Dot.Position = this.Position + value;
            }
        }

        /// <summary>
        /// Derived on each read, e.g. Position (100, 50) plus Displacement (5, -3) gives (105, 47).
        /// </summary>
        public Point DisplacedPosition
        {
            get
            {
                return Position + Displacement;
            }
        }

        #endregion

        #region CONSTRUCTOR(S)

        /// <summary>
        /// The dot starts at the origin with the undefined brush; it moves only when Position or
        /// Displacement changes to a new value.
        /// </summary>
        public SensorDrawable()
        {
            Dot = new SimpleDot(EMCONSTS.PROXY_DOT_RADIUS_DEFAULT, EMCONSTS.PROXY_DOT_BRUSH_UNDEFINED, new Point(0, 0));
        }
        #endregion

        #region FUNCTIONS

        /// <summary>
        /// The first call with a ready device creates and registers the renderer objects; every
        /// later call only refreshes them when dirty.
        /// </summary>
        public override void draw(IDX3DRenderer renderer)
        {
            if (!DX3DInitialized || renderer == null)
                return;
            
            if (renderer.hasAny(this))
            {
                if(isDirty)
                {
                    updateSensorDrawableDX3D(renderer);
                    isDirty = false;
                }
                return;
            }

            // Created before the try block so the catch can dispose all three if any device
            // resource fails to build.
            DX3DTextWithBackground text = new DX3DTextWithBackground();
            SmartFrame.Generic.DX3D.DX3DLine line = new SmartFrame.Generic.DX3D.DX3DLine();
            SmartFrame.Generic.DX3D.DX3DSprite dotCircle = new DX3DSprite();
            try
            {
                // The label text is fixed when the objects are first created; a later SensorName
                // change is not shown.
                text.Text = SensorName;
                text.TextColor = System.Drawing.Color.White;
                text.Sprite = new Sprite(renderer.DX3Ddevice);
                text.Texture = new Texture(renderer.DX3Ddevice, Resources.BackgroundBlack, Usage.None, Pool.Managed);
                text.Center = new Vector3(0f, 0f, 0f);
                text.Color = EMCONSTS.PROXY_TEXT_BACKGROUND_COLOR_TRANSPARENT_100;

                
                // The displacement line uses the same default pen thickness as control points.
                line.width = ControlPoint.DefaultPenThickness;
                // Alpha 100 of 255 draws the displacement line semi-transparent.
                line.color = System.Drawing.Color.FromArgb(100, EMCONSTS.PROXY_COLOR_DISPLACEMENT);
                line.nodeChains = new List<List<Vector3>>();
                // These start points are overwritten by the update that runs right after
                // registration.
                line.nodeChains.Add(new List<Vector3>() { SmartFrame.Generic.Interfaces.DX3D.Util.getVector(Position), SmartFrame.Generic.Interfaces.DX3D.Util.getVector(DisplacedPosition) });


                dotCircle.Sprite = new Sprite(renderer.DX3Ddevice);
                dotCircle.Texture = new Texture(renderer.DX3Ddevice, Resources.WhiteDot14, Usage.None, Pool.Managed);
                dotCircle.Size = Resources.WhiteDot14.Size;
                dotCircle.Center = new Vector3(0f, 0f, 0f);
                dotCircle.Color = System.Drawing.Color.DarkGray;

                // Order is relied on by the update: text at 0, line at 1, dot at 2.
                renderer.update(this, new List<IDX3DObject>() { text, line, dotCircle });
                // Lays the objects out immediately, whatever isDirty holds. isDirty is not cleared
                // here, so if it was set, the next draw runs the update once more.
                updateSensorDrawableDX3D(renderer);
            }
            catch
            {
                line.Dispose();
                dotCircle.Dispose();
                text.Dispose();
                return;
            }
        }

        /// <summary>
        /// Reads the renderer's objects back by index, so it depends on the order used when they
        /// were registered in draw.
        /// </summary>
        private void updateSensorDrawableDX3D(IDX3DRenderer renderer)
        {
            if (renderer == null)
                return;
            IDpiScaling dpiScaling = renderer as IDpiScaling;
            List<IDX3DObject> objects = renderer.get(this);
            // Exactly three objects are required; any other count skips all updates.
            if (objects!= null && objects.Count == 3)
            {
                // Both factors fall back to 1 when the renderer offers no DPI scaling, leaving
                // positions unchanged.
                double unit = dpiScaling != null ? dpiScaling.DpiScalingToUnit : 1;
                double pixel = dpiScaling != null ? dpiScaling.DpiScalingToPixel : 1;

                DX3DTextWithBackground text = objects[0] as DX3DTextWithBackground;
                if (text != null)
                {
                    // The label offset is given in unscaled units and converted to pixels, e.g. 10
                    // at a scale of 1.5 puts it 15 pixels right of the dot.
                    text.Position = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(new Point(DisplacedPosition.X + NAME_OFFSET_X * pixel, DisplacedPosition.Y + NAME_OFFSET_Y * pixel), 0.0, unit);
                }

                SmartFrame.Generic.DX3D.DX3DLine line = objects[1] as SmartFrame.Generic.DX3D.DX3DLine;
                // The chain must exist, and the code assumes it holds at least two points.
                if (line != null && line.nodeChains.Count > 0)
                {
                    List<Vector3> points = line.nodeChains[0];
                    // Line points are written without unit conversion, unlike the label and dot.
                    points[0] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(Position);
                    points[1] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(DisplacedPosition);
                }

                DX3DSprite dotCircle = objects[2] as DX3DSprite;
                if (dotCircle != null)
                {
                    // Size.Width is used for both axes, so the sprite is centred only while its
                    // texture is square. With a 14-wide texture at (100, 50), integer halving
                    // gives 7 and the corner goes to (93, 43) before unit conversion.
                    dotCircle.Position = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(new Point(DisplacedPosition.X - (dotCircle.Size.Width / 2), DisplacedPosition.Y - (dotCircle.Size.Width / 2)), 0.0, unit);

                    // A non-solid brush falls back to DarkGray. A solid brush's colour is forced
                    // to full alpha, so a translucent brush still draws opaque.
                    SolidBrush sBrush = Color as SolidBrush;
                    if (sBrush != null)
                        dotCircle.Color = System.Drawing.Color.FromArgb(255, sBrush.Color);
                    else
                        dotCircle.Color = System.Drawing.Color.DarkGray;
                }
            }
        }

        public void draw(DrawingContext dc) { }

        public void draw(Graphics graphics) { }

        /// <summary>
        /// Delegated to the Dot, whose position the setters keep at the displaced position.
        /// </summary>
        public int getHit(Point At, IDpiScaling dpiScaling)
        {
            return this.Dot.getHit(At, dpiScaling);
        }

        public int getNextHit(Point At, IDpiScaling dpiScaling)
        {
            return this.Dot.getNextHit(At, dpiScaling);
        }

        public double getDistanceTo(Point At, int HitCode, IDpiScaling dpiScaling)
        {
            return this.Dot.getDistanceTo(At, HitCode, dpiScaling);
        }

        public Point getHotSpot(int HitCode, out bool succeeded, IDpiScaling dpiScaling)
        {
            return this.Dot.getHotSpot(HitCode, out succeeded, dpiScaling);
        }

        #endregion
    }

    /// <summary>
    /// Stores links by key: the connection and unit this sensor belongs to, with -1 meaning none.
    /// </summary>
    public class SensorDrawableProxy : DrawableProxy
    {
        #region PROPERTIES

        public int Key { get; set; }

        public int Connection { get; set; }

        public int TMIB { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// A same-value assignment returns before the stub is touched, so no redraw is requested.
        /// </summary>
        public Point Position
        {
            get
            {
                return this.Sensor.Position;
            }
            set
            {
                if (this.Sensor.Position.Equals(value))
                    return;
                this.Sensor.Position = value;
                // Needed because the stub's Position setter moves the Dot but leaves isDirty
                // unset; without it the sprites would stay where they were.
                Sensor.isDirty = true;
            }
        }

        public Vector Displacement
        {
            get
            {
                return this.Sensor.Displacement;
            }
            set
            {
                if (this.Sensor.Displacement.Equals(value))
                    return;
                this.Sensor.Displacement = value;
                // Marks the stub dirty for the same reason as Position.
                Sensor.isDirty = true;
            }
        }

        public Point DisplacedPosition
        {
            get
            {
                return this.Sensor.DisplacedPosition;
            }
        }

        /// <summary>
        /// Casts Stub on every read, so a stub of another type fails with an InvalidCastException
        /// here.
        /// </summary>
        public SensorDrawable Sensor
        {
            get
            {
                return (SensorDrawable)this.Stub;
            }
            set
            {
                this.Stub = value;
            }
        }

        /// <summary>
        /// Wraps a fresh SensorDrawable whose dot starts at the origin with the undefined brush.
        /// </summary>
        public SensorDrawableProxy() : this(new SensorDrawable())
        {
        }

        /// <summary>
        /// All three link keys start unassigned. IsActive is left false.
        /// </summary>
        public SensorDrawableProxy(SensorDrawable stub) : base(stub)
        {
            Key = -1;
            Connection = -1;
            TMIB = -1;
        }
        #endregion
    }
}
