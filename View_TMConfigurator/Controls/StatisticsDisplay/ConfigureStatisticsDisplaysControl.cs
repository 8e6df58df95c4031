/*
 * Lets the user choose, per sensor, which statistic boxes appear in the 4 x 8 table of measurement
 * lines and lanes, which statistic items and vehicle classes they list, and their common size. It
 * also places the boxes on the host form and builds guide lines from lane points to the boxes.
 * Grid clicks write straight into the selected sensor's StatisticsDisplaySettings and then push
 * the new selection into the boxes through UpdateColsAndRowsOfDisplayRects. Incoming frames take a
 * separate path: UpdateGridValuesOfDisplayRects stores them in dataToDisplay under
 * displayDataLock, sends a clone out on a worker thread and sets doRedraw, and DoRedrawCustom
 * later copies the stored values into the box cells. Redraws are not done here but requested
 * through the UserChangedStatisticsDisplays event. The host form must be assigned through
 * TMConfigForm before boxes can be placed, and before frames arrive, because SendOutStatisticFrame
 * reads its CommandOutput without a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Controls;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMConfigurator.Controls;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using Microsoft.DirectX;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel;
using SmartFrame.App.Controls;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.App.Manager;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    public partial class ConfigureStatisticsDisplaysControl : ConfigureStatisticsDisplayProxy
    {
        #region Properties and member variables
        /// <summary>
        /// Host form that takes the boxes as child controls and supplies CommandOutput for outgoing
        /// frames. It is null until TMConfigForm is set and again after Dispose; while it is null,
        /// UpdateAllControlsCustom neither adds nor removes boxes.
        /// </summary>
        private TMConfiguratorBaseForm tmConfigForm;
        /// <summary>
        /// Created on the first send and reused after that. It wraps statisticFrameCommand, whose
        /// parameter list is replaced on every send, so a receiver that keeps this object sees
        /// whatever frame was sent last.
        /// </summary>
        private DataEventArgs statisticFrameCommandDataEventArgs = null;

        /// <summary>
        /// Disposed in Dispose when not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Two-column grid of item name and Show checkbox. Its rows follow the key order of
        /// DataToDisplay.StatisticItemsStrings, and the click handler relies on that same order.
        /// </summary>
        private System.Windows.Forms.DataGridView gridVisibleStatisticItems;
        private System.Windows.Forms.DataGridView gridVisibleStatisticRects;
        /// <summary>
        /// Vehicle-class check grid. Its rows follow the key order of VehicleClassesStrings.
        /// </summary>
        private System.Windows.Forms.DataGridView gridVisibleStatClasses;
        private SmartFrame.App.Controls.CollapsibleGroupBox grpCommonStatisticBoxSize;
        private System.Windows.Forms.Button btnSetCommonBoxSize;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblStatBoxHeight;
        /// <summary>
        /// Height picker with a range of 0 to 1000 pixels. Its ValueChanged writes the height into
        /// the selected sensor's CommonRectSize; the boxes themselves change only when the set
        /// button is clicked.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numRectHeight;
        private System.Windows.Forms.Label lblStatBoxWidth;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Width picker with the same 0 to 1000 range. Its ValueChanged handler,
        /// numXPos_ValueChanged, writes only the width part of CommonRectSize.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numRectWidth;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLaneNr;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colML0;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colML1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colML2;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colML3;
        private SmartFrame.App.Controls.CollapsibleGroupBox grpVisibleStatisticRects;
        private SmartFrame.App.Controls.CollapsibleGroupBox grpVisibleStatItems;
        private SmartFrame.App.Controls.CollapsibleGroupBox grpVisibleVehicleClasses;
        private System.Windows.Forms.FlowLayoutPanel flpAllControls;
        private SmartFrame.App.Controls.CollapsibleGroupBox grpStatisticsDataReadOut;
        /// <summary>
        /// Start date picker. Only its year, month and day are used; GetIntervalStartDateTime takes
        /// the clock time from dtpTimeStart.
        /// </summary>
        private System.Windows.Forms.DateTimePicker dtpDateStart;
        private System.Windows.Forms.Button btnAcquireFrames;
        private System.Windows.Forms.DateTimePicker dtpTimeStart;
        private System.Windows.Forms.RadioButton radGetFramesForInterval;
        /// <summary>
        /// End time picker. Only its hour, minute and second are used, together with the day from
        /// dtpDateEnd.
        /// </summary>
        private System.Windows.Forms.DateTimePicker dtpTimeEnd;
        private System.Windows.Forms.DateTimePicker dtpDateEnd;
        private System.Windows.Forms.RadioButton radGetFrameAtGivenTime;
        /// <summary>
        /// The three radio buttons select the frame acquisition mode. The choice is stored per
        /// sensor in StatisticsDisplaySettings.FrameAcquisitionMode and read back when the
        /// selection changes.
        /// </summary>
        private System.Windows.Forms.RadioButton radGetLastFrame;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStatItem;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colShowStatItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn colVehicleClass;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colShowVehicleClass;

        /// <summary>
        /// Shared by every instance of this control. It is filled lazily on first read, and its
        /// insertion order fixes the row order of the vehicle-class grid.
        /// </summary>
        private static Dictionary<VehicleClasses, string> vehicleClassesStrings = new Dictionary<VehicleClasses, string>();

        //List with right text for the enum stati in VehicleClasses      
        public static Dictionary<VehicleClasses, string> VehicleClassesStrings
        {
            get
            {
                // The table is filled only while empty, so repeated reads never add duplicate
                // keys. The grid handlers map a row index back to a class through Keys.ToArray(),
                // so the order of these Add calls is the row order.
                if (vehicleClassesStrings.Count == 0)
                {
                    // With these five Add calls the class grid has five rows, Undefined in row 0
                    // and Truck in row 4. A click on row 3 therefore maps to Car.
                    vehicleClassesStrings.Add(VehicleClasses.Undefined, global::SmartFrameConfigurator.Properties.Resources.stringVehicleClassesUndefined);
                    vehicleClassesStrings.Add(VehicleClasses.Pedestrian, global::SmartFrameConfigurator.Properties.Resources.stringVehicleClassesPedestrian);
                    vehicleClassesStrings.Add(VehicleClasses.Bike, global::SmartFrameConfigurator.Properties.Resources.stringVehicleClassesBike);
                    vehicleClassesStrings.Add(VehicleClasses.Car, global::SmartFrameConfigurator.Properties.Resources.stringVehicleClassesSmallCar);
                    vehicleClassesStrings.Add(VehicleClasses.Truck, global::SmartFrameConfigurator.Properties.Resources.stringVehicleClassesTruck);
                }

                // Returns the shared static instance itself, not a copy, so a caller that changes
                // it changes the table for every instance of this control.
                return vehicleClassesStrings;
            }
        }

        /// <summary>
        /// Plain get and set with no side effect. A newly assigned form receives the boxes only on
        /// the next UpdateAllControlsCustom.
        /// </summary>
        public TMConfiguratorBaseForm TMConfigForm
        {
            get
            {
                return tmConfigForm;
            }
            set
            {
                tmConfigForm = value;
            }
        }

        /// <summary>
        /// Reacts to ShowLines alone, because that flag decides whether UpdateLinesAndStringCustom
        /// adds guide lines. Every other property name is ignored.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowLines")
            {
                UpdateDrawing();
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// One command object is reused for every outgoing statistic frame. Its Parameters list is
        /// cleared and refilled on each send.
        /// </summary>
        private SFCommand statisticFrameCommand = new SFCommand(SFCommandSwitch.TMCStatisticFrame);
        /// <summary>
        /// Holds the latest statistic values per sensor, indexed by SensorNr. The list only grows,
        /// under displayDataLock, when a frame arrives for a higher sensor number.
        /// </summary>
        private List<DataToDisplay> dataToDisplay = new List<DataToDisplay>();

        /// <summary>
        /// Subscribes to the 3D view's events. Dispose removes these subscriptions again, so the
        /// two lists of handlers must stay in step.
        /// </summary>
        public ConfigureStatisticsDisplaysControl(MDXTMConfiguratorControl mdxConfigControl)
            : base(mdxConfigControl)
        {
            // Builds the child controls before the view's events are subscribed, so a handler that
            // reaches the grids finds them already created.
            InitializeComponent();
            mdxConfigControl.CameraSetupChanged += new EventHandler(mdxConfigControl_CameraSetupChanged);
            mdxConfigControl.ShowStatisticRectsClicked += mdxConfigControl_ShowStatisticRectsClicked;
        }

        /// <summary>
        /// Reapplies visibility for every sensor's boxes. SetRectVisibility reads the global switch
        /// from Settings.ShowStatisticRects.
        /// </summary>
        void mdxConfigControl_ShowStatisticRectsClicked(object sender, EventArgs e)
        {
            SetRectVisibility();
        }

        /// <summary>
        /// Guide lines are computed from box screen positions through ScreenToWorld, so a camera
        /// change makes the current lines stale; this asks the listener to redraw.
        /// </summary>
        void mdxConfigControl_CameraSetupChanged(object sender, EventArgs e)
        {
            UpdateDrawing();
        }

        /// <summary>
        /// Rebuilds the grids and adds or removes the statistic boxes on the host form. Boxes
        /// appear only in the traffic-analysis and configure-sensor modes and are removed from the
        /// form in every other mode.
        /// </summary>
        protected override void UpdateAllControlsCustom()
        {
            base.UpdateAllControlsCustom();

            // Runs before the boxes are placed. By then every box knows its lane and line, and
            // boxes on hidden rows or columns have already been forced to Show = false.
            UpdateVisibleStatisticRectsGrid();

            if (tmConfigForm != null)
            {
                // Walks every sensor, not only the selected one, so in the two box modes the boxes
                // of all sensors are on the form at once.
                foreach (SpecificSensorSettings sensorSetting in mdxConfigControl.Settings.SensorSettings.Values)
                {
                    StatisticsDisplaySettingsPerSensor statisticsDisplaySettings = sensorSetting.StatisticsDisplaySettings;
                    if (statisticsDisplaySettings != null)
                    {
                        // Every sensor has a fixed 4 x 8 set of boxes: four measurement lines,
                        // each with eight lanes. The outer index is the measurement line.
                        for (int j = 0; j < 4; j++)
                        {
                            if (statisticsDisplaySettings.StatisticsDisplayRectList[j] != null)
                            {
                                for (int i = 0; i < 8; i++)
                                {
                                    StatisticsDisplayRectControl displayRect = statisticsDisplaySettings.StatisticsDisplayRectList[j][i];
                                    if (displayRect != null)
                                    {
                                        if (TMCMode != TMCModes.TMCTrafficAnalysis && TMCMode != TMCModes.TMCConfigureSensor)
                                        {
                                            //remove the statistic rects from the diagram area, when not needed there
                                            if (tmConfigForm.Controls.Contains(displayRect))
                                            {
                                                // The handlers come off before the box leaves the
                                                // form, so moving or resizing a removed box no
                                                // longer requests a redraw. The Contains check pairs
                                                // each −= here with an earlier +=.
                                                displayRect.LocationChanged -= displayRect_LocationOrSizeChanged;
                                                displayRect.SizeChanged -= displayRect_LocationOrSizeChanged;
                                                tmConfigForm.Controls.Remove(displayRect);
                                            }
                                        }
                                        else
                                        {
                                            // A box with zero width or height would be invisible
                                            // once added to the form, so it gets its default size
                                            // first.
                                            if (displayRect.Size.Width == 0 || displayRect.Size.Height == 0)
                                            {
                                                displayRect.SetDefaultSize();
                                            }

                                            //show diagram area
                                            if (!tmConfigForm.Controls.Contains(displayRect))
                                            {
                                                // Boxes are added only when they are not yet on the
                                                // form, so repeated updates never stack a second
                                                // copy or a second subscription on the same box.
                                                tmConfigForm.Controls.Add(displayRect);
                                                // Index 0 puts the box at the front of the form's
                                                // z-order, so the diagram area does not cover it.
                                                tmConfigForm.Controls.SetChildIndex(displayRect, 0);

                                                // Each += here is undone either when the box is
                                                // removed above or in detachDisplayRects during
                                                // Dispose.
                                                displayRect.LocationChanged += displayRect_LocationOrSizeChanged;
                                                displayRect.SizeChanged += displayRect_LocationOrSizeChanged;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // These grid and box updates run even without a host form, so the settings side stays
            // current before any form is assigned.
            UpdateVisibleStatistsicItemsGrid();
            UpdateVisibleVehicleClassesGrid();
            // Pushes the current class and item selections of every sensor into both box tables.
            UpdateColsAndRowsOfDisplayRects();
            // The size pickers show the common box size of the selected sensor only. With no
            // sensor selected they keep their last values.
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                // Setting Value raises ValueChanged, so numYPos_ValueChanged writes the same
                // height back into CommonRectSize, and the width line triggers
                // numXPos_ValueChanged in the same way. The stored size must lie within the
                // pickers' 0 to 1000 range, because NumericUpDown rejects a Value outside it.
                this.numRectHeight.Value = Convert.ToDecimal(mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.CommonRectSize.Height);
                this.numRectWidth.Value = Convert.ToDecimal(mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.CommonRectSize.Width);
            }
            // Sets the radio buttons and picker enabling from the selected sensor's stored
            // acquisition mode.
            UpdateGetFramesControls();
        }

        //detach the event handlers of the statistic rects, when dispose is called
        private void detachDisplayRects()
        {
            // With no view, settings or sensor table there is nothing left to unsubscribe from, so
            // the method returns without work.
            if (mdxConfigControl == null || mdxConfigControl.Settings == null || mdxConfigControl.Settings.SensorSettings == null)
            {
                return;
            }

            foreach (SpecificSensorSettings sensorSetting in mdxConfigControl.Settings.SensorSettings.Values)
            {
                StatisticsDisplaySettingsPerSensor statisticsDisplaySettings = sensorSetting.StatisticsDisplaySettings;
                if (statisticsDisplaySettings != null)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (statisticsDisplaySettings.StatisticsDisplayRectList[j] != null)
                        {
                            for (int i = 0; i < 8; i++)
                            {
                                StatisticsDisplayRectControl displayRect = statisticsDisplaySettings.StatisticsDisplayRectList[j][i];
                                if (displayRect != null)
                                {
                                    // In .NET, removing a handler that was never added has no
                                    // effect, so this runs over all boxes whether or not they are
                                    // on the form.
                                    displayRect.LocationChanged -= displayRect_LocationOrSizeChanged;
                                    displayRect.SizeChanged -= displayRect_LocationOrSizeChanged;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A drag or resize moves the box edge that its guide lines end on, so any change asks the
        /// listener to redraw.
        /// </summary>
        private void displayRect_LocationOrSizeChanged(object sender, EventArgs e)
        {
            UpdateDrawing();
        }

        /// <summary>
        /// Help lines for the boxes are switched on only in the two modes that show the boxes.
        /// </summary>
        public override void UpdateHelpLinesAndStringsCustom(ref List<Line2D> lineList, ref List<String2D> stringList)
        {
            // In every other mode nothing is added to the lists, and the boxes' own help lines
            // stay as they were last set.
            if (TMCMode == TMCModes.TMCTrafficAnalysis || TMCMode == TMCModes.TMCConfigureSensor)
            {
                base.UpdateHelpLinesAndStringsCustom(ref lineList, ref stringList);
                // true turns on the own help lines of the selected sensor's boxes only. Boxes of
                // other sensors are left unchanged.
                UpdateHelpLinesOfDisplayRects(true);
            }
        }

        /// <summary>
        /// Draws two guide lines per visible box, one vertical and one horizontal. Both start at
        /// the point where the measurement line crosses the lane, and both end at the box edge
        /// facing that point.
        /// </summary>
        public override void UpdateLinesAndStringCustom(ref List<Line2D> lineList, ref List<String2D> stringList, int sensorKey)
        {
            if (TMCMode == TMCModes.TMCTrafficAnalysis || TMCMode == TMCModes.TMCConfigureSensor)
            {
                base.UpdateLinesAndStringCustom(ref lineList, ref stringList, sensorKey);

                // A sensor key missing from the settings adds no lines.
                if (mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey))
                {
                    StatisticsDisplaySettingsPerSensor statisticsDisplaySettings = mdxConfigControl.Settings.SensorSettings[sensorKey].StatisticsDisplaySettings;
                    SpecificSensorSettings sensorSetting = mdxConfigControl.Settings.SensorSettings[sensorKey];

                    // The per-sensor pass turns the boxes' own help lines off; the guide lines
                    // built below replace them.
                    UpdateHelpLinesOfDisplayRects(false);
                    // With ShowLines off no guide lines are added, although the boxes' help lines
                    // were still switched off just above.
                    if (statisticsDisplaySettings.ShowLines)
                    {
                        // The loops are capped at the configured counts of measurement lines and
                        // lanes, and also at the fixed 4 x 8 size of the box table.
                        for (int j = 0; j < sensorSetting.MeasLineSettings.MeasLineList.Count && j < 4; j++)
                        {
                            if (statisticsDisplaySettings.StatisticsDisplayRectList[j] != null)
                            {
                                for (int i = 0; i < sensorSetting.LaneSettings.LaneList.Count && i < 8; i++)
                                {
                                    StatisticsDisplayRectControl displayRect = statisticsDisplaySettings.StatisticsDisplayRectList[j][i];
                                    // Hidden boxes get no guide lines. This includes every box
                                    // while the global ShowStatisticRects switch is off.
                                    if (displayRect != null && displayRect.Visible)
                                    {
                                        // The box location is in form coordinates. Subtracting the
                                        // view's top edge turns it into view coordinates before it
                                        // is unprojected to world space.
                                        Vector3 startpercorner = mdxConfigControl.ScreenToWorld(displayRect.Location.X, (float)(displayRect.Location.Y - mdxConfigControl.Location.Y));
                                        // startpercorner is the unprojected top-left corner of the
                                        // box, and endpercorner the unprojected bottom-right
                                        // corner.
                                        Vector3 endpercorner = mdxConfigControl.ScreenToWorld(displayRect.Location.X + displayRect.Size.Width, (float)(displayRect.Location.Y - mdxConfigControl.Location.Y + displayRect.Size.Height));

                                        // The lane point is where measurement line j, given by its
                                        // X position, crosses lane i, given by its Y position.
                                        Vector3 LanePos = new Vector3(
                                                 sensorSetting.MeasLineSettings.MeasLineList[j].XPos,
                                                 sensorSetting.LaneSettings.LaneList[i].YPos,
                                                 0f);

                                        Line2D vertLine = new Line2D(LineTypes.StatisticsDisplay);
                                        vertLine.StartPoint = new PointF(LanePos.X, LanePos.Y);
                                        vertLine.Color = statisticsDisplaySettings.ForeColor;
                                        vertLine.Width = 1;

                                        Line2D horiLine = new Line2D(LineTypes.StatisticsDisplay);
                                        // Both lines share one start point and differ only in
                                        // their end points, which are chosen by the case below.
                                        horiLine.StartPoint = vertLine.StartPoint;
                                        horiLine.Color = statisticsDisplaySettings.ForeColor;
                                        horiLine.Width = 1;

                                        // The lane point and the box corners are compared in the
                                        // sensor-aligned frame. The tests assume that the start
                                        // corner has the larger Y and the end corner the smaller
                                        // one.
                                        LanePos = RotateVector(sensorKey, LanePos, false);
                                        // This is the case where the lane point lies within the
                                        // box's Y band. The line then goes to the left or the
                                        // right edge, depending on which side the point is on.
                                        if (LanePos.Y < (startpercorner.Y) && LanePos.Y > (endpercorner.Y))
                                        {
                                            if (LanePos.X < endpercorner.X)
                                            {
                                                startpercorner = RotateVector(sensorKey, startpercorner, true);
                                                endpercorner = RotateVector(sensorKey, endpercorner, true);

                                                // The vertical line ends at the rotated end corner,
                                                // and the horizontal line ends at the end corner's X
                                                // with the start corner's Y.
                                                vertLine.EndPoint = new PointF(
                                                    endpercorner.X,
                                                    endpercorner.Y);

                                                horiLine.EndPoint = new PointF(
                                                    endpercorner.X,
                                                    startpercorner.Y);
                                            }
                                            else if (LanePos.X > (startpercorner.X))
                                            {
                                                startpercorner = RotateVector(sensorKey, startpercorner, true);
                                                endpercorner = RotateVector(sensorKey, endpercorner, true);

                                                // For a point on the other side, both lines end at
                                                // the start corner's X. The vertical line takes the
                                                // end corner's Y and the horizontal line the start
                                                // corner's Y.
                                                vertLine.EndPoint = new PointF(
                                                    startpercorner.X,
                                                    endpercorner.Y);

                                                horiLine.EndPoint = new PointF(
                                                    startpercorner.X,
                                                    startpercorner.Y);
                                            }
                                            else
                                            {
                                                // inside rectangle
                                                continue;
                                            }
                                        }
                                        else if (LanePos.Y < endpercorner.Y)
                                        {
                                            startpercorner = RotateVector(sensorKey, startpercorner, true);
                                            endpercorner = RotateVector(sensorKey, endpercorner, true);

                                            vertLine.EndPoint = new PointF(
                                                    startpercorner.X,
                                                    endpercorner.Y);

                                            horiLine.EndPoint = new PointF(
                                                    endpercorner.X,
                                                    endpercorner.Y);
                                        }
                                        else if (LanePos.Y > (startpercorner.Y))
                                        {
                                            startpercorner = RotateVector(sensorKey, startpercorner, true);
                                            endpercorner = RotateVector(sensorKey, endpercorner, true);

                                            vertLine.EndPoint = new PointF(
                                                    startpercorner.X,
                                                    startpercorner.Y);

                                            horiLine.EndPoint = new PointF(
                                                    endpercorner.X,
                                                    startpercorner.Y);
                                        }
                                        else
                                        {
                                            // inside rectangle
                                            continue;
                                        }

                                        // The two lines are added as a pair; a case that hits
                                        // continue adds neither.
                                        lineList.Add(vertLine);
                                        lineList.Add(horiLine);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the point into the frame of the sensor: it subtracts the sensor position, then
        /// rotates by XOffsetAngleRad. For example, with angle π/2 the relative point (1,0) becomes
        /// (0,1). With backwards set, the angle 2π − a is the same as rotating by −a. The position
        /// is not added back. An invalid sensor position returns the input unchanged.
        /// </summary>
        private Vector3 RotateVector(int sensorID, Vector3 pointF, bool backwards)
        {
            Vector3 vent = pointF;
            Vector3 ventcalc = vent;

            // When the sensor position is invalid, vent has not yet been changed, so the caller
            // gets its own point back.
            if (mdxConfigControl.isValidSensorPosition(sensorID))
            {
                vent.X -= mdxConfigControl.SensorPositions[sensorID].Position.X;
                vent.Y -= mdxConfigControl.SensorPositions[sensorID].Position.Y;

                // The angle is in radians, as the Math.Cos and Math.Sin calls expect.
                double angle = mdxConfigControl.SensorPositions[sensorID].XOffsetAngleRad;
                if (backwards)
                {
                    // For example, if a = π/6, the rotation uses 11π/6.
                    angle = 2 * Math.PI - angle;
                }

                // This is the usual 2D rotation: x' = x·cos a − y·sin a and y' = y·cos a + x·sin
                // a. For example, with a = π the relative point (2, 3) becomes (−2, −3).
                ventcalc.X = Convert.ToSingle(
                           Math.Cos(angle) * vent.X
                           - Math.Sin(angle) * vent.Y);

                ventcalc.Y = Convert.ToSingle(
                             Math.Cos(angle) * vent.Y
                             + Math.Sin(angle) * vent.X);

                // Z is set to 0, so the result lies in the ground plane whatever the input's Z
                // was.
                return new Vector3(ventcalc.X, ventcalc.Y, 0);
            }

            return vent;
        }

        /// <summary>
        /// Parameterless delegate, used to re-enter the grid updates on the UI thread through
        /// Invoke.
        /// </summary>
        delegate void UpdateTableInvoked();
        /// <summary>
        /// Can be called from other threads, so it re-runs itself on the UI thread. It first pushes
        /// the lane and measurement-line indices into every box, then syncs the check grid with the
        /// selected sensor.
        /// </summary>
        internal void UpdateVisibleStatisticRectsGrid()
        {
            // Invoke is synchronous, so a calling worker thread waits until the UI thread has
            // finished the whole update.
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateTableInvoked(() => UpdateVisibleStatisticRectsGrid()));
                return;
            }

            try
            {
                foreach (SpecificSensorSettings sensorSetting in mdxConfigControl.Settings.SensorSettings.Values)
                {
                    StatisticsDisplaySettingsPerSensor statisticsDisplaySettings = sensorSetting.StatisticsDisplaySettings;

                    // Sensors without a valid position are skipped here, and their boxes keep the
                    // indices they had before.
                    if (mdxConfigControl.isValidSensorPosition(sensorSetting.SensorNr))
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            List<StatisticsDisplayRectControl> statisticsDisplayRectList = statisticsDisplaySettings.StatisticsDisplayRectList[j];
                            List<StatisticsDisplayRectControl> tmStatViewerStatRectlist = statisticsDisplaySettings.TMStatViewerStatRectlist[j];
                            for (int i = 0; i < 8; i++)
                            {
                                // The sensor name is passed only in TOC mode; otherwise the box
                                // gets an empty name.
                                statisticsDisplayRectList[i].UpdateLaneAndMeasLine(i, j, 1, 0, sensorSetting.Key, mdxConfigControl.Settings.TOCMode ? mdxConfigControl.SensorPositions[sensorSetting.SensorNr].SensorName : string.Empty);
                                // The viewer copy receives exactly the same values as the on-form
                                // box, which keeps the two tables labelled alike.
                                tmStatViewerStatRectlist[i].UpdateLaneAndMeasLine(i, j, 1, 0, sensorSetting.Key, mdxConfigControl.Settings.TOCMode ? mdxConfigControl.SensorPositions[sensorSetting.SensorNr].SensorName : string.Empty);
                            }
                        }
                    }
                }

                // Here i is the measurement line and maps to grid column i + 1, because column 0
                // holds the lane label. Returning inside the loop stops everything once the
                // selected sensor is missing.
                for (int i = 0; i < 4; i++)
                {
                    if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                    {
                        return;
                    }

                    List<StatisticsDisplayRectControl> statisticsDisplayRectList = mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticsDisplayRectList[i];
                    // A measurement-line column is hidden when that line is not configured for the
                    // selected sensor.
                    bool hide = i >= mdxConfigControl.Settings.SensorSettings[SelectedKey].MeasLineSettings.MeasLineList.Count;
                    // Column visibility is set only when validColumn accepts index i + 1 for this
                    // grid. Rows and cell values are still processed either way.
                    if (validColumn(gridVisibleStatisticRects, i + 1))
                    {
                        this.gridVisibleStatisticRects.Columns[i + 1].Visible = !hide;
                    }

                    for (int j = 0; j < 8; j++)
                    {
                        bool hideRow = false;
                        StatisticsDisplayRectControl statRect = statisticsDisplayRectList[j];

                        // Grid rows are created on demand up to 8. They are never removed, only
                        // hidden.
                        if (j >= gridVisibleStatisticRects.Rows.Count)
                        {
                            // A new row starts with all four checkboxes off; the cell assignment
                            // further down then writes the box's actual Show state.
                            gridVisibleStatisticRects.Rows.Add(new object[] { "L" + j, false, false, false, false });
                        }

                        // For example, with 3 lanes configured, rows 0 to 2 stay visible and rows
                        // 3 to 7 are hidden.
                        if (j >= mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count)
                        {
                            hideRow = true;
                        }

                        gridVisibleStatisticRects.Rows[j].Visible = !hideRow;

                        // A box on a hidden row or column is forced to Show = false. A lane or
                        // line removed from the configuration therefore leaves no box on screen.
                        if (hide | hideRow)
                        {
                            statRect.Show = false;
                            statRect.Invalidate();
                        }

                        // The cell mirrors the box's Show flag, not its Visible state, so the
                        // global ShowStatisticRects switch does not change the grid.
                        gridVisibleStatisticRects.Rows[j].Cells[i + 1].Value = statRect.Show;
                    }
                }
            }
            catch
            {
                //avoid  collection modification exceptions
            }
            finally
            {

            }
        }

        /// <summary>
        /// Updates the Grid that sets which statistic items
        /// are shown in the common rectangles.
        /// </summary>
        private void UpdateVisibleStatistsicItemsGrid()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateTableInvoked(() => UpdateVisibleStatistsicItemsGrid()));
                return;
            }

            try
            {
                // The rows are rebuilt only when their count differs from the number of statistic
                // items, so an unchanged grid keeps its current cell. Rows.Add(1) adds one row per
                // pass.
                if (this.gridVisibleStatisticItems.Rows.Count != DataToDisplay.StatisticItemsStrings.Keys.Count)
                {
                    gridVisibleStatisticItems.Rows.Clear();
                    for (int j = 0; j < DataToDisplay.StatisticItemsStrings.Keys.Count; j++)
                    {
                        while (gridVisibleStatisticItems.Rows.Count <= j)
                        {
                            gridVisibleStatisticItems.Rows.Add(1);
                        }
                    }
                    // Resets the current cell to the first row. The old current cell may have been
                    // in one of the rows just cleared.
                    gridVisibleStatisticItems.CurrentCell = gridVisibleStatisticItems[0, 0];
                }

                int line = 0;
                bool show = false;
                // With no selected sensor, the rows keep their previous texts and check states.
                if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                {
                    // The row order follows the key order of StatisticItemsStrings. The click
                    // handler depends on that same order.
                    foreach (StatisticItems statItem in DataToDisplay.StatisticItemsStrings.Keys)
                    {
                        this.UpdateCellValue(this.gridVisibleStatisticItems, line, 0, DataToDisplay.StatisticItemsStrings[statItem]);
                        // Contains is a linear search of the sensor's chosen item list, done once
                        // per row.
                        show = mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow.Contains(statItem);
                        this.UpdateCellValue(this.gridVisibleStatisticItems, line, 1, show);
                        line++;
                    }
                }
            }
            catch
            {
                //avoid  collection modification exceptions
            }
        }

        /// <summary>
        /// Updates the Grid that sets which vehicle classes
        /// are shown in the common rectangles.
        /// </summary>
        private void UpdateVisibleVehicleClassesGrid()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateTableInvoked(() => UpdateVisibleVehicleClassesGrid()));
                return;
            }

            try
            {
                // Same rebuild rule as the statistic-item grid, with rows counted from
                // VehicleClassesStrings.
                if (this.gridVisibleStatClasses.Rows.Count != VehicleClassesStrings.Keys.Count)
                {
                    gridVisibleStatClasses.Rows.Clear();
                    for (int j = 0; j < VehicleClassesStrings.Keys.Count; j++)
                    {
                        while (gridVisibleStatClasses.Rows.Count <= j)
                        {
                            gridVisibleStatClasses.Rows.Add(1);
                        }
                    }
                    gridVisibleStatClasses.CurrentCell = gridVisibleStatClasses[0, 0];
                }

                int line = 0;
                bool show = false;
                if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                {
                    foreach (VehicleClasses vehClass in VehicleClassesStrings.Keys)
                    {
                        this.UpdateCellValue(this.gridVisibleStatClasses, line, 0, VehicleClassesStrings[vehClass]);
                        show = mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow.Contains(vehClass);
                        this.UpdateCellValue(this.gridVisibleStatClasses, line, 1, show);
                        line++;
                    }
                }
            }
            catch
            {
                //avoid  collection modification exceptions
            }
        }
        #endregion
        #region Acting on grid changes
        /// <summary>
        /// EndEdit commits the checkbox edit, so the cell value read below is the new state and not
        /// the old one.
        /// </summary>
        private void gridVisibleStatisticRects_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only a checkbox cell reacts to a click, so clicking a lane label or item name
            // changes nothing.
            if (this.gridVisibleStatisticRects.CurrentCell is DataGridViewCheckBoxCell)
            {
                this.gridVisibleStatisticRects.EndEdit();

                bool show;
                // Column index minus one gives the measurement line, because column 0 is the lane
                // label. Rows beyond 8 are ignored. Clicks on hidden boxes only change Show;
                // visibility follows through SetRectVisibility.
                if (e.RowIndex >= 0 && e.RowIndex<8 && mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey) && Boolean.TryParse(this.gridVisibleStatisticRects.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString(), out show))
                {
                    mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticsDisplayRectList[e.ColumnIndex - 1][e.RowIndex].Show = show;
                }
            }
        }

        private void gridVisibleStatisticItems_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (this.gridVisibleStatisticItems.CurrentCell is DataGridViewCheckBoxCell)
            {
                this.gridVisibleStatisticItems.EndEdit();

                bool show;
                // The row index must lie inside the item table, and the cell value is read after
                // EndEdit has committed it.
                if (e.RowIndex >= 0 && e.RowIndex < DataToDisplay.StatisticItemsStrings.Count && mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey) && Boolean.TryParse(this.gridVisibleStatisticItems.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString(), out show))
                {
                    // Maps the clicked row back to an item by the dictionary's key order, which is
                    // the same order used to fill the grid.
                    StatisticItems statItem = DataToDisplay.StatisticItemsStrings.Keys.ToArray()[e.RowIndex];
                    // An item is removed only when it is present and now unchecked. A checked item
                    // that is already present leaves the list unchanged.
                    if (mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow.Contains(statItem) && !show)
                    {
                        mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow.Remove(statItem);
                    }
                    else if (!mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow.Contains(statItem) && show)
                    {
                        // A newly shown item is inserted before the first item with a larger enum
                        // value, which keeps the list sorted. If no larger item exists, it is
                        // appended. Because of the Contains checks, duplicates never enter the
                        // list.
                        bool wasAdded = false;
                        int inPosition = 0;
                        // For example, with values 1, 4 and 6 chosen, adding 3 finds 4 at index 1
                        // and inserts there, giving 1, 3, 4, 6. Adding 7 finds no larger value and
                        // appends it. Enum values compare by their underlying numbers.
                        for (int i = 0; i < mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow.Count; i++)
                        {
                            if (statItem < mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow[i])
                            {
                                inPosition = i;
                                wasAdded = true;
                                break;
                            }
                        }
                        if (wasAdded)
                        {
                            mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow.Insert(inPosition, statItem);
                        }
                        else
                        {
                            mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticItemsToShow.Add(statItem);
                        }
                    }
                    // The box layout is rebuilt for every sensor, not only the selected one.
                    UpdateColsAndRowsOfDisplayRects();
                }
            }
        }

        private void gridVisibleStatClasses_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (this.gridVisibleStatClasses.CurrentCell is DataGridViewCheckBoxCell)
            {
                this.gridVisibleStatClasses.EndEdit();

                bool show;
                // These are the same guards as in the item handler, with the upper row bound taken
                // from the class table.
                if (e.RowIndex >= 0 && e.RowIndex < VehicleClassesStrings.Count && mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey) && Boolean.TryParse(this.gridVisibleStatClasses.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString(), out show))
                {
                    // The class is found by the dictionary's key order, which is also the order
                    // used to fill the grid.
                    VehicleClasses vehClasses = VehicleClassesStrings.Keys.ToArray()[e.RowIndex];
                    if (mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow.Contains(vehClasses) && !show)
                    {
                        mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow.Remove(vehClasses);
                    }
                    else if (!mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow.Contains(vehClasses) && show)
                    {
                        // Same sorted insertion as for statistic items, ordered by VehicleClasses
                        // value.
                        bool wasAdded = false;
                        int inPosition = 0;
                        for (int i = 0; i < mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow.Count; i++)
                        {
                            // For example, with Undefined and Truck chosen, adding Bike is placed
                            // before Truck and after Undefined, following the Add order of the
                            // class table.
                            if (vehClasses < mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow[i])
                            {
                                inPosition = i;
                                wasAdded = true;
                                break;
                            }
                        }
                        if (wasAdded)
                        {
                            mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow.Insert(inPosition, vehClasses);
                        }
                        else
                        {
                            mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.VehicleClassesToShow.Add(vehClasses);
                        }
                    }
                    // The boxes of every sensor are resized so that they show the new set of
                    // classes.
                    UpdateColsAndRowsOfDisplayRects();
                }
            }
        }

        #endregion
        #region Update methods
       /// <summary>
       /// Assumes the selected sensor has all 4 x 8 boxes; no entry in the table is checked for
       /// null.
       /// </summary>
       private void UpdateHelpLinesOfDisplayRects(bool show)
        {
            // Without a selected sensor no box changes its help lines.
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Here the outer index i is the measurement line, matching the [line][lane]
                    // layout used elsewhere.
                    mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticsDisplayRectList[i][j].UpdateHelpLines(show);
                }
            }
        }

        /// <summary>
        /// Pushes the chosen classes and items into every box of every sensor, both the on-form
        /// boxes and the TMStatViewer copies. Each box can then size its rows and columns.
        /// </summary>
        private void UpdateColsAndRowsOfDisplayRects()
        {
            // The cast requires Settings to be a TargetDrawSettings, and an InvalidCastException
            // ends the method otherwise. The class description is fetched once and shared by all
            // 64 updates per sensor.
            ItemSetDescription<int> targetObjectClassDesc = ((TargetDrawSettings)mdxConfigControl.Settings).GetTargetObjectClassDescription();
            foreach (SpecificSensorSettings sensorSetting in mdxConfigControl.Settings.SensorSettings.Values)
            {
                StatisticsDisplaySettingsPerSensor statisticsDisplaySettings = sensorSetting.StatisticsDisplaySettings;
                if (statisticsDisplaySettings != null)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            // Both tables get identical arguments, so the on-form box and its
                            // viewer copy lay out the same rows and columns.
                            statisticsDisplaySettings.StatisticsDisplayRectList[i][j].UpdateColumnsAndRows(statisticsDisplaySettings.VehicleClassesToShow, statisticsDisplaySettings.StatisticItemsToShow, DataToDisplay.StatisticItemsStrings, targetObjectClassDesc);
                            statisticsDisplaySettings.TMStatViewerStatRectlist[i][j].UpdateColumnsAndRows(statisticsDisplaySettings.VehicleClassesToShow, statisticsDisplaySettings.StatisticItemsToShow, DataToDisplay.StatisticItemsStrings, targetObjectClassDesc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only raises UserChangedStatisticsDisplays; the listener is the one that redraws.
        /// </summary>
        private void UpdateDrawing()
        {
            // Without subscribers nothing happens. The sender is this control and the arguments
            // carry no data.
            if (UserChangedStatisticsDisplays != null)
            {
                UserChangedStatisticsDisplays(this, new EventArgs());
            }
        }
        /// <summary>
        /// Raised on any change that moves or reshapes what is drawn: box moves or resizes, camera
        /// changes and ShowLines changes.
        /// </summary>
        public event EventHandler UserChangedStatisticsDisplays;
        #endregion
        #region StatisticInfoRect update methods
        delegate void UpdateGridValuesInvoked(object[, ,,] statisticsData, int nrLanes, int nrMeasLines, int nrClasses, string dateTime, int useKPH);
        /// <summary>
        /// Called with each incoming frame. The lock guards the list against DoRedrawCustom. A
        /// clone is sent out so that later updates to the stored entry do not change what consumers
        /// receive. doRedraw marks that the boxes must be refilled.
        /// </summary>
        internal void UpdateGridValuesOfDisplayRects(object[, ,,] statisticsData, int sensorNr, int sensorID, int busID, int frameID, int nrLanes, int nrMeasLines, int nrClasses, string dateTime, int useKPH, uint seconds, uint microseconds,int sensorKey)
        {
            // For example, frame data for sensorNr 3 arriving at an empty list adds four entries,
            // for indices 0 to 3, and updates only index 3.
            lock (displayDataLock)
            {
                //lets add the sensornr indices first if necessary
                 while(dataToDisplay.Count<=sensorNr)
                {
                    dataToDisplay.Add(new DataToDisplay());
                }
                
                dataToDisplay[sensorNr].Update(statisticsData, sensorID, busID, frameID, nrLanes, nrMeasLines, useKPH, seconds, microseconds, sensorKey);

                //lets create a copy for the external clients
                DataToDisplay copy = dataToDisplay[sensorNr].Clone() as DataToDisplay;
                // Sending runs on a thread pool thread so the caller is not blocked. Sends
                // share statisticFrameCommand and run one at a time.
                Task.Run(() =>
                    {
                        // The lambda captures its own clone, so each queued send carries the frame
                        // it was created for, even when newer frames have arrived since.
                        SendOutStatisticFrame(copy);
                    });
            }
            // The flag is set after the lock is released. DoRedrawCustom then reads the stored
            // values.
            doRedraw = true;
        }

        /// <summary>
        /// Reuses a single DataEventArgs, created on first use, that wraps the shared command.
        /// </summary>
        private void SendOutStatisticFrame(DataToDisplay copy)
        {
            // Locking on the shared command keeps one send's Clear and Add from interleaving with
            // another's, so each raise sees exactly one parameter.
            lock (statisticFrameCommand)
            {
                statisticFrameCommand.Parameters.Clear();
                statisticFrameCommand.Parameters.Add(copy);
                if (statisticFrameCommandDataEventArgs == null)
                {
                    statisticFrameCommandDataEventArgs = new DataEventArgs(statisticFrameCommand);
                }
                // The event is raised on the pool thread while the lock is held. A receiver that
                // touches the UI must marshal itself, and a slow receiver delays every later send.
                TMConfigForm.CommandOutput.RaiseNewDataEvent(statisticFrameCommandDataEventArgs);
            }
        }

        /// <summary>
        /// The overload without frame metadata stores only the values and the countdown, and it
        /// does not send a frame out.
        /// </summary>
        internal void UpdateGridValuesOfDisplayRects(object[, ,,] statisticsData, int sensorNr, int nrLanes, int nrMeasLines, int nrClasses, int countDownValue)
        {
            // Guarded by the same lock as the full overload, so the two overloads never write the
            // list at the same time.
            lock (displayDataLock)
            {
                //lets add the sensornr indices first if necessary
                while (dataToDisplay.Count <= sensorNr)
                {
                    dataToDisplay.Add(new DataToDisplay());
                }

                dataToDisplay[sensorNr].Update(statisticsData, nrLanes, nrMeasLines);
                // The countdown is written directly to the field, and DoRedrawCustom reads it back
                // through CountDownValue.
                dataToDisplay[sensorNr].countDownValue = countDownValue;
            }
            doRedraw = true;
        }

        /// <summary>
        /// Fills the box cells from dataToDisplay. The data is indexed [class, lane, measLine,
        /// item]. Column 0 holds item names, and class k goes to column r + 1. Because r is
        /// incremented for skipped classes as well, r always equals k. Only 16 classes and 8 items
        /// are read.
        /// </summary>
        protected override void DoRedrawCustom()
        {
            try
            {
                foreach (SpecificSensorSettings sensorSetting in mdxConfigControl.Settings.SensorSettings.Values)
                {
                    StatisticsDisplaySettingsPerSensor statisticsDisplaySettings = sensorSetting.StatisticsDisplaySettings;
                    // Sensors whose SensorNr has no entry yet are skipped until their first frame
                    // arrives.
                    if (statisticsDisplaySettings != null && dataToDisplay.Count > sensorSetting.SensorNr)
                    {
                        // The loops stop at both the frame's own line and lane counts and the 4 x
                        // 8 table bounds.
                        for (int j = 0; j < dataToDisplay[sensorSetting.SensorNr].NrMeasLines && j < 4; j++)
                        {
                            for (int i = 0; i < dataToDisplay[sensorSetting.SensorNr].NrLanes && i < 8; i++)
                            {
                                // check for validity - last frame of stream could contain invalid data (e.g. nr meas lines not valid)
                                if (((object[, , ,])dataToDisplay[sensorSetting.SensorNr].StatisticsData).GetLength(1) > i && ((object[, , ,])dataToDisplay[sensorSetting.SensorNr].StatisticsData).GetLength(2) > j)
                                {
                                    // The on-form box is written only while it is visible, but the
                                    // viewer copy is updated every time.
                                    if (statisticsDisplaySettings.StatisticsDisplayRectList[j][i].Visible)
                                        statisticsDisplaySettings.StatisticsDisplayRectList[j][i].UpdateDateTimeLabel(((TimedTickedObject)dataToDisplay[sensorSetting.SensorNr]).DateTimeString, dataToDisplay[sensorSetting.SensorNr].CountDownValue);
                                    statisticsDisplaySettings.TMStatViewerStatRectlist[j][i].UpdateDateTimeLabel(((TimedTickedObject)dataToDisplay[sensorSetting.SensorNr]).DateTimeString, dataToDisplay[sensorSetting.SensorNr].CountDownValue);

                                    int r = 0;
                                    for (int k = 0; k < dataToDisplay[sensorSetting.SensorNr].NrClasses && k < 16; k++)
                                    {
                                        // For example, with classes 0 and 3 chosen, their values
                                        // go to columns 1 and 4, and columns 2 and 3 are not
                                        // written.
                                        if (!statisticsDisplaySettings.VehicleClassesToShow.Contains((VehicleClasses)k))
                                        {
                                            r++;
                                            continue;
                                        }

                                        bool wasvmax = false;
                                        bool wasvmin = false;

                                        // Counts only the chosen items, so the row is the item's
                                        // position among them. For example, with items 0, 2 and 6
                                        // chosen, they land in rows 0, 1 and 2.
                                        int displayRow = 0;

                                        for (int l = 0; l < 8; l++)
                                        {
                                            if (statisticsDisplaySettings.StatisticItemsToShow.Contains((StatisticItems)l))
                                            {
                                                //if min or max get unit of vlaues (kmh or mph)
                                                if (l == 6 && !wasvmax || l == 7 && !wasvmin)
                                                {
                                                    string NameString = DataToDisplay.StatisticItemsStrings[(StatisticItems)l];
                                                    // A UseKPH of 1 adds km/h and 0 adds mph; any other
                                                    // value leaves the name without a unit.
                                                    if (dataToDisplay[sensorSetting.SensorNr].UseKPH == 1)
                                                    {
                                                        NameString += " [km/h]";
                                                    }
                                                    else if (dataToDisplay[sensorSetting.SensorNr].UseKPH == 0)
                                                    {
                                                        NameString += " [mph]";
                                                    }

                                                    if (statisticsDisplaySettings.StatisticsDisplayRectList[j][i].Visible)
                                                        statisticsDisplaySettings.StatisticsDisplayRectList[j][i].UpdateCellValue(0, displayRow, NameString);
                                                    statisticsDisplaySettings.TMStatViewerStatRectlist[j][i].UpdateCellValue(0, displayRow, NameString);

                                                    if (l == 6)
                                                    {
                                                        wasvmax = true;
                                                    }
                                                    if (l == 7)
                                                    {
                                                        wasvmin = true;
                                                    }
                                                }

                                                // catch the special cases of occ.time, ta.time and headway
                                                if (l == 3 || l == 2 || l == 1)
                                                {
                                                    // For items 1, 2 and 3 only class 0 gets a value.
                                                    // Other classes skip the cell but still advance the
                                                    // row, so later items stay aligned.
                                                    if (k != 0)
                                                    {
                                                        displayRow++;
                                                        continue;
                                                    }
                                                }
                                                if (statisticsDisplaySettings.StatisticsDisplayRectList[j][i].Visible)
                                                    statisticsDisplaySettings.StatisticsDisplayRectList[j][i].UpdateCellValue(r + 1, displayRow, ((object[, , ,])dataToDisplay[sensorSetting.SensorNr].StatisticsData)[k, i, j, l]);
                                                statisticsDisplaySettings.TMStatViewerStatRectlist[j][i].UpdateCellValue(r + 1, displayRow, ((object[, , ,])dataToDisplay[sensorSetting.SensorNr].StatisticsData)[k, i, j, l]);
                                                displayRow++;
                                            }
                                        }
                                        // The column counter also advances for shown classes, so
                                        // the next class writes one column further to the right.
                                        r++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                //avoid  collection modification exceptions
            }
        }
        #endregion

        /// <summary>
        /// Applies the selected sensor's common size to all 32 of its boxes.
        /// </summary>
        private void btnSetCommonRectSize_Click(object sender, EventArgs e)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                // A sensor without display settings is left unchanged.
                if (mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings == null)
                {
                    return;
                }

                for (int j = 0; j < 4; j++)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        // The boxes take the stored CommonRectSize, which the pickers keep up to
                        // date. A size change on an on-form box raises SizeChanged, which requests
                        // a redraw.
                        mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.StatisticsDisplayRectList[j][i].SetSize(mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.CommonRectSize);
                    }
                }
            }
        }

        /// <summary>
        /// Despite its name, this handler sets the width from numRectWidth and keeps the height.
        /// </summary>
        private void numXPos_ValueChanged(object sender, EventArgs e)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                // Size is a struct, so the whole value is replaced. Assigning to the Width of the
                // returned copy would not reach the setting.
                mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.CommonRectSize = new Size(Convert.ToInt32(this.numRectWidth.Value), mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.CommonRectSize.Height);
            }
        }

        /// <summary>
        /// Sets the height from numRectHeight and keeps the width.
        /// </summary>
        private void numYPos_ValueChanged(object sender, EventArgs e)
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.CommonRectSize = new Size(mdxConfigControl.Settings.SensorSettings[SelectedKey].StatisticsDisplaySettings.CommonRectSize.Width, Convert.ToInt32(this.numRectHeight.Value));
            }
        }

        private void ConfigureStatisticsDisplaysControl_Load(object sender, EventArgs e)
        {
            // Box visibility is applied before the grids are shown, so boxes with Show off or a
            // disabled global switch start hidden.
            SetRectVisibility();

            this.colLaneNr.ToolTipText = global::DalraVio.Properties.Resources.colLaneNrToolTipText;
            this.colML0.ToolTipText = global::DalraVio.Properties.Resources.colML0ToolTipText;
            this.colML1.ToolTipText = global::DalraVio.Properties.Resources.colML1ToolTipText;
            this.colML2.ToolTipText = global::DalraVio.Properties.Resources.colML2ToolTipText;
            this.colML3.ToolTipText = global::DalraVio.Properties.Resources.colML3ToolTipText;

            // At start only the box grid and the read-out group are expanded; the other three
            // groups are collapsed.
            this.grpVisibleStatItems.IsCollapsed = true;
            this.grpVisibleVehicleClasses.IsCollapsed = true;
            this.grpVisibleStatisticRects.IsCollapsed = false;
            this.grpCommonStatisticBoxSize.IsCollapsed = true;
            this.grpStatisticsDataReadOut.IsCollapsed = false;

            // Start and end are both set to today and the current time, so the initial interval is
            // empty and passes the start-after-end check.
            dtpDateStart.Value = DateTime.Today;
            dtpTimeStart.Value = DateTime.Now;
            dtpDateEnd.Value = DateTime.Today;
            dtpTimeEnd.Value = DateTime.Now;
        }

        /// <summary>
        /// A box is visible only when the global ShowStatisticRects switch is on and the box's own
        /// Show flag is set.
        /// </summary>
        internal void SetRectVisibility()
        {
            // Runs over every sensor, not just the selected one, and expects each sensor's table
            // to hold all 32 boxes.
            foreach (SpecificSensorSettings sensorSetting in mdxConfigControl.Settings.SensorSettings.Values)
            {
                StatisticsDisplaySettingsPerSensor statisticsDisplaySettings = sensorSetting.StatisticsDisplaySettings;
                if (statisticsDisplaySettings != null)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            // For example, with ShowStatisticRects off every box is hidden
                            // whatever its Show flag. The flags themselves are kept, so switching
                            // back on restores the earlier choice.
                            statisticsDisplaySettings.StatisticsDisplayRectList[j][i].Visible = mdxConfigControl.Settings.ShowStatisticRects && statisticsDisplaySettings.StatisticsDisplayRectList[j][i].Show;
                            statisticsDisplaySettings.StatisticsDisplayRectList[j][i].Invalidate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the date from one picker and the time from another, reads them as local time and
        /// returns UTC. For example, 26.09 with 14:05:00 local becomes that instant in UTC.
        /// </summary>
        public DateTime GetIntervalStartDateTime
        {
            get
            {
                // Seconds are kept and milliseconds dropped, so two reads within the same second
                // return equal values.
                return new DateTime(
                    dtpDateStart.Value.Year,
                    dtpDateStart.Value.Month,
                    dtpDateStart.Value.Day,
                    dtpTimeStart.Value.Hour,
                    dtpTimeStart.Value.Minute,
                    dtpTimeStart.Value.Second,
                    DateTimeKind.Local).ToUniversalTime();
            }
        }

        /// <summary>
        /// Same construction from the end pickers. Both getters rebuild their value on each read,
        /// so the validation and the later log line read the pickers separately.
        /// </summary>
        public DateTime GetIntervalEndDateTime
        {
            get
            {
                return new DateTime(
                   dtpDateEnd.Value.Year,
                   dtpDateEnd.Value.Month,
                   dtpDateEnd.Value.Day,
                   dtpTimeEnd.Value.Hour,
                   dtpTimeEnd.Value.Minute,
                   dtpTimeEnd.Value.Second,
                   DateTimeKind.Local).ToUniversalTime();
            }
        }

        private void dtpDate_ValueChanged(object sender, EventArgs e)
        {

        }

        private void dtpTime_ValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Carries the chosen acquisition mode to subscribers of AcquireFramesClicked.
        /// </summary>
        public class AcquireFrameEventArgs : EventArgs
        {
            public AcquireFrameEventArgs(FrameAcquisitionMode frameAcquisitionMode)
            {
                FrameAcquisitionMode = frameAcquisitionMode;
            }

            public FrameAcquisitionMode FrameAcquisitionMode { get; set; }
        }

        public event EventHandler<AcquireFrameEventArgs> AcquireFramesClicked;
        /// <summary>
        /// For the interval mode, the button text serves as state. The first click starts the
        /// acquisition and shows the cancel text; the next click sends CancelGettingFrames. An
        /// interval whose start is after its end is rejected before any event is raised.
        /// </summary>
        private void btnAcquireFrames_Click(object sender, EventArgs e)
        {
            // With no subscriber the click does nothing: no validation, no log entry and no change
            // to the text.
            if (this.AcquireFramesClicked != null)
            {
                // Exactly one branch runs for a checked radio; if none is checked, the click has
                // no effect.
                if (radGetFrameAtGivenTime.Checked)
                {
                    AcquireFramesClicked(this, new AcquireFrameEventArgs(FrameAcquisitionMode.GetFrameAtGivenTime));
                }
                else if (radGetLastFrame.Checked)
                {
                    AcquireFramesClicked(this, new AcquireFrameEventArgs(FrameAcquisitionMode.GetLastFrame));
                }
                else if (radGetFramesForInterval.Checked)
                {
                    // Any text other than the start text, including the cancel text, takes the
                    // cancel branch. ResetAquireFramesButton brings the button back to the start
                    // state.
                    if (btnAcquireFrames.Text == global::DalraVio.Properties.Resources.btnAcquireFrames)
                    {
                        // For example, start 10:00 and end 09:00 on the same day is rejected; no
                        // event is raised and the button keeps its start text.
                        if (GetIntervalStartDateTime > GetIntervalEndDateTime)
                        {
                            ErrorManager.Instance.HandleError(global::DalraVio.Properties.Resources.errorStatisticsDataReadOutInterval, SwitchLevel.Error);
                            return;
                        }
                        // The log shows both ends in local time, although the getters return UTC.
                        LogFileManager.Instance.WriteToLogFile(String.Format(global::DalraVio.Properties.Resources.stringStatisticsDataReadOutInterval, GetIntervalStartDateTime.ToLocalTime().ToString(), GetIntervalEndDateTime.ToLocalTime().ToString()), SwitchLevel.Info);
                        AcquireFramesClicked(this, new AcquireFrameEventArgs(FrameAcquisitionMode.GetFramesAtGivenInterval));
                        // The text changes only after the event returns, so an exception in a
                        // subscriber leaves the start text in place.
                        btnAcquireFrames.Text = SmartFrame.WPF.Controls.Properties.Resources.btnCancelText;
                    }
                    else
                    {
                        AcquireFramesClicked(this, new AcquireFrameEventArgs(FrameAcquisitionMode.CancelGettingFrames));
                        btnAcquireFrames.Text = global::DalraVio.Properties.Resources.btnAcquireFrames;
                    }
                }
            }
        }

        /// <summary>
        /// Callable from any thread. It posts itself asynchronously to the button's thread and
        /// restores the start text.
        /// </summary>
        internal void ResetAquireFramesButton()
        {
            if (btnAcquireFrames.InvokeRequired)
            {
                // BeginInvoke does not wait, so on another thread the text changes later, on the
                // button's thread.
                btnAcquireFrames.BeginInvoke(new MethodInvoker(ResetAquireFramesButton));
                return;
            }
            btnAcquireFrames.Text = global::DalraVio.Properties.Resources.btnAcquireFrames;
        }

        /// <summary>
        /// Saves the chosen acquisition mode in the selected sensor's settings. The date pickers
        /// are then enabled to match.
        /// </summary>
        private void radGetFrames_CheckedChanged(object sender, EventArgs e)
        {
            // Each radio that changes state runs this handler. Every run reads all three radios,
            // so the stored mode ends up matching whichever one is checked.
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                SpecificSensorSettings sensorSetting = mdxConfigControl.Settings.SensorSettings[SelectedKey];

                if (radGetFrameAtGivenTime.Checked)
                {
                    sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode = FrameAcquisitionMode.GetFrameAtGivenTime;
                }
                else if (radGetFramesForInterval.Checked)
                {
                    sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode = FrameAcquisitionMode.GetFramesAtGivenInterval;
                }
                else
                {
                    // Reached when neither of the two other radios is checked, which includes the
                    // case of no radio checked at all.
                    sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode = FrameAcquisitionMode.GetLastFrame;
                }
            }

            UpdateGetFrameControlEnabling();
        }

        /// <summary>
        /// For example, GetLastFrame disables all four pickers, GetFrameAtGivenTime enables only
        /// the start pair, and the interval mode enables all four.
        /// </summary>
        private void UpdateGetFrameControlEnabling()
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                SpecificSensorSettings sensorSetting = mdxConfigControl.Settings.SensorSettings[SelectedKey];

                // The start pickers are used by both the at-time and interval modes; the end
                // pickers only by the interval mode.
                dtpDateStart.Enabled = sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode == FrameAcquisitionMode.GetFrameAtGivenTime ||
                    sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode == FrameAcquisitionMode.GetFramesAtGivenInterval;

                dtpTimeStart.Enabled = dtpDateStart.Enabled;

                dtpDateEnd.Enabled = sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode == FrameAcquisitionMode.GetFramesAtGivenInterval;

                dtpTimeEnd.Enabled = dtpDateEnd.Enabled;
            }
        }

        private void UpdateGetFramesControls()
        {
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                SpecificSensorSettings sensorSetting = mdxConfigControl.Settings.SensorSettings[SelectedKey];
                // Sets the radio buttons from the stored mode through UpdateRadioButton, which
                // receives the CheckedChanged handler.
                UpdateRadioButton(radGetLastFrame, sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode == FrameAcquisitionMode.GetLastFrame, radGetFrames_CheckedChanged);
                UpdateRadioButton(radGetFrameAtGivenTime, sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode == FrameAcquisitionMode.GetFrameAtGivenTime, radGetFrames_CheckedChanged);
                UpdateRadioButton(radGetFramesForInterval, sensorSetting.StatisticsDisplaySettings.FrameAcquisitionMode == FrameAcquisitionMode.GetFramesAtGivenInterval, radGetFrames_CheckedChanged);

                // Enabling is refreshed here too, so it matches the stored mode even when no radio
                // changes state.
                UpdateGetFrameControlEnabling();
            }
        }

        /// <summary>
        /// Each collapse-box handler enables Controls[1] of its own grid. The index is positional,
        /// so it depends on the order of the grid's child controls.
        /// </summary>
        private void grpVisibleStatItems_CollapseBoxClickedEvent(object sender)
        {
            gridVisibleStatisticItems.Controls[1].Enabled = true;
        }

        private void grpVisibleStatisticRects_CollapseBoxClickedEvent(object sender)
        {
            gridVisibleStatisticRects.Controls[1].Enabled = true;
        }

        private void grpVisibleVehicleClasses_CollapseBoxClickedEvent(object sender)
        {
            gridVisibleStatClasses.Controls[1].Enabled = true;
        }

        /// <summary>
        /// Unsubscribes from the 3D view and from the boxes before disposing the components. The
        /// view and the boxes can outlive this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the Load handler added by InitializeComponent.
                this.Load -= ConfigureStatisticsDisplaysControl_Load;
                
                if (mdxConfigControl != null)
                {
                    mdxConfigControl.CameraSetupChanged -= mdxConfigControl_CameraSetupChanged;
                    mdxConfigControl.ShowStatisticRectsClicked -= mdxConfigControl_ShowStatisticRectsClicked;
                    // Runs while the view reference is still set, because detachDisplayRects
                    // reaches the boxes through mdxConfigControl.Settings.
                    detachDisplayRects();
                }

                if (components != null)
                {
                    components.Dispose();
                }

                // Drops the reference to the host form, so a later UpdateAllControlsCustom no
                // longer touches it.
                tmConfigForm = null;
            }
            // The base cleanup runs on both paths, for disposing true and false.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three grids, the size group and the read-out group inside a top-down flow
        /// panel, in the order read-out, boxes, items, classes, size. It wires every grid, picker,
        /// radio, button and Load handler used above; the view's events are added in the
        /// constructor instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridVisibleStatisticItems = new System.Windows.Forms.DataGridView();
            this.colStatItem = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colShowStatItem = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.gridVisibleStatisticRects = new System.Windows.Forms.DataGridView();
            this.colLaneNr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colML0 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colML1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colML2 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colML3 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.gridVisibleStatClasses = new System.Windows.Forms.DataGridView();
            this.colVehicleClass = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colShowVehicleClass = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.grpCommonStatisticBoxSize = new SmartFrame.App.Controls.CollapsibleGroupBox();
            this.btnSetCommonBoxSize = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lblStatBoxHeight = new System.Windows.Forms.Label();
            this.numRectHeight = new System.Windows.Forms.NumericUpDown();
            this.lblStatBoxWidth = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.numRectWidth = new System.Windows.Forms.NumericUpDown();
            this.grpVisibleStatisticRects = new SmartFrame.App.Controls.CollapsibleGroupBox();
            this.grpVisibleStatItems = new SmartFrame.App.Controls.CollapsibleGroupBox();
            this.grpVisibleVehicleClasses = new SmartFrame.App.Controls.CollapsibleGroupBox();
            this.flpAllControls = new System.Windows.Forms.FlowLayoutPanel();
            this.grpStatisticsDataReadOut = new SmartFrame.App.Controls.CollapsibleGroupBox();
            this.radGetFramesForInterval = new System.Windows.Forms.RadioButton();
            this.dtpTimeEnd = new System.Windows.Forms.DateTimePicker();
            this.dtpDateEnd = new System.Windows.Forms.DateTimePicker();
            this.radGetFrameAtGivenTime = new System.Windows.Forms.RadioButton();
            this.radGetLastFrame = new System.Windows.Forms.RadioButton();
            this.btnAcquireFrames = new System.Windows.Forms.Button();
            this.dtpTimeStart = new System.Windows.Forms.DateTimePicker();
            this.dtpDateStart = new System.Windows.Forms.DateTimePicker();
            ((System.ComponentModel.ISupportInitialize)(this.gridVisibleStatisticItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridVisibleStatisticRects)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridVisibleStatClasses)).BeginInit();
            this.grpCommonStatisticBoxSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRectHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRectWidth)).BeginInit();
            this.grpVisibleStatisticRects.SuspendLayout();
            this.grpVisibleStatItems.SuspendLayout();
            this.grpVisibleVehicleClasses.SuspendLayout();
            this.flpAllControls.SuspendLayout();
            this.grpStatisticsDataReadOut.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridVisibleStatisticItems
            // 
            this.gridVisibleStatisticItems.AllowUserToAddRows = false;
            this.gridVisibleStatisticItems.AllowUserToDeleteRows = false;
            this.gridVisibleStatisticItems.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.gridVisibleStatisticItems.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridVisibleStatisticItems.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colStatItem,
            this.colShowStatItem});
            this.gridVisibleStatisticItems.Location = new System.Drawing.Point(2, 19);
            this.gridVisibleStatisticItems.Name = "gridVisibleStatisticItems";
            this.gridVisibleStatisticItems.RowHeadersVisible = false;
            this.gridVisibleStatisticItems.RowTemplate.Height = 18;
            this.gridVisibleStatisticItems.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gridVisibleStatisticItems.Size = new System.Drawing.Size(167, 169);
            this.gridVisibleStatisticItems.TabIndex = 10;
            this.gridVisibleStatisticItems.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridVisibleStatisticItems_CellMouseUp);
            // 
            // colStatItem
            // 
            this.colStatItem.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colStatItem.HeaderText = "Statistic Item";
            this.colStatItem.Name = "colStatItem";
            this.colStatItem.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colStatItem.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colShowStatItem
            // 
            this.colShowStatItem.HeaderText = "Show";
            this.colShowStatItem.Name = "colShowStatItem";
            this.colShowStatItem.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colShowStatItem.Width = 50;
            // 
            // gridVisibleStatisticRects
            // 
            this.gridVisibleStatisticRects.AllowUserToAddRows = false;
            this.gridVisibleStatisticRects.AllowUserToDeleteRows = false;
            this.gridVisibleStatisticRects.AllowUserToResizeRows = false;
            this.gridVisibleStatisticRects.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.gridVisibleStatisticRects.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.gridVisibleStatisticRects.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridVisibleStatisticRects.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colLaneNr,
            this.colML0,
            this.colML1,
            this.colML2,
            this.colML3});
            this.gridVisibleStatisticRects.Location = new System.Drawing.Point(3, 19);
            this.gridVisibleStatisticRects.Name = "gridVisibleStatisticRects";
            this.gridVisibleStatisticRects.RowHeadersVisible = false;
            this.gridVisibleStatisticRects.RowTemplate.Height = 18;
            this.gridVisibleStatisticRects.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gridVisibleStatisticRects.Size = new System.Drawing.Size(165, 165);
            this.gridVisibleStatisticRects.TabIndex = 12;
            this.gridVisibleStatisticRects.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridVisibleStatisticRects_CellMouseUp);
            // 
            // colLaneNr
            // 
            this.colLaneNr.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLaneNr.HeaderText = "";
            this.colLaneNr.Name = "colLaneNr";
            this.colLaneNr.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colLaneNr.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colML0
            // 
            this.colML0.FillWeight = 150.5996F;
            this.colML0.HeaderText = "ML0";
            this.colML0.Name = "colML0";
            this.colML0.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colML0.Width = 34;
            // 
            // colML1
            // 
            this.colML1.FillWeight = 119.5844F;
            this.colML1.HeaderText = "ML1";
            this.colML1.Name = "colML1";
            this.colML1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colML1.Width = 34;
            // 
            // colML2
            // 
            this.colML2.FillWeight = 84.61823F;
            this.colML2.HeaderText = "ML2";
            this.colML2.Name = "colML2";
            this.colML2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colML2.Width = 34;
            // 
            // colML3
            // 
            this.colML3.FillWeight = 45.19774F;
            this.colML3.HeaderText = "ML3";
            this.colML3.Name = "colML3";
            this.colML3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colML3.Width = 34;
            // 
            // gridVisibleStatClasses
            // 
            this.gridVisibleStatClasses.AllowUserToAddRows = false;
            this.gridVisibleStatClasses.AllowUserToDeleteRows = false;
            this.gridVisibleStatClasses.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.gridVisibleStatClasses.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridVisibleStatClasses.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colVehicleClass,
            this.colShowVehicleClass});
            this.gridVisibleStatClasses.Location = new System.Drawing.Point(2, 19);
            this.gridVisibleStatClasses.Name = "gridVisibleStatClasses";
            this.gridVisibleStatClasses.RowHeadersVisible = false;
            this.gridVisibleStatClasses.RowTemplate.Height = 18;
            this.gridVisibleStatClasses.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gridVisibleStatClasses.Size = new System.Drawing.Size(167, 115);
            this.gridVisibleStatClasses.TabIndex = 15;
            this.gridVisibleStatClasses.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridVisibleStatClasses_CellMouseUp);
            // 
            // colVehicleClass
            // 
            this.colVehicleClass.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colVehicleClass.HeaderText = "Vehicle Class";
            this.colVehicleClass.Name = "colVehicleClass";
            this.colVehicleClass.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colVehicleClass.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colShowVehicleClass
            // 
            this.colShowVehicleClass.HeaderText = "Show";
            this.colShowVehicleClass.Name = "colShowVehicleClass";
            this.colShowVehicleClass.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colShowVehicleClass.Width = 50;
            // 
            // grpCommonStatisticBoxSize
            // 
            this.grpCommonStatisticBoxSize.Controls.Add(this.btnSetCommonBoxSize);
            this.grpCommonStatisticBoxSize.Controls.Add(this.label2);
            this.grpCommonStatisticBoxSize.Controls.Add(this.lblStatBoxHeight);
            this.grpCommonStatisticBoxSize.Controls.Add(this.numRectHeight);
            this.grpCommonStatisticBoxSize.Controls.Add(this.lblStatBoxWidth);
            this.grpCommonStatisticBoxSize.Controls.Add(this.label1);
            this.grpCommonStatisticBoxSize.Controls.Add(this.numRectWidth);
            this.grpCommonStatisticBoxSize.Location = new System.Drawing.Point(3, 723);
            this.grpCommonStatisticBoxSize.Name = "grpCommonStatisticBoxSize";
            this.grpCommonStatisticBoxSize.Size = new System.Drawing.Size(172, 94);
            this.grpCommonStatisticBoxSize.TabIndex = 16;
            this.grpCommonStatisticBoxSize.TabStop = false;
            this.grpCommonStatisticBoxSize.Text = "Common Statistic Box Size";
            // 
            // btnSetCommonBoxSize
            // 
            this.btnSetCommonBoxSize.Location = new System.Drawing.Point(6, 65);
            this.btnSetCommonBoxSize.Name = "btnSetCommonBoxSize";
            this.btnSetCommonBoxSize.Size = new System.Drawing.Size(154, 23);
            this.btnSetCommonBoxSize.TabIndex = 18;
            this.btnSetCommonBoxSize.Text = "Set Common Box Size";
            this.btnSetCommonBoxSize.UseVisualStyleBackColor = true;
            this.btnSetCommonBoxSize.Click += new System.EventHandler(this.btnSetCommonRectSize_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(120, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(24, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "[px]";
            // 
            // lblStatBoxHeight
            // 
            this.lblStatBoxHeight.AutoSize = true;
            this.lblStatBoxHeight.Location = new System.Drawing.Point(6, 44);
            this.lblStatBoxHeight.Name = "lblStatBoxHeight";
            this.lblStatBoxHeight.Size = new System.Drawing.Size(41, 13);
            this.lblStatBoxHeight.TabIndex = 16;
            this.lblStatBoxHeight.Text = "Height:";
            // 
            // numRectHeight
            // 
            this.numRectHeight.Location = new System.Drawing.Point(50, 42);
            this.numRectHeight.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numRectHeight.Name = "numRectHeight";
            this.numRectHeight.Size = new System.Drawing.Size(64, 20);
            this.numRectHeight.TabIndex = 14;
            this.numRectHeight.Value = new decimal(new int[] {
            162,
            0,
            0,
            0});
            this.numRectHeight.ValueChanged += new System.EventHandler(this.numYPos_ValueChanged);
            // 
            // lblStatBoxWidth
            // 
            this.lblStatBoxWidth.AutoSize = true;
            this.lblStatBoxWidth.Location = new System.Drawing.Point(6, 21);
            this.lblStatBoxWidth.Name = "lblStatBoxWidth";
            this.lblStatBoxWidth.Size = new System.Drawing.Size(38, 13);
            this.lblStatBoxWidth.TabIndex = 13;
            this.lblStatBoxWidth.Text = "Width:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(120, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(24, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "[px]";
            // 
            // numRectWidth
            // 
            this.numRectWidth.Location = new System.Drawing.Point(50, 19);
            this.numRectWidth.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numRectWidth.Name = "numRectWidth";
            this.numRectWidth.Size = new System.Drawing.Size(64, 20);
            this.numRectWidth.TabIndex = 11;
            this.numRectWidth.Value = new decimal(new int[] {
            250,
            0,
            0,
            0});
            this.numRectWidth.ValueChanged += new System.EventHandler(this.numXPos_ValueChanged);
            // 
            // grpVisibleStatisticRects
            // 
            this.grpVisibleStatisticRects.Controls.Add(this.gridVisibleStatisticRects);
            this.grpVisibleStatisticRects.Location = new System.Drawing.Point(3, 180);
            this.grpVisibleStatisticRects.Name = "grpVisibleStatisticRects";
            this.grpVisibleStatisticRects.Size = new System.Drawing.Size(172, 190);
            this.grpVisibleStatisticRects.TabIndex = 17;
            this.grpVisibleStatisticRects.TabStop = false;
            this.grpVisibleStatisticRects.Text = "Visible Statistic Info Boxes:";
            this.grpVisibleStatisticRects.CollapseBoxClickedEvent += new SmartFrame.App.Controls.CollapsibleGroupBox.CollapseBoxClickedEventHandler(this.grpVisibleStatisticRects_CollapseBoxClickedEvent);
            // 
            // grpVisibleStatItems
            // 
            this.grpVisibleStatItems.Controls.Add(this.gridVisibleStatisticItems);
            this.grpVisibleStatItems.Location = new System.Drawing.Point(3, 376);
            this.grpVisibleStatItems.Name = "grpVisibleStatItems";
            this.grpVisibleStatItems.Size = new System.Drawing.Size(172, 194);
            this.grpVisibleStatItems.TabIndex = 18;
            this.grpVisibleStatItems.TabStop = false;
            this.grpVisibleStatItems.Text = "Visible Statistic Items:";
            this.grpVisibleStatItems.CollapseBoxClickedEvent += new SmartFrame.App.Controls.CollapsibleGroupBox.CollapseBoxClickedEventHandler(this.grpVisibleStatItems_CollapseBoxClickedEvent);
            // 
            // grpVisibleVehicleClasses
            // 
            this.grpVisibleVehicleClasses.Controls.Add(this.gridVisibleStatClasses);
            this.grpVisibleVehicleClasses.Location = new System.Drawing.Point(3, 576);
            this.grpVisibleVehicleClasses.Name = "grpVisibleVehicleClasses";
            this.grpVisibleVehicleClasses.Size = new System.Drawing.Size(172, 141);
            this.grpVisibleVehicleClasses.TabIndex = 19;
            this.grpVisibleVehicleClasses.TabStop = false;
            this.grpVisibleVehicleClasses.Text = "Visible Vehicle Classes:";
            this.grpVisibleVehicleClasses.CollapseBoxClickedEvent += new SmartFrame.App.Controls.CollapsibleGroupBox.CollapseBoxClickedEventHandler(this.grpVisibleVehicleClasses_CollapseBoxClickedEvent);
            // 
            // flpAllControls
            // 
            this.flpAllControls.AutoSize = true;
            this.flpAllControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpAllControls.Controls.Add(this.grpStatisticsDataReadOut);
            this.flpAllControls.Controls.Add(this.grpVisibleStatisticRects);
            this.flpAllControls.Controls.Add(this.grpVisibleStatItems);
            this.flpAllControls.Controls.Add(this.grpVisibleVehicleClasses);
            this.flpAllControls.Controls.Add(this.grpCommonStatisticBoxSize);
            this.flpAllControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpAllControls.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpAllControls.Location = new System.Drawing.Point(0, 0);
            this.flpAllControls.Name = "flpAllControls";
            this.flpAllControls.Size = new System.Drawing.Size(178, 820);
            this.flpAllControls.TabIndex = 11;
            // 
            // grpStatisticsDataReadOut
            // 
            this.grpStatisticsDataReadOut.Controls.Add(this.radGetFramesForInterval);
            this.grpStatisticsDataReadOut.Controls.Add(this.dtpTimeEnd);
            this.grpStatisticsDataReadOut.Controls.Add(this.dtpDateEnd);
            this.grpStatisticsDataReadOut.Controls.Add(this.radGetFrameAtGivenTime);
            this.grpStatisticsDataReadOut.Controls.Add(this.radGetLastFrame);
            this.grpStatisticsDataReadOut.Controls.Add(this.btnAcquireFrames);
            this.grpStatisticsDataReadOut.Controls.Add(this.dtpTimeStart);
            this.grpStatisticsDataReadOut.Controls.Add(this.dtpDateStart);
            this.grpStatisticsDataReadOut.Location = new System.Drawing.Point(3, 3);
            this.grpStatisticsDataReadOut.Name = "grpStatisticsDataReadOut";
            this.grpStatisticsDataReadOut.Size = new System.Drawing.Size(172, 171);
            this.grpStatisticsDataReadOut.TabIndex = 19;
            this.grpStatisticsDataReadOut.TabStop = false;
            this.grpStatisticsDataReadOut.Text = "Statistics Data Read-Out";
            // 
            // radGetFramesForInterval
            // 
            this.radGetFramesForInterval.AutoSize = true;
            this.radGetFramesForInterval.Location = new System.Drawing.Point(6, 117);
            this.radGetFramesForInterval.Name = "radGetFramesForInterval";
            this.radGetFramesForInterval.Size = new System.Drawing.Size(157, 17);
            this.radGetFramesForInterval.TabIndex = 26;
            this.radGetFramesForInterval.TabStop = true;
            this.radGetFramesForInterval.Text = "Get frames for given interval";
            this.radGetFramesForInterval.UseVisualStyleBackColor = true;
            this.radGetFramesForInterval.CheckedChanged += new System.EventHandler(this.radGetFrames_CheckedChanged);
            // 
            // dtpTimeEnd
            // 
            this.dtpTimeEnd.CustomFormat = "hh:mm";
            this.dtpTimeEnd.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpTimeEnd.Location = new System.Drawing.Point(95, 91);
            this.dtpTimeEnd.Name = "dtpTimeEnd";
            this.dtpTimeEnd.ShowUpDown = true;
            this.dtpTimeEnd.Size = new System.Drawing.Size(71, 20);
            this.dtpTimeEnd.TabIndex = 25;
            this.dtpTimeEnd.Value = new System.DateTime(2013, 9, 26, 0, 0, 0, 0);
            // 
            // dtpDateEnd
            // 
            this.dtpDateEnd.CustomFormat = "d.MM.y h:mm";
            this.dtpDateEnd.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpDateEnd.Location = new System.Drawing.Point(6, 91);
            this.dtpDateEnd.MaxDate = new System.DateTime(2033, 12, 31, 0, 0, 0, 0);
            this.dtpDateEnd.MinDate = new System.DateTime(2013, 9, 1, 0, 0, 0, 0);
            this.dtpDateEnd.Name = "dtpDateEnd";
            this.dtpDateEnd.Size = new System.Drawing.Size(83, 20);
            this.dtpDateEnd.TabIndex = 24;
            this.dtpDateEnd.Value = new System.DateTime(2013, 9, 26, 0, 0, 0, 0);
            // 
            // radGetFrameAtGivenTime
            // 
            this.radGetFrameAtGivenTime.AutoSize = true;
            this.radGetFrameAtGivenTime.Location = new System.Drawing.Point(6, 42);
            this.radGetFrameAtGivenTime.Name = "radGetFrameAtGivenTime";
            this.radGetFrameAtGivenTime.Size = new System.Drawing.Size(134, 17);
            this.radGetFrameAtGivenTime.TabIndex = 23;
            this.radGetFrameAtGivenTime.TabStop = true;
            this.radGetFrameAtGivenTime.Text = "Get frame at given time";
            this.radGetFrameAtGivenTime.UseVisualStyleBackColor = true;
            this.radGetFrameAtGivenTime.CheckedChanged += new System.EventHandler(this.radGetFrames_CheckedChanged);
            // 
            // radGetLastFrame
            // 
            this.radGetLastFrame.AutoSize = true;
            this.radGetLastFrame.Location = new System.Drawing.Point(6, 19);
            this.radGetLastFrame.Name = "radGetLastFrame";
            this.radGetLastFrame.Size = new System.Drawing.Size(90, 17);
            this.radGetLastFrame.TabIndex = 22;
            this.radGetLastFrame.TabStop = true;
            this.radGetLastFrame.Text = "Get last frame";
            this.radGetLastFrame.UseVisualStyleBackColor = true;
            this.radGetLastFrame.CheckedChanged += new System.EventHandler(this.radGetFrames_CheckedChanged);
            // 
            // btnAcquireFrames
            // 
            this.btnAcquireFrames.Location = new System.Drawing.Point(6, 140);
            this.btnAcquireFrames.Name = "btnAcquireFrames";
            this.btnAcquireFrames.Size = new System.Drawing.Size(157, 23);
            this.btnAcquireFrames.TabIndex = 21;
            this.btnAcquireFrames.Text = "Acquire Frame(s)";
            this.btnAcquireFrames.UseVisualStyleBackColor = true;
            this.btnAcquireFrames.Click += new System.EventHandler(this.btnAcquireFrames_Click);
            // 
            // dtpTimeStart
            // 
            this.dtpTimeStart.CustomFormat = "hh:mm";
            this.dtpTimeStart.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtpTimeStart.Location = new System.Drawing.Point(95, 65);
            this.dtpTimeStart.Name = "dtpTimeStart";
            this.dtpTimeStart.ShowUpDown = true;
            this.dtpTimeStart.Size = new System.Drawing.Size(71, 20);
            this.dtpTimeStart.TabIndex = 20;
            this.dtpTimeStart.Value = new System.DateTime(2013, 9, 26, 0, 0, 0, 0);
            this.dtpTimeStart.ValueChanged += new System.EventHandler(this.dtpTime_ValueChanged);
            // 
            // dtpDateStart
            // 
            this.dtpDateStart.CustomFormat = "d.MM.y h:mm";
            this.dtpDateStart.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpDateStart.Location = new System.Drawing.Point(6, 65);
            this.dtpDateStart.MaxDate = new System.DateTime(2033, 12, 31, 0, 0, 0, 0);
            this.dtpDateStart.MinDate = new System.DateTime(2013, 9, 1, 0, 0, 0, 0);
            this.dtpDateStart.Name = "dtpDateStart";
            this.dtpDateStart.Size = new System.Drawing.Size(83, 20);
            this.dtpDateStart.TabIndex = 19;
            this.dtpDateStart.Value = new System.DateTime(2013, 9, 26, 0, 0, 0, 0);
            this.dtpDateStart.ValueChanged += new System.EventHandler(this.dtpDate_ValueChanged);
            // 
            // ConfigureStatisticsDisplaysControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flpAllControls);
            this.Name = "ConfigureStatisticsDisplaysControl";
            this.Size = new System.Drawing.Size(178, 820);
            this.Load += new System.EventHandler(this.ConfigureStatisticsDisplaysControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridVisibleStatisticItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridVisibleStatisticRects)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridVisibleStatClasses)).EndInit();
            this.grpCommonStatisticBoxSize.ResumeLayout(false);
            this.grpCommonStatisticBoxSize.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRectHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRectWidth)).EndInit();
            this.grpVisibleStatisticRects.ResumeLayout(false);
            this.grpVisibleStatItems.ResumeLayout(false);
            this.grpVisibleVehicleClasses.ResumeLayout(false);
            this.flpAllControls.ResumeLayout(false);
            this.grpStatisticsDataReadOut.ResumeLayout(false);
            this.grpStatisticsDataReadOut.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
