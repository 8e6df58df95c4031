/*
 * Holds drawing data for line segments and text labels. Line2D keeps its color in a ColorWrapper:
 * constructors taking a Color create a new wrapper, while the ColorWrapper constructor, the copy
 * constructor and the second AddLine2D share the given one. Recoloring one line therefore recolors
 * every line sharing that wrapper. AddLine2D splits a polyline into consecutive segments with
 * arrow markers only at the ends, and String2D holds a positioned text.
 */
using SmartFrame.Generic;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Point = System.Windows.Point;
using FontStyle = System.Drawing.FontStyle;

namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
    public class Line2D
    {
        public Line2D(LineTypes lineType) : this(lineType, ArrowLineTypes.NoArrows)
        {
        }

        public Line2D(LineTypes lineType, ArrowLineTypes arrowLineType) : this(lineType, arrowLineType, new PointF(0f, 0f), new PointF(0f, 0f))
        {
        }

        public Line2D(LineTypes lineType, PointF startPoint, PointF endPoint) : this(lineType, ArrowLineTypes.NoArrows, Color.White, 1f, startPoint, endPoint)
        {
        }

        public Line2D(LineTypes lineType, PointF startPoint, PointF endPoint, Color color) : this(lineType, ArrowLineTypes.NoArrows, color, 1f, startPoint, endPoint)
        {
        }

        /// <summary>
        /// Starts at -1 and is carried over by the copy constructor.
        /// </summary>
        private int sensorID = -1;
        /// <summary>
        /// Keeps the passed wrapper itself, with width 1 and no arrows.
        /// </summary>
        public Line2D(LineTypes lineType, PointF startPoint, PointF endPoint, ColorWrapper cWrapper)
        {
            LineType = lineType;
            ArrowLineType = ArrowLineTypes.NoArrows;
            StartPoint = startPoint;
            EndPoint = endPoint;
            Width = 1f;
            StartAngleOfArc = 0f;
            colorWrapper = cWrapper;
        }

        public Line2D(LineTypes lineType, ArrowLineTypes arrowLineType, PointF startPoint, PointF endPoint) : this(lineType, arrowLineType, Color.White, 1f, startPoint, endPoint)
        {
        }

        /// <summary>
        /// Every Color-taking overload ends here and gets its own new wrapper.
        /// </summary>
        public Line2D(LineTypes lineType, ArrowLineTypes helpLineType, Color color, float width, PointF startPoint, PointF endPoint)
        {
            LineType = lineType;
            ArrowLineType = helpLineType;
            StartPoint = startPoint;
            EndPoint = endPoint;
            Width = width;
            StartAngleOfArc = 0f;
            colorWrapper = new ColorWrapper(color);
        }

        /// <summary>
        /// The chained call builds a fresh wrapper from the source color, which is then replaced by
        /// the source's wrapper, so the copy shares later color changes; arc fields and sensor ID
        /// are copied too.
        /// </summary>
        public Line2D(Line2D source) : this(source.LineType, source.ArrowLineType, source.Color, source.Width, source.StartPoint, source.EndPoint)
        {
            colorWrapper = source.colorWrapper;
            ArcAngle = source.ArcAngle;
            Radius = source.Radius;
            StartAngleOfArc = source.StartAngleOfArc;
            sensorID = source.sensorID;
        }

        public LineTypes LineType { get; set; }

        public ArrowLineTypes ArrowLineType { get; set; }

        public PointF StartPoint { get; set; }

        public PointF EndPoint { get; set; }

        private ColorWrapper colorWrapper;
        public ColorWrapper ColorWrapper
        {
            get
            {
                return colorWrapper;
            }

            set
            {
                colorWrapper = value;
            }
        }

        /// <summary>
        /// Reads and writes through the wrapper, so setting it affects all lines sharing that
        /// wrapper.
        /// </summary>
        public Color Color {
            get { return colorWrapper.Color; }
            set { colorWrapper.Color = value; }
        }

        public float Width { get; set; }

        public float ArcAngle { get; set; }

        public float Radius { get; set; }

        public float StartAngleOfArc { get; set; }

        public int SensorID
        {
            get { return sensorID; }
            set { sensorID = value; }
        }

        /// <summary>
        /// A null array adds nothing, and fewer than two points add no lines. Each consecutive pair
        /// becomes one line; only the first may get a start arrow and only the last an end arrow.
        /// </summary>
        public static void AddLine2D(Point[] seg, LineTypes lineType, ArrowLineTypes arrowType, Color color, float width, List<Line2D> list)
        {
            if(seg == null)
            {
                return;
            }
            // With one segment the end-arrow check would overwrite the start arrow, so a midpoint
            // is inserted: (0,0),(4,2) becomes (0,0),(2,1),(4,2), giving a start-arrow line and an
            // end-arrow line.
            if(arrowType == ArrowLineTypes.BothEndArrows && seg.Length == 2)
            {
                seg = new Point[] { seg[0], new Point((seg[0].X + seg[1].X) / 2, (seg[0].Y + seg[1].Y) / 2), seg[1] };
            }
            for (int i = 1; i < seg.Length; i++)
            {
                ArrowLineTypes arrowHelpType = ArrowLineTypes.NoArrows;
                if (i == 1)
                {
                    if (arrowType == ArrowLineTypes.StartOnlyArrow || arrowType == ArrowLineTypes.BothEndArrows)
                    {
                        arrowHelpType = ArrowLineTypes.StartOnlyArrow;
                    }
                }
                if (i == seg.Length - 1)
                {
                    if (arrowType == ArrowLineTypes.EndOnlyArrow || arrowType == ArrowLineTypes.BothEndArrows)
                    {
                        arrowHelpType = ArrowLineTypes.EndOnlyArrow;
                    }
                }

                // Each line gets its own wrapper built from color.
                list.Add(new Line2D(lineType, arrowHelpType, color, width, PointCalc.getPointF(seg[i - 1]), PointCalc.getPointF(seg[i])));
            }
        }

        /// <summary>
        /// Same splitting, but every produced line shares colorW; arrow type and width are set
        /// after construction.
        /// </summary>
        public static void AddLine2D(Point[] seg, LineTypes lineType, ArrowLineTypes arrowType, ColorWrapper colorW, float width, List<Line2D> list)
        {
            if (seg == null)
            {
                return;
            }
            if (arrowType == ArrowLineTypes.BothEndArrows && seg.Length == 2)
            {
                seg = new Point[] { seg[0], new Point((seg[0].X + seg[1].X) / 2, (seg[0].Y + seg[1].Y) / 2), seg[1] };
            }
            for (int i = 1; i < seg.Length; i++)
            {
                ArrowLineTypes arrowHelpType = ArrowLineTypes.NoArrows;
                if (i == 1)
                {
                    if (arrowType == ArrowLineTypes.StartOnlyArrow || arrowType == ArrowLineTypes.BothEndArrows)
                    {
                        arrowHelpType = ArrowLineTypes.StartOnlyArrow;
                    }
                }
                if (i == seg.Length - 1)
                {
                    if (arrowType == ArrowLineTypes.EndOnlyArrow || arrowType == ArrowLineTypes.BothEndArrows)
                    {
                        arrowHelpType = ArrowLineTypes.EndOnlyArrow;
                    }
                }

                list.Add(new Line2D(lineType, PointCalc.getPointF(seg[i - 1]), PointCalc.getPointF(seg[i]), colorW) { ArrowLineType = arrowHelpType, Width = width });
            }
        }
    }

    /// <summary>
    /// Text with position, color, font and angle; the shorter constructors default to white and
    /// bold Tahoma at 8 points.
    /// </summary>
    public class String2D
    {
        public String2D(LineTypes lineType, PointF startPoint, string text) : this(lineType, startPoint, text, Color.White)
        {
        }

        public String2D(LineTypes lineType, PointF startPoint, string text, Color color) : this(lineType, startPoint, text, color, new Font("Tahoma", 8f, FontStyle.Bold))
        {
        }

        public String2D(LineTypes lineType, PointF startPoint, string text, Color color, float size) : this(lineType, startPoint, text, color, new Font("Tahoma", size, FontStyle.Bold))
        {
        }

        public String2D(LineTypes lineType, PointF startPoint, string text, Color color, Font font)
        {
            LineType = lineType;
            Text = text;
            StartPoint = startPoint;
            Color = color;
            Font = font;
        }

        /// <summary>
        /// The copy refers to the same Font object as its source and keeps the angle.
        /// </summary>
        public String2D(String2D source) : this(source.LineType, source.StartPoint, source.Text, source.Color, source.Font)
        {
            Angle = source.Angle;
        }

        public LineTypes LineType { get; set; }

        public string Text { get; set; }

        public PointF StartPoint { get; set; }

        public Color Color { get; set; }

        public Font Font { get; set; }

        public float Angle { get; set; }
    }
}
