/*
 * Draws one sensor's marker: an offset line from Position to the displaced point, a coloured dot,
 * and orientation or calibration text. It uses a DirectX renderer once DX3D is initialized, and
 * otherwise a WPF DrawingContext or GDI+ Graphics. The SensorStatus setter moves the
 * PropertyChanged subscription to the new wrapper. Each event recolours the Dot and sets isDirty,
 * so the next DirectX draw refreshes. The first DirectX draw builds seven objects in a fixed order
 * that updateSensorStatusDrawableDX3D reads back by index. Per-axis check values from the wrapper
 * pick colours and turn hints through calcBrush, calcColor and calcString.
 */
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;
using Util = SmartFrame.Generic.Interfaces.DX3D.Util;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
	/// A SensorStatusDrawable object is an DX manipulable object.
	/// </summary>
	public class SensorStatusDrawable : DX3DPrimitive, IDrawable, IDrawingDrawable
    {
        SensorStatusWrapper sensorStatus;
        Point position;
        Vector displacement;

        const int TEXTOFFSET_X = 7;
        const int TEXTOFFSET_Y = 7;

        /// <summary>
        /// The Dot's brush carries the status colour for every path: the WPF and GDI+ paths draw it
        /// directly, and the DirectX path copies its colour to the sprite.
        /// </summary>
        SimpleDot Dot { get; set; }

        /** 
         * SensorStatus class that contains all neccessary Properties by itself
         */
        public SensorStatusWrapper SensorStatus
        {
            get
            {
                return sensorStatus;
            }
            set
            {
                // Detaches from the old wrapper first, so a replaced wrapper no longer recolours
                // this marker; reassigning the same wrapper still leaves a single subscription.
                if (sensorStatus != null)
                {
                    sensorStatus.PropertyChanged -= OnOrientationWrapperPropertyChanged;
                }
                sensorStatus = value;
                if (sensorStatus != null)
                {
                    sensorStatus.PropertyChanged += OnOrientationWrapperPropertyChanged;
                }
            }
        }

        public Point Position
        {
            get { return position; }
            set
            {
                if (position == value) return;
                // Moves only the Dot; the DirectX objects pick up the new position on their next
                // refresh, which this setter does not request.
                position = value;
                Dot.Position = DisplacedPosition;
            }
        }

        public Vector Displacement
        {
            get { return displacement; }
            set
            {
                if (displacement == value) return;
                displacement = value;
                Dot.Position = DisplacedPosition;
            }
        }

        /// <summary>
        /// Example: Position (100,50) with Displacement (20,-10) gives (120,40).
        /// </summary>
        public Point DisplacedPosition { get { return Position + Displacement;} }

        public SensorStatusDrawable()
        {
            // Dot must exist before Position or Displacement is set, because both setters
            // dereference it; here it starts at (0,0) with the undefined brush.
            Dot = new SimpleDot(EMCONSTS.PROXY_DOT_RADIUS_DEFAULT, EMCONSTS.PROXY_DOT_BRUSH_UNDEFINED, DisplacedPosition);
        }

        public override void initDX3D(IDX3DRenderer renderer)
        {
            base.initDX3D(renderer);
        }

        public override void deInitDX3D(IDX3DRenderer renderer)
        {
            base.deInitDX3D(renderer);
        }

        public override void draw(IDX3DRenderer renderer)
        {
            // Does nothing before initDX3D or without a renderer.
            if (!DX3DInitialized || renderer == null) return;

            // create drawing contents
            if (!renderer.hasAny(this))
            {
                // Create DX3DObjects for each part
                DX3DLine displacement = new DX3DLine();
                DX3DSprite dot = new DX3DSprite();
                DX3DText azimuth = new DX3DText();
                DX3DText elevation = new DX3DText();
                DX3DText roll = new DX3DText();
                DX3DText textcalibrate = new DX3DText();
                DX3DTextWithBackground text = new DX3DTextWithBackground();

                // Any exception while building the objects is swallowed so drawing continues; the
                // line and the sprite are disposed in that case.
                try
                {
                    displacement.width = ControlPoint.DefaultPenThickness;
                    displacement.color = Color.FromArgb(100, EMCONSTS.PROXY_COLOR_DISPLACEMENT);
                    displacement.nodeChains = new List<List<Vector3>>();
                    List<Vector3> nodes = new List<Vector3>();
                    // These first nodes are unscaled; the update call after registration
                    // overwrites them with DPI-scaled values.
                    nodes.Add(SmartFrame.Generic.Interfaces.DX3D.Util.getVector(Position));
                    nodes.Add(SmartFrame.Generic.Interfaces.DX3D.Util.getVector(DisplacedPosition));
                    displacement.nodeChains.Add(nodes);

                    dot.Sprite = new Sprite(renderer.DX3Ddevice);
                    dot.Texture = new Texture(renderer.DX3Ddevice, Resources.WhiteDot14, Usage.None, Pool.Managed);
                    // The sprite size comes from the bitmap and is used later to centre the dot on
                    // the displaced point.
                    dot.Size = Resources.WhiteDot14.Size;
                    dot.Center = new Vector3(0, 0, 0);
                    dot.Color = System.Drawing.Color.DarkGray;

                    azimuth.Text = string.Empty;
                    azimuth.Color = EMCONSTS.PROXY_TEXT_COLOR_DEFAULT;

                    elevation.Text = string.Empty;
                    elevation.Color = EMCONSTS.PROXY_TEXT_COLOR_DEFAULT;

                    roll.Text = string.Empty;
                    roll.Color = EMCONSTS.PROXY_TEXT_COLOR_DEFAULT;

                    textcalibrate.Text = string.Empty;
                    textcalibrate.Color = EMCONSTS.PROXY_TEXT_COLOR_ERROR;

                    text.Text = string.Empty;
                    // This object's own text is transparent, so the visible lines come from the
                    // separate elevation, roll and calibration texts.
                    text.TextColor = Color.Transparent;
                    text.Texture = new Texture(renderer.DX3Ddevice, Resources.BackgroundBlack, Usage.None, Pool.Managed);
                    text.Sprite = new Sprite(renderer.DX3Ddevice);
                    text.Color = EMCONSTS.PROXY_TEXT_BACKGROUND_COLOR_TRANSPARENT_100;
                    text.Center = new Vector3(0, 0, 0);
                    text.Position = new Vector3(0, 0, 0);

                    // The array order is the index contract used later: 0 line, 1 sprite, 2
                    // azimuth, 3 elevation, 4 roll, 5 calibration text, 6 background text.
                    renderer.update(this, new List<IDX3DObject>(new IDX3DObject[] { displacement, dot, azimuth, elevation, roll, textcalibrate, text }));

                    updateSensorStatusDrawableDX3D(renderer);
                }
                catch (Exception)
                {
                    displacement.Dispose();
                    dot.Dispose();
                }
            }
            else if (isDirty)
            {
                updateSensorStatusDrawableDX3D(renderer);
                isDirty = false;
            }
        }

        private void updateSensorStatusDrawableDX3D(IDX3DRenderer renderer)
        {
            if (renderer == null)  return;
            

            // update properties to DX3DObjects in renderer
            IDpiScaling dpiRenderer = renderer as IDpiScaling;
            List<IDX3DObject> list = renderer.get(this);
            // Any other count leaves every object unchanged, because the index-based casts below
            // depend on the seven-object layout.
            if (list != null && list.Count == 7)
            {
                // Falls back to 1.0 when the renderer does not implement IDpiScaling.
                double relativeScale = (dpiRenderer != null) ? dpiRenderer.DpiScalingToPixel : 1.0;

                DX3DLine displacement = list[0] as DX3DLine;
                if (displacement != null)
                {
                    // Changes the line's node list in place, so no new list has to be handed to
                    // the renderer.
                    List<Vector3> nodes = displacement.nodeChains[0];
                    nodes[0] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(Position, 0.0, relativeScale);
                    nodes[1] = SmartFrame.Generic.Interfaces.DX3D.Util.getVector(DisplacedPosition, 0.0, relativeScale);
                }

                DX3DSprite dot = list[1] as DX3DSprite;
                if (dot != null)
                {
                    // Converts the centre point to the sprite's top-left corner; for example, a
                    // 10×10 sprite at (120,40) is placed at (115,35).
                    dot.Position = new Vector3((float)DisplacedPosition.X - dot.Size.Width / 2, (float)DisplacedPosition.Y - dot.Size.Height / 2, 0);
                    var dotBrush = Dot.Brush as System.Drawing.SolidBrush;
                    // If the brush is not a SolidBrush, the sprite uses the undefined colour.
                    dot.Color = dotBrush != null ? dotBrush.Color : EMCONSTS.PROXY_TEXT_COLOR_UNDEFINED;
                }

                DX3DText azimuth = list[2] as DX3DText;
                DX3DText elevation = list[3] as DX3DText;
                DX3DText roll = list[4] as DX3DText;
                DX3DText textcalibrate = list[5] as DX3DText;

                DX3DTextWithBackground text = list[6] as DX3DTextWithBackground;

                // Unless the compass module is reported as TRUE, all five texts are cleared.
                if (SensorStatus == null || SensorStatus.IsCompassModulAvailable != TriState.TRUE)
                {
                    azimuth.Text = String.Empty;
                    elevation.Text = String.Empty;
                    roll.Text = String.Empty;
                    textcalibrate.Text = String.Empty;
                    text.Text = String.Empty;
                }
                else
                {
                    int checkAzimuth = SensorStatus.checkAzimuth(SensorStatus.AzimuthActual);
                    int checkElevation = SensorStatus.checkElevation(SensorStatus.ElevationActual);
                    int checkRoll = SensorStatus.checkRoll(SensorStatus.RollActual);

                    // For elevation, a check below -1 gives the turn-up hint, above 1 the
                    // turn-down hint, and anything else the OK text; for example, -2 gives turn
                    // up.
                    string messageElevation = SmartFrame.WPF.Controls.Properties.Resources.str_Elevation + ":\t" + calcString(checkElevation, Resources.str_TurnUp, Resources.str_TurnDown);
                    string messageRoll = SmartFrame.WPF.Controls.Properties.Resources.str_Roll + ":\t\t" + calcString(checkRoll, Resources.str_TurnRight, Resources.str_TurnLeft);

                    // row puts roll 12 units below elevation; at displaced point (120,40),
                    // elevation sits at (127,47) and roll at (127,59) before DPI scaling.
                    int row = 0;
                    if (elevation != null)
                    {
                        // Gives empty text when the accelerometer is not calibrated, which leaves
                        // row 0 free for the calibration warning.
                        elevation.Text = calcString(messageElevation);
                        elevation.Color = calcColor(checkElevation);
                        elevation.Position = SmartFrame.Generic.Interfaces.DX3D.Util.getDrawingPoint(DisplacedPosition.X + TEXTOFFSET_X, DisplacedPosition.Y + TEXTOFFSET_Y + 12 * row++, relativeScale);
                    }

                    if (roll != null)
                    {
                        roll.Text = calcString(messageRoll);
                        roll.Color = calcColor(checkRoll);
                        roll.Position = SmartFrame.Generic.Interfaces.DX3D.Util.getDrawingPoint(DisplacedPosition.X + TEXTOFFSET_X, DisplacedPosition.Y + TEXTOFFSET_Y + 12 * row++, relativeScale);
                    }

                    string message = messageElevation + "\n" + messageRoll;

                    if (textcalibrate != null)
                    {
                        // When the accelerometer is not calibrated, this warning replaces the
                        // combined message and sits on row 0 where elevation would otherwise
                        // appear.
                        string messageCalibrate = SensorStatus.IsACCCalibrated ? string.Empty : Resources.str_IWMAssSensorValidation_ACCNotCalibrated;
                        if (!messageCalibrate.Equals(string.Empty))
                        {
                            message = messageCalibrate;
                        }
                        textcalibrate.Text = messageCalibrate;
                        textcalibrate.Position = SmartFrame.Generic.Interfaces.DX3D.Util.getDrawingPoint(DisplacedPosition.X + TEXTOFFSET_X, DisplacedPosition.Y + TEXTOFFSET_Y, relativeScale);
                    }

                    if (text != null)
                    {
                        text.Text = message;
                        text.Position = new Vector3((float)DisplacedPosition.X + 3, (float)DisplacedPosition.Y + 5, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Called only after SensorStatus has been checked for null.
        /// </summary>
        private string calcString(string text)
        {
            return SensorStatus.IsACCCalibrated ? text : string.Empty;
        }

        public void draw(System.Windows.Media.DrawingContext dc)
        {
            // WPF drawing shows only the Dot, with no line or text, and is skipped once DirectX is
            // active.
            if (DX3DInitialized) return;
            Dot.draw(dc);
        }

        public void draw(System.Drawing.Graphics graphics)
        {
            if (DX3DInitialized) return;
            float radius = ControlPoint.DefaultPointRadius;
            PointF startPosition = new PointF((float)Position.X, (float)Position.Y);
            PointF endPosition = new PointF(startPosition.X, startPosition.Y);
            endPosition.X += (float)Displacement.X;
            endPosition.Y += (float)Displacement.Y;
            // Clones the shared pen so that setting the dash pattern does not change the constant.
            Pen pen = (Pen)EMCONSTS.PROXY_PEN_DISPLACEMENT.Clone();
            pen.DashPattern = EMCONSTS.DASHES_SHORT;
            graphics.DrawLine(pen, startPosition, endPosition);
            graphics.FillEllipse(new SolidBrush(EMCONSTS.PROXY_PEN_DISPLACEMENT.Color),
                (float)Position.X - radius, (float)Position.Y - radius, radius * 2, radius * 2);

            Dot.draw(graphics);

            // False when there is no status; in that case only the line, the base circle and the
            // Dot are drawn.
            if (SensorStatus?.HasStellaris ?? false)
            {
                // Checks run in priority order: an uncalibrated accelerometer shows its warning,
                // then an uncalibrated compass shows its own, and only when both are calibrated
                // are the three axis lines shown.
                if (SensorStatus.IsACCCalibrated)
                {
                    if (SensorStatus.IsCompassCalibrated)
                    {
                        string messageElement = String.Empty;
                        int checkAzimuth = SensorStatus.checkAzimuth(SensorStatus.AzimuthActual);
                        int checkElevation = SensorStatus.checkElevation(SensorStatus.ElevationActual);
                        int checkRoll = SensorStatus.checkRoll(SensorStatus.RollActual);
                        
                        // For azimuth, a check below -1 gives the turn-left hint and above 1 the
                        // turn-right hint; roll uses the same mapping.
                        string messageAzimuth = SmartFrame.WPF.Controls.Properties.Resources.str_Azimuth + ":\t" + calcString(checkAzimuth, Resources.str_TurnLeft, Resources.str_TurnRight);
                        string messageElevation = SmartFrame.WPF.Controls.Properties.Resources.str_Elevation + ":\t" + calcString(checkElevation, Resources.str_TurnUp, Resources.str_TurnDown);
                        string messageRoll = SmartFrame.WPF.Controls.Properties.Resources.str_Roll + ":\t\t" + calcString(checkRoll, Resources.str_TurnRight, Resources.str_TurnLeft);
                        Brush brushAzimuth = calcBrush(checkAzimuth);
                        Brush brushElevation = calcBrush(checkElevation);
                        Brush brushRoll = calcBrush(checkRoll);
                        
                        messageElement = messageAzimuth+"\n"+ messageElevation + "\n" + messageRoll;
                        // The background box is measured from all three lines together, and each
                        // line is then drawn over it in its own colour at offsets 5, 18 and 33.
                        SizeF sizeRect = graphics.MeasureString(messageElement, EMCONSTS.PROXY_FONT_DEFAULT);
                        graphics.FillRectangle(EMCONSTS.PROXY_TEXT_BACKGROUND_DEFAULT,(float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 5, 
                            sizeRect.Width, sizeRect.Height);
                        graphics.DrawString(messageAzimuth, EMCONSTS.PROXY_FONT_DEFAULT, brushAzimuth, (float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 5);
                        graphics.DrawString(messageElevation, EMCONSTS.PROXY_FONT_DEFAULT, brushElevation, (float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 18);
                        graphics.DrawString(messageRoll, EMCONSTS.PROXY_FONT_DEFAULT, brushRoll, (float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 33);
                    }
                    else
                    {
                        String messageCompass = Resources.str_IWMassCompassNotCalibrated;
                        SizeF sizeCompass = graphics.MeasureString(messageCompass, EMCONSTS.PROXY_FONT_DEFAULT);
                        graphics.FillRectangle(EMCONSTS.PROXY_TEXT_BACKGROUND_DEFAULT, (float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 5,
                        sizeCompass.Width, sizeCompass.Height);
                        graphics.DrawString(messageCompass, EMCONSTS.PROXY_FONT_DEFAULT, EMCONSTS.PROXY_TEXT_BRUSH_ERROR,
                            (float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 5);
                    }
                }
                else
                {
                    String messageAccelerometer = Resources.str_IWMAssSensorValidation_ACCNotCalibrated;
                    SizeF sizeACC = graphics.MeasureString(messageAccelerometer, EMCONSTS.PROXY_FONT_DEFAULT);
                    graphics.FillRectangle(EMCONSTS.PROXY_TEXT_BACKGROUND_DEFAULT, (float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 5,
                        sizeACC.Width, sizeACC.Height);
                    graphics.DrawString(messageAccelerometer, EMCONSTS.PROXY_FONT_DEFAULT, EMCONSTS.PROXY_TEXT_BRUSH_ERROR,
                        (float)DisplacedPosition.X + 5, (float)DisplacedPosition.Y + 5);
                }
            }
        }

        /// <summary>
        /// 0 gives OK and ±1 gives acceptable; anything else gives not OK, for example -3.
        /// </summary>
        private Brush calcBrush(int check)
        {
            if (check == 0)
            {
                return EMCONSTS.PROXY_DOT_BRUSH_OK;
            }
            else if (Math.Abs(check) == 1)
            {
                return EMCONSTS.PROXY_DOT_BRUSH_ACCEPTABLE;
            }
            else
            {
                return EMCONSTS.PROXY_DOT_BRUSH_NOTOK;
            }
        }

        /// <summary>
        /// Uses the same thresholds as calcBrush, but returns text colours for the DirectX path.
        /// </summary>
        private Color calcColor(int check)
        {
            if (check == 0)
            {
                return EMCONSTS.PROXY_TEXT_COLOR_OK;
            }
            else if(Math.Abs(check)==1)
            {
                return EMCONSTS.PROXY_TEXT_COLOR_ACCEPTABLE;
            }
            else
            { 
                return EMCONSTS.PROXY_TEXT_COLOR_ERROR;
            }
        }

        /// <summary>
        /// ±1 counts as OK here even though calcBrush and calcColor colour it as acceptable, so the
        /// hint text appears only at a magnitude of 2 or more.
        /// </summary>
        private string calcString(int check, string lower, string upper)
        {
            if(check < -1)
            {
                return lower;
            }
            else if (check > 1)
            {
                return upper;
            }
            else //-1,0,1
            {
                return Resources.str_OK;
            }
        }

        /// <summary>
        /// Ignores which property changed and recomputes on every event; the brush is OK only if
        /// orientation is OK and the compass is calibrated.
        /// </summary>
        private void OnOrientationWrapperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SensorStatusWrapper wrapper = sender as SensorStatusWrapper;
            if (wrapper == null) return;

            Brush brush = (wrapper.isOrientationOK() && wrapper.IsCompassCalibrated) ? EMCONSTS.PROXY_DOT_BRUSH_OK : EMCONSTS.PROXY_DOT_BRUSH_NOTOK;
            // Compares brush instances, so an unchanged result does not mark the marker dirty and
            // no DirectX refresh is triggered.
            if (brush == Dot.Brush) return;

            Dot.Brush = brush;
            isDirty = true;
        }
    }
}
