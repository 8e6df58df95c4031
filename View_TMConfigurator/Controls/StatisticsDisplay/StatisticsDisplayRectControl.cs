/*
 * Shows one sensor lane's or zone's statistics in a grid: each row is a statistic item and each
 * class column sits at index class value + 1, with column 0 holding the row labels. Instances are
 * pooled in a static cache that is filled with 64 controls when the type is first used. Create
 * takes a control from the pool and Reposit puts it back. A caller sets the header with
 * UpdateLaneAndMeasLine, builds the layout with UpdateColumnsAndRows, then pushes values with
 * UpdateCellValue. The playSound map keeps the tone the user picked from the context menu for each
 * item and class, applies it to the cells as a frequency, and is serialized with the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;
using SmartFrame.App.Controls.Grid;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    [Serializable]
    public partial class StatisticsDisplayRectControl : TableRectControl, ISerializable
    {
        #region Data

        /// <summary>
        /// Created when the type is first used; the Cache constructor builds 64 full controls
        /// eagerly, each running InitializeComponent.
        /// </summary>
        private static StatisticsDisplayRectControl.Cache cache = new Cache();
        private class Cache : List<StatisticsDisplayRectControl>
        {
            public Cache()
            {
                for (int i = 0; i < 64; i++)
                    this.Add(new StatisticsDisplayRectControl());
            }
        }
        /// <summary>
        /// Shared by all instances; the first constructor to run loads it from resources, and every
        /// class column reuses the same Image object.
        /// </summary>
        private static Image soundImage = null;
        /// <summary>
        /// Maps statistic item, then vehicle class, to the chosen tone; a missing entry or noSound
        /// means silence. Under Vehicles, the key (VehicleClasses)(-1) stands for the label column,
        /// which means all classes at once.
        /// </summary>
        private Dictionary<StatisticItems, Dictionary<VehicleClasses, Sounds>> playSound = new Dictionary<StatisticItems,Dictionary<VehicleClasses,Sounds>>();

        #endregion

        #region Reposit, Create

        /// <summary>
        /// Puts a control back in the pool after removing it from its parent form's Controls; null
        /// is ignored. Nothing is reset, so playSound, header text and rows survive until the next
        /// Create.
        /// </summary>
        public static void Reposit(StatisticsDisplayRectControl sdrc)
        {
            if (sdrc != null)
            {
                if (sdrc.ParentForm != null)
                {
                    sdrc.ParentForm.Controls.Remove(sdrc);
                }
                cache.Add(sdrc);
            }
        }
        
        /// <summary>
        /// Hands out the front pool entry, or builds a new control once the pool is empty; a pooled
        /// control comes back with whatever state it had when returned.
        /// </summary>
        public static StatisticsDisplayRectControl Create()
        {
            if (cache.Count > 0)
            {
                StatisticsDisplayRectControl sdrc = cache[0];
                cache.RemoveAt(0);
                return sdrc;
            }
            else
                return new StatisticsDisplayRectControl();
        }

        #endregion        

        #region Functions
        
        /// <summary>
        /// The class columns get the sound image here; col1stCol is left without one.
        /// </summary>
        public StatisticsDisplayRectControl()
        {
            InitializeComponent();

            // Add the sound image to the whole system
            if (soundImage == null)
            {
                soundImage = SmartFrameConfigurator.Properties.Resources.sound;
            }

            //Set the run time columns' image sound
            this.colUndefinedClass.Image = StatisticsDisplayRectControl.soundImage;
            this.colPed.Image = StatisticsDisplayRectControl.soundImage;
            this.colBike.Image = StatisticsDisplayRectControl.soundImage;
            this.colSmallCar.Image = StatisticsDisplayRectControl.soundImage;
            this.colTruck.Image = StatisticsDisplayRectControl.soundImage;
            this.colRegularCar.Image = StatisticsDisplayRectControl.soundImage;
            this.colMediumCar.Image = StatisticsDisplayRectControl.soundImage;
            this.colLargeCar.Image = StatisticsDisplayRectControl.soundImage;
            this.colXLarge.Image = StatisticsDisplayRectControl.soundImage;
            
            this.colClass9.Image = StatisticsDisplayRectControl.soundImage;
            this.colClass10.Image = StatisticsDisplayRectControl.soundImage;
            this.colClass11.Image = StatisticsDisplayRectControl.soundImage;
            this.colClass12.Image = StatisticsDisplayRectControl.soundImage;
            this.colClass13.Image = StatisticsDisplayRectControl.soundImage;
            this.colClass14.Image = StatisticsDisplayRectControl.soundImage;
            this.colClass15.Image = StatisticsDisplayRectControl.soundImage;
        }
        /// <summary>
        /// Becomes false once Dispose has cleared gridStatistics, so the public update methods turn
        /// into no-ops on a disposed control.
        /// </summary>
        public bool IsInitialized 
        {
            get
            {
                return gridStatistics != null;
            }
        }
        /// <summary>
        /// The size is set before base.SetDefaultSize so the base works from 360x170; the label
        /// column is then widened from the designer's 60 to 83.
        /// </summary>
        public override void SetDefaultSize()
        {
            this.Size = new System.Drawing.Size(360, 170);

            base.SetDefaultSize();

            this.gridStatistics.Columns[0].Width = 83;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Values are read in order inside one try, and any missing or mistyped entry throws into
        /// the empty catch. For example, a stream without "PlaySounds" keeps the width, location,
        /// size and minimized state already read, and leaves playSound as the empty dictionary from
        /// its field initializer.
        /// </summary>
        public StatisticsDisplayRectControl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                InitializeComponent();

                this.gridStatistics.Columns[0].Width = info.GetInt32("Width1stCol");
                this.Location = (Point)info.GetValue("Location", this.Location.GetType());
                // The stored size goes into sizeToStore rather than Size.
                this.sizeToStore = (Size)info.GetValue("Size", this.Size.GetType());
                this.Minimized = info.GetBoolean("Minimized");

                this.playSound = (Dictionary<StatisticItems, Dictionary<VehicleClasses, Sounds>>)info.GetValue("PlaySounds", this.playSound.GetType());
            }
            catch
            {

            }
        }

        /// <summary>
        /// Hides the base method with new; because the class lists ISerializable again in its
        /// declaration, calls made through the interface map to this method, which first lets the
        /// base write its values.
        /// </summary>
        public new void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            //Add the corresponding infomation to the XML we serialized
            info.AddValue("Width1stCol", this.gridStatistics.Columns[0].Width);

            // The whole nested dictionary is written, including the -1 "all classes" entry for the
            // Vehicles row.
            info.AddValue("PlaySounds", playSound, playSound.GetType());
        }

        #endregion

        #region Change Control Style

        /// <summary>
        /// Does nothing on a disposed control. Layout is suspended for the whole restyle and
        /// resumed in finally, so a throw in any step still resumes layout.
        /// </summary>
        public override void UpdateStyle(Color backColor, Color foreColor, Font font, bool showGrid)
        {
            if(!IsInitialized)
                return;

            try
            {
                this.SuspendLayout();

                UpdateControl(this.lblHeader, backColor, foreColor, font);
                UpdateControl(this.gridStatistics, backColor, foreColor, font);
                UpdateControl(this.lblDateTime, backColor, foreColor, font);

                if (showGrid)
                {
                    this.gridStatistics.CellBorderStyle = DataGridViewCellBorderStyle.Single;
                    this.gridStatistics.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
                }
                else
                {
                    this.gridStatistics.CellBorderStyle = DataGridViewCellBorderStyle.None;
                    this.gridStatistics.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
                }

                gridStatistics.ColumnHeadersDefaultCellStyle.BackColor = backColor;
                gridStatistics.ColumnHeadersDefaultCellStyle.ForeColor = foreColor;
                // Column headers always use a bold copy of the given font and never wrap, whatever
                // font is passed.
                gridStatistics.ColumnHeadersDefaultCellStyle.Font = new Font(font, FontStyle.Bold);
                gridStatistics.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;

                gridStatistics.DefaultCellStyle.BackColor = backColor;
                gridStatistics.DefaultCellStyle.ForeColor = foreColor;

                gridStatistics.BackgroundColor = backColor;
                // Row height is the measured height of "jt", which has a rising and a falling
                // stroke, plus 4 pixels. It measures the row template font, not the font passed
                // in.
                gridStatistics.RowTemplate.Height = TextRenderer.MeasureText("jt", this.gridStatistics.RowTemplate.DefaultCellStyle.Font).Height + 4;

                gridStatistics.GridColor = foreColor;

                // The base update runs last, still inside the suspended layout.
                base.UpdateStyle(backColor, foreColor, font, showGrid);
            }
            finally
            {
                this.ResumeLayout(true);
            }
        }

        #endregion

        #region Updates

        /// <summary>
        /// Indices outside the current grid are ignored silently, so values sent before
        /// UpdateColumnsAndRows has built the rows are dropped.
        /// </summary>
        public void UpdateCellValue(int columnIndex, int rowIndex, object value)
        {
            if (!IsInitialized)
                return;

            // Floats are rounded to two decimals and stay floats; for example 3.14159f becomes
            // 3.14f.
            if (value is float)
                value = Convert.ToSingle(Math.Round(Convert.ToDouble(value), 2));

            if (this.gridStatistics.RowCount > rowIndex && this.gridStatistics.ColumnCount > columnIndex)
            {
                // The cell is written only when its value differs; a null cell always takes the
                // new value.
                if (this.gridStatistics.Rows[rowIndex].Cells[columnIndex].Value == null
                    || !gridStatistics.Rows[rowIndex].Cells[columnIndex].Value.Equals(value))
                {
                    this.gridStatistics.Rows[rowIndex].Cells[columnIndex].Value = value;
                }

                //Play the sound
                DataGridViewPlaySoundCell dgvsc = this.gridStatistics.Rows[rowIndex].Cells[columnIndex] as DataGridViewPlaySoundCell;

                // The sound step runs on every call, even when the value did not change, so each
                // update with a nonzero count calls PlaySound again. It needs a play-sound cell
                // that shows its image and has a nonzero frequency, which is set from playSound.
                if (dgvsc != null && dgvsc.ShowImage && dgvsc.SoundPlayingFrequency != 0)
                {
                    //It must be a Radar Section's WrongDirection or StatisticItemsVehicleClass.Total
                    if (value is int || value is uint)
                    {
                        // Only int and uint values drive the sound: 0 stops it and any other count
                        // starts it. Float values never change the sound.
                        if (Convert.ToInt32(value) == 0)
                        {
                            dgvsc.StopSound();
                        }
                        else
                        {
                            dgvsc.PlaySound();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives an empty zone name and attachedLane -1, so the header falls back to "MZ-" plus the
        /// zone number and shows no attached lane.
        /// </summary>
        public void UpdateLaneAndMeasLine(int iLane, int iMLine, int lane, int zone, int sensor,  string sensorName)
        {
            UpdateLaneAndMeasLine(iLane, iMLine, lane, zone, sensor, sensorName, string.Empty, -1);
        }

        public int iLane { get; private set; }
        public int iMLine { get; private set; }
        public int Zone { get; private set; }
        public int Lane { get; private set; }
        public int AttachedLane { get; private set; }

        /// <summary>
        /// Lane -1 marks a display for a zone with no lane. For example, sensor 3 with no name,
        /// zone 2, attachedLane 4, iLane 1 and iMLine 0 gives the header "S: 3  MZ-2 Lane: 4 (L: 1
        /// ML: 0)".
        /// </summary>
        public void UpdateLaneAndMeasLine(int iLane, int iMLine, int lane, int zone, int sensor, string sensorName, string zoneName, int attachedLane)
        {
            this.iLane = iLane;
            this.iMLine = iMLine;
            this.Lane = lane;
            this.Zone = zone;
            this.AttachedLane = attachedLane;

            this.lblHeader.Text = sensorName == string.Empty ? ("S: "+sensor.ToString()): sensorName;

            string zname = zoneName == string.Empty ? ("MZ-"+zone.ToString()) : zoneName;
            if (-1 == this.Lane)
            {// This display control is used for a zone that is not attached to a lane
                if (iLane >= 0 && iMLine >= 0)
                {
                    this.lblHeader.Text += attachedLane > 0 ? String.Format("  {0} Lane: {1} (L: {2}  ML: {3})", zname, attachedLane, iLane, iMLine) : String.Format("  {0} (L: {1}  ML: {2})", zname, iLane, iMLine);
                }
                else
                {
                    this.lblHeader.Text += attachedLane > 0 ? String.Format("  {0} Lane {1}", zname, attachedLane) : String.Format("  {0} ", zname);
                }
            }
            else // Lane != -1, it means the display control is for a lane.
            {
                // For a lane display the attachedLane argument is ignored and replaced by the lane
                // itself.
                this.AttachedLane = this.Lane;
                if (Zone > 0)
                {
                    this.lblHeader.Text += String.Format("  L: {0}  ML: {1} (Lane-{2} Z-{3})", this.iLane, this.iMLine, this.Lane, this.Zone);
                }
                else
                {
                    this.lblHeader.Text += String.Format("  L: {0}  ML: {1}", this.iLane, this.iMLine);
                }
            }

            // A display is shown only when Lane is nonzero and Zone is positive, so a lane display
            // with zone 0 gets a header but stays hidden.
            this.Visible = (this.Lane != 0) && (this.Zone > 0);

            // The header text length varies, so the date label is moved 3 pixels past the header's
            // new right edge.
            lblDateTime.Location = new Point(lblHeader.Right + 3, lblDateTime.Top);
        }

        /// <summary>
        /// statisticItemsStrings must hold every visible item, or its indexer throws. Row tags set
        /// here and column tags set below are what the menu handlers cast back to StatisticItems
        /// and VehicleClasses.
        /// </summary>
        public void UpdateColumnsAndRows(List<VehicleClasses> visibleVehicleClasses, List<StatisticItems> visibleStatisticItems,
            Dictionary<StatisticItems, string> statisticItemsStrings, ItemSetDescription<int> vehicleClassNames)
        {
            if (!IsInitialized)
                return;

            if (this.gridStatistics.ColumnCount == 0)
                return;

            //Update visible Rows
            if (gridStatistics.Rows.Count != visibleStatisticItems.Count)
            {
                // Rows are rebuilt only when the count changes; a list with the same count but
                // different items keeps its rows and only has its labels and tags rewritten below.
                this.gridStatistics.Rows.Clear();
                for (int i = 0; i < visibleStatisticItems.Count; i++)
                {
                    StatisticItems si = visibleStatisticItems[i];

                    if (gridStatistics.Rows.Count <= i)
                        gridStatistics.Rows.Add(1);
                }

                // Clearing the current cell leaves nothing selected, and the context menu cancels
                // itself while no cell is current.
                gridStatistics.CurrentCell = null;
            }

            //Refresh items display; highlighted = gridStatistics.Rows[idx].Tag
            for (int idx = 0; idx < visibleStatisticItems.Count; idx++)
            {
                StatisticItems si = visibleStatisticItems[idx];
                gridStatistics[0, idx].Value = statisticItemsStrings[si].ToString();
                gridStatistics.Rows[idx].Tag = si;

                //This is only applicable for a section's wrong direction and total
                if (si == StatisticItems.WrongDir || si == StatisticItems.Vehicles)
                {
                    // Only the WrongDir and Vehicles rows carry sounds. Missing entries default to
                    // noSound, and stored tones are pushed into the cells again, which is how
                    // deserialized choices reach a rebuilt grid.
                    if (!playSound.ContainsKey(si))
                    {
                        playSound.Add(si, new Dictionary<VehicleClasses, Sounds>());
                    }

                    foreach (VehicleClasses vc in visibleVehicleClasses)
                    {
                        if (!playSound[si].ContainsKey(vc))
                        {
                            playSound[si].Add(vc, Sounds.noSound);
                        }

                        if (this.gridStatistics.Columns.Count > Convert.ToInt32(vc) + 1)
                            this.SetFreqOfPlaySoundCell(gridStatistics[(Convert.ToInt32(vc))+1, idx], (Convert.ToInt32(playSound[si][vc])));
                    }

                    if (si == StatisticItems.Vehicles)
                    {
                        // The Vehicles row also gets the -1 key, so its label column has a stored
                        // tone for the menu to check.
                        int vcClear = -1;
                        if (!playSound[si].ContainsKey((VehicleClasses)vcClear))
                        {
                            playSound[si].Add((VehicleClasses)vcClear, Sounds.noSound);
                        }
                    }
                }
            }

            //Hide them first
            foreach (DataGridViewColumn dgvc in this.gridStatistics.Columns)
                dgvc.Visible = false;

            //Set the first column's tag, it will be used when displaying the runtime statics
            gridStatistics.Columns[0].Visible = true;
            // Tag -1 marks the label column; the menu handlers read it as VehicleClasses -1, which
            // means all classes.
            gridStatistics.Columns[0].Tag = -1;

            //Update visible Columns
            foreach (VehicleClasses vc in visibleVehicleClasses)
            {
                // For example, class value 2 maps to column 3. A value of -1 would give index 0
                // and is skipped, so it never takes over the label column.
                int index = Convert.ToInt32(vc) + 1;
                if (index > 0 && this.gridStatistics.Columns.Count > index)
                {
                    this.gridStatistics.Columns[index].Visible = true;

                    ItemDescriptor id = null;
                    // When no name is registered, a descriptor is built from the enum name and
                    // number so the header is never empty.
                    vehicleClassNames.TryGetValue(Convert.ToInt32(vc), out id);
                    if(id == null)
                        id = new ItemDescriptor("Class " + vc.ToString(), "Class" + Convert.ToInt32(vc).ToString(), string.Empty);

                    this.gridStatistics.Columns[index].HeaderText = id.ShortName;
                    this.gridStatistics.Columns[index].ToolTipText = id.Name;

                    //Set the tag of each column so that when it's double clicked, we will know what's the vehicle class it represents.
                    gridStatistics.Columns[index].Tag = vc;
                }
            }
        }

        /// <summary>
        /// The date text is set first because the countdown label is placed 2 pixels past the date
        /// label's bounds, which depend on that text under AutoSize.
        /// </summary>
        public void UpdateDateTimeLabel(string dateTime, string countDownValue)
        {
            this.lblDateTime.Text = dateTime;
            lblCountdown.Location = new Point(lblDateTime.Bounds.Right + 2, lblDateTime.Bounds.Top);
            lblCountdown.Text = countDownValue;
        }

        #endregion

        #region Menus

        /// <summary>
        /// The menu is rebuilt every time it opens. It is cancelled unless a cell is current and
        /// that cell is in the Vehicles row, in any column including the label column, or in the
        /// WrongDir row's Undefined column.
        /// </summary>
        void cmsSound_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.gridStatistics == null || this.gridStatistics.CurrentCell == null)
            {
                e.Cancel = true;
                return;
            }

            StatisticItems si = (StatisticItems)this.gridStatistics.CurrentCell.OwningRow.Tag;
            VehicleClasses vc = (VehicleClasses)this.gridStatistics.CurrentCell.OwningColumn.Tag;

            if ((si == StatisticItems.WrongDir && vc == VehicleClasses.Undefined) || si == StatisticItems.Vehicles)
            {
                this.cmsSoundClear();

                foreach (Sounds s in Enum.GetValues(typeof(Sounds)))
                {
                    // There is one item per Sounds value, named by its enum name, with the value
                    // kept in Tag for the click handler.
                    ToolStripMenuItem tsmi = new ToolStripMenuItem(Enum.GetName(typeof(Sounds), s));
                    tsmi.Click += new EventHandler(tsmiSound_Click);
                    tsmi.Tag = s;
                    this.cmsSound.Items.Add(tsmi);

                    // The stored tone is shown checked; a pair with no entry gets no check mark.
                    if (playSound.ContainsKey(si) && playSound[si].ContainsKey(vc) && playSound[si][vc] == s)
                    {
                        tsmi.Checked = true;
                    }
                }
            }
            else
            {
                e.Cancel = true;
                return;
            }
        }
        /// <summary>
        /// Handlers are detached before the items are cleared. Removing with a new delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        private void cmsSoundClear()
        {
            foreach (ToolStripItem tsi in this.cmsSound.Items)
            {
                tsi.Click -= new EventHandler(tsmiSound_Click);
            }
            this.cmsSound.Items.Clear();
        }

        /// <summary>
        /// The row and column come from the current cell again, so this relies on the same
        /// selection the menu was opened for.
        /// </summary>
        void tsmiSound_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            if (tsmi == null)
            {
                return;
            }

            StatisticItems si = (StatisticItems)this.gridStatistics.CurrentCell.OwningRow.Tag;
            VehicleClasses vc = (VehicleClasses)this.gridStatistics.CurrentCell.OwningColumn.Tag;
            Sounds s = (Sounds)tsmi.Tag;

            if (!playSound.ContainsKey(si))
                playSound.Add(si, new Dictionary<VehicleClasses, Sounds>());

            if (!playSound[si].ContainsKey(vc))
                playSound[si].Add(vc, s);
            else
                playSound[si][vc] = s;

            // Picking in the label column applies the tone to every VehicleClasses value in this
            // row and sets each cell at value + 1 to the -1 entry's frequency.
            if (vc == (VehicleClasses)(-1))
            {
                foreach (VehicleClasses vVc in Enum.GetValues(typeof(VehicleClasses)))
                {
                    if (!playSound[si].ContainsKey(vVc))
                        playSound[si].Add(vVc, s);
                    else
                        playSound[si][vVc] = s;

                    SetFreqOfPlaySoundCell(gridStatistics[(Convert.ToInt32(vVc)) + 1, gridStatistics.CurrentCell.RowIndex], (Convert.ToInt32(playSound[si][(VehicleClasses)(-1)])));
                }
            }
            else
            {
                // Any other column changes only the clicked cell.
                SetFreqOfPlaySoundCell(gridStatistics.CurrentCell, (Convert.ToInt32(s)));
            }
        }

        /// <summary>
        /// Cells that are not play-sound cells are skipped. A frequency of 0 (noSound) makes
        /// UpdateCellValue skip the sound.
        /// </summary>
        void SetFreqOfPlaySoundCell(DataGridViewCell dgvc, int freq)
        {
            DataGridViewPlaySoundCell dgvsc = dgvc as DataGridViewPlaySoundCell;
            if (dgvsc != null)
                dgvsc.SoundPlayingFrequency = freq;
        }
        #endregion

        #region IDispose

        /// <summary>
        /// Detaches from the parent's Resize event and disposes the menu, then the grid's cells,
        /// rows and columns. gridStatistics is set to null, so IsInitialized turns false for any
        /// later call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Parent != null)
                    this.Parent.Resize -= new EventHandler(parentResized_EventHandler);

                this.Parent = null;

                if (cmsSound != null)
                {
                    cmsSound.Opening -= cmsSound_Opening;
                    cmsSoundClear();
                    cmsSound.Dispose();
                    cmsSound = null;
                }

                col1stCol = null;
                colUndefinedClass = null;
                colPed = null;
                colBike = null;
                colSmallCar = null;
                colTruck = null;
                colRegularCar = null;
                colMediumCar = null;
                colLargeCar = null;
                colXLarge = null;
                

                if (gridStatistics != null)
                {
                    if (!gridStatistics.IsDisposed)
                    {

                        // clean up each row
                        foreach (DataGridViewRow dgvr in this.gridStatistics.Rows)
                        {
                            // clean up each cell
                            foreach (DataGridViewCell dgvc in dgvr.Cells)
                                dgvc.Dispose(); ;

                            // dispose this row
                            dgvr.Dispose();
                        }
                        gridStatistics.Rows.Clear();

                        // clean up this columns
                        foreach (DataGridViewColumn dgvc in this.gridStatistics.Columns)
                            dgvc.Dispose();
                        gridStatistics.Columns.Clear();

                        gridStatistics.Dispose();
                    }

                    // Removal from Controls runs even when the grid was already disposed
                    // elsewhere.
                    this.Controls.Remove(gridStatistics);
                    gridStatistics = null;
                }


                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Each value is passed unchanged as SoundPlayingFrequency; noSound is 0, which
        /// UpdateCellValue treats as no sound.
        /// </summary>
        enum Sounds
        {
            noSound = 0,
            C1 = 132,
            D1 = 148,
            E1 = 165,
            G1 = 198,
            A1 = 220,
            C2 = 264,
            D2 = 297,
            E2 = 330,
            G2 = 396,
            A2 = 440,
            C3 = 528,
            D3 = 596,
            E3 = 660,
            G3 = 792,
            A3 = 880
        }
    }
}
