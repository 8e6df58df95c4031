namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    partial class StatisticsDisplayRectControl
    {
        private System.ComponentModel.IContainer components;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.lblDateTime = new System.Windows.Forms.Label();
            this.gridStatistics = new System.Windows.Forms.DataGridView();
            this.cmsSound = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblCountdown = new System.Windows.Forms.Label();
            this.col1stCol = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colUndefinedClass = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colPed = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colBike = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colSmallCar = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colTruck = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colRegularCar = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colMediumCar = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colLargeCar = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colXLarge = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colClass9 = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colClass10 = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colClass11 = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colClass12 = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colClass13 = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colClass14 = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colClass15 = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridStatistics)).BeginInit();
            this.SuspendLayout();
            // 
            // lblResize
            // 
            this.lblResize.Location = new System.Drawing.Point(-10, -10);
            // 
            // btnMinimize
            // 
            this.btnMinimize.Location = new System.Drawing.Point(317, 2);
            // 
            // lblHeader
            // 
            this.lblHeader.Location = new System.Drawing.Point(8, 5);
            // 
            // lblDateTime
            // 
            this.lblDateTime.AutoSize = true;
            this.lblDateTime.Location = new System.Drawing.Point(100, 5);
            this.lblDateTime.Name = "lblDateTime";
            this.lblDateTime.Size = new System.Drawing.Size(0, 13);
            this.lblDateTime.TabIndex = 5;
            // 
            // gridStatistics
            // 
            this.gridStatistics.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gridStatistics.BackgroundColor = System.Drawing.Color.Black;
            this.gridStatistics.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.gridStatistics.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.gridStatistics.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridStatistics.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridStatistics.ColumnHeadersHeight = 20;
            this.gridStatistics.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col1stCol,
            this.colUndefinedClass,
            this.colPed,
            this.colBike,
            this.colSmallCar,
            this.colTruck,
            this.colRegularCar,
            this.colMediumCar,
            this.colLargeCar,
            this.colXLarge,
            this.colClass9,
            this.colClass10,
            this.colClass11,
            this.colClass12,
            this.colClass13,
            this.colClass14,
            this.colClass15});
            this.gridStatistics.ContextMenuStrip = this.cmsSound;
            this.gridStatistics.Location = new System.Drawing.Point(3, this.lblHeader.Size.Height + 5 + 3);
            this.gridStatistics.Name = "gridStatistics";
            this.gridStatistics.RowHeadersVisible = false;
            this.gridStatistics.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridStatistics.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.gridStatistics.RowTemplate.DefaultCellStyle.BackColor = System.Drawing.Color.Black;
            this.gridStatistics.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridStatistics.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.Color.White;
            this.gridStatistics.RowTemplate.Height = System.Windows.Forms.TextRenderer.MeasureText("jt", this.gridStatistics.RowTemplate.DefaultCellStyle.Font).Height + 4;
            this.gridStatistics.Size = new System.Drawing.Size(327, 8 * this.gridStatistics.RowTemplate.Height);
            this.gridStatistics.TabIndex = 0;
            // 
            // cmsSound
            // 
            this.cmsSound.Name = "cmsSound";
            this.cmsSound.Size = new System.Drawing.Size(61, 4);
            this.cmsSound.Opening += new System.ComponentModel.CancelEventHandler(this.cmsSound_Opening);
            // 
            // lblCountdown
            // 
            this.lblCountdown.AutoSize = true;
            this.lblCountdown.Location = new System.Drawing.Point(165, 7);
            this.lblCountdown.Name = "lblCountdown";
            this.lblCountdown.Size = new System.Drawing.Size(0, 13);
            this.lblCountdown.TabIndex = 6;
            // 
            // col1stCol
            // 
            this.col1stCol.HeaderText = "";
            this.col1stCol.Image = null;
            this.col1stCol.Name = "col1stCol";
            this.col1stCol.ReadOnly = true;
            this.col1stCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.col1stCol.Width = 60;
            // 
            // colUndefinedClass
            // 
            this.colUndefinedClass.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colUndefinedClass.HeaderText = SmartFrameConfigurator.Properties.Resources.stringVehicleClassesUndefinedShort;
            this.colUndefinedClass.Image = null;
            this.colUndefinedClass.Name = "colUndefinedClass";
            this.colUndefinedClass.ReadOnly = true;
            this.colUndefinedClass.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colUndefinedClass.ToolTipText = "Undefined";
            this.colUndefinedClass.Visible = false;
            // 
            // colPed
            // 
            this.colPed.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colPed.HeaderText = SmartFrameConfigurator.Properties.Resources.stringVehicleClassesPedestrianShort;
            this.colPed.Image = null;
            this.colPed.Name = "colPed";
            this.colPed.ReadOnly = true;
            this.colPed.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colPed.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colPed.ToolTipText = "Pedestrian";
            this.colPed.Visible = false;
            // 
            // colBike
            // 
            this.colBike.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colBike.HeaderText = SmartFrameConfigurator.Properties.Resources.stringVehicleClassesBike;
            this.colBike.Image = null;
            this.colBike.Name = "colBike";
            this.colBike.ReadOnly = true;
            this.colBike.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colBike.ToolTipText = "Bike (velo)";
            this.colBike.Visible = false;
            // 
            // colSmallCar
            // 
            this.colSmallCar.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colSmallCar.HeaderText = SmartFrameConfigurator.Properties.Resources.stringVehicleClassesSmallCar;
            this.colSmallCar.Image = null;
            this.colSmallCar.Name = "colSmallCar";
            this.colSmallCar.ReadOnly = true;
            this.colSmallCar.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colSmallCar.ToolTipText = "Small Passenger car";
            this.colSmallCar.Visible = false;
            // 
            // colTruck
            // 
            this.colTruck.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colTruck.HeaderText = SmartFrameConfigurator.Properties.Resources.stringVehicleClassesTruck;
            this.colTruck.Image = null;
            this.colTruck.Name = "colTruck";
            this.colTruck.ReadOnly = true;
            this.colTruck.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colTruck.ToolTipText = "Truck";
            this.colTruck.Visible = false;
            // 
            // colRegularCar
            // 
            this.colRegularCar.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colRegularCar.HeaderText = "R Car";
            this.colRegularCar.Image = null;
            this.colRegularCar.Name = "colRegularCar";
            this.colRegularCar.ReadOnly = true;
            this.colRegularCar.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colRegularCar.ToolTipText = "Regular Passenger car";
            this.colRegularCar.Visible = false;
            // 
            // colMediumCar
            // 
            this.colMediumCar.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colMediumCar.HeaderText = "M Car";
            this.colMediumCar.Image = null;
            this.colMediumCar.Name = "colMediumCar";
            this.colMediumCar.ReadOnly = true;
            this.colMediumCar.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colMediumCar.ToolTipText = "Medium Passenger car";
            this.colMediumCar.Visible = false;
            // 
            // colLargeCar
            // 
            this.colLargeCar.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLargeCar.HeaderText = "L Car";
            this.colLargeCar.Image = null;
            this.colLargeCar.Name = "colLargeCar";
            this.colLargeCar.ReadOnly = true;
            this.colLargeCar.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colLargeCar.ToolTipText = "Large Passenger car";
            this.colLargeCar.Visible = false;
            // 
            // colXLarge
            // 
            this.colXLarge.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colXLarge.HeaderText = "XL";
            this.colXLarge.Image = null;
            this.colXLarge.Name = "colXLarge";
            this.colXLarge.ReadOnly = true;
            this.colXLarge.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colXLarge.ToolTipText = "X-Large";
            this.colXLarge.Visible = false;
            // 
            // colClass9
            // 
            this.colClass9.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass9.HeaderText = "Class9";
            this.colClass9.Image = null;
            this.colClass9.Name = "colClass9";
            this.colClass9.ReadOnly = true;
            this.colClass9.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClass9.Visible = false;
            // 
            // colClass10
            // 
            this.colClass10.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass10.HeaderText = "Class10";
            this.colClass10.Image = null;
            this.colClass10.Name = "colClass10";
            this.colClass10.ReadOnly = true;
            this.colClass10.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClass10.Visible = false;
            // 
            // colClass11
            // 
            this.colClass11.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass11.HeaderText = "Class11";
            this.colClass11.Image = null;
            this.colClass11.Name = "colClass11";
            this.colClass11.ReadOnly = true;
            this.colClass11.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClass11.Visible = false;
            // 
            // colClass12
            // 
            this.colClass12.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass12.HeaderText = "Class12";
            this.colClass12.Image = null;
            this.colClass12.Name = "colClass12";
            this.colClass12.ReadOnly = true;
            this.colClass12.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClass12.Visible = false;
            // 
            // colClass13
            // 
            this.colClass13.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass13.HeaderText = "Class13";
            this.colClass13.Image = null;
            this.colClass13.Name = "colClass13";
            this.colClass13.ReadOnly = true;
            this.colClass13.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClass13.Visible = false;
            // 
            // colClass14
            // 
            this.colClass14.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass14.HeaderText = "Class14";
            this.colClass14.Image = null;
            this.colClass14.Name = "colClass14";
            this.colClass14.ReadOnly = true;
            this.colClass14.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClass14.Visible = false;
            // 
            // colClass15
            // 
            this.colClass15.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colClass15.HeaderText = "Class15";
            this.colClass15.Image = null;
            this.colClass15.Name = "colClass15";
            this.colClass15.ReadOnly = true;
            this.colClass15.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colClass15.Visible = false;
            // 
            // StatisticsDisplayRectControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.lblCountdown);
            this.Controls.Add(this.lblDateTime);
            this.Controls.Add(this.gridStatistics);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "StatisticsDisplayRectControl";
            this.Size = new System.Drawing.Size(336, this.gridStatistics.Size.Height + this.gridStatistics.Location.Y + 5);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.gridStatistics, 0);
            this.Controls.SetChildIndex(this.lblResize, 0);
            this.Controls.SetChildIndex(this.btnMinimize, 0);
            this.Controls.SetChildIndex(this.lblMove, 0);
            this.Controls.SetChildIndex(this.lblDateTime, 0);
            this.Controls.SetChildIndex(this.lblHeader, 0);
            this.Controls.SetChildIndex(this.lblCountdown, 0);
            ((System.ComponentModel.ISupportInitialize)(this.gridStatistics)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        protected System.Windows.Forms.DataGridView gridStatistics;
        protected System.Windows.Forms.Label lblDateTime;
        private System.Windows.Forms.ContextMenuStrip cmsSound;
        protected System.Windows.Forms.Label lblCountdown;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn col1stCol;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colUndefinedClass;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colPed;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colBike;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colSmallCar;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colTruck;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colRegularCar;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colMediumCar;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colLargeCar;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colXLarge;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colClass9;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colClass10;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colClass11;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colClass12;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colClass13;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colClass14;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colClass15;
    }
}
