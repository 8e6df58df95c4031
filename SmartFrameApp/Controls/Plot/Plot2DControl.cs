/*
 * Wraps a ZedGraph control whose curves are reached by index: SetPoint appends single points,
 * SetData replaces whole curves, and both create missing curves first. Every point given also
 * widens the global bounds, while the current bounds are recomputed from the curves on each read.
 * BeginUpdatePlot and EndUpdatePlot bracket a batch of SetPoint calls so the plot is redrawn once
 * at the end. The context menu gets a Default Scale item that toggles the settings' UserScale and
 * reports it through OverwriteDefaultScaleClicked.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SmartFrame.App.Settings.Module.View;
using ZedGraph;

namespace SmartFrame.App.Controls.Plot
{
    /// <summary>
    /// A ZedGraph plot whose curves are addressed by number. It keeps the bounds of the data it
    /// holds now (Current...) and of all data it was given (Global...).
    /// </summary>
    public class Plot2DControl : UserControl
    {
        public ZedGraphControl zedGraphControl1;
        private Plot2DSettings settings;
        private bool updating;
        /// <summary>
        /// These start at the opposite extremes so the first point sets each bound. Nothing in this
        /// class resets them, so they cover every point ever given, even after ClearCurveList or
        /// SetData, and read as MaxValue and MinValue before any point.
        /// </summary>
        private double globalXMin = double.MaxValue;
        private double globalXMax = double.MinValue;
        private double globalYMin = double.MaxValue;
        private double globalYMax = double.MinValue;

        /// <summary>
        /// Handlers are attached straight to the inner ZedGraph control's ZoomEvent.
        /// </summary>
        public event ZedGraphControl.ZoomEventHandler ZoomingHandler
        {
            add { zedGraphControl1.ZoomEvent += value; }
            remove { zedGraphControl1.ZoomEvent -= value; }
        }

        public event ZedGraphControl.ContextMenuBuilderEventHandler ContextMenuBuilder
        {
            add { zedGraphControl1.ContextMenuBuilder += value; }
            remove { zedGraphControl1.ContextMenuBuilder -= value; }
        }

        /// <summary>
        /// Raised when the user switches between the default scale of the settings and auto scaling.
        /// </summary>
        public event EventHandler OverwriteDefaultScaleClicked;

        public Plot2DControl()
        {
            zedGraphControl1 = new ZedGraphControl();
            zedGraphControl1.Dock = DockStyle.Fill;
            // Runs each time ZedGraph builds its context menu, so the item is created fresh on
            // each right click.
            zedGraphControl1.ContextMenuBuilder += AddDefaultScaleItem;
            Controls.Add(zedGraphControl1);
        }

        public GraphPane Pane
        {
            get { return zedGraphControl1.GraphPane; }
        }

        /// <summary>
        /// Applies the grids of the settings when set.
        /// </summary>
        public Plot2DSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                // A null value leaves the grid visibility as it is.
                if (settings != null)
                {
                    ShowMajorGrid = settings.ShowMajorGrid;
                    ShowMinorGrid = settings.ShowMinorGrid;
                }
            }
        }

        public bool LegendIsVisible
        {
            get { return Pane.Legend.IsVisible; }
            set { Pane.Legend.IsVisible = value; }
        }

        public SizeF MaxYValue { get; set; }

        public SizeF MinYValue { get; set; }

        public string Title
        {
            get { return Pane.Title.Text; }
            set { Pane.Title.Text = value; }
        }

        public string TitleXAxis1
        {
            get { return Pane.XAxis.Title.Text; }
            set { Pane.XAxis.Title.Text = value; }
        }

        public string TitleYAxis1
        {
            get { return Pane.YAxis.Title.Text; }
            set { Pane.YAxis.Title.Text = value; }
        }

        public bool ShowMajorGrid
        {
            // Reads the X axis only; the setter keeps both axes in step.
            get { return Pane.XAxis.MajorGrid.IsVisible; }
            set
            {
                Pane.XAxis.MajorGrid.IsVisible = value;
                Pane.YAxis.MajorGrid.IsVisible = value;
            }
        }

        public bool ShowMinorGrid
        {
            get { return Pane.XAxis.MinorGrid.IsVisible; }
            set
            {
                Pane.XAxis.MinorGrid.IsVisible = value;
                Pane.YAxis.MinorGrid.IsVisible = value;
            }
        }

        public double GlobalXMin { get { return globalXMin; } }
        public double GlobalXMax { get { return globalXMax; } }
        public double GlobalYMin { get { return globalYMin; } }
        public double GlobalYMax { get { return globalYMax; } }

        public double CurrentXMin { get { return CurrentBound(true, true); } }
        public double CurrentXMax { get { return CurrentBound(true, false); } }
        public double CurrentYMin { get { return CurrentBound(false, true); } }
        public double CurrentYMax { get { return CurrentBound(false, false); } }

        /// <summary>
        /// Smallest or largest x or y of the points of all curves; 0 without points.
        /// </summary>
        private double CurrentBound(bool x, bool min)
        {
            // Example: curves holding (1, 5) and (3, 2) give CurrentXMin 1 and CurrentYMax 5. With
            // no points the start value survives and 0 is returned; a real bound of exactly
            // MaxValue or MinValue also reads as 0.
            double bound = min ? double.MaxValue : double.MinValue;
            foreach (CurveItem curve in Pane.CurveList)
            {
                for (int i = 0; i < curve.Points.Count; i++)
                {
                    double v = x ? curve.Points[i].X : curve.Points[i].Y;
                    bound = min ? Math.Min(bound, v) : Math.Max(bound, v);
                }
            }
            return bound == double.MaxValue || bound == double.MinValue ? 0 : bound;
        }

        /// <summary>
        /// The curve of the number, with empty curves added before it as needed.
        /// </summary>
        private LineItem Curve(int graphNr)
        {
            // Example: with no curves, number 2 adds three black curves without symbol or label,
            // at indexes 0 to 2. A negative number adds none, and the indexer below then throws.
            while (Pane.CurveList.Count <= graphNr)
            {
                Pane.CurveList.Add(new LineItem(string.Empty, new PointPairList(), Color.Black, SymbolType.None));
            }
            // A curve added to Pane directly that is not a LineItem makes this cast throw.
            return (LineItem)Pane.CurveList[graphNr];
        }

        private void SetLook(LineItem curve, string name, Color color, SymbolType symbol, bool asLine)
        {
            // Called on every SetPoint and SetData, so the latest look given wins for the whole
            // curve.
            curve.Label.Text = name;
            curve.Color = color;
            curve.Symbol.Type = symbol;
            curve.Line.IsVisible = asLine;
        }

        private void AddToGlobalBounds(double x, double y)
        {
            globalXMin = Math.Min(globalXMin, x);
            globalXMax = Math.Max(globalXMax, x);
            globalYMin = Math.Min(globalYMin, y);
            globalYMax = Math.Max(globalYMax, y);
        }

        /// <summary>
        /// Adds a point to the curve; redraws unless an update is running.
        /// </summary>
        public void SetPoint(int graphNr, double x, double y, string name, Color color, SymbolType symbol, bool asLine, bool redraw)
        {
            LineItem curve = Curve(graphNr);
            SetLook(curve, name, color, symbol, asLine);
            // Appends at the end, so points keep call order, which is also the order the line is
            // drawn in.
            curve.AddPoint(x, y);
            AddToGlobalBounds(x, y);
            // Inside BeginUpdatePlot and EndUpdatePlot the redraw is left to EndUpdatePlot.
            if (redraw && !updating)
            {
                zedGraphControl1.Invalidate();
            }
        }

        /// <summary>
        /// Replaces the points of the curve by (xValues[i], yValues[i]); surplus values of the
        /// longer array are left out.
        /// </summary>
        public void SetData(int graphNr, double[] yValues, double[] xValues, string name, Color color, SymbolType symbol, bool asLine)
        {
            LineItem curve = Curve(graphNr);
            SetLook(curve, name, color, symbol, asLine);
            PointPairList points = new PointPairList();
            // Pairs by index up to the shorter array, so 3 y values and 5 x values give 3 points.
            // No redraw is started here.
            for (int i = 0; i < yValues.Length && i < xValues.Length; i++)
            {
                points.Add(xValues[i], yValues[i]);
                AddToGlobalBounds(xValues[i], yValues[i]);
            }
            curve.Points = points;
        }

        public void ChangeCurveSettings(int graphNr, string name, Color color, SymbolType symbol, bool lineVisible, DashStyle dashStyle)
        {
            // Unlike SetPoint, an unknown number is ignored rather than creating curves.
            if (graphNr < 0 || graphNr >= Pane.CurveList.Count)
            {
                return;
            }
            LineItem curve = (LineItem)Pane.CurveList[graphNr];
            SetLook(curve, name, color, symbol, lineVisible);
            curve.Line.Style = dashStyle;
        }

        public void ChangeCurveSettings(int graphNr, string name, Color color, SymbolType symbol, bool lineVisible, DashStyle dashStyle, float symbolSize, Fill symbolFill, bool symbolBorderVisible)
        {
            if (graphNr < 0 || graphNr >= Pane.CurveList.Count)
            {
                return;
            }
            // The first overload sets the shared look and dash style; the symbol details follow.
            ChangeCurveSettings(graphNr, name, color, symbol, lineVisible, dashStyle);
            LineItem curve = (LineItem)Pane.CurveList[graphNr];
            curve.Symbol.Size = symbolSize;
            curve.Symbol.Fill = symbolFill;
            curve.Symbol.Border.IsVisible = symbolBorderVisible;
        }

        public void ClearCurveList()
        {
            Pane.CurveList.Clear();
        }

        /// <summary>
        /// Undoes all zooming and fits the axes again.
        /// </summary>
        public void RestoreScale()
        {
            // ZoomOutAll drops the whole zoom history; AxisChange then recomputes the axis ranges
            // from the data.
            zedGraphControl1.ZoomOutAll(Pane);
            Pane.AxisChange();
        }

        public void BeginUpdatePlot()
        {
            // A plain flag, not a counter: one EndUpdatePlot ends any number of BeginUpdatePlot
            // calls.
            updating = true;
        }

        public void EndUpdatePlot(bool doRedraw)
        {
            updating = false;
            if (doRedraw)
            {
                zedGraphControl1.Invalidate();
            }
        }

        private void AddDefaultScaleItem(ZedGraphControl sender, ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
            if (settings == null)
            {
                return;
            }
            // The check mark mirrors UserScale. The click only flips the setting and raises the
            // event; the plot is not rescaled here.
            ToolStripMenuItem item = new ToolStripMenuItem("Default Scale") { Checked = settings.UserScale };
            item.Click += (s, e) =>
            {
                settings.UserScale = !settings.UserScale;
                OverwriteDefaultScaleClicked?.Invoke(this, EventArgs.Empty);
            };
            menuStrip.Items.Add(item);
        }
    }
}
