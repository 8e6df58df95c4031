/*
 * Arranges the statistics boxes held in each sensor's settings into pages of a tab control,
 * following the layout stored in the inherited viewer settings: all boxes on one grid, one grid
 * per sensor, or one single-column grid per lane. RegisterStatisticDisplaySettings stores the
 * sensor dictionary and asks CheckIfResetIsNeeded whether the current grids still match it; only
 * then are pages cleared and every box re-added through AddStatisticBox, AddToLayoutPanel and
 * GetTabID. The tabPages list outlives each rebuild, so pages are emptied and reused. Load syncs
 * the radios and spinners before wiring their handlers.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using System.Drawing;
using System.Diagnostics;
using SmartFrame.Modules.View.TMStatisticViewer.Properties;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl
{
    public partial class StatBoxesViewerControl : TMStatViewControl
    {
        /// <summary>
        /// Builds the designer controls, moves both option groups into the inherited flpControls
        /// panel and makes the tab control refit itself whenever its size changes.
        /// </summary>
        public StatBoxesViewerControl()
        {
            InitializeComponent();

            // Adding a control to another Controls collection re-parents it, so both groups leave
            // this control's own surface and sit in flpControls.
            flpControls.Controls.Add(grpStatisticBoxesLayout);            
            flpControls.Controls.Add(grpStatBoxSize);
            tabControl.SizeChanged += new EventHandler(tabControl_SizeChanged);
        }

        /// <summary>
        /// Keeps the tab control at least as wide as the right edge of the size group, and sets its
        /// height to the parent's height minus the layout group's X position plus 4. Example: if
        /// the size group ends at x 562 and the parent leaves only 500 pixels, the width is raised
        /// to 562.
        /// </summary>
        private void tabControl_SizeChanged(object s, EventArgs e)
        {
            int x = grpStatBoxSize.Location.X + grpStatBoxSize.Width;
            int newWidth = tabControl.Parent.Size.Width - tabControl.Location.X;
            newWidth = (newWidth < x) ? x : newWidth;
            tabControl.Size = new Size(newWidth, tabControl.Parent.Size.Height - (grpStatisticBoxesLayout.Location.X + 4));
        }

        #region init

        /// <summary>
        /// Returns early when no settings were given, leaving the radios and spinners unwired, so
        /// none of the handlers below run for this instance.
        /// </summary>
        private void StatBoxesViewerControl_Load(object sender, EventArgs e)
        {
            if (settings == null)
            {
                return;
            }                        

            // One radio ends up checked when the stored layout matches one of the three
            // designer-assigned values. Checked state is set before the handlers are attached, so
            // this sync neither writes back to the settings nor triggers a rebuild.
            radAllOnOne.Checked = radAllOnOne.StatisticBoxesTabLayoutType == settings.StatBoxesViewerSettings.StatisticBoxesTabLayout;
            radTabPerSensor.Checked = radTabPerSensor.StatisticBoxesTabLayoutType == settings.StatBoxesViewerSettings.StatisticBoxesTabLayout;
            radTabPerLane.Checked = radTabPerLane.StatisticBoxesTabLayoutType == settings.StatBoxesViewerSettings.StatisticBoxesTabLayout;

            radAllOnOne.CheckedChanged += new EventHandler(radStatisticBoxLayoutType_CheckedChanged);
            radTabPerSensor.CheckedChanged += new EventHandler(radStatisticBoxLayoutType_CheckedChanged);
            radTabPerLane.CheckedChanged += new EventHandler(radStatisticBoxLayoutType_CheckedChanged);

            // The stored size is clamped into the spinner range first, because NumericUpDown.Value
            // throws outside Minimum..Maximum. Example: a stored width of 2000 becomes Min(1500,
            // Max(400, 2000)) = 1500, and a stored height of 20 becomes 50.
            nudBoxWidth.Value = Math.Min(nudBoxWidth.Maximum, Math.Max(nudBoxWidth.Minimum, settings.StatBoxesViewerSettings.BoxSize.Width));
            nudBoxHeight.Value = Math.Min(nudBoxHeight.Maximum, Math.Max(nudBoxHeight.Minimum, settings.StatBoxesViewerSettings.BoxSize.Height));

            // Attached only after the clamped values are in place, so loading does not immediately
            // store a size or resize boxes.
            nudBoxHeight.ValueChanged += new EventHandler(nudBoxSize_ValueChanged);
            nudBoxWidth.ValueChanged += new EventHandler(nudBoxSize_ValueChanged);

            // Resizing this control recomputes the box width through AdjustBoxesToSize.
            this.Resize += new EventHandler(ViewCtrl_Resized);
        }

        #endregion

        #region Register FormWith settings
        /// <summary>
        /// Remembers the selected tab so a rebuild can restore it; this handler is attached only by
        /// RegisterStatisticDisplaySettings after pages are refilled.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            settings.StatBoxesViewerSettings.SelectedLaneTab = tabControl.SelectedIndex;
        }

        /// <summary>
        /// After the base stores the settings, the control listens for property changes on the box
        /// settings, so a layout changed elsewhere rebuilds the tabs.
        /// </summary>
        public override void SetSettings(TMStatisticViewerSettings settings)
        {
            base.SetSettings(settings);

            settings.StatBoxesViewerSettings.PropertyValueChanged += StatBoxesViewerSettings_PropertyValueChanged;
        }

        void StatBoxesViewerSettings_PropertyValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of the layout type rebuilds; other property changes, such as the box
            // size, are ignored here.
            if (e.PropertyName == "StatisticBoxesTabLayout")
            {
                UpdateStatisticBoxLayout();
            }
        }

        /// <summary>
        /// Rebuilds from the dictionary stored by the last RegisterStatisticDisplaySettings call;
        /// before any such call it is null and nothing changes.
        /// </summary>
        public void UpdateStatisticBoxLayout()
        {
            try
            {
                // Hiding the tab control during the rebuild avoids repainting for each added box;
                // the finally block shows it again even when an exception is swallowed.
                tabControl.Visible = false;

                RegisterStatisticDisplaySettings(SensorSettings);
            }
            catch
            {
                // Do nothing                
            }
            finally
            {
                tabControl.Visible = true;
            }
        }

        /// <summary>
        /// Sensor settings keyed by an int, as last passed to RegisterStatisticDisplaySettings;
        /// read by the rebuild, CheckIfResetIsNeeded, GetTabID and AdjustBoxesToSize.
        /// </summary>
        Dictionary<int, SpecificSensorSettings> SensorSettings { get; set; }

        /// <summary>
        /// Called from load, or when stat display layout has changed,
        /// for each umrr, we register each statisticDisplayRectControl in a tab / area of the form
        /// </summary>
        /// <param name="sensorsettings"></param>
        internal void RegisterStatisticDisplaySettings(Dictionary<int, SpecificSensorSettings> sensorsettings)
        {
            // Any exception while rebuilding is reported to the ErrorManager as a warning instead
            // of propagating to the caller.
            try
            {
                // A null dictionary leaves both the stored SensorSettings and the current tabs
                // unchanged.
                if (sensorsettings == null)
                {
                    return;
                }

                // Stored before the check because CheckIfResetIsNeeded reads SensorSettings; when
                // the check finds the grids still match, nothing is rebuilt.
                SensorSettings = sensorsettings;

                //register every stat box in their tabpage
                if (CheckIfResetIsNeeded(SensorSettings))
                {
                    // Layout is suspended while pages are cleared and refilled, and the selection
                    // handler is detached so index changes caused by removing and adding pages do
                    // not overwrite the saved SelectedLaneTab.
                    tabControl.SuspendLayout();
                    tabControl.SelectedIndexChanged -= tabControl_SelectedIndexChanged;

                    // Empties every reused page and removes all pages from the tab control, so
                    // boxes are re-added from scratch.
                    ResetTabControl();

                    foreach (SpecificSensorSettings sss in SensorSettings.Values)
                    {
                        // The list is indexed by row i, then column j; AddStatisticBox receives j
                        // as the lane index and i as the measurement line index. Sensors with no
                        // list, no rows or an empty first row are skipped.
                        List<List<StatisticsDisplayRectControl>> v = sss.StatisticsDisplaySettings.TMStatViewerStatRectlist;
                        if (v == null || v.Count == 0 || v[0].Count == 0)
                        {
                            continue;
                        }

                        for (int i = 0; i < v.Count; i++)
                        {
                            List<StatisticsDisplayRectControl> row = v[i];
                            for (int j = 0; j < row.Count; j++)
                            {
                                AddStatisticBox(sss.Key, j, i, row[j]);
                            }
                        }
                    }

                    // Restores the saved tab only when it is still a valid index. Example: a saved
                    // index of 5 with 3 tabs selects tab 0.
                    tabControl.SelectedIndex = (tabControl.TabCount > settings.StatBoxesViewerSettings.SelectedLaneTab && settings.StatBoxesViewerSettings.SelectedLaneTab >= 0) ? settings.StatBoxesViewerSettings.SelectedLaneTab : 0;

                    // After filling, pages with no boxes, or whose boxes all have Lane 0, are
                    // dropped.
                    UpdateVisibilityTabControl();

                    // Reattached only after the selection is restored and pages are pruned.
                    tabControl.SelectedIndexChanged += tabControl_SelectedIndexChanged;
                    tabControl.ResumeLayout();
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, true);
            }
        }

        /// <summary>
        /// Checks whether the statistic boxes must be rearranged
        /// </summary>
        /// <param name="sensorsettings"></param>
        /// <returns>True when new layout is different from old layout or when bounding box of statistics does not match existing boxes</returns>
        private bool CheckIfResetIsNeeded(Dictionary<int, SpecificSensorSettings> sensorsettings)
        {
            // Returns true as soon as a stored box position disagrees with its place in its
            // sensor's list, or the pages and grid sizes differ from what the current layout would
            // build; otherwise false. In the all-on-one and per-sensor branches, totaltabs counts
            // grid columns and totalboxes counts grid rows.
            int totaltabs = 0, totalboxes = 0;

            //First check if measlines are added/removed in the umrr configurator
            foreach (SpecificSensorSettings sss in SensorSettings.Values)
            {
                // A null list skips that sensor through the loop condition.
                List<List<StatisticsDisplayRectControl>> statRectList = sss.StatisticsDisplaySettings.TMStatViewerStatRectlist;
                for(int i=0; statRectList != null && i< statRectList.Count; i++)
                {
                    List<StatisticsDisplayRectControl> row = statRectList[i];
                    for (int j = 0; j < row.Count; j++)
                    {
                        var statBox = row[j];
                        // A box whose non-negative iLane differs from its column j, or whose
                        // iMLine differs from its row i, shows that entries shifted in the list; a
                        // negative iLane is not compared.
                        if((statBox.iLane >= 0 && statBox.iLane != j) || statBox.iMLine != i)
                        {
                            return true;
                        }
                    }
                }
            }            

            switch (settings.StatBoxesViewerSettings.StatisticBoxesTabLayout)
            {
                case StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.AllOnOne:
                    {
                        // All-on-one expects exactly one page, with as many columns as the longest
                        // row and as many rows as all sensors' rows together. Example: sensors
                        // with rows of length [2, 3] and [1] expect a 3-column, 3-row grid.
                        if (tabControl.TabPages.Count != 1) //all on one
                        {
                            return true;
                        }

                        totalboxes = 0;                        
                        foreach (SpecificSensorSettings sss in SensorSettings.Values)
                        {
                            List<List<StatisticsDisplayRectControl>> statRectList = sss.StatisticsDisplaySettings.TMStatViewerStatRectlist;
                            for (int i = 0; statRectList != null && i < statRectList.Count; i++)
                            {
                                // Incremented before the inner loop, so totalboxes - 1 is the
                                // current combined row index.
                                totalboxes++;
                                List<StatisticsDisplayRectControl> row = statRectList[i];
                                for (int j = 0; j < row.Count; j++)
                                {
                                    //check if any of the measlines has been removed
                                    if (tabPages.Count > 0 && totalboxes - 1 < tabPages[0].StatisticBoxesLayoutPanel.RowCount && j < tabPages[0].StatisticBoxesLayoutPanel.ColumnCount)
                                    {
                                        // Within the existing grid, an empty cell where the list
                                        // still has a box means the box left the page, so the grid
                                        // must be rebuilt.
                                        if (tabPages[0].StatisticBoxesLayoutPanel.GetControlFromPosition(j, totalboxes - 1) == null)
                                        {
                                            return true;
                                        }
                                    }

                                    //check if the number of columns needs to be bigger
                                    if (j >= totaltabs) //column j >= amount of columns => isnew column
                                    {
                                        // Since j rises by one per step, totaltabs ends at the
                                        // length of the longest row.
                                        totaltabs++;
                                    }
                                }
                            }
                        }

                        //Check if there are sensors removed from the umrrConfigurator
                        if (tabPages.Count < 1 || tabPages[0].StatisticBoxesLayoutPanel.ColumnCount != totaltabs || tabPages[0].StatisticBoxesLayoutPanel.RowCount != totalboxes)
                        {
                            // Reached when no page exists yet or the first page's column or row
                            // count differs from the expected grid.
                            return true;
                        }

                        //check if there are boxes to much (sensor removed in umrr configurator)
                        totalboxes = 0;
                        // Second pass: in each combined row, cells from the row's length up to the
                        // column count must be empty; a box found there no longer belongs, so a
                        // reset is needed.
                        foreach (SpecificSensorSettings sss in SensorSettings.Values)
                        {
                            List<List<StatisticsDisplayRectControl>> statRectList = sss.StatisticsDisplaySettings.TMStatViewerStatRectlist;
                            for (int i = 0; statRectList != null && i < statRectList.Count; i++)
                            {
                                int j = statRectList[i].Count;
                                while (j < totaltabs)
                                {
                                    //check in case a statbox is removed in umrrConfigurator
                                    if (tabPages.Count > 0 && totalboxes < tabPages[0].StatisticBoxesLayoutPanel.RowCount && j < tabPages[0].StatisticBoxesLayoutPanel.ColumnCount)
                                    {
                                        if (tabPages[0].StatisticBoxesLayoutPanel.GetControlFromPosition(j, totalboxes) != null)
                                        {
                                            return true;
                                        }
                                    }
                                    j++;
                                }
                                totalboxes++;
                            }
                        }
                        break;
                    }
                case StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.OneTabPerSensor:
                    {
                        // Per-sensor layout expects one page per sensor, each with columns equal
                        // to that sensor's longest row and rows equal to its row count.
                        if (tabControl.TabPages.Count != SensorSettings.Count)
                        {
                            return true;
                        }

                        //n tabs of n sensors
                        foreach (SpecificSensorSettings sss in SensorSettings.Values)
                        {
                            totaltabs = 0;
                            totalboxes = 0;
                            List<List<StatisticsDisplayRectControl>> statRectList = sss.StatisticsDisplaySettings.TMStatViewerStatRectlist;
                            for (int i = 0; statRectList != null && i < statRectList.Count; i++)
                            {
                                totalboxes++;
                                List<StatisticsDisplayRectControl> row = statRectList[i];
                                for (int j = 0; j < row.Count; j++)
                                {
                                    if (j >= totaltabs)//column j >= amount of columns => isnew column
                                    {
                                        totaltabs++;
                                    }
                                }
                            }

                            // The page is looked up by the sensor's SensorNr; a missing page or a
                            // differing grid forces a reset.
                            if (tabPages.Count <= sss.SensorNr || tabPages[sss.SensorNr].StatisticBoxesLayoutPanel.ColumnCount != totaltabs || tabPages[sss.SensorNr].StatisticBoxesLayoutPanel.RowCount != totalboxes)
                            {
                                return true;
                            }
                        }
                        break;
                    }
                case StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.OneTabPerLane:
                    {
                        //k tabs of n sensors
                        int tab = 0;
                        foreach (SpecificSensorSettings sss in SensorSettings.Values)
                        {
                            // Per-lane grids always have one column; each column of a sensor's
                            // first row expects its own page, whose row count is that sensor's row
                            // count. Example: sensors with 3 rows of 2 boxes and 4 rows of 1 box
                            // expect 3 pages with 3, 3 and 4 rows.
                            totaltabs = 1;
                            List<List<StatisticsDisplayRectControl>> statRectList = sss.StatisticsDisplaySettings.TMStatViewerStatRectlist;
                            if (statRectList != null && statRectList.Count >= 1)
                            {
                                for (int j = 0; j < statRectList[0].Count; j++)
                                {
                                    totalboxes = 0;
                                    // This loop only sets totalboxes to statRectList.Count.
                                    for (int i = 0; i < statRectList.Count; i++)
                                    {
                                        totalboxes++;
                                    }

                                    if (tabPages.Count <= tab || tabPages[tab].StatisticBoxesLayoutPanel.ColumnCount != totaltabs || tabPages[tab].StatisticBoxesLayoutPanel.RowCount != totalboxes)
                                    {
                                        return true;
                                    }

                                    tab++;
                                }
                            }
                        }

                        // More or fewer pages than expected also force a reset.
                        if (tabControl.TabPages.Count != tab)
                        {
                            return true;
                        }
                        break;
                    }
            }

            //no reset is needed -> return false
            return false;
        }

        /// <summary>
        /// Remove StatBoxControls from their tabs
        /// </summary>
        private void ResetTabControl()
        {
            // Only the tab control's page collection is cleared; the page objects stay in tabPages
            // and go back to a 1 by 1 grid so AddToLayoutPanel can grow them again.
            tabControl.TabPages.Clear();
            foreach (StatisticBoxesTabPage tabPage in tabPages)
            {                
                tabPage.StatisticBoxesLayoutPanel.Controls.Clear();
                tabPage.StatisticBoxesLayoutPanel.ColumnCount = 1;
                tabPage.StatisticBoxesLayoutPanel.RowCount = 1;                
            }
        }

        private void UpdateVisibilityTabControl()
        {
            // Pages are collected first and removed after the loop, since removing from TabPages
            // while enumerating it would break the enumeration.
            List<TabPage> lstRemove = new List<TabPage>();

            foreach (object tabObj in this.tabControl.TabPages)
            {
                StatisticBoxesTabPage tabPage = tabObj as StatisticBoxesTabPage;
                if (tabPage != null)
                {
                    // Empty pages are removed; a page with boxes is kept only if at least one box
                    // has a non-zero Lane, matching AddStatisticBox, which hides boxes whose Lane
                    // is 0.
                    if (tabPage.StatisticBoxesLayoutPanel.Controls.Count == 0)
                    {
                        lstRemove.Add(tabPage);
                    }
                    else
                    {
                        bool blnRemove = false;
                        foreach (object contr in tabPage.StatisticBoxesLayoutPanel.Controls)
                        {
                            StatisticsDisplayRectControl cContr = contr as StatisticsDisplayRectControl;
                            if (cContr != null)
                            {
                                if (cContr.Lane != 0)
                                {
                                    blnRemove = true;
                                    break;
                                }
                            }
                        }

                        if (!blnRemove)
                        {
                            lstRemove.Add(tabPage);
                        }
                    }
                }
            }

            foreach (TabPage tabPage in lstRemove)
            {
                this.tabControl.TabPages.Remove(tabPage);
            }
        }

        /// <summary>
        /// Add a statistic box to a new tabpage or to an existing one, determine on the settings of the statistics display
        /// </summary>
        /// <param name="umrrID"></param>
        /// <param name="statBox"></param>
        private void AddStatisticBox(int umrrID, int iLane, int iMeasLine, StatisticsDisplayRectControl statBox)
        {            
            // Places the box, then hides it when its Lane is 0, hides its move and resize label,
            // and gives it the shared box size from the settings.
            AddToLayoutPanel(statBox, umrrID, iLane, iMeasLine);

            statBox.Visible = (statBox.Lane != 0);           
            statBox.HideMoveAndResizeLabel();
            statBox.Size = settings.StatBoxesViewerSettings.BoxSize;
        }

        private void AddToLayoutPanel(StatisticsDisplayRectControl statBox, int umrrID, int iLane, int iMeasLine)
        {
            // GetTabID picks the page index, caption and grid cell. Missing pages are appended
            // until the index exists, so index 3 on an empty list creates pages 0 to 3.
            string tabText = string.Empty;
            int tabID = 0;
            TableLayoutPanelCellPosition panelPosition = GetTabID(umrrID, iLane, iMeasLine, statBox.AttachedLane, statBox.Zone, ref tabText, ref tabID);

            while (tabID >= tabPages.Count)
            {
                tabPages.Add(new StatisticBoxesTabPage());
            }

            // A reused page is added to the tab control only once, however many boxes it receives.
            if (!tabControl.TabPages.Contains(tabPages[tabID]))
            {
                tabControl.TabPages.Add(tabPages[tabID]);
            }
            tabPages[tabID].Text = tabText;
            tabPages[tabID].StatisticBoxesLayoutPanel.Controls.Add(statBox);

            //column and row styles (even if none are defined, empty columns/row will be rendered)
            if (panelPosition.Row >= tabPages[tabID].StatisticBoxesLayoutPanel.RowCount)
            {
                // Each add grows the row count and the column count by at most one, and only when
                // the target cell lies at or past the current edge.
                tabPages[tabID].StatisticBoxesLayoutPanel.RowCount++;
            }

            if (panelPosition.Column >= tabPages[tabID].StatisticBoxesLayoutPanel.ColumnCount)
            {
                tabPages[tabID].StatisticBoxesLayoutPanel.ColumnCount++;
            }

            // The box is placed in its computed cell after the grid has been enlarged.
            tabPages[tabID].StatisticBoxesLayoutPanel.SetCellPosition(statBox, panelPosition);
        }

        private TableLayoutPanelCellPosition GetTabID(int umrrID, int iLane, int iMeasLine, int Lane, int Zone, ref string tabText, ref int tabID)
        {
            // The cell depends on the stored layout type; a value other than the three handled
            // leaves tabID 0, the caption unchanged and the cell at its default.
            TableLayoutPanelCellPosition panelPosition = new TableLayoutPanelCellPosition();
            tabID = 0;

            switch (settings.StatBoxesViewerSettings.StatisticBoxesTabLayout)
            {
                case StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.AllOnOne:
                    {
                        tabText = Resources.tabAllOnOne;
                        tabID = 0;
                        // All boxes share page 0 and are stacked by sensor: the row is the box's
                        // Zone plus the measurement line counts of every sensor enumerated before
                        // this one. Example: if two earlier sensors have 3 and 2 lines, Zone 1
                        // maps to row 6, in column iLane.
                        int zone = Zone;
                        foreach (SpecificSensorSettings sss in SensorSettings.Values)
                        {
                            if (sss.Key == umrrID)
                            {
                                break;
                            }
                            zone += sss.MeasLineSettings.MeasLineList.Count;
                        }
                        panelPosition = new TableLayoutPanelCellPosition(iLane, zone);
                        break;
                    }
                case StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.OneTabPerLane:
                    {
                        // A negative Lane maps to page 0; each lane page is a single column with
                        // rows taken from Zone.
                        tabID = Math.Max(0, Lane);
                        tabText = string.Format(Resources.tabTabPerLane, tabID, string.Empty);
                        panelPosition = new TableLayoutPanelCellPosition(0, Zone);
                        break;
                    }
                case StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.OneTabPerSensor:
                    {
                        // The sensor key is used directly as the page index, and the box goes to
                        // column iLane, row Zone.
                        tabID = umrrID;
                        tabText = string.Format(Resources.tabTabPerSensor, umrrID);
                        panelPosition = new TableLayoutPanelCellPosition(iLane, Zone);
                        break;
                    }
            }            

            return panelPosition;
        }

        /// <summary>
        /// CheckedChanged fires on the radio that lost its check as well as the one that gained it;
        /// only the newly checked one stores its layout and rebuilds.
        /// </summary>
        private void radStatisticBoxLayoutType_CheckedChanged(object sender, EventArgs e)
        {            
            StatisticBoxLayoutTypeRadioButton radio = sender as StatisticBoxLayoutTypeRadioButton;
            if (radio.Checked)
            {
                settings.StatBoxesViewerSettings.StatisticBoxesTabLayout = radio.StatisticBoxesTabLayoutType;

                UpdateStatisticBoxLayout();
            }
        }       

        private void nudBoxSize_ValueChanged(object sender, EventArgs e)
        {
            // Spinner decimals become ints for the stored size, which AdjustBoxesToSize may then
            // narrow to fit the control.
            settings.StatBoxesViewerSettings.BoxSize = new Size(Convert.ToInt32(nudBoxWidth.Value), Convert.ToInt32(nudBoxHeight.Value));
            AdjustBoxesToSize();
        }

        private void ViewCtrl_Resized(object sender, EventArgs e)
        {
            AdjustBoxesToSize();
        }

        /// <summary>
        /// The stored width is the spinner width, narrowed to the display width minus 25 when that
        /// is smaller, but never below the spinner minimum. Example with a spinner width of 600:
        /// display width 700 gives 600, 500 gives 475, and 420 gives 400. The height always comes
        /// from its spinner.
        /// </summary>
        private void AdjustBoxesToSize()
        {
            try
            {
                tabControl.Visible = false;
                                
                if ((decimal)(this.DisplayRectangle.Width - 25) <= nudBoxWidth.Minimum)
                {
                    settings.StatBoxesViewerSettings.BoxSize = new Size(Convert.ToInt32(nudBoxWidth.Minimum), Convert.ToInt32(nudBoxHeight.Value));
                }
                else if ((decimal)(this.DisplayRectangle.Width - 25) >= nudBoxWidth.Value)
                {
                    settings.StatBoxesViewerSettings.BoxSize = new Size(Convert.ToInt32(nudBoxWidth.Value), Convert.ToInt32(nudBoxHeight.Value));
                }
                else
                {
                    settings.StatBoxesViewerSettings.BoxSize = new Size(this.DisplayRectangle.Width - 25, Convert.ToInt32(nudBoxHeight.Value));                   
                }
                
                // Every box in every sensor list is resized, whether or not it is currently shown
                // on a page; exceptions are swallowed and the tab control is shown again.
                if (SensorSettings != null)
                {
                    foreach (SpecificSensorSettings sss in SensorSettings.Values)
                    {
                        List<List<StatisticsDisplayRectControl>> statRectList = sss.StatisticsDisplaySettings.TMStatViewerStatRectlist;
                        for (int i = 0; i < statRectList.Count; i++)
                        {
                            List<StatisticsDisplayRectControl> row = statRectList[i];
                            for (int j = 0; j < row.Count; j++)
                            {
                                row[j].Size = settings.StatBoxesViewerSettings.BoxSize;
                            }
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
            finally
            {
                tabControl.Visible = true;                
            }
        }

        /// <summary>
        /// Detaches every StatisticsDisplayRectControl found anywhere below the given control,
        /// recursing into other children, so boxes held by the sensor settings lists are not
        /// disposed along with this control's children.
        /// </summary>
        private static void removeStatBox(Control c)
        {
            if (c == null)
            {
                return;
            }

            // recursive cleanup
            foreach (Control ctl in c.Controls.Cast<Control>().ToArray())
            {
                // The child list was copied to an array, so removing a box from Controls here does
                // not break the enumeration.
                StatisticsDisplayRectControl statDisplayRect = ctl as StatisticsDisplayRectControl;
                if (statDisplayRect != null)
                {
                    c.Controls.Remove(ctl);
                }
                else
                {
                    removeStatBox(ctl);
                }
            }
        }

        #endregion Register FormWith settings
    }

    /// <summary>
    /// Radio button carrying the layout type it stands for; the designer assigns one per button,
    /// Load compares it with the stored layout, and the CheckedChanged handler stores it.
    /// </summary>
    public class StatisticBoxLayoutTypeRadioButton : RadioButton
    {
        public StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes StatisticBoxesTabLayoutType { get; set; }
    }
}
