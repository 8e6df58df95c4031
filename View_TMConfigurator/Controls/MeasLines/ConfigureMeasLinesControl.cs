/*
 * Lets the user edit the measurement lines of the selected sensor: a grid of X positions, add and
 * delete buttons, presets of 2, 3 or 4 lines, a mode that keeps all lines at one general spacing,
 * a matrix of per-line, per-lane check boxes for editing counting zone offsets, and, for US
 * registrations, a count of speed trigger lines. Every handler writes straight into
 * mdxConfigControl.Settings.SensorSettings[SelectedKey], then calls OnUserChangedSettings and
 * UpdateDrawing, which refreshes the grid and asks the 3D view to redraw. The view calls back into
 * the drawing overrides, which emit the line graphics and place clickable end markers; dragging a
 * marker raises LineEndClicked, which moves the lines again. While a handler sets controls itself,
 * it detaches grid or offset handlers, or sets doNotUpdateDrawing, so the change does not feed
 * back into the settings.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Controls.MeasLines
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using SmartFrame.App;
    using SmartFrame.App.Controls;
    using SmartFrame.App.Manager.Helper;
    using SmartFrame.App.Settings.Module.View;
    using SmartFrame.Modules.View.TargetDraw;
    using SmartFrame.Modules.View.TMConfigurator.Controls.Relay;
    using SmartFrame.Modules.View.TMConfigurator.MDXControl;
    using SmartFrame.Modules.View.TMConfigurator.Settings;
    using SmartFrameConfigurator.Properties;

    public partial class ConfigureMeasLinesControl : ConfigureMeasLineControlProxy
    {
        #region Properties

        /// <summary>
        /// Should drawing be updater after cell value changed? Used to avoid updating drawing for each entered digit.
        /// </summary>
        private bool doNotUpdateDrawing;

        /// <summary>
        /// Variable that indicates if table needs to be redrawn.
        /// </summary>        
        private bool redrawTable;

        /// <summary>
        /// Should controls be updated?
        /// </summary>
        private bool redrawControls;

        /// <summary>
        /// Width of the measpoint selection buttons and labels.
        /// </summary>
        private int buttonWidth = 27;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ConfigureMeasLinesControl class.
        /// </summary>
        public ConfigureMeasLinesControl(MDXTMConfiguratorControl mdxConfigControl)
            : base(mdxConfigControl)
        {
            // The designer controls must exist before the view's event is hooked, because the
            // handler reads gridMeasLines.
            this.InitializeComponent();

            // Hooks drags of line end markers in the 3D view. Dispose removes the handler, so the
            // view no longer holds a reference to this control.
            mdxConfigControl.LineEndClicked += this.mdxConfigControl_LineEndClicked;
        }

        #endregion

        /// <summary>
        /// Used only to marshal UpdateCountingZoneOffsetSelectionTLP onto the UI thread through
        /// Invoke.
        /// </summary>
        private delegate void UpdateTableInvoked();

        #region Methods

        /// <summary>
        /// A full refresh. It rebuilds the counting zone matrix if the lane or line counts changed,
        /// redraws the grid and also pushes the settings into the check box, numeric inputs and
        /// combo box (updateControls true), then requests a meas line redraw in the 3D view.
        /// </summary>
        protected override void UpdateAllControlsCustom()
        {
            base.UpdateAllControlsCustom();

            this.UpdateCountingZoneOffsetSelectionTLP();

            this.RedrawTable(true);
            this.mdxConfigControl.OnMeasLineUpdateDrawingNeeded();
        }

        /// <summary>
        /// The offset input starts disabled. Only UpdateOffsetValue enables it, once a checked
        /// matrix box has an unrestricted point.
        /// </summary>
        private void ConfigureMeasLinesControl_Load(object sender, EventArgs e)
        {
            this.colMeasLineNr.ToolTipText = DalraVio.Properties.Resources.colMeasLineNrToolTipText;
            this.colMeasLineXPos.ToolTipText = DalraVio.Properties.Resources.colMeasLineXPosToolTipText;

            this.grpCountingZoneOffset.IsCollapsed = true;
            this.nudCountingZoneOffset.Enabled = false;
        }

        #region Draw Linend obects

        protected override void DrawLineEndObjectsCustom(bool resetOnly)
        {
            if (this.gridMeasLines.CurrentCell == null)
            {
                return;
            }

            int targetsUsed = 0;
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                for (int i = 0; i < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count; i++)
                {
                    MeasLine measLine = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[i];
                    TargetToDraw target = null;
                    for (int j = targetsUsed; j < this.mdxSensor.TargetsToDraw.Count; j++)
                    {
                        if (this.mdxSensor.TargetsToDraw[j].ObjectClassNumber == 4)
                        {
                            target = this.mdxSensor.TargetsToDraw[j];
                            // Pre-increment moves the search start past the target just taken, so
                            // no target is given to two lines.
                            targetsUsed = ++j;
                            break;
                        }
                    }

                    //// TargetToDraw(true) specifies that hittest like a mesh
                    if (target == null)
                    {
                        target = new TargetToDraw(true);
                        this.mdxSensor.TargetsToDraw.Add(target);
                        // A new target is appended at the end. No unused marker is left before it,
                        // so the search start moves past it.
                        targetsUsed = this.mdxSensor.TargetsToDraw.Count;
                    }

                    target.IsActive = true;
                    target.DoMeshHitTest = true;
                    target.ObjectClassNumber = 4;
                    target.ObjectNumber = i;
                    // The line whose row holds the current grid cell gets a sky blue marker,
                    // scaled 1.75 instead of 1.5, with HelpNumber 1. All other markers are white
                    // with HelpNumber 0.
                    if (i == this.gridMeasLines.CurrentCell.RowIndex)
                    {
                        target.HelpNumber = 1;
                        target.Color = System.Drawing.Color.SkyBlue;
                        target.Dimensions = new Microsoft.DirectX.Vector3(1.75f, 1.75f, 1.75f);
                    }
                    else
                    {
                        target.HelpNumber = 0;
                        target.Color = System.Drawing.Color.White;
                        target.Dimensions = new Microsoft.DirectX.Vector3(1.5f, 1.5f, 1.5f);
                    }

                    // The marker sits at the line's upper end. Example: XPos 20, YPos 2, Width 3
                    // gives (20, 3.5, 0).
                    target.Translation = new Microsoft.DirectX.Vector3(measLine.XPos, measLine.YPos + (measLine.Width / 2), 0);
                }
            }
        }

        /// <summary>
        /// Handles a click or drag on a meas line marker. Events for other line types, and line
        /// numbers outside either the settings list or the grid rows, are ignored.
        /// doNotUpdateDrawing stays set while the settings and the current cell change, so that
        /// nested calls to UpdateDrawing (from SetSpeedTriggerMeasLinesOnPosOfMeasLine0 and the
        /// grid selection) are skipped. One report and one redraw follow at the end.
        /// </summary>
        private void mdxConfigControl_LineEndClicked(object sender, LineEndMovedEventArgs e)
        {
            //// checks if item exists
            if (!this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey)
                || e.LineType != LineTypes.MeasLine
                || e.LineNr < 0
                || e.LineNr >= this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count
                || e.LineNr >= this.gridMeasLines.Rows.Count)
            {
                return;
            }

            this.doNotUpdateDrawing = true;
            // Point 0 only clears the coordinate label. Only point 1 moves a line below.
            if (e.PointNr == 0)
            {
                this.lineEndCoordinateString.Text = string.Empty;
            }

            if (e.IsSelected)
            {
                float xPos;
                float yPos;
                // Only xPos is used, because meas lines are moved along X alone.
                this.RecalculateLineEndPosition(e.NewPosition, out xPos, out yPos);

                if (e.PointNr == 1)
                {
                    // if "General Xpos dist" is NOT active
                    if (!this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive)
                    {
                        // Without the general distance, only the dragged line moves.
                        this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[e.LineNr].XPos = xPos;
                    }
                    else
                    {
                        // if "General Xpos dist" is active
                        float distToApply = xPos - this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[e.LineNr].XPos;
                        foreach (MeasLine measLine in this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList)
                        {
                            measLine.XPos += distToApply;
                        }
                    }

                    this.SetSpeedTriggerMeasLinesOnPosOfMeasLine0();

                    // The label shows the moved line's upper end in settings coordinates. It is
                    // placed 1.5 units right of the pointer and 1.5 units plus half the line width
                    // above it.
                    this.lineEndCoordinateString.Text = this.GetLineEndCoorinateString(
                        this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[e.LineNr].XPos,
                        this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[e.LineNr].YPos + (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[e.LineNr].Width / 2));
                    this.lineEndCoordinateString.StartPoint = new System.Drawing.PointF(
                        e.NewPosition.X + 1.5f,
                        e.NewPosition.Y + 1.5f + (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[e.LineNr].Width / 2));
                }

                // Selects grid column PointNr in row LineNr. For point 1 this is the XPos cell, so
                // the help line and the highlighted marker follow the dragged line.
                this.gridMeasLines.CurrentCell = this.gridMeasLines[e.PointNr, e.LineNr];
            }
            else
            {
                this.lineEndCoordinateString.Text = string.Empty;
            }

            // Cleared before the final call, otherwise UpdateDrawing would skip it as well.
            this.doNotUpdateDrawing = false;
            this.OnUserChangedSettings();
            this.UpdateDrawing();
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Adds a help line for the selected grid cell, then repositions the markers. Rows no
        /// longer present in the settings list, and columns past XPos, draw nothing.
        /// </summary>
        public override void UpdateHelpLinesAndStringsCustom(ref List<Line2D> lineList, ref List<String2D> stringList)
        {
            base.UpdateHelpLinesAndStringsCustom(ref lineList, ref stringList);

            if (this.gridMeasLines.CurrentCell == null)
            {
                return;
            }

            if (this.gridMeasLines.CurrentCell.RowIndex >= 0 &&
                this.gridMeasLines.CurrentCell.RowIndex < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count &&
                this.gridMeasLines.CurrentCell.ColumnIndex >= 0 && this.gridMeasLines.CurrentCell.ColumnIndex <= 1)
            {
                MeasLineGridColumns col = (MeasLineGridColumns)this.gridMeasLines.CurrentCell.ColumnIndex;
                MeasLine measLine = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[this.gridMeasLines.CurrentCell.RowIndex];

                // The ML number column has no geometric meaning, so only XPos produces a help
                // line.
                if (col != MeasLineGridColumns.MeasLineNr)
                {
                    this.CreateHelpline(measLine, col, ref lineList);
                }
            }

            this.DrawLineEndObjects(false);
        }

        /// <summary>
        /// Creates Helplines.
        /// </summary>
        private void CreateHelpline(MeasLine measLine, MeasLineGridColumns col, ref List<Line2D> lineList)
        {
            Line2D helpLine = new Line2D(LineTypes.Click);
            helpLine.Width = 1;
            helpLine.ArrowLineType = ArrowLineTypes.NoArrows;

            if (col == MeasLineGridColumns.XPos)
            {
                helpLine.StartPoint = new System.Drawing.PointF(0, measLine.YPos);
                helpLine.EndPoint = new System.Drawing.PointF(measLine.XPos, measLine.YPos);
            }

            lineList.Add(helpLine);
        }

        /// <summary>
        /// Updates the lines and strings.
        /// </summary>
        /// <param name="lineList">Line list.</param>
        /// <param name="stringList">StringList list.</param>
        public override void UpdateLinesAndStringCustom(ref List<Line2D> lineList, ref List<String2D> stringList, int sensorKey)
        {
            if (this.TMCMode == TMCModes.DataPro)
            {
                return;
            }

            base.UpdateLinesAndStringCustom(ref lineList, ref stringList, sensorKey);

            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(sensorKey))
            {
                MeasLineSettingsPerSensor measLineSettings = this.mdxConfigControl.Settings.SensorSettings[sensorKey].MeasLineSettings;
                if (measLineSettings == null)
                {
                    return;
                }

                if (this.TMCMode == TMCModes.Live && this.mdxConfigControl.Settings.SensorSettings[sensorKey].TriggerSettings.TriggerLineMode == TriggerLineMode.Enter)
                {
                    return;
                }

                // Labels are numbered in list order, so each one matches its grid row and its "ML"
                // label in the offset matrix.
                int mlNr = 0;
                foreach (MeasLine measLine in measLineSettings.MeasLineList)
                {
                    float h = measLine.Width / 2;

                    Line2D measLineLine = new Line2D(LineTypes.MeasLine, new System.Drawing.PointF(measLine.XPos, measLine.YPos - h), new System.Drawing.PointF(measLine.XPos, measLine.YPos + h));
                    measLineLine.Width = 2;
                    measLineLine.Color = System.Drawing.Color.OrangeRed;

                    lineList.Add(measLineLine);

                    String2D measLineStr = new String2D(LineTypes.MeasLine,
                        new System.Drawing.PointF(measLine.XPos, measLine.YPos + h - 0.5f),
                        Resources.stringMeasLine + mlNr.ToString());
                    measLineStr.Color = measLineLine.Color;
                    stringList.Add(measLineStr);

                    mlNr++;
                }
            }

            // Markers are reset here with resetOnly true. The shared coordinate string is appended
            // on every call, even while its text is empty.
            this.DrawLineEndObjects(true);
            stringList.Add(this.lineEndCoordinateString);
        }

        #endregion

        #region HelpMethods

        /// <summary>
        /// Generates a label to fit into the table layout panel
        /// </summary>
        /// <param name="text">The text to be placed into the button</param>
        /// <returns></returns>
        private Control GenerateLabel(string text, int width)
        {
            return new System.Windows.Forms.Label()
            {
                Text = text,
                Width = width,
                Height = 21,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Margin = new System.Windows.Forms.Padding(1)
            };
        }

        /// <summary>
        /// Colours a box dark red when checked and green when not. An "All" box pushes its state
        /// and colour onto the boxes that GetSelectedCheckBoxList returns for it.
        /// </summary>
        private void chkMeasPointSelection_HandleCheckedChanged(MeasPointCheckBox chk)
        {
            if (chk == null)
            {
                return;
            }

            chk.BackColor = chk.Checked ? System.Drawing.Color.DarkRed : System.Drawing.Color.Green;

            if (chk.All)
            {
                foreach (MeasPointCheckBox ch in this.GetSelectedCheckBoxList(chk))
                {
                    ch.Checked = chk.Checked;
                    ch.BackColor = chk.Checked ? System.Drawing.Color.DarkRed : System.Drawing.Color.Green;
                }
            }
        }

        /// <summary>
        /// Chooses which boxes an "All" box controls. A MeasLine of −1 selects every check box in
        /// the matrix. Any other value selects the boxes that share that MeasLine, which includes
        /// the "All" box itself.
        /// </summary>
        private List<MeasPointCheckBox> GetSelectedCheckBoxList(MeasPointCheckBox chk)
        {
            List<MeasPointCheckBox> cmp = new List<MeasPointCheckBox>();

            if (chk.MeasLine == -1)
            {
                foreach (Control control in this.tlpCountingZoneOffsets.Controls)
                {
                    if (control is MeasPointCheckBox)
                    {
                        cmp.Add(control as MeasPointCheckBox);
                    }
                }
            }
            else
            {
                foreach (Control control in this.tlpCountingZoneOffsets.Controls)
                {
                    if (control is MeasPointCheckBox && ((MeasPointCheckBox)control).MeasLine == chk.MeasLine)
                    {
                        cmp.Add(control as MeasPointCheckBox);
                    }
                }
            }

            return cmp;
        }

        /// <summary>
        /// Single selection: every other box whose MeasLine is not −1 is unchecked and recoloured.
        /// Then the clicked box is toggled, and the offset input is reloaded for the new selection.
        /// </summary>
        private void chk_SingleSelectionClick(object sender, EventArgs e)
        {
            foreach (Control control in this.tlpCountingZoneOffsets.Controls)
            {
                if (control is MeasPointCheckBox && control != sender && ((MeasPointCheckBox)control).MeasLine != -1)
                {
                    ((MeasPointCheckBox)control).Checked = false;
                    this.chkMeasPointSelection_HandleCheckedChanged(control as MeasPointCheckBox);
                }
            }

            // The cast comes after the clearing loop, so a sender that is not a MeasPointCheckBox
            // still clears the others.
            MeasPointCheckBox c = sender as MeasPointCheckBox;
            if (c == null)
            {
                return;
            }

            // The checked state is flipped here in code, and then colour and offset follow it.
            c.Checked = !c.Checked;

            this.chkMeasPointSelection_HandleCheckedChanged(c);
            this.UpdateOffsetValue();
        }

        /// <summary>
        /// Click on the button for multiple selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chk_MutliSelectionClick(object sender, EventArgs e)
        {
            MeasPointCheckBox c = sender as MeasPointCheckBox;
            if (c == null)
            {
                return;
            }

            c.Checked = !c.Checked;

            this.chkMeasPointSelection_HandleCheckedChanged(c);
            this.UpdateOffsetValue();
        }

        /// <summary>
        /// Loads the offset of the checked points into nudCountingZoneOffset and decides whether it
        /// is enabled. doDisable starts true. The first checked point with MeasPoint ≠ −1 supplies
        /// the value, and any later point with a different offset blanks the text. Each checked box
        /// clears doDisable, unless a US-restricted point is found: that re-disables and stops the
        /// scan. The finally block always runs, even when the sensor key is missing, and reports
        /// the change and redraws.
        /// </summary>
        private void UpdateOffsetValue()
        {
            bool doDisable = true;
            try
            {
                // Detached so that loading values does not write them back into StatisticsOffsets.
                // The finally block reattaches the handler only when the input ends up enabled,
                // and since removal is a no-op when it is absent, at most one subscription ever
                // exists.
                this.nudCountingZoneOffset.ValueChanged -= this.nudCountingZoneOffset_ValueChanged;

                if (!this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
                {
                    return;
                }

                SpecificSensorSettings settings = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey];
                TriggerSettingsPerSensor triggerSettings = settings.TriggerSettings;
                bool doCheckUSRestricted = ProtectionHelper.Instance.isRegisteredUS;
                // Per meas line, records whether any of its trigger zones is US-restricted. Sized
                // by the larger of the meas line count and the TriggerPointSettings count.
                int[] restrictedUsedCount = new int[Math.Max(settings.MeasLineSettings.MeasLineList.Count, triggerSettings.TriggerPointSettings.Count)];

                // Only for US registrations. doCheckUSRestricted becomes true only when restricted
                // zones occur in at least two entries. Example: entries [free], [restricted],
                // [restricted] give counts [0, 1, 1]. Entry 1 sets isRestrictedUsed, and entry 2
                // then sets doCheckUSRestricted.
                if (doCheckUSRestricted)
                {
                    //// no restricted triggerpositions are used yet
                    doCheckUSRestricted = false;

                    //// one unrestricted and one restricted triggerposition are used at the same time
                    bool isRestrictedUsed = false;

                    for (int i = 0; i < triggerSettings.TriggerPointSettings.Count; i++)
                    {
                        List<TriggerPointSettings> zones = triggerSettings.TriggerPointSettings[i];
                        for (int j = 0; j < zones.Count; j++)
                        {
                            if (zones[j].isUSRestricted)
                            {
                                if (isRestrictedUsed)
                                {
                                    //// one unrestricted and one restricted triggerposition are used at the same time
                                    doCheckUSRestricted = true;
                                }

                                restrictedUsedCount[i]++;
                                break;
                            }
                        }

                        isRestrictedUsed |= restrictedUsedCount[i] > 0;
                    }
                }

                foreach (object control in this.tlpCountingZoneOffsets.Controls)
                {
                    MeasPointCheckBox measPointCheckBox = control as MeasPointCheckBox;

                    if (measPointCheckBox != null && measPointCheckBox.Checked)
                    {
                        if (measPointCheckBox.MeasPoint != -1)
                        {
                            if (!doDisable)
                            {
                                // When checked points hold different offsets, the text is blanked
                                // so no single value appears to apply to all of them.
                                if (this.nudCountingZoneOffset.Value != (decimal)settings.StatisticsSetupSettings.StatisticsOffsets[measPointCheckBox.MeasLine, measPointCheckBox.MeasPoint])
                                {
                                    this.nudCountingZoneOffset.Text = string.Empty;
                                }
                            }
                            else
                            {
                                // First point found: both Value and Text are set from its stored
                                // offset.
                                this.nudCountingZoneOffset.Value = (decimal)settings.StatisticsSetupSettings.StatisticsOffsets[measPointCheckBox.MeasLine, measPointCheckBox.MeasPoint];
                                this.nudCountingZoneOffset.Text = settings.StatisticsSetupSettings.StatisticsOffsets[measPointCheckBox.MeasLine, measPointCheckBox.MeasPoint].ToString();
                            }

                            //// check which control has restricted/unrestricted settings
                            try
                            {
                                // The point is checked against its own trigger zone when its entry
                                // has a restricted zone, or when doCheckUSRestricted is set. Index
                                // errors, such as a point without a zone entry, are caught and
                                // ignored, and the point then counts as unrestricted.
                                if (doCheckUSRestricted || restrictedUsedCount[measPointCheckBox.MeasLine] > 0)
                                {
                                    if (triggerSettings.TriggerPointSettings[measPointCheckBox.MeasLine][measPointCheckBox.MeasPoint].isUSRestricted)
                                    {
                                        doDisable = true;
                                        return;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }

                        // Reached for every checked box that did not return above, including boxes
                        // with MeasPoint −1, so any such box enables the input.
                        doDisable = false;
                    }
                }
            }
            finally
            {
                // A disabled input also shows an empty text and keeps the value handler detached.
                this.nudCountingZoneOffset.Enabled = !doDisable;
                if (doDisable)
                {
                    this.nudCountingZoneOffset.Text = string.Empty;
                }
                else
                {
                    this.nudCountingZoneOffset.ValueChanged += this.nudCountingZoneOffset_ValueChanged;
                }

                this.OnUserChangedSettings();
                this.UpdateDrawing();
            }
        }

        /// <summary>
        /// Rebuilds the counting zone check box matrix. It runs on the UI thread and only when the
        /// column count differs from lanes + 2 or the row count differs from meas lines + 2.
        /// Otherwise the existing boxes, and their checked states, are kept. Exceptions are
        /// swallowed, and a redraw is requested in every case.
        /// </summary>
        internal void UpdateCountingZoneOffsetSelectionTLP()
        {
            // Re-enters itself on the UI thread and returns, so the body never runs off that
            // thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateTableInvoked(this.UpdateCountingZoneOffsetSelectionTLP));
                return;
            }

            try
            {
                if (!this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey) ||
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].StatisticsSetupSettings == null ||
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].LaneSettings == null ||
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings == null)
                {
                    return;
                }
                
                // Example: 2 lanes and 3 meas lines need 4 columns and 5 rows. Any other size
                // triggers a rebuild.
                if ((this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].LaneSettings.LaneList.Count + 2 != this.tlpCountingZoneOffsets.ColumnCount) ||
                    (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count + 2 != this.tlpCountingZoneOffsets.RowCount))
                {
                    this.tlpCountingZoneOffsets.ColumnCount = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].LaneSettings.LaneList.Count + 2;
                    this.tlpCountingZoneOffsets.RowCount = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count + 2;

                    // Every row and column is switched to AutoSize, replacing the absolute sizes
                    // set by the designer.
                    for (int i = 0; i < this.tlpCountingZoneOffsets.RowCount; i++)
                    {
                        if (this.tlpCountingZoneOffsets.RowStyles.Count <= i)
                        {
                            this.tlpCountingZoneOffsets.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                        }
                        else
                        {
                            this.tlpCountingZoneOffsets.RowStyles[i].SizeType = SizeType.AutoSize;
                        }
                    }

                    for (int i = 0; i < this.tlpCountingZoneOffsets.ColumnCount; i++)
                    {
                        if (this.tlpCountingZoneOffsets.ColumnStyles.Count <= i)
                        {
                            this.tlpCountingZoneOffsets.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                        }
                        else
                        {
                            this.tlpCountingZoneOffsets.ColumnStyles[i].SizeType = SizeType.AutoSize;
                        }
                    }

                    // Clearing drops the old boxes, so all check states start unchecked after a
                    // rebuild.
                    this.tlpCountingZoneOffsets.Controls.Clear();

                    // Controls fill the table row by row, and lines are added from the highest ML
                    // down, so ML0 is in the bottom row above the footer. Each row holds the "ML"
                    // label, one box per lane and a trailing "All" box: lanes + 2 cells.
                    for (int i = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count - 1; i >= 0; i--)
                    {
                        this.tlpCountingZoneOffsets.Controls.Add(this.GenerateLabel("ML" + i.ToString(), 28));

                        int lanevar = 0;
                        for (int j = 0; j < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].LaneSettings.LaneList.Count; j++)
                        {
                            // One box per lane in this meas line. lanevar counts the same as j.
                            this.tlpCountingZoneOffsets.Controls.Add(new MeasPointCheckBox(j, i, lanevar, false, this.buttonWidth, this.chk_MutliSelectionClick, this.chk_SingleSelectionClick, null, string.Empty, false));
                            lanevar++;
                        }

                        // The row's "All" box, created with the flag set to true and −1 in place
                        // of the lane values.
                        this.tlpCountingZoneOffsets.Controls.Add(new MeasPointCheckBox(-1, i, -1, true, this.buttonWidth, this.chk_MutliSelectionClick, this.chk_SingleSelectionClick, null, string.Empty, false));
                    }

                    // Footer row: a blank cell, then L0 … Ln−1, then a blank cell under the "All"
                    // column. Example with 2 lanes: " ", "L0", "L1", " ".
                    for (int i = -1; i < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].LaneSettings.LaneList.Count + 1; i++)
                    {
                        string labelTextVar = i >= 0 && i < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].LaneSettings.LaneList.Count ? "L" + i : " ";
                        this.tlpCountingZoneOffsets.Controls.Add(this.GenerateLabel(labelTextVar, this.buttonWidth));
                    }
                }
            }
            catch
            {
            }
            finally
            {
                this.OnUpdateDrawingNeeded();
            }
        }

        #endregion
        #region EventMethods

        /// <summary>
        /// After the flag is stored, the distance handler is rerun, so activating the mode respaces
        /// the lines at once.
        /// </summary>
        private void chkGeneralMeasLineXPosDist_CheckedChanged(object sender, EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive = this.chkGeneralMeasLineXPosDist.Checked;

                // Sender is passed as this, and the rerun reports the change to
                // OnUserChangedSettings only when the mode is active.
                this.nudGeneralMeasLineXPosDist_ValueChanged(this, e); // need to do this to update changes
            }
        }

        /// <summary>
        /// Writes the input value into StatisticsOffsets for each checked box whose text is not
        /// "All", as a float with no unit conversion, and marks that box's meas line for redraw.
        /// </summary>
        private void nudCountingZoneOffset_ValueChanged(object sender, EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                foreach (Control control in this.tlpCountingZoneOffsets.Controls)
                {
                    if (control is MeasPointCheckBox && ((MeasPointCheckBox)control).Checked && ((MeasPointCheckBox)control).Text != "All")
                    {
                        this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].StatisticsSetupSettings.StatisticsOffsets[((MeasPointCheckBox)control).MeasLine, ((MeasPointCheckBox)control).MeasPoint] = (float)this.nudCountingZoneOffset.Value;
                        this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[((MeasPointCheckBox)control).MeasLine].NeedsRedraw = true;
                    }
                }
            }

            this.OnUserChangedSettings();
            this.UpdateDrawing();
        }

        /// <summary>
        /// Handles xPos per measLine when non-standard xPos dist method is active.
        /// </summary>
        private void nudGeneralMeasLineXPosDist_ValueChanged(object sender, EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDist = ConvertToMeter(this.nudGeneralMeasLineXPosDist.Value);

                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive)
                {
                    float xPos = 0;
                    for (int i = 0; i < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count; i++)
                    {
                        if (i == 0)
                        {
                            xPos = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[0].XPos;
                        }
                        else
                        {
                            this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[i].XPos = xPos + (i * this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDist);
                        }
                    }
                }

                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive)
                {
                    this.OnUserChangedSettings();
                }
            }

            this.UpdateDrawing();
        }

        /// <summary>
        /// Handles xPos for level measlines when standard xPos dist method is active.
        /// </summary>
        private void nudDefaultXPos_ValueChanged(object sender, EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.DefaultXPos = ConvertToMeter(this.nudDefaultXPos.Value);

                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive &&
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count > 0)
                {
                    float distToApply = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.DefaultXPos - this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[0].XPos;
                    foreach (MeasLine measLine in this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList)
                    {
                        measLine.XPos += distToApply;
                    }
                }
                else if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count > 0)
                {
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[0].XPos = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.DefaultXPos;
                }
            }

            this.OnUserChangedSettings();
            this.UpdateDrawing();
            this.UpdateNoOfSpeedTriggerMLsComboBox();
        }

        /// <summary>
        /// At most four lines exist, and with four the click does nothing. A new line gets
        /// DefaultXPos + count × GeneralXPosDist. Example: default 10, spacing 5 and two existing
        /// lines give 20.
        /// </summary>
        private void btnAddMeasLine_Click(object sender, EventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count >= 4)
                {
                    return;
                }

                MeasLine tmMeasLine = new MeasLine(this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.DefaultXPos + (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count * this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDist));
                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Add(tmMeasLine);
            }

            this.OnUserChangedSettings();
            this.UpdateDrawing();
            // The line count changed, so the speed trigger count choices are rebuilt.
            this.UpdateNoOfSpeedTriggerMLsComboBox();
        }

        private void btnRemoveMeasLine_Click(object sender, EventArgs e)
        {
            if (this.gridMeasLines.CurrentCell == null)
            {
                return;
            }

            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive)
                {
                    if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count > 0)
                    {
                        this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.RemoveAt(this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count - 1);
                    }
                }
                else if (this.gridMeasLines.CurrentCell.RowIndex >= 0 && this.gridMeasLines.CurrentCell.RowIndex < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count)
                {
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.RemoveAt(this.gridMeasLines.CurrentCell.RowIndex);
                }
            }

            this.OnUserChangedSettings();
            this.UpdateDrawing();
            this.UpdateNoOfSpeedTriggerMLsComboBox();
        }

        /// <summary>
        /// Applies a grid edit. The cell text is parsed as a float and converted from the display
        /// unit to meters. Text that does not parse is ignored. Only the XPos column changes the
        /// line.
        /// </summary>
        private void gridMeasLines_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey) &&
                e.RowIndex >= 0 && 
                e.RowIndex < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count)
            {
                MeasLine measLine = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[e.RowIndex];
                MeasLineGridColumns col = (MeasLineGridColumns)e.ColumnIndex;
                float val;

                if (float.TryParse(Convert.ToString(this.gridMeasLines.Rows[e.RowIndex].Cells[e.ColumnIndex].Value), out val))
                {
                    val = ConvertToMeter(val);

                    if (col == MeasLineGridColumns.XPos)
                    {
                        measLine.XPos = val;

                        if (e.RowIndex == 0)
                        {
                            // Row 0 also drives the default X input, shown in the display unit.
                            // Its ValueChanged handler then stores DefaultXPos and applies it to
                            // the lines.
                            this.nudDefaultXPos.Value = Convert.ToDecimal(ConvertToChosenLengthUnit(val));
                        }

                        this.SetSpeedTriggerMeasLinesOnPosOfMeasLine0();
                    }

                    this.OnUserChangedSettings();
                    this.UpdateDrawing();
                }
            }
        }

        /// <summary>
        /// Only a redraw is needed, so the help line and the highlighted marker follow the
        /// selection.
        /// </summary>
        private void gridMeasLines_CurrentCellChanged(object sender, EventArgs e)
        {
            this.OnUpdateDrawingNeeded();
        }

        /// <summary>
        /// Called through drawtimer in UI thread. This should avoid invoking needed in updatecontrols.
        /// </summary>
        protected override void DoRedrawCustom()
        {
            base.DoRedrawCustom();

            if (this.redrawTable)
            {
                this.RedrawTable(this.redrawControls);
                this.redrawTable = false;
                this.redrawControls = false;
            }
        }

        /// <summary>
        /// Only sets flags that DoRedrawCustom consumes later. Calls before the next redraw merge
        /// into one, and the last updateControls value wins.
        /// </summary>
        public void UpdateTable(bool updateControls)
        {
            this.redrawTable = true;
            this.redrawControls = updateControls;
            this.doRedraw = true;
        }

        /// <summary>
        /// Copies the settings into the grid. With updateControls it also sets the check box and
        /// the numeric inputs from the settings, and rebuilds the speed trigger combo.
        /// CellValueChanged is detached while cells are written, so the grid does not write back
        /// into the settings, and the finally block reattaches it even when an exception is
        /// swallowed.
        /// </summary>
        public void RedrawTable(bool updateControls)
        {
            if (!this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                //// should not happen...
                return;
            }

            try
            {
                if (updateControls)
                {
                    this.UpdateCheckBox(this.chkGeneralMeasLineXPosDist, this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive, this.chkGeneralMeasLineXPosDist_CheckedChanged);
                    this.UpdateNUDValue(this.nudGeneralMeasLineXPosDist, this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDist, this.nudGeneralMeasLineXPosDist_ValueChanged);
                    this.UpdateNUDValue(this.nudDefaultXPos, this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.DefaultXPos, this.nudDefaultXPos_ValueChanged);

                    this.UpdateNoOfSpeedTriggerMLsComboBox();
                    this.OnUpdateDrawingNeeded();
                }

                this.UpdateColumn(this.gridMeasLines, (int)MeasLineGridColumns.XPos, this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDistActive);

                this.gridMeasLines.CellValueChanged -= this.gridMeasLines_CellValueChanged;

                // Rows are rebuilt only when the count differs. The while loop adds one row per
                // pass until the grid holds i + 1 rows.
                if (this.gridMeasLines.Rows.Count != this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count)
                {
                    this.gridMeasLines.Rows.Clear();
                    for (int i = 0; i < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count; i++)
                    {
                        while (this.gridMeasLines.Rows.Count <= i)
                        {
                            this.gridMeasLines.Rows.Add(1);
                        }
                    }
                }

                int rowIndex = 0;
                foreach (MeasLine measLine in this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList)
                {
                    // Shown in the chosen length unit, rounded to digitsShow decimals.
                    float xPos = (float)Math.Round(ConvertToChosenLengthUnit(measLine.XPos), digitsShow);
                    this.UpdateCellValue(this.gridMeasLines, rowIndex, (int)MeasLineGridColumns.MeasLineNr, rowIndex);
                    this.UpdateCellValue(this.gridMeasLines, rowIndex, (int)MeasLineGridColumns.XPos, xPos);
                    rowIndex++;
                }

                // Ensures a current cell exists, which the marker and help line drawing need
                // before they draw anything.
                if (this.gridMeasLines.CurrentCell == null &&
                    this.gridMeasLines.RowCount > 0 && this.gridMeasLines.ColumnCount > 0)
                {
                    this.gridMeasLines.CurrentCell = this.gridMeasLines[0, 0];
                }
            }
            catch
            {
            }
            finally
            {
                this.gridMeasLines.CellValueChanged += this.gridMeasLines_CellValueChanged;
            }
        }

        private void btn2DefaultMeasLines_Click(object sender, EventArgs e)
        {
            this.SetToDefault(2);
        }

        private void btn3DefaultMeasLines_Click(object sender, EventArgs e)
        {
            this.SetToDefault(3);
        }

        private void btn4DefaultMeasLines_Click(object sender, EventArgs e)
        {
            this.SetToDefault(4);
        }

        /// <summary>
        /// Replaces all lines with nrMeasLines lines spaced GeneralXPosDist apart from DefaultXPos,
        /// whether or not the general mode is active. Example: default 10, spacing 4 and n = 3 give
        /// 10, 14, 18. A spacing of 0 stacks all lines on one position.
        /// </summary>
        private void SetToDefault(int nrMeasLines)
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings == null)
                {
                    return;
                }

                this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Clear();
                for (int i = 0; i < nrMeasLines; i++)
                {
                    MeasLine item = new MeasLine(this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.DefaultXPos + (i * this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDist));
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Add(item);
                }
            }

            this.OnUserChangedSettings();
            this.UpdateDrawing();
            this.UpdateNoOfSpeedTriggerMLsComboBox();
        }

        #endregion

        /// <summary>
        /// Unit of lenght changed... can have effect on these controls...
        /// </summary>
        protected override void UnitOfLengthChanged()
        {
            base.UnitOfLengthChanged();

            this.UpdateTable(true);
        }

        #region Measline settings US

        /// <summary>
        /// Rebuilds the combo with the counts 0 … number of lines, so each item's index equals its
        /// value. The stored count is selected if it is listed, otherwise the highest count.
        /// Example: 3 lines and a stored value of 5 select 3. Without a US registration the count
        /// is forced to 0 and the group is hidden.
        /// </summary>
        private void UpdateNoOfSpeedTriggerMLsComboBox()
        {
            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                if (!ProtectionHelper.Instance.isRegisteredUS)
                {
                    //// Trigger settings for US not available
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.NoOfSpeedTriggerMeasLines = 0;
                    this.grpNrOfSpeedTriggerMeasLines.Visible = false;
                    // Shrinks the parent group box to 46 px to hide the space left by the hidden
                    // group.
                    grpGeneralMeasLineDist.Size = new System.Drawing.Size(grpGeneralMeasLineDist.Size.Width, 46);
                    return;
                }

                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings == null)
                {
                    return;
                }

                this.cmbMLForSpeedTriggerCount.Items.Clear();

                for (int i = 0; i <= this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count; i++)
                {
                    this.cmbMLForSpeedTriggerCount.Items.Add(i);
                }

                if (this.cmbMLForSpeedTriggerCount.Items.Contains(this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.NoOfSpeedTriggerMeasLines))
                {
                    // Setting SelectedIndex raises SelectedIndexChanged, which writes the value
                    // back and may lock the general distance controls.
                    this.cmbMLForSpeedTriggerCount.SelectedIndex = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.NoOfSpeedTriggerMeasLines;
                }
                else
                {
                    this.cmbMLForSpeedTriggerCount.SelectedIndex = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count;
                }
            }
        }

        private void cmbMLForSpeedTriggerCount_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!ProtectionHelper.Instance.isRegisteredUS)
            {
                //// Trigger settings for US not available
                return;
            }

            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                int selectedItem = this.cmbMLForSpeedTriggerCount.SelectedIndex;
                if (selectedItem >= 0 && selectedItem <= this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count)
                {
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.NoOfSpeedTriggerMeasLines = selectedItem;
                }

                this.SetSpeedTriggerMeasLinesOnPosOfMeasLine0();

                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.NoOfSpeedTriggerMeasLines > 1)
                {
                    if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.GeneralXPosDist != 0)
                    {
                        // Unchecking raises CheckedChanged, which clears GeneralXPosDistActive in
                        // the settings.
                        this.chkGeneralMeasLineXPosDist.Checked = false;
                        this.chkGeneralMeasLineXPosDist.Enabled = false;
                        this.nudGeneralMeasLineXPosDist.Enabled = false;
                        return;
                    }
                }

                this.chkGeneralMeasLineXPosDist.Enabled = true;
                this.nudGeneralMeasLineXPosDist.Enabled = true;
            }
        }

        private void SetSpeedTriggerMeasLinesOnPosOfMeasLine0()
        {
            if (!ProtectionHelper.Instance.isRegisteredUS)
            {
                //// Trigger settings for US not available
                return;
            }

            if (this.mdxConfigControl.Settings.SensorSettings.ContainsKey(this.SelectedKey))
            {
                if (this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList.Count <= 1)
                {
                    return;
                }

                for (int i = 1; i < this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.NoOfSpeedTriggerMeasLines; i++)
                {
                    this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[i].XPos = this.mdxConfigControl.Settings.SensorSettings[this.SelectedKey].MeasLineSettings.MeasLineList[0].XPos;
                }
            }

            this.OnUserChangedSettings();
            this.UpdateDrawing();
        }
        #endregion

        /// <summary>
        /// Skipped while a marker drag is being processed. Otherwise it refreshes only the grid
        /// values, without the controls, and requests both the meas line redraw and the general
        /// redraw.
        /// </summary>
        private void UpdateDrawing()
        {
            if (this.doNotUpdateDrawing)
            {
                return;
            }

            this.RedrawTable(false);
            this.mdxConfigControl.OnMeasLineUpdateDrawingNeeded();
            this.OnUpdateDrawingNeeded();
        }

        /// <summary>
        /// Detaches the handlers this class added, including the one on mdxConfigControl, before
        /// the designer components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Load -= this.ConfigureMeasLinesControl_Load;

                if (this.mdxConfigControl != null)
                {
                    this.mdxConfigControl.LineEndClicked -= this.mdxConfigControl_LineEndClicked;
                }

                if (this.gridMeasLines != null)
                {
                    this.gridMeasLines.CellValueChanged -= this.gridMeasLines_CellValueChanged;
                    this.gridMeasLines.CurrentCellChanged -= this.gridMeasLines_CurrentCellChanged;
                }

                if (this.components != null)
                {
                    this.components.Dispose();
                }                
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
