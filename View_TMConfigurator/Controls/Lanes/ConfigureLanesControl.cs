/*
 * Edits the traffic lanes of the selected sensor in a WinForms panel and renders them, their help
 * lines and drag markers into the MDX configurator view. The lane list in
 * mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings is the one model: the grid,
 * the general width, X and length boxes, the default-lane buttons and marker drags write into it,
 * and most then call OnUserChangedSettings and UpdateDrawing. UpdateLinesAndStringCustom turns
 * each lane into lines and strings and caches them per Lane until that lane's NeedsRedraw flag is
 * set; it clears those flags when it finishes. RedrawTableAndControls writes the model back into
 * the grid with the grid's change handlers detached, so a refresh does not write into the model
 * again. Drag handling sets doNotUpdateDrawing while it edits, so the redraw runs once at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Windows;
using Microsoft.DirectX;
using SmartFrame.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrameConfigurator.Properties;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Lanes
{

    public partial class ConfigureLanesControl : ConfigureLanesControlProxy
    {
        /// <summary>
        /// While true, UpdateDrawing returns at once. mdxConfigControl_LineEndClicked sets it for
        /// one drag update, so any handler here that ends in UpdateDrawing and runs during that
        /// update does not refresh the grid and view halfway through. The drag handler clears it
        /// and then redraws once.
        /// </summary>
        bool doNotUpdateDrawing = false;

        /// <summary>
        /// Pending-refresh flags set by UpdateTable and consumed by DoRedrawCustom: redrawTable
        /// requests a grid refresh, and redrawControls also requests that the general boxes and
        /// checkboxes be reloaded from the settings.
        /// </summary>
        bool redrawTable = false;
        bool redrawControls = false;

        /// <summary>
        /// Coordinate label for the line end being dragged. mdxConfigControl_LineEndClicked sets
        /// its text and position and clears it for point 0 or when the drag is deselected. It is
        /// added to the output only while the selected sensor's lanes are drawn.
        /// </summary>
        MDXControl.String2D lineEndCoordinateString = new MDXControl.String2D(LineTypes.HelpLine, new System.Drawing.PointF(0, 0), string.Empty);

        /// We buffer the bended lane lines and strings, so that they don't need to be recalculated all the time
        internal Dictionary<Lane, List<Line2D>> BufferedLanesLines = new Dictionary<Lane, List<Line2D>>();
        /// <summary>
        /// Both caches are keyed by the Lane instance, and every method here locks them together,
        /// lines first and strings second; keeping that one order prevents a lock-order deadlock if
        /// they are used from several threads. Entries are dropped when a lane is deleted, replaced
        /// by defaults or its sensor is removed.
        /// </summary>
        internal Dictionary<Lane, List<String2D>> BufferedLanesStrings = new Dictionary<Lane, List<String2D>>();

        #region Constructors

        /// <summary>
        /// Creates a new LaneControlPanel
        /// </summary>
        /// <param name="mdxConfigControl">The MDXDrawControl instance</param>
        public ConfigureLanesControl(MDXControl.MDXTMConfiguratorControl mdxConfigControl) :
            base(mdxConfigControl)
        {
            // The controls must exist before the view events are subscribed, because both handlers
            // read gridLanes and other designer controls. Dispose in the designer part
            // unsubscribes the same two handlers.
            InitializeComponent();

            this.mdxConfigControl.LineEndClicked += new EventHandler<LineEndMovedEventArgs>(mdxConfigControl_LineEndClicked);
            this.mdxConfigControl.BezierDebugLineClicked += new EventHandler<MouseEventArgs>(this.mdxConfigControl_BezierDebugLineClicked);

            // The bending tools start collapsed; UpdateAllControlsCustom also hides the whole
            // group while lane bending is off.
            this.grpApplyBending.IsCollapsed = true;
        }
        #endregion


        #region Event-Handling
        /// <summary>
        /// Edits the control polygon of the lane in the grid's current row at a clicked position. A
        /// click near an interior control point removes that point, and a click near a polygon
        /// segment inserts a new point into it. Removal only happens above four points and
        /// insertion only below six, so a polygon that starts in that range stays between four and
        /// six points.
        /// </summary>
        private void mdxConfigControl_BezierDebugLineClicked(object sender, MouseEventArgs e)
        {
            // Control points are stored relative to the lane origin (XPos, YPos), so every
            // comparison below adds those offsets to get world coordinates.
            Lane sl = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[this.gridLanes.CurrentCell.RowIndex];

            // The mouse position comes in screen pixels; the distances and the hit radius below
            // are in world units.
            System.Windows.Point pointWorld = mdxConfigControl.ScreenToWorld(new System.Windows.Point(e.X, e.Y));

            // The segment from point 0 to point 1 seeds the search. The loop then tests the
            // segments from i to i + 1 for i from 1 to the second-to-last point and keeps the
            // nearest one in minIndex.
            double minDist = VectorCalc.distancePointLine(
                pointWorld,
                new System.Windows.Point(sl.CPoints[0].X + sl.XPos, sl.CPoints[0].Y + sl.YPos),
                new System.Windows.Point(sl.CPoints[1].X + sl.XPos, sl.CPoints[1].Y + sl.YPos));
            int minIndex = 0;

            // Hit radius used by both the point test and the segment test. The point test checks
            // each axis separately, so it covers a square reaching 3 units to every side, not a
            // circle.
            float accuracy = 3;

            // Only interior points 1 to Count - 2 are tested for removal; the first and last
            // control points are never removed here.
            for (int i = 1; i < sl.CPoints.Count - 1; i++)
            {
                double dist = VectorCalc.distancePointLine(
                    pointWorld,
                    new System.Windows.Point(sl.CPoints[i].X + sl.XPos, sl.CPoints[i].Y + sl.YPos),
                    new System.Windows.Point(sl.CPoints[i + 1].X + sl.XPos, sl.CPoints[i + 1].Y + sl.YPos));

                if (dist < minDist)
                {
                    minDist = dist;
                    minIndex = i;
                }

                // Example: interior point i at world (20, -2) and a click at (21.5, -1) differ by
                // less than 3 on both axes, so the click counts as a hit on that point.
                if (Math.Abs(pointWorld.X - sl.CPoints[i].X - sl.XPos) < accuracy)
                {
                    if (Math.Abs(pointWorld.Y - sl.CPoints[i].Y - sl.YPos) < accuracy)
                    {
                        // A hit on a point of a polygon with four or fewer points changes nothing
                        // but still returns, so a click on a point never inserts a new one.
                        if (sl.CPoints.Count > 4)
                        {
                            sl.CPoints.Remove(sl.CPoints[i]);
                            sl.NeedsRedraw = true;
                            OnUserChangedSettings();
                            UpdateDrawing();
                        }

                        return;
                    }
                }
            }

            // No insertion once the lane has six or more points, or when even the nearest segment
            // lies farther away than the hit radius.
            if (sl.CPoints.Count >= 6 || minDist > accuracy)
                return;

            // These two tests compare the click with the stored coordinates of the first and the
            // last control point and leave without inserting when it lies within the radius of
            // either.
            if (Math.Abs(pointWorld.X - sl.CPoints[0].X) < accuracy)
            {
                if (Math.Abs(pointWorld.Y - sl.CPoints[0].Y) < accuracy)
                    return;
            }

            if (Math.Abs(pointWorld.X - sl.CPoints[sl.CPoints.Count - 1].X) < accuracy)
            {
                if (Math.Abs(pointWorld.Y - sl.CPoints[sl.CPoints.Count - 1].Y) < accuracy)
                    return;
            }

            // The new point goes between the ends of the nearest segment: minIndex 2 means segment
            // 2 to 3, so it is inserted at index 3, converted back to lane-relative coordinates.
            // NeedsRedraw makes UpdateLinesAndStringCustom rebuild this lane's cached lines.
            sl.CPoints.Insert(minIndex + 1, new PointF((float)pointWorld.X - sl.XPos, (float)pointWorld.Y - sl.YPos));
            sl.NeedsRedraw = true;
            OnUserChangedSettings();
            UpdateDrawing();
        }

        /// <summary>
        /// Full resync of the panel, also called by ActivateLaneBending after the bending mode
        /// changes.
        /// </summary>
        protected override void UpdateAllControlsCustom()
        {
            base.UpdateAllControlsCustom();

            // The bending tools can only be reached while lane bending is on.
            this.grpApplyBending.Visible = this.chkLaneBending.Checked;

            // RedrawTableAndControls keeps one more row than there are lanes, so cell [0, 0]
            // exists even when there are no lanes.
            this.gridLanes.CurrentCell = gridLanes[0, 0];

            // While bending is on, the general length is switched off; a bent lane's Length
            // follows its last control point (point 6 in mdxConfigControl_LineEndClicked) instead
            // of one shared value.
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralLengthActive = !chkLaneBending.Checked;
            this.grpGeneralLaneLength.Enabled = true;

            // Reloads both the general controls and the grid from the settings.
            RedrawTableAndControls(true);
        }

        /// <summary>
        /// Sets the column tooltips from the localized resources once the control has loaded.
        /// </summary>
        private void ConfigureLanesControl_Load(object sender, EventArgs e) 
        {
            colLaneNr.ToolTipText = DalraVio.Properties.Resources.colLaneNrToolTipText;
            colLaneLength.ToolTipText = DalraVio.Properties.Resources.colLaneLengthToolTipText;
            colLaneWidth.ToolTipText = DalraVio.Properties.Resources.colLaneWidthToolTipText;
            colLaneXPos.ToolTipText = DalraVio.Properties.Resources.colLaneXPosToolTipText;
            colLaneYPos.ToolTipText = DalraVio.Properties.Resources.colLaneYPosToolTipText;
            colLaneDirection.ToolTipText = DalraVio.Properties.Resources.colLaneDirectionToolTipText;
            colLaneTrafficType.ToolTipText = DalraVio.Properties.Resources.colLaneTrafficTypeToolTipText;

        }
        /// <summary>
        /// Maintains the drag markers in mdxSensor.TargetsToDraw, which are the targets with
        /// ObjectClassNumber 1. Lane i owns eleven consecutive slots among them, 11 * i to 11 * i +
        /// 10. Each call first hides all slots of a lane and then shows what the current mode
        /// needs: for the selected lane its origin, stop-bar edge and either the straight corners
        /// or the control points, and for every other lane only a white origin marker.
        /// </summary>
        protected override void DrawLineEndObjectsCustom(bool resetOnly)
        {
            // Eleven slots hold the four fixed markers plus one marker per control point after
            // point 0; needed = 4 + Count - 1 stays within 11 for up to eight control points.
            int elementsPerLane = 11;

            // Without a current cell there is no selected lane, and the markers are left as they
            // are.
            if (gridLanes.CurrentCell == null)
                return;

            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
            {
                for (int i = 0; i < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count; i++)
                {
                    Lane sl = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[i];

                    // Markers the selected lane uses: four fixed ones plus one per control point
                    // after the first. Example: 4 control points give 7 markers, j = 0 to 6.
                    int needed = 4 + sl.CPoints.Count - 1;


                    // Counted once per lane before slots are created. Slots are filled in order,
                    // so once one slot does not exist no later one does. Example: with no markers
                    // yet, lane 0 creates slots 0 to 10; for lane 1 the count is 11 and slots 11
                    // to 21 are created.
                    int numberOfDisplayedTargets = mdxSensor.TargetsToDraw.Where((TargetToDraw t) => { return t.ObjectClassNumber == 1; }).Count();

                    for (int j = 0; j < elementsPerLane; j++)
                    {
                        if (numberOfDisplayedTargets <= (elementsPerLane * i) + j)
                        {
                            // New slots are hit-testable white cubes of 1.75 units; ObjectNumber
                            // holds the lane index and HelpNumber j + 1 the marker's position in
                            // the slot order.
                            mdxSensor.TargetsToDraw.Add(new TargetToDraw(false));
                            mdxSensor.TargetsToDraw.Last().DoMeshHitTest = true;
                            mdxSensor.TargetsToDraw.Last().Color = System.Drawing.Color.White;
                            mdxSensor.TargetsToDraw.Last().ObjectClassNumber = 1;
                            mdxSensor.TargetsToDraw.Last().ObjectNumber = i;
                            mdxSensor.TargetsToDraw.Last().HelpNumber = j + 1;
                            mdxSensor.TargetsToDraw.Last().Dimensions = new Vector3(1.75f, 1.75f, 1.75f);
                        }
                        // Every slot of the lane is hidden first, so markers from an earlier state
                        // (other mode, fewer control points, other selection) disappear.
                        mdxSensor.TargetsToDraw.Where((TargetToDraw t) => { return t.ObjectClassNumber == 1; }).ElementAt((elementsPerLane * i) + j).IsActive = false;
                    }

                    // The marker targets in slot order, taken after any new slots were appended,
                    // so index 11 * i + j addresses slot j of lane i.
                    List<TargetToDraw> LanePointsList = mdxSensor.TargetsToDraw.Where((TargetToDraw t) => { return t.ObjectClassNumber == 1; }).ToList();
                    // Only the lane in the grid's current row gets its full set of markers.
                    if (i == gridLanes.CurrentCell.RowIndex)
                    {                       
                        // Markers past needed stay hidden. Each branch places marker j in world
                        // coordinates; control points are lane-relative, hence the added XPos and
                        // YPos.
                        for (int j = 0; j < needed; j++)
                        {
                            TargetToDraw sp = LanePointsList[(elementsPerLane * i) + j];
                            sp.IsActive = true;
                            sp.Dimensions = new Vector3(1.75f, 1.75f, 1.75f);

                            // Marker 0 is the lane origin at the stop bar; its HelpNumber is set
                            // back to 1 because the branch for non-selected lanes writes 0 into
                            // the same slot.
                            if (j == 0)
                            {
                                sp.HelpNumber = 1;
                                sp.Translation = new Vector3(sl.XPos, sl.YPos, 0.0f);
                                sp.Color = System.Drawing.Color.IndianRed;
                            }
                            else if (j == 1)
                            {
                                // Marker 1 sits on the stop bar at the edge YPos - Width / 2 and
                                // is shown in both modes.
                                sp.Translation = new Vector3((float)(sl.XPos), sl.YPos - sl.Width / 2, 0.0f);
                                sp.Color = System.Drawing.Color.SkyBlue;
                            }
                            else if (j == 2)
                            {
                                // Markers 2 and 3 are the far corners of a straight lane at XPos +
                                // Length and are hidden while bending is on.
                                sp.Translation = new Vector3(sl.XPos + sl.Length, sl.YPos - sl.Width / 2, 0.0f);
                                sp.Color = System.Drawing.Color.SkyBlue;
                                sp.IsActive = !chkLaneBending.Checked;
                            }
                            else if (j == 3)
                            {
                                sp.Translation = new Vector3(sl.XPos + sl.Length, sl.YPos + sl.Width / 2, 0.0f);
                                sp.Color = System.Drawing.Color.Goldenrod;
                                sp.IsActive = !chkLaneBending.Checked;
                            }
                            else if (j == 4)
                            {
                                // Markers 4 to 10 are control points and are shown only while
                                // bending is on: 4 is control point 1, 5 the last control point, 6
                                // to 10 control points 2 to 6. Which ones exist follows needed;
                                // with 4 control points only markers 4, 5 and 6 are used.
                                sp.Translation = new Vector3((float)(sl.XPos + sl.CPoints[1].X), sl.YPos + sl.CPoints[1].Y, 0.0f);
                                sp.Color = System.Drawing.Color.DarkMagenta;
                                sp.IsActive = chkLaneBending.Checked;
                            }
                            else if (j == 5)
                            {
                                sp.Translation = new Vector3((float)(sl.XPos + sl.CPoints[sl.CPoints.Count-1].X), sl.YPos + sl.CPoints[sl.CPoints.Count - 1].Y, 0.0f);
                                sp.Color = System.Drawing.Color.Magenta;
                                sp.IsActive = chkLaneBending.Checked;
                            }
                            else if (j == 6)
                            {
                                sp.Translation = new Vector3((float)(sl.XPos + sl.CPoints[2].X), sl.YPos + sl.CPoints[2].Y, 0.0f);
                                sp.Color = System.Drawing.Color.Yellow;
                                sp.IsActive = chkLaneBending.Checked;
                            }
                            else if (j == 7)
                            {
                                sp.Translation = new Vector3((float)sl.XPos + sl.CPoints[3].X, sl.YPos + sl.CPoints[3].Y, 0.0f);
                                sp.Color = System.Drawing.Color.Blue;
                                sp.IsActive = chkLaneBending.Checked;
                            }
                            else if (j == 8)
                            {
                                sp.Translation = new Vector3((float)sl.XPos + sl.CPoints[4].X, sl.YPos + sl.CPoints[4].Y, 0.0f);
                                sp.Color = System.Drawing.Color.Green;
                                sp.IsActive = chkLaneBending.Checked;
                            }
                            else if (j == 9)
                            {
                                sp.Translation = new Vector3((float)sl.XPos + sl.CPoints[5].X, sl.YPos + sl.CPoints[5].Y, 0.0f);
                                sp.Color = System.Drawing.Color.RosyBrown;
                                sp.IsActive = chkLaneBending.Checked;
                            }
                            else if (j == 10)
                            {
                                sp.Translation = new Vector3((float)sl.XPos + sl.CPoints[6].X, sl.YPos + sl.CPoints[6].Y, 0.0f);
                                sp.Color = System.Drawing.Color.MintCream;
                                sp.IsActive = chkLaneBending.Checked;
                            }
                        }
                    }
                    else
                    {
                        // Other lanes show only slot 0 at their origin, with HelpNumber 0 instead
                        // of the 1 used for the selected lane.
                        TargetToDraw sp = LanePointsList[i * elementsPerLane];
                        sp.IsActive = true;
                        sp.DoMeshHitTest = true;
                        sp.HelpNumber = 0;
                        sp.Color = System.Drawing.Color.White;
                        sp.Translation = new Vector3(sl.XPos, sl.YPos, 0.0f);
                        sp.Dimensions = new Vector3(1.75f, 1.75f, 1.75f);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the drag of one lane marker to the model. The PointNr branches follow the marker
        /// order of DrawLineEndObjectsCustom, where marker j gets HelpNumber j + 1: 1 origin, 2
        /// stop-bar edge, 3 and 4 far corners, 5 control point 1, 6 the last control point, 7 to 11
        /// control points 2 to 6.
        /// </summary>
        private void mdxConfigControl_LineEndClicked(object sender, LineEndMovedEventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            // Only lane markers are handled, and the lane index must exist in both the settings
            // and the grid, because the grid row is selected at the end.
            if (e.LineType != LineTypes.Lane
                || e.LineNr < 0 || e.LineNr >= mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count || e.LineNr >= gridLanes.Rows.Count)
                return;

            // Holds back UpdateDrawing until all edits below are done; cleared right before the
            // single redraw at the end.
            this.doNotUpdateDrawing = true;

            LaneSettingsPerSensor dsps = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings;
            Lane lane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[e.LineNr];

            // A report for point 0 clears the coordinate label; none of the position branches
            // below matches it.
            if (e.PointNr == 0)
                this.lineEndCoordinateString.Text = string.Empty;

            if (e.IsSelected)
            {
                // Recalculate dimensions, because they were updated by the last change and need to be recalculated
                float mouseX, mouseY;
                RecalculateLineEndPosition(e.NewPosition, out mouseX, out mouseY);

                // Origin dragged: the lane moves to the mouse position. With the general X
                // position active, every other lane gets the same XPos, and the general X box is
                // given the new value with its handler.
                if (e.PointNr == 1)
                {
                    lane.XPos = mouseX;
                    if (dsps.GeneralXPosActive)
                    {
                        for (int i = 0; i < dsps.LaneList.Count; i++)
                        {
                            if (i != e.LineNr)
                            {
                                dsps.LaneList[i].XPos = mouseX;
                                dsps.LaneList[i].NeedsRedraw = true;
                            }
                        }
                        UpdateNUDValue(nudGeneralLaneXPos, mouseX, nudGeneralLaneXPos_ValueChanged);
                    }

                    // The label shows the coordinates of the upper edge at the stop bar and is
                    // placed 3 units left of and below that point.
                    lane.YPos = mouseY;
                    this.lineEndCoordinateString.Text = GetLineEndCoorinateString(lane.XPos, lane.YPos + lane.Width / 2);
                    this.lineEndCoordinateString.StartPoint = new System.Drawing.PointF(lane.XPos - 3.0f, lane.YPos + lane.Width / 2 - 3.0f);
                }
                else if (e.PointNr == 2)
                {
                    // Stop-bar edge dragged: the X value moves the lane (all lanes while the
                    // general X is active), and the Y value changes the width around the fixed
                    // upper edge in UpdateGeneralWidth_LineEndClicked.
                    lane.XPos = mouseX;
                    if (dsps.GeneralXPosActive)
                    {
                        for (int i = 0; i < dsps.LaneList.Count; i++)
                        {
                            if (i != e.LineNr)
                            {
                                dsps.LaneList[i].XPos = mouseX;
                                dsps.LaneList[i].NeedsRedraw = true;
                            }
                        }
                        UpdateNUDValue(nudGeneralLaneXPos, mouseX, nudGeneralLaneXPos_ValueChanged);
                    }

                    UpdateGeneralWidth_LineEndClicked(e, mouseY);
                    this.lineEndCoordinateString.Text = GetLineEndCoorinateString(lane.XPos, lane.YPos - lane.Width / 2);
                    this.lineEndCoordinateString.StartPoint = new System.Drawing.PointF(lane.XPos - 3.0f, lane.YPos - lane.Width / 2 - 3.0f);
                }
                else if (e.PointNr == 3)
                {
                    // Far corner on the lower edge: the X value sets Length as the distance from
                    // the stop bar, e.g. XPos 5 and mouse X 45 give Length 40; the Y value changes
                    // the width as for point 2.
                    lane.Length = mouseX - lane.XPos;
                    if (dsps.GeneralLengthActive)
                    {
                        for (int i = 0; i < dsps.LaneList.Count; i++)
                        {
                            if (i != e.LineNr)
                            {
                                dsps.LaneList[i].Length = lane.Length;
                                dsps.LaneList[i].NeedsRedraw = true;
                            }
                        }
                        UpdateNUDValue(nudGeneralLaneLength, mouseX - lane.XPos, nudGeneralLaneLength_ValueChanged);
                    }

                    UpdateGeneralWidth_LineEndClicked(e, mouseY);
                    this.lineEndCoordinateString.Text = GetLineEndCoorinateString(lane.XPos + lane.Length, lane.YPos - lane.Width / 2);
                    this.lineEndCoordinateString.StartPoint = new System.Drawing.PointF(lane.XPos + lane.Length - 3.0f, lane.YPos - lane.Width / 2 - 3.0f);
                }
                else if (e.PointNr == 4)
                {
                    // Far corner on the upper edge: the X value sets Length as for point 3, and
                    // the Y value moves the lane so its centre lies Width / 2 below the mouse; the
                    // width stays unchanged.
                    lane.Length = mouseX - lane.XPos;
                    if (dsps.GeneralLengthActive)
                    {
                        for (int i = 0; i < dsps.LaneList.Count; i++)
                        {
                            if (i != e.LineNr)
                            {
                                dsps.LaneList[i].Length = lane.Length;
                                dsps.LaneList[i].NeedsRedraw = true;
                            }
                        }
                        UpdateNUDValue(nudGeneralLaneLength, mouseX - lane.XPos, nudGeneralLaneLength_ValueChanged);
                    }

                    lane.YPos = mouseY - lane.Width / 2;
                    this.lineEndCoordinateString.Text = GetLineEndCoorinateString(lane.XPos + lane.Length, lane.YPos + lane.Width / 2);
                    this.lineEndCoordinateString.StartPoint = new System.Drawing.PointF(lane.XPos + lane.Length - 3.0f, lane.YPos + lane.Width / 2 - 3.0f);
                }
                else if (e.PointNr == 5)
                {
                    // Control points are stored relative to the lane origin, so the mouse position
                    // is shifted by XPos and YPos first.
                    lane.CPoints[1] = new PointF((float)(mouseX - lane.XPos), (float)(mouseY - lane.YPos));
                }
                else if (e.PointNr == 6)
                {
                    // The last control point ends a bent lane and therefore also sets its Length.
                    lane.CPoints[lane.CPoints.Count - 1] = new PointF((float)(mouseX - lane.XPos), (float)(mouseY - lane.YPos));

                    // The end may not lie left of the point before it: with that point at X 30, a
                    // drag to X 25 keeps X at 30 and takes the new Y.
                    if (lane.CPoints[lane.CPoints.Count - 1].X < lane.CPoints[lane.CPoints.Count - 2].X)
                    {
                        lane.CPoints[lane.CPoints.Count - 1] = new PointF(lane.CPoints[lane.CPoints.Count - 2].X, lane.CPoints[lane.CPoints.Count - 1].Y);
                    }
                    // Length becomes the end point's X offset from the stop bar and, with the
                    // general length active, is copied to all other lanes.
                    lane.Length = lane.CPoints[lane.CPoints.Count - 1].X;

                    if (dsps.GeneralLengthActive)
                    {
                        for (int i = 0; i < dsps.LaneList.Count; i++)
                        {
                            if (i != e.LineNr)
                            {
                                dsps.LaneList[i].Length = lane.Length;
                                dsps.LaneList[i].NeedsRedraw = true;
                            }
                        }
                        UpdateNUDValue(nudGeneralLaneLength, mouseX - lane.XPos, nudGeneralLaneLength_ValueChanged);
                    }
                }
                else if (e.PointNr == 7)
                {
                    lane.CPoints[2] = new PointF((float)(mouseX - lane.XPos), (float)(mouseY - lane.YPos));
                }
                else if (e.PointNr == 8)
                {
                    lane.CPoints[3] = new PointF((float)(mouseX - lane.XPos), (float)(mouseY - lane.YPos));
                }
                else if (e.PointNr == 9)
                {
                    lane.CPoints[4] = new PointF((float)(mouseX - lane.XPos), (float)(mouseY - lane.YPos));
                }
                else if (e.PointNr == 10)
                {
                    lane.CPoints[5] = new PointF((float)(mouseX - lane.XPos), (float)(mouseY - lane.YPos));
                }
                else if (e.PointNr == 11)
                {
                    lane.CPoints[6] = new PointF((float)(mouseX - lane.XPos), (float)(mouseY - lane.YPos));
                }

                // Restacks the lanes when sticking is on; the overload decides what the dragged
                // point means for the neighbouring lanes.
                ApplyLaneSticking(e.LineNr, e.PointNr);

                // With sticking on, every other lane is bent parallel to the lane in the grid's
                // current row, not just the lanes checked in the list.
                if (chkStickLanesTogether.Checked)
                    ApplyBendingToLanes(gridLanes.CurrentCell.RowIndex, false);

                // Points 0 to 4 select grid columns 0 to 4 (LaneNr, YPos, XPos, Width, Length) of
                // the lane's row, so dragging the origin (point 1) selects the YPos cell and its
                // help line appears.
                if (e.PointNr == 0 || e.PointNr == 1 || e.PointNr == 2 || e.PointNr == 3 || e.PointNr == 4)
                    gridLanes.CurrentCell = gridLanes[e.PointNr, e.LineNr];
            }
            else
                this.lineEndCoordinateString.Text = string.Empty;

            // Marks the lane for a cache rebuild, allows UpdateDrawing again and redraws once with
            // every edit applied.
            lane.NeedsRedraw = true;
            this.doNotUpdateDrawing = false;
            OnUserChangedSettings();
            UpdateDrawing();
        }

        /// <summary>
        /// Applies the lane stick, when a bending point was changed by dragging a line end.
        /// </summary>
        /// <param name="laneNr">nr of the changed lane</param>
        /// <param name="pointNr">nr of the dragged point</param>
        private void ApplyLaneSticking(int laneNr, int pointNr)
        {
            // Sticking is a per-sensor setting and is read from the model here, not from the
            // checkbox.
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            if (!mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.StickLanesTogether)
                return;

            float refY = 0;

            // If the lane parameters y-position or width was change, and we have more than one lane, recalculate the adjacent lanes to 
            // stick direcly with the edited lane
            if (laneNr > 0)
            {
                // When lane laneNr > 0 is moved by its origin (point 1) or its upper far corner
                // (point 4), the lanes above it, laneNr - 1 down to 0, are stacked onto it edge to
                // edge. Example: lane 2 at YPos -6 with width 3 gives refY -4.5; lane 1 (width 3)
                // goes to YPos -3 and refY becomes -1.5; lane 0 goes to YPos 0.
                if (pointNr == 1 || pointNr == 4)
                {
                    for (int j = laneNr; j >= 0; j--)
                    {
                        Lane lane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j];

                        if (j == laneNr)
                        {
                            // refY holds the upper edge of the lane placed last; the next lane
                            // above sits Width / 2 over it.
                            refY = lane.YPos + lane.Width / 2;
                        }
                        else
                        {
                            lane.YPos = refY + lane.Width / 2;
                            refY = refY + lane.Width;
                        }
                    }
                }
            }

            // If the lanes are out of order we always need to resticky them together
            ApplyLaneSticking();
        }

        /// <summary>
        /// Applies the lane stick to all lanes.
        /// </summary>
        private void ApplyLaneSticking()
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            if (!mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.StickLanesTogether)
                return;

            // Lane 0 is the anchor, and each later lane is placed right under the one before it,
            // using its own width. Example: lane 0 at YPos 0 with width 3.5 gives refY -1.75; lane
            // 1 with width 3 goes to YPos -3.25 and refY -4.75; lane 2 with width 3.5 goes to
            // -6.5.
            float refY = 0;
            for (int i = 0; i < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count; i++)
            {
                Lane lane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[i];

                if (i == 0)
                {
                    refY = lane.YPos - lane.Width / 2;
                }
                else
                {
                    lane.YPos = refY - lane.Width / 2;
                    refY = refY - lane.Width;
                }
            }
        }

        /// <summary>
        /// Updates the lane general width
        /// </summary>
        /// <param name="e">The line end event arguments</param>
        /// <param name="newY">The new y-position of the dragged line end</param>
        private void UpdateGeneralWidth_LineEndClicked(LineEndMovedEventArgs e, float newY)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            LaneSettingsPerSensor dsps = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings;
            Lane lane = dsps.LaneList[e.LineNr];


            // We adjust the width relative to the turning point of the lane (or: first lane). So that no lane can be expanded to infinity
            // turning point calculation
            float oldTPCenterY = lane.YPos + lane.Width / 2;
            // The upper edge YPos + Width / 2 stays fixed and the lower edge follows the mouse.
            // Example: YPos -1.5 and width 3 put the upper edge at 0; a mouse Y of -4 gives width
            // 4 and YPos -2. Dragging above the upper edge yields a negative value.
            float deltaYWidth = oldTPCenterY - newY;

            // If is a valid value set it, else leave unchanged
            if ((deltaYWidth) >= Convert.ToSingle(nudGeneralLaneWidth.Minimum)
                        && Convert.ToSingle(nudGeneralLaneWidth.Maximum) >= deltaYWidth)
            {
                // A width outside the width box's Minimum to Maximum range is ignored and the old
                // width kept; the YPos recalculation below then leaves the lane where it was.
                lane.Width = deltaYWidth;
            }

            // depending on the new width, the ypos must be adjusted
            lane.YPos = oldTPCenterY - lane.Width / 2;

            // We round that values with the GUI accuracy, so that changing english and metrics don't lead to artifacts
            lane.Width = (float)Math.Round(lane.Width, digitsShow);
            // YPos is recomputed from the rounded width, so the upper edge keeps its position
            // after rounding.
            lane.YPos = (float)Math.Round((oldTPCenterY - lane.Width / 2), digitsShow);

            // With the general width active, each other lane takes the same width while keeping
            // its own upper edge, and the general width box is set to match.
            if (dsps.GeneralWidthActive)
            {
                for (int i = 0; i < dsps.LaneList.Count; i++)
                {
                    if (i != e.LineNr)
                    {
                        oldTPCenterY = (dsps.LaneList[i].YPos + dsps.LaneList[i].Width / 2);
                        dsps.LaneList[i].Width = (float)Math.Round(lane.Width, digitsShow);
                        dsps.LaneList[i].YPos = (float)Math.Round((oldTPCenterY - lane.Width / 2), digitsShow);
                        dsps.LaneList[i].NeedsRedraw = true;
                    }
                }
                UpdateNUDValue(nudGeneralLaneWidth, lane.Width, nudGeneralLaneWidth_ValueChanged);
            }

            // Only reports the change; the drag handler that calls this redraws afterwards.
            OnUserChangedSettings();
        }

        #endregion

        #region Other Methods


        /// <summary>
        /// Updates the help lines and strings for the lane value selected in the grid.
        /// </summary>
        /// <param name="lineList">The list of lines</param>
        /// <param name="stringList">The list of strings</param>
        public override void UpdateHelpLinesAndStringsCustom(ref List<Line2D> lineList, ref List<String2D> stringList)
        {
            // The base part runs first; this override adds one help line for the selected grid
            // cell and refreshes the drag markers.
            base.UpdateHelpLinesAndStringsCustom(ref lineList, ref stringList);

            if (gridLanes.CurrentCell == null || !mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            // Only cells of a lane row in columns 0 to 4 qualify, so the new-row line and the
            // Direction and TrafficType columns get no help line; LaneNr is excluded on the next
            // line.
            if (gridLanes.CurrentCell.RowIndex >= 0 && gridLanes.CurrentCell.RowIndex < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count
                && gridLanes.CurrentCell.ColumnIndex >= 0 && gridLanes.CurrentCell.ColumnIndex <= 4)
            {
                LaneGridColumns gridCol = (LaneGridColumns)gridLanes.CurrentCell.ColumnIndex;
                Lane lane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[gridLanes.CurrentCell.RowIndex];
                if (gridCol != LaneGridColumns.LaneNr)
                    CreateHelpline(lane, gridCol, ref lineList);
            }
            
            // Runs even without a qualifying cell, so the markers follow every change of
            // selection.
            DrawLineEndObjects(false);
        }

        /// <summary>
        /// Builds an arrow line of width 1 that shows the selected value in world units: XPos from
        /// x = 0 to the stop bar along the lane centre, YPos from y = 0 to the centre one unit left
        /// of the stop bar, Width across the lane one unit right of the stop bar, and Length along
        /// the centre from the stop bar. Only these four columns reach it; the switch has no
        /// default.
        /// </summary>
        private void CreateHelpline(Lane lane, LaneGridColumns col, ref List<Line2D> lineList)
        {
            Line2D l = new Line2D(LineTypes.HelpLine);
            l.Width = 1f;
            l.ArrowLineType = ArrowLineTypes.EndOnlyArrow;

            switch (col)
            {
                case LaneGridColumns.XPos:
                    l.StartPoint = new PointF(0, lane.YPos);
                    l.EndPoint = new PointF(lane.XPos, lane.YPos);
                    break;
                case LaneGridColumns.YPos:
                    l.StartPoint = new PointF(lane.XPos - 1, 0);
                    l.EndPoint = new PointF(lane.XPos - 1, lane.YPos);
                    break;
                case LaneGridColumns.Width:
                    l.StartPoint = new PointF(lane.XPos + 1, lane.YPos - lane.Width / 2);
                    l.EndPoint = new PointF(lane.XPos + 1, lane.YPos + lane.Width / 2);
                    break;
                case LaneGridColumns.Length:
                    l.StartPoint = new PointF(lane.XPos, lane.YPos);
                    l.EndPoint = new PointF(lane.XPos + lane.Length, lane.YPos);
                    break;
            }
            lineList.Add(l);
        }

        /// <summary>
        /// Produces lines and strings for one sensor's lanes; sensorKey may differ from
        /// SelectedKey, so the model is looked up by the parameter. Output comes from the per-lane
        /// caches, which are rebuilt only for lanes with NeedsRedraw set or without a cache entry.
        /// </summary>
        public override void UpdateLinesAndStringCustom(ref List<Line2D> lineList,
                                                        ref List<String2D> stringList, int sensorKey)
        {

            // Nothing is drawn for the lanes in display-only mode.
            if (TMCMode == TMCModes.DisplayOnly) return;

            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey))
                return;

            // laneID is the index of the current lane; it numbers the lane label and locates the
            // next lane for the overlap test.
            int laneID = 0;
            LaneSettingsPerSensor dsl = mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings;
            foreach (Lane lane in dsl.LaneList)
            {
                // Same lock order as everywhere else in this class: lines, then strings.
                lock (BufferedLanesLines)
                lock (BufferedLanesStrings)
                {
                    // A lane not yet in either cache, e.g. just added or created by SetToDefault,
                    // is built even without NeedsRedraw.
                    if (lane.NeedsRedraw || !BufferedLanesLines.ContainsKey(lane) || !BufferedLanesStrings.ContainsKey(lane))
                    {
                        Color color = lane.TrafficType == Lane.LaneTrafficType.NoCars
                                          ? mdxConfigControl.Settings.BikeLaneColor  // display cycle roads in a different collor
                                          : mdxConfigControl.Settings.LaneColor;

                        List<Line2D> bufferedLaneLine = new List<Line2D>();
                        List<String2D> bufferedLaneString = new List<String2D>();

                        float halfWidth = lane.Width / 2;


                        // Straight mode draws the two borders at YPos ± Width / 2 from the stop
                        // bar to XPos + Length; the centre arrow is added further down.
                        if (!dsl.LaneBending)
                        {
                            /// 
                            /// Create straight lane
                            /// 
                            Line2D line = new Line2D(LineTypes.Lane,
                                                     new PointF(lane.XPos, lane.YPos - halfWidth),
                                                     new PointF(lane.XPos + lane.Length, lane.YPos - halfWidth),
                                                     color);
                            Line2D line2 = new Line2D(LineTypes.Lane,
                                                      new PointF(lane.XPos, lane.YPos + halfWidth),
                                                      new PointF(lane.XPos + lane.Length, lane.YPos + halfWidth), color);

                            bufferedLaneLine.Add(line);
                            bufferedLaneLine.Add(line2);
                        }
                        else
                        {
                            ///
                            /// Create bended lane
                            /// 
                            BezierLane bl = new BezierLane();
                            // Control points are turned into world coordinates before the curve is
                            // built.
                            List<System.Drawing.PointF> myList = new List<System.Drawing.PointF>();
                            for (int i = 0; i < lane.CPoints.Count; i++)
                            {
                                myList.Add(new System.Drawing.PointF(lane.CPoints[i].X + lane.XPos, lane.CPoints[i].Y + lane.YPos));
                            }

                            bl.setPoints(myList);

                            // -----------------
                            // Above lane
                            // -----------------
                            List<Line2D> LaneSegments = new List<Line2D>();
                            // linesAbove never changes, so the upper border is always drawn; only
                            // the lower one can be left out.
                            int linesAbove = 1;
                            bool linesBelow = true;

                            // Detect if we are in the situation in which we two lanes side by side, the same size. In that case
                            // we sometimes want to suppress drawing the line below the second lane, because it would overlap with 
                            // the line above the first lane

                            // Detect we are not the last lane
                            if (laneID < dsl.LaneList.Count - 1)
                            {
                                // Example for the test below: lanes of width 3 at YPos 0 and -3
                                // with the same XPos have a start distance of 3, equal to the
                                // half-width sum 3. If their end points are also 3 apart, the two
                                // control-point differences are zero and this lane is bent, the
                                // lower border is not drawn.
                                double startDist = Math.Sqrt(Math.Pow(lane.XPos - dsl.LaneList[laneID + 1].XPos, 2) + Math.Pow(lane.YPos - dsl.LaneList[laneID + 1].YPos, 2));
                                PointF startPoint = new PointF(lane.CPoints[lane.CPoints.Count - 1].X + lane.XPos, lane.CPoints[lane.CPoints.Count - 1].Y + lane.YPos);
                                PointF endPoint = new PointF(dsl.LaneList[laneID + 1].CPoints[dsl.LaneList[laneID + 1].CPoints.Count - 1].X + dsl.LaneList[laneID + 1].XPos, dsl.LaneList[laneID + 1].CPoints[dsl.LaneList[laneID + 1].CPoints.Count - 1].Y + dsl.LaneList[laneID + 1].YPos);
                                double endDist = Math.Sqrt(Math.Pow(startPoint.X - endPoint.X, 2) + Math.Pow(startPoint.Y - endPoint.Y, 2));

                                // detect if the start and end distance is the same, which means the lanes do not bend
                                // detect if the x distance is zero, which shows us that the lanes are side by side
                                double deltaX = (lane.CPoints[1].X - dsl.LaneList[laneID + 1].CPoints[1].X) +
                                                (lane.CPoints[2].Y - dsl.LaneList[laneID + 1].CPoints[2].Y);

                                // Show if they are of the sames width
                                double allowedDelta = lane.Width * 0.5 + dsl.LaneList[laneID + 1].Width * 0.5;

                                if (Math.Abs(startDist - endDist) < 0.0001 && Math.Abs(deltaX)<0.0001 && Math.Abs(startDist - allowedDelta) < 0.0001 && lane.Bended)
                                {
                                    linesBelow = false;
                                }
                            }

                            // Read once and passed to both border calls.
                            bool isActivated = IsActivated;
                            if (linesAbove != 0)
                            {
                                LaneSegments.Clear();
                                // The upper and lower border calls differ only in the sign of
                                // halfWidth.
                                bl.CalcSegments(ref LaneSegments, 500, halfWidth, lane.CPoints.Count - 1, color, isActivated);
                                bufferedLaneLine.AddRange(LaneSegments);
                            }

                            // -----------------
                            // Below lane
                            // -----------------

                            if (linesBelow)
                            {
                                LaneSegments.Clear();
                                bl.CalcSegments(ref LaneSegments, 500, -halfWidth, lane.CPoints.Count - 1, color, isActivated);
                                bufferedLaneLine.AddRange(LaneSegments);
                            }

                            // -----------------
                            // Middle line
                            // -----------------                          
                            Color middleLineColor = Color.LightGreen;
                            LaneSegments.Clear();
                            // The centre line uses the longer overload with 0.33 and 0.66 and zero
                            // offset, in LightGreen like the arrows below.
                            bl.CalcSegments(ref LaneSegments, 0.33, 0.66, 100, 0, lane.CPoints.Count - 1, middleLineColor, false);
                            bufferedLaneLine.AddRange(LaneSegments);

                            // -----------------
                            // Arrow
                            // -----------------

                            Line2D arrow = new Line2D(LineTypes.Lane);
                            // A lane that is not DirGoing gets an arrow pointing back, from curve
                            // position 0.34 to 0.3 with the head at its start; otherwise the arrow
                            // runs from 0.69 to 0.65 with the head at its end.
                            if (!lane.DirGoing)
                            {
                                arrow.EndPoint = bl.getPoint(0.3, lane.CPoints.Count - 1, true);
                                arrow.StartPoint = bl.getPoint(0.34, lane.CPoints.Count - 1, true);
                                arrow.ArrowLineType = ArrowLineTypes.StartOnlyArrow;
                            }
                            else
                            {
                                arrow.EndPoint = bl.getPoint(0.65, lane.CPoints.Count - 1, true);
                                arrow.StartPoint = bl.getPoint(0.69, lane.CPoints.Count - 1, true);
                                arrow.ArrowLineType = ArrowLineTypes.EndOnlyArrow;
                            }
                            arrow.Color = middleLineColor;
                            bufferedLaneLine.Add(arrow);

                            // if we have bidirectional traffic, we need to add two arrows
                            if (lane.TrafficDirectionType == Lane.LaneTrafficDirectionType.BothDirections)
                            {
                                // The extra arrow for both directions is the same backward arrow
                                // at 0.3 to 0.34.
                                Line2D arrowAdd = new Line2D(LineTypes.Lane);
                                arrowAdd.EndPoint = bl.getPoint(0.3, lane.CPoints.Count - 1, true);
                                arrowAdd.StartPoint = bl.getPoint(0.34, lane.CPoints.Count - 1, true);
                                arrowAdd.ArrowLineType = ArrowLineTypes.StartOnlyArrow;
                                arrowAdd.Color = middleLineColor;
                                bufferedLaneLine.Add(arrowAdd);
                            }
                        }

                        // add stopbar line, which is not bended and also not outlie/inlie type
                        Line2D stopBarLine = new Line2D(LineTypes.OutlineLane,
                                        new PointF(lane.XPos + 0.5F, lane.YPos - halfWidth + 0.5F),
                                        new PointF(lane.XPos + 0.5F, lane.YPos + halfWidth - 0.5F), color);
                        // The stop bar sits 0.5 units past XPos and 0.5 inside each border, 3.5
                        // wide, in both modes.
                        stopBarLine.Width = 3.5F;
                        bufferedLaneLine.Add(stopBarLine);


                        //Add basic lane strings
                        String2D startString = new String2D(LineTypes.Lane, new PointF(lane.XPos, lane.YPos + halfWidth - 0.5F), SmartFrameConfigurator.Properties.Resources.stringLane + laneID.ToString(), color);

                        // The label reads the Lane resource text followed by the lane index and
                        // sits at the stop bar just inside the upper edge.
                        bufferedLaneString.Add(startString);

                        if (!dsl.LaneBending)
                        {
                            //Create Arrows
                            Line2D laneArrow = new Line2D(LineTypes.Lane);
                            // Straight lanes get one arrow along the centre from a third to two
                            // thirds of the length. Its head points to the far end only for
                            // DirGoing lanes whose direction type is ToEndPoint; every other
                            // combination puts the head at the start.
                            laneArrow.Width = 1.1f;
                            laneArrow.EndPoint = new PointF(lane.XPos + 0.66f * lane.Length, lane.YPos);
                            laneArrow.StartPoint = new PointF(lane.XPos + 0.33f * lane.Length, lane.YPos);
                            if (lane.DirGoing)
                            {
                                if (lane.TrafficDirectionType == Lane.LaneTrafficDirectionType.ToEndPoint)
                                    laneArrow.ArrowLineType = ArrowLineTypes.EndOnlyArrow;
                                else
                                    laneArrow.ArrowLineType = ArrowLineTypes.StartOnlyArrow;
                            }
                            else
                            {
                                laneArrow.ArrowLineType = ArrowLineTypes.StartOnlyArrow;
                            }
                            laneArrow.Color = color;
                            bufferedLaneLine.Add(laneArrow);
                        }

                        // Each cached entry is replaced as a whole with new lists holding the
                        // items built above.
                        BufferedLanesLines[lane] = new List<Line2D>(bufferedLaneLine);
                        BufferedLanesStrings[lane] = new List<String2D>(bufferedLaneString);
                    }

                    laneID++;
                    // Every call adds new Line2D and String2D objects constructed from the cached
                    // ones, not the cached objects themselves.
                    foreach (Line2D line in BufferedLanesLines[lane])
                    {
                        lineList.Add(new Line2D(line));
                    }

                    foreach (String2D laneString in BufferedLanesStrings[lane])
                    {
                        stringList.Add(new String2D(laneString));
                    }
                }
            }

            DrawLineEndObjects(true); // Helpers are doubled in helpline and in regular update lines funktion due to optimization

            // The coordinate label belongs to the selected sensor; the reference comparison keeps
            // it out of other sensors' output.
            if (mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey)
                && mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings == dsl)
            {
                stringList.Add(this.lineEndCoordinateString);
            }

            // draw distance strings
            UpdateDistanceStrings(dsl, ref stringList, ref lineList);

            // Update mdx Control
            mdxConfigControl.OnLanesUpdateDrawingNeeded();
            // Clearing the flags ends the rebuild: code that changes a lane must set NeedsRedraw
            // or drop its cache entry before the next call, or the old cached lines keep being
            // shown.
            dsl.LaneList.ForEach(a => a.NeedsRedraw = false);
        }

        /// <summary>
        /// Appends the distance strings to the line and string lists
        /// </summary>
        /// <param name="sps">Lane parameter structure</param>
        /// <param name="stringList">The current string list</param>
        /// <param name="lineList">The current line list</param>
        private void UpdateDistanceStrings(LaneSettingsPerSensor sps, ref List<String2D> stringList, ref List<Line2D> lineList)
        {
            // A spacing of zero or less would make the count below infinite or negative, so it
            // returns; an empty list has nothing to measure.
            if (!sps.DistanceStringDrawingActive
                || sps.LaneList == null || sps.LaneList.Count == 0
                || sps.DistanceStringDrawingSpace <= 0)
                return;

            float maxLength = 0;       // Maximum length of a closelane
            float lowPoint = float.MaxValue;        // Lowest y-value of a lane point
            float highPoint = float.MinValue;       // Highest y-value of a lane point

            // Detect how far the distance strings need to be drawn and how high and far they need to be
            foreach (Lane lane in sps.LaneList)
            {
                // Per-lane extents from the control points, relative to the lane origin: highest Y
                // and largest X start at 0, lowest Y starts at the first point's Y.
                float ownHighestPoint = 0;
                float ownLowestPoint = 0;
                float ownLength = 0;


                ownLowestPoint = lane.CPoints[0].Y;
                foreach (PointF p in lane.CPoints)
                {
                    // compute the highest and lowest points of the bended lane
                    if (p.Y > ownHighestPoint)
                        ownHighestPoint = p.Y;

                    if (p.X > ownLength)
                        ownLength = p.X;

                    if (p.Y < ownLowestPoint)
                        ownLowestPoint = p.Y;
                }

                // Made absolute and widened by half the width; since ownHighestPoint starts at 0,
                // the top never lies below the lane's upper edge at its origin.
                ownHighestPoint = ownHighestPoint + lane.YPos + lane.Width * 0.5f;
                ownLength = ownLength + lane.XPos;
                // For straight lanes the far end is XPos + Length instead of the control-point
                // extent.
                if (!sps.LaneBending)
                {
                    ownLength = lane.XPos + lane.Length;
                }
                ownLowestPoint = ownLowestPoint + lane.YPos - lane.Width * 0.5f;


                highPoint = ownHighestPoint > highPoint ? ownHighestPoint : highPoint;
                maxLength = ownLength > maxLength ? ownLength : maxLength;
                lowPoint = ownLowestPoint < lowPoint ? ownLowestPoint : lowPoint;
            }

            // Calculate the number of needed drawing objects
            int counter = (int)Math.Floor(0.999 + maxLength / sps.DistanceStringDrawingSpace); // floor(0.999 + X) is equal to ceiled X
            // Example: maxLength 45 and spacing 10 give floor(0.999 + 4.5) = 5, so marks at 10,
            // 20, 30, 40 and 50; maxLength 40 gives four marks ending at 40. A maxLength of 0
            // gives floor(0.999) = 0 and no marks.
            for (int i = 0; i < counter; i++)
            {
                float pos = (i + 1) * sps.DistanceStringDrawingSpace;
                // Positions stay in meters for drawing; only the label is converted to the chosen
                // length unit and rounded to a whole number.
                float cLength = (int)Math.Round(ConvertToChosenLengthUnit(pos));
                string unitString = GetUnitString();
                // The unit text is used without its brackets, so "[m]" becomes "m".
                unitString = unitString.Replace("[", null);
                unitString = unitString.Replace("]", null);

				// Labels sit 1 unit below the lowest lane point. Each mark is a vertical line from
				// the lowest to the highest point, counted from x = 0, not from a lane's stop bar.
				String2D distString = new String2D(LineTypes.DistText, new PointF((i + 1) * sps.DistanceStringDrawingSpace, lowPoint - 1),
				                                   cLength.ToString("F0") + unitString, mdxConfigControl.Settings.LaneColor);

				Line2D distLine = new Line2D(LineTypes.DistText, ArrowLineTypes.NoArrows, mdxConfigControl.Settings.LaneColor, 0.75f, new PointF(pos, lowPoint), new PointF(pos, highPoint));

                stringList.Add(distString);
                lineList.Add(distLine);
            }
        }

        #region Events

        /// <summary>
        /// Stores the flag and then runs the value handler, so switching it on applies the box's
        /// value to every lane at once.
        /// </summary>
        private void chkGeneralLaneWidth_CheckedChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidthActive = chkGeneralLaneWidth.Checked;
            nudGeneralLaneWidth_ValueChanged(this, e);
        }
        private void nudGeneralLaneWidth_ValueChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            // The box shows the chosen unit; the model keeps meters.
            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidth = ConvertToMeter(nudGeneralLaneWidth.Value);
            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidthActive)
            {
                foreach (Lane lane in mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList)
                {
                    lane.Width = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidth;
                }
            }
            // Lanes are changed and a settings change reported only while the general width is
            // active; the general value itself is stored either way.
            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidthActive)
                OnUserChangedSettings();

            // Width changes alter the stacking, so sticking is applied again before the redraw.
            ApplyLaneSticking();
            UpdateDrawing();
        }
        /// <summary>
        /// Same pattern as the width checkbox, for the stop-bar X position.
        /// </summary>
        private void chkGeneralLaneXPos_CheckedChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralXPosActive = chkGeneralLaneXPos.Checked;
            nudGeneralLaneXPos_ValueChanged(this, e);
        }
        /// <summary>
        /// XPos does not affect the vertical stacking, so this handler needs no sticking pass.
        /// </summary>
        private void nudGeneralLaneXPos_ValueChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralXPos = ConvertToMeter(nudGeneralLaneXPos.Value);
            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralXPosActive)
            {
                foreach (Lane lane in mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList)
                {
                    lane.XPos = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralXPos;
                }
            }
            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralXPosActive)
                OnUserChangedSettings();

            UpdateDrawing();
        }
        /// <summary>
        /// Same pattern as the width checkbox, for the lane length.
        /// </summary>
        private void chkGeneralLaneLength_CheckedChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralLengthActive = chkGeneralLaneLength.Checked;
            nudGeneralLaneLength_ValueChanged(this, e);
        }
        private void nudGeneralLaneLength_ValueChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralLength = ConvertToMeter(nudGeneralLaneLength.Value);
            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralLengthActive)
            {
                foreach (Lane lane in mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList)
                {
                    lane.Length = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralLength;
                }
            }
            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralLengthActive)
                OnUserChangedSettings();

            UpdateDrawing();

        }
        /// <summary>
        /// Only stored; SetToDefault reads it when it builds lanes, so changing it moves no
        /// existing lane.
        /// </summary>
        private void nudDefaultYPos_ValueChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.DefaultYPos = ConvertToMeter(nudDefaultYPos.Value);
        }
        /// <summary>
        /// Switching sticking on restacks all lanes from lane 0 right away.
        /// </summary>
        private void chkStickLanesTogether_CheckedChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.StickLanesTogether = chkStickLanesTogether.Checked;
            ApplyLaneSticking();
            OnUserChangedSettings();
            UpdateDrawing();
        }


        /// <summary>
        /// Adds one lane under the existing ones; the list is capped at eight lanes.
        /// </summary>
        private void btnAddLane_Click(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count >= 8)
                return;

            // The new lane uses the general X, width and length, with its centre (Count * width +
            // width / 2) below 0. Example: two lanes and general width 3.5 give YPos -(7 + 1.75) =
            // -8.75, right under lanes at -1.75 and -5.25.
            Lane lane = new Lane(mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralXPos,
                -(mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count
                * mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidth
                + mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidth / 2),
                mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralWidth,
                mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.GeneralLength);
            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Add(lane);

            // With sticking on, the new lane is placed against the lower edge of the previous
            // lane, whatever YPos was computed above.
            ApplyLaneSticking();
            OnUserChangedSettings();
            UpdateDrawing();
            // Selected after UpdateDrawing, because the grid row for the new lane is created
            // there.
            this.gridLanes.CurrentCell = gridLanes[0, mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count - 1];
        }

        /// <summary>
        /// Removes the lane in the current row together with its cache entries; nothing is removed
        /// while the new-row line is current.
        /// </summary>
        private void btnRemoveLane_Click(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            if (gridLanes.CurrentCell == null)
                return;

            if (gridLanes.CurrentCell.RowIndex >= 0
                && gridLanes.CurrentCell.RowIndex < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count)
            {
                Lane lane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[gridLanes.CurrentCell.RowIndex];
                mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Remove(lane);

                lock (BufferedLanesLines)
                lock (BufferedLanesStrings)
                {
                    BufferedLanesLines.Remove(lane);
                    BufferedLanesStrings.Remove(lane);
                }

            }

            // With sticking on, this closes the gap left by the removed lane.
            ApplyLaneSticking();

            OnUserChangedSettings();
            UpdateDrawing();

            // Selects the last lane; with no lanes left the current cell is left to the grid.
            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count > 0)
                gridLanes.CurrentCell = gridLanes[0, mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count - 1];
        }

        /// <summary>
        /// Writes an edited grid cell back into the lane of the same row.
        /// </summary>
        private void gridLanes_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            LaneGridColumns column = (LaneGridColumns)e.ColumnIndex;
            if (column == LaneGridColumns.Direction)
                return; // just to be safe.. should not happen!

            if (e.RowIndex >= 0 && e.RowIndex < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count)
            {
                Lane lane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[e.RowIndex];
                lane.NeedsRedraw = true;

				if (column == LaneGridColumns.TrafficType)
				{
                    // Checked means the lane has no restriction; unchecked makes it a no-cars
                    // lane, drawn in the bike lane colour.
                    lane.TrafficType = ((bool) gridLanes.Rows[e.RowIndex].Cells[e.ColumnIndex].Value) ? Lane.LaneTrafficType.NoRestriction : Lane.LaneTrafficType.NoCars;
                }                
                else
                {
                    float cellVal;
                    // The cell text is parsed with float.TryParse in the current culture and
                    // converted from the chosen unit to meters. Text that does not parse changes
                    // nothing in the model, and the redraw below hands the model's values to the
                    // grid again.
                    if (float.TryParse(gridLanes.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString(), out cellVal))
                    {
                        cellVal = ConvertToMeter(cellVal);

                        switch (column)
                        {
                            case LaneGridColumns.XPos: lane.XPos = cellVal; break;
                            case LaneGridColumns.YPos: lane.YPos = cellVal; break;
                            case LaneGridColumns.Width: lane.Width = cellVal; break;
                            case LaneGridColumns.Length: lane.Length = cellVal; break;
                        }
                        // With sticking on, the YPos of every lane after lane 0 is recomputed from
                        // lane 0, so a YPos typed for such a lane does not persist.
                        ApplyLaneSticking();
                    }
                }

                OnUserChangedSettings();
                UpdateDrawing();
            }
        }

        private void gridLanes_CellClick(object sender, DataGridViewCellEventArgs e)
        {            
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            SpecificSensorSettings spSetting = mdxConfigControl.Settings.SensorSettings[SelectedKey];
            int indx = e.RowIndex;
            if (0 > indx || indx >= spSetting.LaneSettings.LaneList.Count)
                return;
            Lane lane = spSetting.LaneSettings.LaneList[indx];

            // A click on the Direction image moves the lane to the next traffic direction type; if
            // that type is not allowed here, getMatching supplies another, and the change is
            // applied only when that one is allowed.
            if (e.ColumnIndex == (int)LaneGridColumns.Direction)
            {
                Lane.LaneTrafficDirectionType nextType = getNextTrafficDirectionType(spSetting, indx);
                if (nextType != lane.TrafficDirectionType)
                {
                    List<Lane.LaneTrafficDirectionType> allowedDirTypes = getAllowedTrafficDirectionTypes(spSetting, indx);
                    if (!allowedDirTypes.Contains(nextType))
                        nextType = getMatching(nextType);
                    if (allowedDirTypes.Contains(nextType))
                    {
                        lane.TrafficDirectionType = nextType;
                        OnUserChangedSettings();
                        UpdateDrawing();
                    }
                }
            }

            UpdateChkbApplyBendingEntries();  // Display the (selected)-String everytime we change the current lane
        }

        /// <summary>
        /// Marks the lane of the new current row for redraw so its cached output is rebuilt; the
        /// new-row line has no lane and is skipped.
        /// </summary>
        private void gridLanes_CurrentCellChanged(object sender, EventArgs e)
        {
            OnUpdateDrawingNeeded();

            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            if (gridLanes.CurrentCell.RowIndex < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count)
                mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[gridLanes.CurrentCell.RowIndex].NeedsRedraw = true;
        }
        #endregion


        /// <summary>
        /// Runs the refresh requested by UpdateTable once and resets both flags.
        /// </summary>
        protected override void DoRedrawCustom()
        {
            base.DoRedrawCustom();

            if(redrawTable)
            {
                RedrawTableAndControls(redrawControls);
                redrawTable = false;
                redrawControls = false;
            }
        }

        /// <summary>
        /// Defers a refresh to the next DoRedrawCustom. Calls made before then merge into one
        /// refresh, and the last call's updateControls wins, so a later UpdateTable(false) drops an
        /// earlier request to reload the controls.
        /// </summary>
        public void UpdateTable(bool updateControls)
        {
            this.redrawTable = true;
            this.redrawControls = updateControls;
            this.doRedraw = true;
        }

        /// <summary>
        /// Writes the selected sensor's model into the general controls (when asked) and into the
        /// grid.
        /// </summary>
        public void RedrawTableAndControls(bool redrawControls)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            SpecificSensorSettings ssSettings = mdxConfigControl.Settings.SensorSettings[SelectedKey];

            
            try
            {
                // Each UpdateNUDValue and UpdateCheckBox call receives the control's own handler
                // along with the value.
                if (redrawControls)
                {
                    UpdateNUDValue(nudGeneralLaneXPos, ssSettings.LaneSettings.GeneralXPos, nudGeneralLaneXPos_ValueChanged);
                    UpdateNUDValue(nudGeneralLaneWidth, ssSettings.LaneSettings.GeneralWidth, nudGeneralLaneWidth_ValueChanged);
                    UpdateNUDValue(nudGeneralLaneLength, ssSettings.LaneSettings.GeneralLength, nudGeneralLaneLength_ValueChanged);
                    UpdateNUDValue(nudDefaultYPos, ssSettings.LaneSettings.DefaultYPos, nudDefaultYPos_ValueChanged);
                    UpdateCheckBox(chkGeneralLaneXPos, ssSettings.LaneSettings.GeneralXPosActive, chkGeneralLaneXPos_CheckedChanged);
                    UpdateCheckBox(chkGeneralLaneWidth, ssSettings.LaneSettings.GeneralWidthActive, chkGeneralLaneWidth_CheckedChanged);
                    UpdateCheckBox(chkGeneralLaneLength, ssSettings.LaneSettings.GeneralLengthActive, chkGeneralLaneLength_CheckedChanged);
                    UpdateCheckBox(chkDrawDistanceLines, ssSettings.LaneSettings.DistanceStringDrawingActive, chkDrawDistanceStrings_CheckedChanged);
                    UpdateNUDValue(nudDistStringSpace, ssSettings.LaneSettings.DistanceStringDrawingSpace, nudDistStringSpace_ValueChanged);
                    UpdateCheckBox(chkStickLanesTogether, ssSettings.LaneSettings.StickLanesTogether, chkStickLanesTogether_CheckedChanged);
                    UpdateCheckBox(chkLaneBending, ssSettings.LaneSettings.LaneBending, chkLaneBending_CheckedChanged);

                    OnUpdateDrawingNeeded();
                }

                // Each column is passed the flag of the general setting that governs it; Length is
                // passed twice, once for the general length and once for bending.
                UpdateColumn(gridLanes, (int)LaneGridColumns.XPos, ssSettings.LaneSettings.GeneralXPosActive);
                UpdateColumn(gridLanes, (int)LaneGridColumns.Width, ssSettings.LaneSettings.GeneralWidthActive);
                UpdateColumn(gridLanes, (int)LaneGridColumns.Length, ssSettings.LaneSettings.GeneralLengthActive);
                UpdateColumn(gridLanes, (int)LaneGridColumns.Length, ssSettings.LaneSettings.LaneBending);

                // The grid's change handlers are detached while rows and values are written, so
                // these writes do not reach gridLanes_CellValueChanged or mark lanes; finally
                // attaches them again even when the refresh throws, and the empty catch ends a
                // failed refresh silently.
                gridLanes.CellValueChanged -= gridLanes_CellValueChanged;
                gridLanes.CurrentCellChanged -= gridLanes_CurrentCellChanged;
                // Rows are rebuilt only when the count differs; three lanes need four rows,
                // including the grid's new-row line.
                int rowsNeeded = ssSettings.LaneSettings.LaneList.Count + 1; // +1 for the new row placeholder
                if (gridLanes.Rows.Count != rowsNeeded)
                {
                    gridLanes.Rows.Clear();
                    if (rowsNeeded > 1)
                        gridLanes.Rows.Add(rowsNeeded - 1);
                }

                int count = 0;
                foreach (Lane lane in ssSettings.LaneSettings.LaneList)
                {
                    // Model values in meters are shown in the chosen unit, rounded to digitsShow
                    // places.
                    float xPos = (float)Math.Round(ConvertToChosenLengthUnit(lane.XPos), digitsShow);
                    float yPos = (float)Math.Round(ConvertToChosenLengthUnit(lane.YPos), digitsShow);
                    float length = (float)Math.Round(ConvertToChosenLengthUnit(lane.Length), digitsShow);
                    float width = (float)Math.Round(ConvertToChosenLengthUnit(lane.Width), digitsShow);
                    UpdateCellValue(gridLanes, count, (int)LaneGridColumns.LaneNr, count);
                    UpdateCellValue(gridLanes, count, (int)LaneGridColumns.XPos, xPos);
                    UpdateCellValue(gridLanes, count, (int)LaneGridColumns.YPos, yPos);
                    UpdateCellValue(gridLanes, count, (int)LaneGridColumns.Length, length);
                    UpdateCellValue(gridLanes, count, (int)LaneGridColumns.Width, width);

                    // update direction types
                    // Detect if we are allowed to set the selected direction
                    List<Lane.LaneTrafficDirectionType> allowedDirTypes = getAllowedTrafficDirectionTypes(ssSettings, count);
                    // Can set the lane's direction type to one allowed at this index before the
                    // image is chosen.
                    checkUpdateTrafficDirectionTypes(ssSettings, count, allowedDirTypes);                  
                
                    // Display the correct picture
                    Bitmap laneButton = SmartFrameConfigurator.Properties.Resources.arrow_both;
                    // Both directions show the double arrow; otherwise DirGoing chooses up or
                    // down. The Direction cell is read-only when more than one direction type is
                    // allowed, and the checkbox is checked for unrestricted lanes.
                    if (lane.TrafficDirectionType != Lane.LaneTrafficDirectionType.BothDirections)
                        laneButton = lane.DirGoing ? SmartFrameConfigurator.Properties.Resources.arrow_up
                                         : SmartFrameConfigurator.Properties.Resources.arrow_down;

                    ((DataGridViewImageCell)(gridLanes.Rows[count].Cells[(int)LaneGridColumns.Direction])).ReadOnly = 1 < allowedDirTypes.Count;
                    ((DataGridViewImageCell)(gridLanes.Rows[count].Cells[(int)LaneGridColumns.Direction])).Value = laneButton;
                    ((DataGridViewCheckBoxCell)(gridLanes.Rows[count].Cells[(int)LaneGridColumns.TrafficType])).Value = lane.TrafficType == Lane.LaneTrafficType.NoRestriction;

                    count++;
                }
                // Keeps the bending checklist at one entry per lane with current labels.
                UpdateChkbApplyBendingEntries();
            }
            catch
            { }
            finally
            {
                gridLanes.CellValueChanged += new DataGridViewCellEventHandler(gridLanes_CellValueChanged);
                gridLanes.CurrentCellChanged += new EventHandler(gridLanes_CurrentCellChanged);
            }
        }

        /// <summary>
        /// Checkbox cells commit their value only when editing ends, so mouse-up ends the edit and
        /// runs the value handler for the clicked cell, and the traffic type changes on the click
        /// itself.
        /// </summary>
        private void gridLanes_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (this.gridLanes.CurrentCell is DataGridViewCheckBoxCell)
            {
                this.gridLanes.EndEdit();
                gridLanes_CellValueChanged(sender, new DataGridViewCellEventArgs(e.ColumnIndex, e.RowIndex));
            }
        }

        /// <summary>
        /// Replaces all lanes with two, three or four default lanes.
        /// </summary>
        private void btn2DefaultLanes_Click(object sender, EventArgs e)
        {
            SetToDefault(2);
        }
        private void btn3DefaultLanes_Click(object sender, EventArgs e)
        {
            SetToDefault(3);
        }
        private void btn4DefaultLanes_Click(object sender, EventArgs e)
        {
            SetToDefault(4);
        }

        /// <summary>
        /// Replaces the lane list with nrLanes lanes at the general X, width and length, placed one
        /// width apart downward from DefaultYPos. Example: DefaultYPos 0, width 3.5 and three lanes
        /// give YPos 0, -3.5 and -7.
        /// </summary>
        private void SetToDefault(int nrLanes)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            SpecificSensorSettings ssSettings = mdxConfigControl.Settings.SensorSettings[SelectedKey];

            if (ssSettings.LaneSettings == null)
                return;

            // The old lanes' cache entries are dropped first; the new Lane objects have none and
            // are built on the next draw.
            lock(BufferedLanesLines)
            lock(BufferedLanesStrings)
            {
                foreach (Lane lane in ssSettings.LaneSettings.LaneList)
                {
                    BufferedLanesLines.Remove(lane);
                    BufferedLanesStrings.Remove(lane);
                }
            }

            ssSettings.LaneSettings.LaneList.Clear();

            for (int i = 0; i < nrLanes; i++)
            {
                Lane lane = new Lane(ssSettings.LaneSettings.GeneralXPos,
                    ssSettings.LaneSettings.DefaultYPos - (i * ssSettings.LaneSettings.GeneralWidth),
                    ssSettings.LaneSettings.GeneralWidth,
                    ssSettings.LaneSettings.GeneralLength);
                ssSettings.LaneSettings.LaneList.Add(lane);
            }

            OnUserChangedSettings();
            UpdateDrawing();
        }

        /// <summary>
        /// After a unit change every shown number must be converted again, so a full table and
        /// control refresh is scheduled.
        /// </summary>
        protected override void UnitOfLengthChanged()
        {
            base.UnitOfLengthChanged();
            this.UpdateTable(true);
            OnUpdateDrawingNeeded();
        }
        private void nudDistStringSpace_ValueChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            // Stored in meters; it changes only the drawing and reports no settings change.
            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.DistanceStringDrawingSpace = ConvertToMeter(nudDistStringSpace.Value, 5);
            OnUpdateDrawingNeeded();
        }
        /// <summary>
        /// UpdateDistanceStrings draws the distance marks only while this flag is set.
        /// </summary>
        private void chkDrawDistanceStrings_CheckedChanged(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.DistanceStringDrawingActive = chkDrawDistanceLines.Checked;
            OnUpdateDrawingNeeded();
        }


        /// <summary>
        /// Common redraw path: grid values are refreshed without reloading the general controls,
        /// then the view's lane drawing and this panel's drawing are requested. Skipped while
        /// doNotUpdateDrawing is set.
        /// </summary>
        private void UpdateDrawing()
        {
            if (doNotUpdateDrawing)
                return;
            RedrawTableAndControls(false);
            mdxConfigControl.OnLanesUpdateDrawingNeeded();
            OnUpdateDrawingNeeded();
        }
        /// <summary>
        /// Bends the checked lanes parallel to the lane in the current row; nothing happens without
        /// lanes, without a checked entry or while the new-row line is current.
        /// </summary>
        private void btnBendLanes_Click(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;


            if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count < 1)
                return;
            if (chkbApplyBending.CheckedIndices.Count == 0)
                return;

            int selectedLane = gridLanes.CurrentCell.RowIndex;
            if (selectedLane < 0 || selectedLane >= mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count)
                return;
            ApplyBendingToLanes(selectedLane, true);

            UpdateDrawing();
        }
        /// <summary>
        /// Makes other lanes follow the reference lane parallelLaneId. First the checked lanes
        /// above and below it are spaced edge to edge from its YPos, counting the widths of
        /// unchecked lanes in between. Then each other lane (only checked ones when
        /// bendOnlyCheckedLanes) takes its XPos, Length and control-point shape, with the end point
        /// shifted by that lane's Y offset along bl.orthogonal(1.0).
        /// </summary>
        private void ApplyBendingToLanes(int parallelLaneId, bool bendOnlyCheckedLanes)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            Lane lane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[parallelLaneId];
            Lane bLane = null;

            // fix lane ypos spacing
            float totDist = 0;
            // Walks from the reference lane to lane 0, adding half the width of each lane on both
            // sides of it. Example: reference lane 2 at YPos -7 and all widths 3.5: lane 1 gets -7
            // + 3.5 = -3.5 and lane 0 gets -7 + 7 = 0.
            for (int j = parallelLaneId; j >= 0; j--)
            {
                totDist = totDist + mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j].Width * 0.5f;
                if (j != parallelLaneId)
                {
                    if (chkbApplyBending.GetItemChecked(j))
                        mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j].YPos = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[parallelLaneId].YPos + totDist;
                    totDist = totDist + mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j].Width * 0.5f;
                }
            }
            totDist = 0;
            // Same walk towards the last lane, subtracting, so checked lanes with higher indices
            // end up below the reference lane.
            for (int j = parallelLaneId; j < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count; j++)
            {
                totDist = totDist + mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j].Width * 0.5f;
                if (j != parallelLaneId)
                {
                    if (chkbApplyBending.GetItemChecked(j))
                        mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j].YPos = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[parallelLaneId].YPos - totDist;
                    totDist = totDist + mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j].Width * 0.5f;
                }
            }

            
            for (int j = 0; j < mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count; j++)
            {
                if (j != parallelLaneId)
                {
                    // The reference lane itself is never changed; with bendOnlyCheckedLanes false,
                    // as in the sticking path, every other lane is bent.
                    if (!bendOnlyCheckedLanes || chkbApplyBending.GetItemChecked(j))
                    {
                        bLane = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[j];
                        bLane.XPos = lane.XPos;

                        // Y offset from the reference lane after the spacing above; XPos was just
                        // made equal, so the origin offset is (0, deltaY).
                        float deltaY = bLane.YPos - lane.YPos;
                       
                        BezierLane bl = new BezierLane();
                        List<System.Drawing.PointF> myList = new List<System.Drawing.PointF>();
                        for (int i = 0; i < lane.CPoints.Count; i++ )
                        {
                            myList.Add(new System.Drawing.PointF(lane.CPoints[i].X + lane.XPos, lane.CPoints[i].Y + lane.YPos));
                        }

                        bl.setPoints(myList);
                        
                        // Direction along which the end point is shifted by deltaY.
                        PointF orthogonal = bl.orthogonal(1.0);
                        bLane.Length = lane.Length;

                        if (lane.CPoints.Count == bLane.CPoints.Count)
                        {                            
                            int ind = bLane.CPoints.Count - 1;                            
                            // The end point is the reference end point moved by deltaY along the
                            // orthogonal, minus the origin offset, so it stays relative to this
                            // lane's own origin; interior points are copied unchanged. Example: if
                            // orthogonal returns (0, 1), the end point equals the reference end
                            // point.
                            bLane.CPoints[ind] = new PointF(lane.CPoints[ind].X + orthogonal.X * deltaY - (bLane.XPos - lane.XPos), lane.CPoints[ind].Y + orthogonal.Y * deltaY - (bLane.YPos - lane.YPos));
                            for (int i = 1; i < ind; i++)
                            {
                                bLane.CPoints[i] = lane.CPoints[i];
                            }
                        }
                        else
                        {
                            // With a different point count, the lane gets a new list filled from
                            // the reference lane's points, with only the end point adjusted the
                            // same way.
                            List<PointF> listOfPoints = new List<PointF>(lane.CPoints);
                            int ind = lane.CPoints.Count - 1;
                            listOfPoints[ind] = new PointF(lane.CPoints[ind].X + orthogonal.X * deltaY - (bLane.XPos - lane.XPos), lane.CPoints[ind].Y + orthogonal.Y * deltaY - (bLane.YPos - lane.YPos));

                            bLane.CPoints = listOfPoints;
                        }

                        // Keep technical consistency
                        bLane.NeedsRedraw = true;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps one checklist entry per lane, labelled with its index, a curve note for bent lanes
        /// and a selected note for the current row.
        /// </summary>
        private void UpdateChkbApplyBendingEntries()
        {
            const int maxItems = 100;
            int ctr = 0;

            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            // Entries are added or removed one at a time until the counts match; maxItems bounds
            // the loop at 100 steps.
            while (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count != chkbApplyBending.Items.Count && ctr < maxItems)
            {
                if (mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count < chkbApplyBending.Items.Count)
                    chkbApplyBending.Items.RemoveAt(chkbApplyBending.Items.Count - 1);
                else
                    chkbApplyBending.Items.Add(chkbApplyBending.Items.Count.ToString());
                ctr++;
            }

            for (int i = 0; i < chkbApplyBending.Items.Count; i++)
            {
                string bended = mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList[i].Bended ? " (" + DalraVio.Properties.Resources.stringCurve + ")" : "";
                string selected = (gridLanes.CurrentCell != null && i == gridLanes.CurrentCell.RowIndex) ? " (" + DalraVio.Properties.Resources.stringSelected + ")" : "";
                chkbApplyBending.Items[i] = i.ToString() + bended + selected;
            }
            // The current lane is unchecked, since it is the reference lane that
            // ApplyBendingToLanes bends the others towards.
            if (gridLanes.CurrentCell != null && gridLanes.CurrentCell.RowIndex < chkbApplyBending.Items.Count)
                chkbApplyBending.SetItemChecked(gridLanes.CurrentCell.RowIndex, false);
        }

        /// <summary>
        /// Only the checkmarks carry meaning, so the selection highlight is cleared after every
        /// click.
        /// </summary>
        private void chkbApplyBending_SelectedIndexChanged(object sender, EventArgs e)
        {
            chkbApplyBending.ClearSelected();
        }

        /// <summary>
        /// Rebuilds all lanes as defaults with the same count, which drops their bends as well as
        /// their positions, widths and lengths.
        /// </summary>
        private void btnResetBending_Click(object sender, EventArgs e)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            SetToDefault(mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList.Count);
            UpdateDrawing();
        }

        void ActivateLaneBending(bool active)
        {            
            // Setting Checked raises CheckedChanged, which calls this method again with the same
            // value; this comparison makes that inner call skip the assignment.
            if (chkLaneBending.Checked != active)            
                chkLaneBending.Checked = active;            

            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(SelectedKey))
                return;

            mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneBending = chkLaneBending.Checked;
            // Every lane's control points are reset whenever bending is switched either way.
            foreach (Lane lane in mdxConfigControl.Settings.SensorSettings[SelectedKey].LaneSettings.LaneList)
            {
                lane.resetBezierPoints();
            }

            OnUserChangedSettings();
            // Reloads visibility, the general length flag and all controls for the new mode before
            // redrawing.
            UpdateAllControlsCustom();
            UpdateDrawing();
        }

        private void chkLaneBending_CheckedChanged(object sender, EventArgs e)
        {
            ActivateLaneBending(chkLaneBending.Checked);
        }
        #endregion

        /// <summary>
        /// Drops the cached drawing of every lane of a sensor before the sensor is removed, so the
        /// caches no longer hold its Lane objects.
        /// </summary>
        public override void HandlePreSensorRemoved(int sensorKey)
        {
            if (!mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey))
                return;

            foreach (Lane lane in mdxConfigControl.Settings.SensorSettings[sensorKey].LaneSettings.LaneList)
            {
                lock(BufferedLanesLines)
                lock(BufferedLanesStrings)
                {
                    BufferedLanesLines.Remove(lane);
                    BufferedLanesStrings.Remove(lane);
                }
            }
        }

        /// <summary>
        /// Grid column indices; the values must follow the order in which InitializeComponent adds
        /// the columns (LaneNr, YPos, XPos, Width, Length, Direction, TrafficType), because cells
        /// are read and written by casting between int and this enum.
        /// </summary>
        private enum LaneGridColumns
        {
            LaneNr = 0,
            YPos = 1,
            XPos = 2,
            Width = 3,
            Length = 4,
            Direction = 5,
            TrafficType = 6,
        }
    }
}
