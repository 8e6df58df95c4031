/*
 * Wraps a Plot2DControl with an auto/manual toggle and zoom-in and zoom-out buttons, and keeps the
 * pane's axis ranges inside adjustable absolute limits. The YMin, YMax, XMin and XMax setters
 * clamp a requested bound into its absolute limits and push the opposite bound 10 units away when
 * the two would cross. They also switch off ZedGraph's automatic scaling for that bound. The zoom
 * buttons widen or narrow the range through those setters. AutoScaleOn and the checkbox feed each
 * other through ApplyAutoScale, which sets the ZedGraph auto flags. Callers bracket data updates
 * with BeginUpdate and EndUpdate; EndUpdate refits the x range to the plot's global or current
 * data limits.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using ZedGraph;

using System.Linq;
using System.Drawing.Imaging;


namespace SmartFrame.App.Controls.Plot
{
    public class Plot2DControlScale : UserControl
    {

        #region Variablen
        /// <summary>
        /// Static, so every instance shares one pair of images; they are loaded in the constructor
        /// before InitializeComponent assigns them to the zoom buttons.
        /// </summary>
        static Bitmap Zoom_Out_16x16_Bitmap;
        static Bitmap Zoom_In_16x16_Bitmap;
        /// <summary>
        /// When true, this control sets the x range itself in EndUpdate and the zoom buttons leave
        /// x alone; SetAutoScale then turns ZedGraph's own x auto flags off.
        /// </summary>
        private bool xAutoScale = true;
        /// <summary>
        /// Chooses the plot's Global* limits over its Current* limits in EndUpdate and in the
        /// default-scale handler.
        /// </summary>
        bool useGlobalBorders = false;

        // Fixieren des minimalen und/oder maximalen y-Wertes
        bool yMinLock = false;
        /// <summary>
        /// A locked y bound makes its setter return without change, and either lock switches the
        /// zoom factors from 0.5 and 2 to 0.25 and 4.
        /// </summary>
        bool yMaxLock = false;

        /// <summary>
        /// The YAbsolut setters keep the minimum limit below the maximum limit by moving the other
        /// limit 10 units away.
        /// </summary>
        double yAbsolutMax = 512;		// absoluter Maximalwert, der auf der y-Achse angezeigt wird, falls erreicht wird er festgehalten
        double yAbsolutMin = 0;			// absoluter Minimalwert, der auf der y-Achse angezeigt wird, falls erreicht wird er festgehalten

        double xAbsolutMax = 512;		// absoluter Maximalwert, der auf der x-Achse angezeigt wird, falls erreicht wird er festgehalten
        double xAbsolutMin = 0;			// absoluter Minimalwert, der auf der x-Achse angezeigt wird, falls erreicht wird er festgehalten

        /// <summary>
        /// Change this through AutoScaleOn so the auto flags and the checkbox follow.
        /// </summary>
        private bool autoScaleOn = true;

        private bool hideScalingButtons = false; //hide the scale buttons (+ - auto)
        #endregion
        #region Standard stuff
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public System.Windows.Forms.Button btnZoomOut;
        public System.Windows.Forms.Button btnZoomIn;
        private System.Windows.Forms.CheckBox chkAutoScale;
        /// <summary>
        /// Every axis property here reads or writes this plot's Pane scales directly, with no
        /// cached copy.
        /// </summary>
        public Plot2DControl plot2DControl1;
        #endregion
        #region Properties

        public Plot2DControlScale()
        {

            //Bild für Zoomen
            if (Zoom_Out_16x16_Bitmap == null)
                Zoom_Out_16x16_Bitmap = SmartFrame.App.Properties.Resources.Zoom_Out_16x16;
            // The images must exist before InitializeComponent, which assigns them to the zoom
            // buttons.
            if (Zoom_In_16x16_Bitmap == null)
                Zoom_In_16x16_Bitmap = SmartFrame.App.Properties.Resources.Zoom_In_16x16;
      // Erforderlich für die Unterstützung des Windows Form-Designers
      //
      InitializeComponent();
        // Subscribed after InitializeComponent has created plot2DControl1; Dispose removes both
        // handlers again.
        plot2DControl1.ZoomingHandler +=new ZedGraphControl.ZoomEventHandler(plot2DControl1_ZoomingHandler);
            plot2DControl1.OverwriteDefaultScaleClicked += new EventHandler(plot2DControl1_OverwriteDefaultScaleClicked);

    }
    /// <summary>
    /// Gibt an, ob die globalen Wertegrenzen benutzt werden sollen
    /// </summary>
        public bool UseGlobalBorders
        {
            get
            {
                return useGlobalBorders;
            }
            set
            {
                useGlobalBorders = value;
            }
        }        /// <summary>
                 /// Gibt an, ob der minimalen y-Wert fixiert ist
                 /// </summary>
        public bool YMinLock
        {
            get
            {
                return yMinLock;
            }
            set
            {
                yMinLock = value;
            }
        }        /// <summary>
                 /// Gibt an, ob der maximalen y-Wert fixiert ist
                 /// </summary>
        public bool YMaxLock
        {
            get
            {
                return yMaxLock;
            }
            set
            {
                yMaxLock = value;
            }
        }        /// <summary>
                 /// Kontrolliert und setzt den minimalen y-Wert.
                 /// </summary>
        public double YMin
        {
            get
            {
                // Reads the live pane value, so it reflects the last AxisChange when autoscaling
                // is on.
                return plot2DControl1.Pane.YAxis.Scale.Min;
            }
            set
            {
                // Example with limits 0..512 and current Max 100: setting 150 keeps 150, pushes
                // Max to 160, turns MinAuto off and sets Min to 150; setting -20 gives Min 0.
                double y = value;

                if (yMinLock)
                    return;
                if (y < yAbsolutMin)
                    y = yAbsolutMin;
                if (y > yAbsolutMax)
                    y = yAbsolutMax;



                if (y >= plot2DControl1.Pane.YAxis.Scale.Max)
                    plot2DControl1.Pane.YAxis.Scale.Max = y + 10;

                plot2DControl1.Pane.YAxis.Scale.MinAuto = false;
                // If the box was checked, this fires chkAutoScale_CheckedChanged, which turns
                // AutoScaleOn off and reapplies all auto flags before Min is written below.
                chkAutoScale.Checked = false;
                plot2DControl1.Pane.YAxis.Scale.Min = y;

            }
        }        /// <summary>
                 /// Die Grenze des minimalen yWertes
                 /// </summary>
        public double YAbsolutMin
        {
            get
            {
                return yAbsolutMin;
            }
            set
            {
                // Raises the current pane Min up to the new limit; a new limit above yAbsolutMax
                // moves the maximum limit to limit + 10, so 600 against 512 gives 610.
                yAbsolutMin = value;
                if (yAbsolutMin > (plot2DControl1.Pane.YAxis.Scale.Min))
                    plot2DControl1.Pane.YAxis.Scale.Min = yAbsolutMin;
                if (yAbsolutMin > yAbsolutMax)
                    yAbsolutMax = yAbsolutMin + 10;
            }
        }        /// <summary>
                 /// Kontrolliert und setzt den maximalen y-Wert.
                 /// </summary>
        public double YMax
        {
            get
            {
                return plot2DControl1.Pane.YAxis.Scale.Max;
            }
            set
            {
                // Mirror of YMin: locked means ignored, the value is clamped into the limits, and
                // a value at or below the current Min pushes Min to value - 10.
                double y = value;

                if (yMaxLock)
                    return;
                if (y > yAbsolutMax)
                    y = yAbsolutMax;
                if (y < yAbsolutMin)
                    y = yAbsolutMin;


                if (y <= plot2DControl1.Pane.YAxis.Scale.Min)
                    plot2DControl1.Pane.YAxis.Scale.Min = y - 10;

                plot2DControl1.Pane.YAxis.Scale.MaxAuto = false;
                // Unchecking the toggle here has the same side effects as in the YMin setter.
                chkAutoScale.Checked = false;
                plot2DControl1.Pane.YAxis.Scale.Max = y;
            }
        }        /// <summary>
                 /// Die Grenze des maximalen yWertes
                 /// </summary>
        public double YAbsolutMax
        {
            get
            {
                return yAbsolutMax;
            }
            set
            {
                // Lowers the current pane Max to the new limit; a limit below yAbsolutMin moves
                // the minimum limit to limit - 10.
                yAbsolutMax = value;
                if (yAbsolutMax < plot2DControl1.Pane.YAxis.Scale.Max)
                    plot2DControl1.Pane.YAxis.Scale.Max = yAbsolutMax;
                if (yAbsolutMin > yAbsolutMax)
                    yAbsolutMin = yAbsolutMax - 10;
            }
        }        /// <summary>
                 /// Kontrolliert und setzt den minimalen x-Wert.
                 /// </summary>
        public double XMin
        {
            get
            {
                return plot2DControl1.Pane.XAxis.Scale.Min;
            }
            set
            {
                // Unlike YMin there is no lock check here, and the autoscale checkbox is left as
                // it is.
                double tmp = 0;

                if (plot2DControl1.Pane.XAxis.Scale.Min != value)
                    tmp = value;

                double x = value;
                // Clamped into xAbsolutMin..xAbsolutMax; reaching or passing the current Max
                // pushes Max to x + 10.
                if (x < xAbsolutMin)
                    x = xAbsolutMin;
                if (x > xAbsolutMax)
                    x = xAbsolutMax;



                if (x >= plot2DControl1.Pane.XAxis.Scale.Max)
                    plot2DControl1.Pane.XAxis.Scale.Max = x + 10;

                plot2DControl1.Pane.XAxis.Scale.MinAuto = false;
                plot2DControl1.Pane.XAxis.Scale.Min = x;
            }
        }        /// <summary>
                 /// Die Grenze des minimalen xWertes
                 /// </summary>
        public double XAbsolutMin
        {
            get
            {
                return xAbsolutMin;
            }
            set
            {
                // Raises the current x Min up to the new limit and keeps xAbsolutMax at least 10
                // above a higher minimum limit.
                xAbsolutMin = value;
                if (xAbsolutMin > (plot2DControl1.Pane.XAxis.Scale.Min))
                    plot2DControl1.Pane.XAxis.Scale.Min = xAbsolutMin;
                if (xAbsolutMin > xAbsolutMax)
                    xAbsolutMax = xAbsolutMin + 10;
            }
        }        /// <summary>
                 /// Kontrolliert und setzt den maximalen x-Wert.
                 /// </summary>
        public double XMax
        {
            get
            {
                return plot2DControl1.Pane.XAxis.Scale.Max;
            }
            set
            {
                double tmp = 0;

                if (plot2DControl1.Pane.XAxis.Scale.Max != value)
                    tmp = value;

                // Clamped like XMin; reaching or falling below the current Min pushes Min to x -
                // 10, and only MaxAuto is turned off.
                double x = value;
                if (x < xAbsolutMin)
                    x = xAbsolutMin;
                if (x > xAbsolutMax)
                    x = xAbsolutMax;
                if (x <= plot2DControl1.Pane.XAxis.Scale.Min)
                    plot2DControl1.Pane.XAxis.Scale.Min = x - 10;

                plot2DControl1.Pane.XAxis.Scale.MaxAuto = false;
                plot2DControl1.Pane.XAxis.Scale.Max = x;
            }
        }        /// <summary>
                 /// Die Grenze des maximalen xWertes
                 /// </summary>
        public double XAbsolutMax
        {
            get
            {
                return xAbsolutMax;
            }
            set
            {
                // Lowers the current x Max to the new limit and keeps xAbsolutMin 10 below a lower
                // maximum limit.
                xAbsolutMax = value;
                if (xAbsolutMax < plot2DControl1.Pane.XAxis.Scale.Max)
                    plot2DControl1.Pane.XAxis.Scale.Max = xAbsolutMax;
                if (xAbsolutMin > xAbsolutMax)
                    xAbsolutMin = xAbsolutMax - 10;
            }
        }
        #endregion
        #region Event stuff
        private void plot2DControl1_OverwriteDefaultScaleClicked(object sender, System.EventArgs e)
        {
            // With a user scale all four bounds are fixed to the defaults from Settings; otherwise
            // autoscaling is restored and the bounds start from the global or current data limits.
            if (plot2DControl1.Settings.UserScale)
            {
                // The setter runs ApplyAutoScale first; the flag assignments after it then
                // override whatever that call set.
                AutoScaleOn = false;
                plot2DControl1.Pane.XAxis.Scale.MaxAuto = false;
                plot2DControl1.Pane.XAxis.Scale.MinAuto = false;
                plot2DControl1.Pane.YAxis.Scale.MaxAuto = false;
                plot2DControl1.Pane.YAxis.Scale.MinAuto = false;

                plot2DControl1.Pane.YAxis.Scale.Min = plot2DControl1.Settings.YMinDefaultScale;
                plot2DControl1.Pane.YAxis.Scale.Max = plot2DControl1.Settings.YMaxDefaultScale;
                plot2DControl1.Pane.XAxis.Scale.Min = plot2DControl1.Settings.XMinDefaultScale;
                plot2DControl1.Pane.XAxis.Scale.Max = plot2DControl1.Settings.XMaxDefaultScale;
            }
            else
            {
                // ApplyAutoScale(true) turns ZedGraph's x auto flags off, so they are switched
                // back on in the next lines.
                AutoScaleOn = true;
                plot2DControl1.Pane.XAxis.Scale.MaxAuto = true;
                plot2DControl1.Pane.XAxis.Scale.MinAuto = true;
                plot2DControl1.Pane.YAxis.Scale.MaxAuto = true;
                plot2DControl1.Pane.YAxis.Scale.MinAuto = true;
                if (useGlobalBorders)
                {
                    plot2DControl1.Pane.YAxis.Scale.Min = plot2DControl1.GlobalYMin;
                    plot2DControl1.Pane.YAxis.Scale.Max = plot2DControl1.GlobalYMax;
                    plot2DControl1.Pane.XAxis.Scale.Min = plot2DControl1.GlobalXMin;
                    plot2DControl1.Pane.XAxis.Scale.Max = plot2DControl1.GlobalXMax;
                }
                else
                {
                    plot2DControl1.Pane.YAxis.Scale.Min = plot2DControl1.CurrentYMin;
                    plot2DControl1.Pane.YAxis.Scale.Max = plot2DControl1.CurrentYMax;
                    plot2DControl1.Pane.XAxis.Scale.Min = plot2DControl1.CurrentXMin;
                    plot2DControl1.Pane.XAxis.Scale.Max = plot2DControl1.CurrentXMax;
                }
                // The y auto flags are set again after the explicit Min and Max assignments; the x
                // flags get no second pass.
                plot2DControl1.Pane.YAxis.Scale.MaxAuto = true;
                plot2DControl1.Pane.YAxis.Scale.MinAuto = true;
            }
            // Recomputes the axes, repaints the graph control and closes the update with a redraw.
            plot2DControl1.Pane.AxisChange();
            plot2DControl1.zedGraphControl1.Invalidate();
            plot2DControl1.EndUpdatePlot(true);
        }
        public bool AutoScaleOn
        {
            get { return autoScaleOn; }
            // Applies the value even when it is unchanged, so setting it also reapplies the flags
            // and resynchronises the checkbox.
            set
            {
                autoScaleOn = value;
                ApplyAutoScale(autoScaleOn);
            }
        }
        /// <summary>
        /// Returns the embedded Plot2DControl
        /// </summary>
        public Plot2DControl PlotControl
        {
            get
            {
                return plot2DControl1;
            }
        }
        /// <summary>
        /// hide the scaling button (autoscale and zooming buttons)
        /// </summary>
        public bool HideScalingButtons
        {
            get
            {
                return hideScalingButtons;
            }
            set
            {
                // The three scaling controls are hidden or shown together.
                hideScalingButtons = value;
                this.chkAutoScale.Visible = !hideScalingButtons;
                this.btnZoomIn.Visible = !hideScalingButtons;
                this.btnZoomOut.Visible = !hideScalingButtons;
            }
        }

        /// <summary>
        /// On every ZedGraph zoom the pane's axes are recomputed; the zoom states are not used.
        /// </summary>
        private void plot2DControl1_ZoomingHandler(ZedGraphControl sender, ZoomState oldState, ZoomState newState)
        {
            plot2DControl1.Pane.AxisChange();

        }
        #endregion



        #region Methods

        /// <summary>
        /// With xAuto true the ZedGraph x flags are forced off, because EndUpdate sets the x range;
        /// xMinAuto and xMaxAuto apply only when xAuto is false. Y2 gets its own flags, and the
        /// plot is refreshed at the end.
        /// </summary>
        private void SetAutoScale(bool xAuto, bool xMinAuto, bool xMaxAuto, bool yMinAuto, bool yMaxAuto, bool y2MinAuto, bool y2MaxAuto)
        {
            xAutoScale = xAuto;
            if (xAutoScale)
            {
                plot2DControl1.Pane.XAxis.Scale.MinAuto = false;
                plot2DControl1.Pane.XAxis.Scale.MaxAuto = false;
            }
            else
            {
                plot2DControl1.Pane.XAxis.Scale.MinAuto = xMinAuto;
                plot2DControl1.Pane.XAxis.Scale.MaxAuto = xMaxAuto;
            }
            plot2DControl1.Pane.YAxis.Scale.MinAuto = yMinAuto;
            plot2DControl1.Pane.YAxis.Scale.MaxAuto = yMaxAuto;
            plot2DControl1.Pane.Y2Axis.Scale.MinAuto = y2MinAuto;
            plot2DControl1.Pane.Y2Axis.Scale.MaxAuto = y2MaxAuto;

            plot2DControl1.Refresh();
        }
        public bool XAxisAutoScale
        {
            get
            {
                return xAutoScale;
            }
            // Stores the flag only; ZedGraph's x auto flags stay as they are until SetAutoScale
            // runs again.
            set
            {
                xAutoScale = value;
            }
        }
        /// <summary>
        /// On: the y axis autoscales, x is left to EndUpdate, Y2 is manual and UserScale is
        /// cleared. Off: every ZedGraph auto flag goes off, and this control still manages x unless
        /// Settings.OverwriteDefaultScale is set.
        /// </summary>
        private void ApplyAutoScale(bool autoScaleOn)
        {
            if (autoScaleOn)
            {
                SetAutoScale(true, false, false, true, true, false, false);
                if (plot2DControl1.Settings != null)
                    plot2DControl1.Settings.UserScale = false;
            }
            else
            {
                //teile mit ob x-Achse "manuell" oder automatisch skaliert wird
                if (plot2DControl1.Settings != null)
                    SetAutoScale(!plot2DControl1.Settings.OverwriteDefaultScale, false, false, false, false, false, false);
                else
                    SetAutoScale(true, false, false, false, false, false, false);
            }
            // When the value already matches AutoScaleOn, the CheckedChanged handler does not call
            // back into the setter, which keeps the two from looping.
            this.chkAutoScale.Checked = autoScaleOn;

        }
        /// <summary>
        /// Raised on every checkbox change, including changes made in code by the axis setters, the
        /// zoom buttons and ApplyAutoScale.
        /// </summary>
        public event EventHandler AutoScalePressed;
        private void chkAutoScale_CheckedChanged(object sender, EventArgs e)
        {
            // The guard stops a loop, since the AutoScaleOn setter writes Checked again through
            // ApplyAutoScale.
            if (this.AutoScaleOn != this.chkAutoScale.Checked)
            {
                this.AutoScaleOn = this.chkAutoScale.Checked;
            }
            // A checked box shows the str_Manual text and an unchecked box shows str_Auto.
            this.chkAutoScale.Text = this.chkAutoScale.Checked ? SmartFrame.WPF.Controls.Properties.Resources.str_Manual
                                                               : SmartFrame.WPF.Controls.Properties.Resources.str_Auto;
            if (this.AutoScalePressed != null)
                this.AutoScalePressed(this, new EventArgs());
        }
        /// <summary>
        /// Vergrößert den gezeigten x- und y-Bereich um ein viertel des gezeigten Bereiches, falls beschränkt.
        /// </summary>
        private void btnZoomIn_Click(object sender, EventArgs e)
        {
            // AxisChange first recalculates autoscaled bounds so the YMin and YMax read by
            // ScaleYAxis are current.
            plot2DControl1.Pane.AxisChange();

            // Turns autoscaling off through the checkbox handler so the new ranges are not
            // recomputed away.
            chkAutoScale.Checked = false;
            if (yMinLock || yMaxLock)
            {
                // A factor of 0.5 halves the range: 0..100 becomes 25..75; 0.25 leaves a quarter,
                // 37.5..62.5.
                ScaleYAxis(0.25, 0.25);
            }
            else
            {
                ScaleYAxis(0.5, 0.5);
            }
            // The x axis is zoomed only while this control is not managing it in EndUpdate.
            if (!xAutoScale)
            {
                ScaleXAxis(0.5, 0.5);
            }
        }
        /// <summary>
        /// Vergrößert den gezeigten x- und y-Bereich um das doppelte des gezeigten Bereiches für jede Standardtrace, falls beschränkt.
        /// </summary>
        private void btnZoomOut_Click(object sender, EventArgs e)
        {
            plot2DControl1.Pane.AxisChange();

            chkAutoScale.Checked = false;
            if (yMinLock || yMaxLock)
            {
                // A factor of 2 doubles the range: 0..100 becomes -50..150, then the YMin setter
                // clamps -50 to yAbsolutMin, which starts at 0.
                ScaleYAxis(4, 4);
            }
            else
            {
                ScaleYAxis(2, 2);
            }
            if (!xAutoScale)
            {
                ScaleXAxis(2, 2);
            }
        }

        /// <summary>
        /// Vergrößert den gezeigen x-Bereich um den angegeben Faktor,
        /// bleibt xMaxAutoScale aktiviert wird die maximale x-Grenze nicht angefasst.
        /// </summary>
        private bool ScaleXAxis(double xminFaktor, double xmaxFaktor)
        {
            // Half the range is scaled by factor - 1 on each side, so each side moves by xdif *
            // (factor - 1). A factor of 0 or less leaves that side alone. The method returns false
            // without change for an inverted or collapsing range.
            double xMin = XMin;
            double xMax = XMax;

            double xdif = (xMax - xMin) / 2.0;
            if (xdif < 0)
            {
                return false;
            }
            if (xminFaktor > 0)
            {
                xMin = xMin - (xdif * (Math.Abs(xminFaktor) - 1));
            }
            if (xmaxFaktor > 0)
            {
                xMax = xMax + (xdif * (Math.Abs(xmaxFaktor) - 1));
            }

            if (xMax <= xMin) return false;

            // Goes through the XMin and XMax setters, so the absolute limits and the 10-unit push
            // still apply.
            if (xminFaktor > 0) XMin = xMin;
            if (xmaxFaktor > 0) XMax = xMax;
            this.plot2DControl1.Refresh();
            return true;
        }

        /// <summary>
        /// Vergrößert den gezeigen x- und y-Bereich um das doppelte des gezeigten Bereiches für jede Standardtrace,
        /// bleibt yMaxAutoScale aktiviert wird die maximale y-Grenze nicht angefasst.
        /// </summary>
        private bool ScaleYAxis(double yminFaktor, double ymaxFaktor)
        {
            // Same arithmetic as ScaleXAxis; a locked bound is skipped silently by its setter, and
            // the method still returns true.
            double yMin = YMin;
            double yMax = YMax;

            double ydif = (yMax - yMin) / 2.0;
            if (ydif < 0)
            {
                return false;
            }
            if (yminFaktor > 0)
            {
                yMin = yMin - (ydif * (Math.Abs(yminFaktor) - 1));
            }
            if (ymaxFaktor > 0)
            {
                yMax = yMax + (ydif * (Math.Abs(ymaxFaktor) - 1));
            }


            if (yMax <= yMin) return false;
            if (yminFaktor > 0) YMin = yMin;
            if (ymaxFaktor > 0) YMax = yMax;
            this.plot2DControl1.Refresh();
            return true;
        }
        /// <summary>
        /// Sollte aufgerufen werden, sobald eine Reihe von Updateprozessen gestartet wird,
        /// die durch einen EndUpdate-Aufruf beendet wird.
        /// </summary>
        public void BeginUpdate()
        {
            // Pairs with EndUpdate, which closes the update through EndUpdatePlot.
            plot2DControl1.BeginUpdatePlot();

        }
        /// <summary>
        /// Sollte am Ende einer Updatens aufgerufen werden, damit sich die Anzeige updatet.
        /// </summary>
        /// <param name="doRedraw">Gibt an, ob bei benötigtem Update der Achsen ein Redraw angetriggert werden soll.</param>
        public void EndUpdate(bool doRedraw)
        {
            // The x range is refitted only when Settings exists, no user scale is active and this
            // control manages x. Bounds outside the data limits are always pulled in. While the
            // pane is not zoomed, bounds are also widened to fill the limits exactly. With data
            // 0..1000, a view of 200..1200 becomes 200..1000 when zoomed and 0..1000 when not.
            bool refresh = false;

            if (plot2DControl1.Settings != null && !plot2DControl1.Settings.UserScale)
            {
                double globalXMin;
                double globalXMax;

                if (UseGlobalBorders)
                {
                    globalXMin = plot2DControl1.GlobalXMin;
                    globalXMax = plot2DControl1.GlobalXMax;
                }
                else
                {
                    globalXMin = plot2DControl1.CurrentXMin;
                    globalXMax = plot2DControl1.CurrentXMax;
                }
                if (xAutoScale)
                {
                    if (XMin < globalXMin)
                    {
                        XMin = globalXMin;
                        refresh = true;
                    }
                    if (XMax > globalXMax)
                    {
                        XMax = globalXMax;
                        refresh = true;
                    }
                    if (!plot2DControl1.Pane.IsZoomed)
                    {
                        if (XMin > globalXMin)
                        {
                            XMin = globalXMin;
                            refresh = true;
                        }
                        if (XMax < globalXMax)
                        {
                            XMax = globalXMax;
                            refresh = true;
                        }
                    }
                    else
                    {
                        // While zoomed, a bound is reset only when the whole view lies beyond the
                        // data: a Min above the upper limit or a Max below the lower limit.
                        if (XMin > globalXMax)
                        {
                            XMin = globalXMin;
                            refresh = true;
                        }
                        if (XMax < globalXMin)
                        {
                            XMax = globalXMax;
                            refresh = true;
                        }
                    }
                    if (refresh)
                    {
                        plot2DControl1.Pane.AxisChange();

                    }
                }
            }

            // A y axis with either auto flag set is recomputed on every update, whether or not the
            // x range changed.
            if (plot2DControl1.Pane.YAxis.Scale.MinAuto | plot2DControl1.Pane.YAxis.Scale.MaxAuto)
            {
                plot2DControl1.Pane.AxisChange();
            }

            plot2DControl1.EndUpdatePlot(doRedraw);
        }
        /// <summary>
        /// Sollte am Ende einer Updates aufgerufen werden, wenn das Settings-Objekt des Plots geändert wurde.
        /// </summary>
        public void Update()
        {
            // Settings must not be null here. The computed value is applied without being stored,
            // and the checkbox handler then writes it into AutoScaleOn if it differs. So with
            // OverwriteDefaultScale set, AutoScaleOn ends up false.
            ApplyAutoScale(autoScaleOn && (!plot2DControl1.Settings.OverwriteDefaultScale));
        }

        #endregion
        #region Standardcode

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (plot2DControl1 != null)
                {
                    // Removing a new delegate instance works because C# delegates compare equal by
                    // target and method.
                    plot2DControl1.ZoomingHandler -=
                      new ZedGraphControl.ZoomEventHandler(plot2DControl1_ZoomingHandler);
                    plot2DControl1.OverwriteDefaultScaleClicked -=
                        new EventHandler(plot2DControl1_OverwriteDefaultScaleClicked);

                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnZoomOut = new System.Windows.Forms.Button();
            this.btnZoomIn = new System.Windows.Forms.Button();
            this.chkAutoScale = new System.Windows.Forms.CheckBox();
            this.plot2DControl1 = new SmartFrame.App.Controls.Plot.Plot2DControl();
            this.SuspendLayout();
            // 
            // btnZoomOut
            // 
            this.btnZoomOut.Image = ((System.Drawing.Image)(Zoom_Out_16x16_Bitmap));
            this.btnZoomOut.Location = new System.Drawing.Point(79, 3);
            this.btnZoomOut.Name = "btnZoomOut";
            this.btnZoomOut.Size = new System.Drawing.Size(25, 23);
            this.btnZoomOut.TabIndex = 17;

            this.btnZoomOut.UseVisualStyleBackColor = true;
            this.btnZoomOut.Click += new System.EventHandler(this.btnZoomOut_Click);
            // 
            // btnZoomIn
            // 
            this.btnZoomIn.Image = ((System.Drawing.Image)(Zoom_In_16x16_Bitmap));
            this.btnZoomIn.Location = new System.Drawing.Point(55, 3);
            this.btnZoomIn.Name = "btnZoomIn";
            this.btnZoomIn.Size = new System.Drawing.Size(25, 23);
            this.btnZoomIn.TabIndex = 16;
            this.btnZoomIn.UseVisualStyleBackColor = true;
            this.btnZoomIn.Click += new System.EventHandler(this.btnZoomIn_Click);
            // 
            // chkAutoScale
            // 
            this.chkAutoScale.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkAutoScale.AutoSize = true;
            this.chkAutoScale.Location = new System.Drawing.Point(3, 3);
            this.chkAutoScale.Name = "chkAutoScale";
            this.chkAutoScale.Size = new System.Drawing.Size(39, 23);
            this.chkAutoScale.TabIndex = 18;
            this.chkAutoScale.Text = SmartFrame.WPF.Controls.Properties.Resources.str_Auto;
            this.chkAutoScale.UseVisualStyleBackColor = true;
            this.chkAutoScale.CheckedChanged += new System.EventHandler(this.chkAutoScale_CheckedChanged);
            // 
            // plot2DControl1
            // 
            this.plot2DControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.plot2DControl1.LegendIsVisible = true;
            this.plot2DControl1.Location = new System.Drawing.Point(0, 40);
            this.plot2DControl1.MaxYValue = new System.Drawing.SizeF(0F, 0F);
            this.plot2DControl1.MinYValue = new System.Drawing.SizeF(0F, 0F);
            this.plot2DControl1.Name = "plot2DControl1";
            this.plot2DControl1.Settings = null;
            this.plot2DControl1.ShowMajorGrid = true;
            this.plot2DControl1.ShowMinorGrid = true;
            this.plot2DControl1.Size = new System.Drawing.Size(354, 222);
            this.plot2DControl1.TabIndex = 0;
            this.plot2DControl1.Title = "Title";
            this.plot2DControl1.TitleXAxis1 = "X Axis";
            this.plot2DControl1.TitleYAxis1 = "Y Axis";
            // 
            // Plot2DControlScale
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkAutoScale);
            this.Controls.Add(this.btnZoomOut);
            this.Controls.Add(this.btnZoomIn);
            this.Controls.Add(this.plot2DControl1);
            this.plot2DControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Name = "Plot2DControlScale";
            this.Size = new System.Drawing.Size(354, 254);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #endregion
    }
}
