namespace SmartFrame.Modules.View.TMConfigurator.Controls.Lanes
{
    partial class ConfigureLanesControl
    {
        /// <summary> 
        /// Benötigte Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(this.mdxConfigControl != null)
                {
                    this.mdxConfigControl.LineEndClicked -= new System.EventHandler<SmartFrame.Modules.View.TMConfigurator.MDXControl.LineEndMovedEventArgs>(mdxConfigControl_LineEndClicked);
                    this.mdxConfigControl.BezierDebugLineClicked -= new System.EventHandler<System.Windows.Forms.MouseEventArgs>(this.mdxConfigControl_BezierDebugLineClicked);
                }

                if (this.gridLanes != null)
                {
                    this.gridLanes.CellValueChanged -= gridLanes_CellValueChanged;
                    this.gridLanes.CurrentCellChanged -= new System.EventHandler(this.gridLanes_CurrentCellChanged);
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
        private void InitializeComponent() {
            this.grpGeneralLaneWidth = new System.Windows.Forms.GroupBox();
            this.chkStickLanesTogether = new System.Windows.Forms.CheckBox();
            this.lblUnitLen3 = new System.Windows.Forms.Label();
            this.nudGeneralLaneWidth = new System.Windows.Forms.NumericUpDown();
            this.chkGeneralLaneWidth = new System.Windows.Forms.CheckBox();
            this.grpGeneralLaneXPos = new System.Windows.Forms.GroupBox();
            this.nudGeneralLaneXPos = new System.Windows.Forms.NumericUpDown();
            this.lblUnitLen1 = new System.Windows.Forms.Label();
            this.chkGeneralLaneXPos = new System.Windows.Forms.CheckBox();
            this.gridLanes = new System.Windows.Forms.DataGridView();
            this.colLaneNr = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLaneYPos = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLaneXPos = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLaneWidth = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLaneLength = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colLaneDirection = new System.Windows.Forms.DataGridViewImageColumn();
            this.colLaneTrafficType = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.btnAddLane = new System.Windows.Forms.Button();
            this.btnDeleteLane = new System.Windows.Forms.Button();
            this.grpDefaultLanes = new System.Windows.Forms.GroupBox();
            this.lblUnitLen4 = new System.Windows.Forms.Label();
            this.nudDefaultYPos = new System.Windows.Forms.NumericUpDown();
            this.lblYPosDefault = new System.Windows.Forms.Label();
            this.btn4DefaultLanes = new System.Windows.Forms.Button();
            this.btn3DefaultLanes = new System.Windows.Forms.Button();
            this.btn2DefaultLanes = new System.Windows.Forms.Button();
            this.grpGeneralLaneLength = new System.Windows.Forms.GroupBox();
            this.nudGeneralLaneLength = new System.Windows.Forms.NumericUpDown();
            this.chkGeneralLaneLength = new System.Windows.Forms.CheckBox();
            this.lblUnitLen2 = new System.Windows.Forms.Label();
            this.grpDistanceLines = new System.Windows.Forms.GroupBox();
            this.nudDistStringSpace = new System.Windows.Forms.NumericUpDown();
            this.chkDrawDistanceLines = new System.Windows.Forms.CheckBox();
            this.lblUnitLen5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            this.grpApplyBending = new SmartFrame.App.Controls.CollapsibleGroupBox();
            this.btnResetBending = new System.Windows.Forms.Button();
            this.chkbApplyBending = new System.Windows.Forms.CheckedListBox();
            this.btnBend = new System.Windows.Forms.Button();
            this.flpAllControls = new System.Windows.Forms.FlowLayoutPanel();
            this.grpAddDeleteLane = new System.Windows.Forms.GroupBox();
            this.grpLaneBending = new System.Windows.Forms.GroupBox();
            this.chkLaneBending = new System.Windows.Forms.CheckBox();
            this.grpGeneralLaneWidth.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudGeneralLaneWidth)).BeginInit();
            this.grpGeneralLaneXPos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudGeneralLaneXPos)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLanes)).BeginInit();
            this.grpDefaultLanes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDefaultYPos)).BeginInit();
            this.grpGeneralLaneLength.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudGeneralLaneLength)).BeginInit();
            this.grpDistanceLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDistStringSpace)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.grpApplyBending.SuspendLayout();
            this.flpAllControls.SuspendLayout();
            this.grpAddDeleteLane.SuspendLayout();
            this.grpLaneBending.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpGeneralLaneWidth
            // 
            this.grpGeneralLaneWidth.Controls.Add(this.chkStickLanesTogether);
            this.grpGeneralLaneWidth.Controls.Add(this.lblUnitLen3);
            this.grpGeneralLaneWidth.Controls.Add(this.nudGeneralLaneWidth);
            this.grpGeneralLaneWidth.Controls.Add(this.chkGeneralLaneWidth);
            this.grpGeneralLaneWidth.Location = new System.Drawing.Point(3, 292);
            this.grpGeneralLaneWidth.Name = "grpGeneralLaneWidth";
            this.grpGeneralLaneWidth.Size = new System.Drawing.Size(195, 59);
            this.grpGeneralLaneWidth.TabIndex = 0;
            this.grpGeneralLaneWidth.TabStop = false;
            this.grpGeneralLaneWidth.Text = "General Lane Width";
            // 
            // chkStickLanesTogether
            // 
            this.chkStickLanesTogether.AutoSize = true;
            this.chkStickLanesTogether.Location = new System.Drawing.Point(7, 39);
            this.chkStickLanesTogether.Name = "chkStickLanesTogether";
            this.chkStickLanesTogether.Size = new System.Drawing.Size(120, 17);
            this.chkStickLanesTogether.TabIndex = 10;
            this.chkStickLanesTogether.Text = "Stick lanes together";
            this.chkStickLanesTogether.UseVisualStyleBackColor = true;
            this.chkStickLanesTogether.CheckedChanged += new System.EventHandler(this.chkStickLanesTogether_CheckedChanged);
            // 
            // lblUnitLen3
            // 
            this.lblUnitLen3.AutoSize = true;
            this.lblUnitLen3.Location = new System.Drawing.Point(134, 17);
            this.lblUnitLen3.Name = "lblUnitLen3";
            this.lblUnitLen3.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen3.TabIndex = 9;
            this.lblUnitLen3.Text = "[m]";
            // 
            // nudGeneralLaneWidth
            // 
            this.nudGeneralLaneWidth.DecimalPlaces = 1;
            this.nudGeneralLaneWidth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudGeneralLaneWidth.Location = new System.Drawing.Point(69, 15);
            this.nudGeneralLaneWidth.Maximum = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudGeneralLaneWidth.Name = "nudGeneralLaneWidth";
            this.nudGeneralLaneWidth.Size = new System.Drawing.Size(59, 20);
            this.nudGeneralLaneWidth.TabIndex = 1;
            this.nudGeneralLaneWidth.Value = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudGeneralLaneWidth.ValueChanged += new System.EventHandler(this.nudGeneralLaneWidth_ValueChanged);
            // 
            // chkGeneralLaneWidth
            // 
            this.chkGeneralLaneWidth.AutoSize = true;
            this.chkGeneralLaneWidth.Location = new System.Drawing.Point(7, 16);
            this.chkGeneralLaneWidth.Name = "chkGeneralLaneWidth";
            this.chkGeneralLaneWidth.Size = new System.Drawing.Size(56, 17);
            this.chkGeneralLaneWidth.TabIndex = 0;
            this.chkGeneralLaneWidth.Text = "Active";
            this.chkGeneralLaneWidth.UseVisualStyleBackColor = true;
            this.chkGeneralLaneWidth.CheckedChanged += new System.EventHandler(this.chkGeneralLaneWidth_CheckedChanged);
            // 
            // grpGeneralLaneXPos
            // 
            this.grpGeneralLaneXPos.Controls.Add(this.nudGeneralLaneXPos);
            this.grpGeneralLaneXPos.Controls.Add(this.lblUnitLen1);
            this.grpGeneralLaneXPos.Controls.Add(this.chkGeneralLaneXPos);
            this.grpGeneralLaneXPos.Location = new System.Drawing.Point(3, 244);
            this.grpGeneralLaneXPos.Name = "grpGeneralLaneXPos";
            this.grpGeneralLaneXPos.Size = new System.Drawing.Size(195, 42);
            this.grpGeneralLaneXPos.TabIndex = 2;
            this.grpGeneralLaneXPos.TabStop = false;
            this.grpGeneralLaneXPos.Text = "General Stopbar Position (XPos)";
            // 
            // nudGeneralLaneXPos
            // 
            this.nudGeneralLaneXPos.DecimalPlaces = 1;
            this.nudGeneralLaneXPos.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudGeneralLaneXPos.Location = new System.Drawing.Point(69, 15);
            this.nudGeneralLaneXPos.Maximum = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudGeneralLaneXPos.Minimum = new decimal(new int[] {
            2500,
            0,
            0,
            -2147483648});
            this.nudGeneralLaneXPos.Name = "nudGeneralLaneXPos";
            this.nudGeneralLaneXPos.Size = new System.Drawing.Size(59, 20);
            this.nudGeneralLaneXPos.TabIndex = 1;
            this.nudGeneralLaneXPos.Value = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudGeneralLaneXPos.ValueChanged += new System.EventHandler(this.nudGeneralLaneXPos_ValueChanged);
            // 
            // lblUnitLen1
            // 
            this.lblUnitLen1.AutoSize = true;
            this.lblUnitLen1.Location = new System.Drawing.Point(134, 17);
            this.lblUnitLen1.Name = "lblUnitLen1";
            this.lblUnitLen1.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen1.TabIndex = 8;
            this.lblUnitLen1.Text = "[m]";
            // 
            // chkGeneralLaneXPos
            // 
            this.chkGeneralLaneXPos.AutoSize = true;
            this.chkGeneralLaneXPos.Location = new System.Drawing.Point(7, 16);
            this.chkGeneralLaneXPos.Name = "chkGeneralLaneXPos";
            this.chkGeneralLaneXPos.Size = new System.Drawing.Size(56, 17);
            this.chkGeneralLaneXPos.TabIndex = 0;
            this.chkGeneralLaneXPos.Text = "Active";
            this.chkGeneralLaneXPos.UseVisualStyleBackColor = true;
            this.chkGeneralLaneXPos.CheckedChanged += new System.EventHandler(this.chkGeneralLaneXPos_CheckedChanged);
            // 
            // gridLanes
            // 
            this.gridLanes.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridLanes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colLaneNr,
            this.colLaneYPos,
            this.colLaneXPos,
            this.colLaneWidth,
            this.colLaneLength,
            this.colLaneDirection,
            this.colLaneTrafficType});
            this.gridLanes.Location = new System.Drawing.Point(3, 114);
            this.gridLanes.Name = "gridLanes";
            this.gridLanes.RowHeadersVisible = false;
            this.gridLanes.RowTemplate.Height = 18;
            this.gridLanes.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gridLanes.Size = new System.Drawing.Size(195, 124);
            this.gridLanes.TabIndex = 0;
            this.gridLanes.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridLanes_CellClick);
            this.gridLanes.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gridLanes_CellMouseUp);
            this.gridLanes.CellValueChanged += gridLanes_CellValueChanged;
            this.gridLanes.CurrentCellChanged += new System.EventHandler(this.gridLanes_CurrentCellChanged);
            // 
            // colLaneNr
            // 
            this.colLaneNr.HeaderText = DalraVio.Properties.Resources.grid_Lane_ID_Header;
            this.colLaneNr.Name = "colLaneNr";
            this.colLaneNr.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colLaneNr.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colLaneNr.Width = 20;
            // 
            // colLaneYPos
            // 
            this.colLaneYPos.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLaneYPos.FillWeight = 90F;
            this.colLaneYPos.HeaderText = DalraVio.Properties.Resources.grid_Lane_YPos_Header;
            this.colLaneYPos.Name = "colLaneYPos";
            this.colLaneYPos.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colLaneXPos
            // 
            this.colLaneXPos.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLaneXPos.FillWeight = 90F;
            this.colLaneXPos.HeaderText = DalraVio.Properties.Resources.grid_Lane_XPos_Header;
            this.colLaneXPos.Name = "colLaneXPos";
            this.colLaneXPos.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colLaneWidth
            // 
            this.colLaneWidth.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLaneWidth.FillWeight = 90F;
            this.colLaneWidth.HeaderText = DalraVio.Properties.Resources.grid_Lane_Width_Header;
            this.colLaneWidth.Name = "colLaneWidth";
            this.colLaneWidth.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colLaneLength
            // 
            this.colLaneLength.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colLaneLength.HeaderText = DalraVio.Properties.Resources.grid_Lane_Length_Header;
            this.colLaneLength.Name = "colLaneLength";
            this.colLaneLength.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colLaneDirection
            // 
            this.colLaneDirection.HeaderText = DalraVio.Properties.Resources.grid_Lane_Dir_Header;
            this.colLaneDirection.Image = global::SmartFrameConfigurator.Properties.Resources.arrow_up;
            this.colLaneDirection.Name = "colLaneDirection";
            this.colLaneDirection.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colLaneDirection.Width = 25;
            // 
            // colLaneTrafficType
            // 
            this.colLaneTrafficType.FillWeight = 30F;
            this.colLaneTrafficType.HeaderText = DalraVio.Properties.Resources.grid_Lane_TType_Header;
            this.colLaneTrafficType.Name = "colLaneTrafficType";
            this.colLaneTrafficType.Width = 26;
            // 
            // btnAddLane
            // 
            this.btnAddLane.Location = new System.Drawing.Point(5, 19);
            this.btnAddLane.Name = "btnAddLane";
            this.btnAddLane.Size = new System.Drawing.Size(76, 23);
            this.btnAddLane.TabIndex = 4;
            this.btnAddLane.Text = "Add Lane";
            this.btnAddLane.UseVisualStyleBackColor = true;
            this.btnAddLane.Click += new System.EventHandler(this.btnAddLane_Click);
            // 
            // btnDeleteLane
            // 
            this.btnDeleteLane.Location = new System.Drawing.Point(93, 19);
            this.btnDeleteLane.Name = "btnDeleteLane";
            this.btnDeleteLane.Size = new System.Drawing.Size(92, 23);
            this.btnDeleteLane.TabIndex = 5;
            this.btnDeleteLane.Text = "Delete Lane";
            this.btnDeleteLane.UseVisualStyleBackColor = true;
            this.btnDeleteLane.Click += new System.EventHandler(this.btnRemoveLane_Click);
            // 
            // grpDefaultLanes
            // 
            this.grpDefaultLanes.Controls.Add(this.lblUnitLen4);
            this.grpDefaultLanes.Controls.Add(this.nudDefaultYPos);
            this.grpDefaultLanes.Controls.Add(this.lblYPosDefault);
            this.grpDefaultLanes.Controls.Add(this.btn4DefaultLanes);
            this.grpDefaultLanes.Controls.Add(this.btn3DefaultLanes);
            this.grpDefaultLanes.Controls.Add(this.btn2DefaultLanes);
            this.grpDefaultLanes.Location = new System.Drawing.Point(3, 405);
            this.grpDefaultLanes.Name = "grpDefaultLanes";
            this.grpDefaultLanes.Size = new System.Drawing.Size(195, 75);
            this.grpDefaultLanes.TabIndex = 6;
            this.grpDefaultLanes.TabStop = false;
            this.grpDefaultLanes.Text = "Set lanes to default";
            // 
            // lblUnitLen4
            // 
            this.lblUnitLen4.AutoSize = true;
            this.lblUnitLen4.Location = new System.Drawing.Point(156, 52);
            this.lblUnitLen4.Name = "lblUnitLen4";
            this.lblUnitLen4.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen4.TabIndex = 11;
            this.lblUnitLen4.Text = "[m]";
            // 
            // nudDefaultYPos
            // 
            this.nudDefaultYPos.DecimalPlaces = 1;
            this.nudDefaultYPos.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudDefaultYPos.Location = new System.Drawing.Point(91, 48);
            this.nudDefaultYPos.Maximum = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudDefaultYPos.Minimum = new decimal(new int[] {
            2500,
            0,
            0,
            -2147483648});
            this.nudDefaultYPos.Name = "nudDefaultYPos";
            this.nudDefaultYPos.Size = new System.Drawing.Size(59, 20);
            this.nudDefaultYPos.TabIndex = 2;
            this.nudDefaultYPos.Value = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudDefaultYPos.ValueChanged += new System.EventHandler(this.nudDefaultYPos_ValueChanged);
            // 
            // lblYPosDefault
            // 
            this.lblYPosDefault.AutoSize = true;
            this.lblYPosDefault.Location = new System.Drawing.Point(6, 52);
            this.lblYPosDefault.Name = "lblYPosDefault";
            this.lblYPosDefault.Size = new System.Drawing.Size(79, 13);
            this.lblYPosDefault.TabIndex = 3;
            this.lblYPosDefault.Text = "YPos 1st Lane:";
            // 
            // btn4DefaultLanes
            // 
            this.btn4DefaultLanes.Location = new System.Drawing.Point(110, 19);
            this.btn4DefaultLanes.Name = "btn4DefaultLanes";
            this.btn4DefaultLanes.Size = new System.Drawing.Size(45, 23);
            this.btn4DefaultLanes.TabIndex = 2;
            this.btn4DefaultLanes.Text = "4";
            this.btn4DefaultLanes.UseVisualStyleBackColor = true;
            this.btn4DefaultLanes.Click += new System.EventHandler(this.btn4DefaultLanes_Click);
            // 
            // btn3DefaultLanes
            // 
            this.btn3DefaultLanes.Location = new System.Drawing.Point(59, 19);
            this.btn3DefaultLanes.Name = "btn3DefaultLanes";
            this.btn3DefaultLanes.Size = new System.Drawing.Size(45, 23);
            this.btn3DefaultLanes.TabIndex = 1;
            this.btn3DefaultLanes.Text = "3";
            this.btn3DefaultLanes.UseVisualStyleBackColor = true;
            this.btn3DefaultLanes.Click += new System.EventHandler(this.btn3DefaultLanes_Click);
            // 
            // btn2DefaultLanes
            // 
            this.btn2DefaultLanes.Location = new System.Drawing.Point(8, 19);
            this.btn2DefaultLanes.Name = "btn2DefaultLanes";
            this.btn2DefaultLanes.Size = new System.Drawing.Size(45, 23);
            this.btn2DefaultLanes.TabIndex = 0;
            this.btn2DefaultLanes.Text = "2";
            this.btn2DefaultLanes.UseVisualStyleBackColor = true;
            this.btn2DefaultLanes.Click += new System.EventHandler(this.btn2DefaultLanes_Click);
            // 
            // grpGeneralLaneLength
            // 
            this.grpGeneralLaneLength.Controls.Add(this.nudGeneralLaneLength);
            this.grpGeneralLaneLength.Controls.Add(this.chkGeneralLaneLength);
            this.grpGeneralLaneLength.Controls.Add(this.lblUnitLen2);
            this.grpGeneralLaneLength.Location = new System.Drawing.Point(3, 357);
            this.grpGeneralLaneLength.Name = "grpGeneralLaneLength";
            this.grpGeneralLaneLength.Size = new System.Drawing.Size(195, 42);
            this.grpGeneralLaneLength.TabIndex = 2;
            this.grpGeneralLaneLength.TabStop = false;
            this.grpGeneralLaneLength.Text = "General Lane Length";
            // 
            // nudGeneralLaneLength
            // 
            this.nudGeneralLaneLength.DecimalPlaces = 1;
            this.nudGeneralLaneLength.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudGeneralLaneLength.Location = new System.Drawing.Point(69, 15);
            this.nudGeneralLaneLength.Maximum = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudGeneralLaneLength.Name = "nudGeneralLaneLength";
            this.nudGeneralLaneLength.Size = new System.Drawing.Size(59, 20);
            this.nudGeneralLaneLength.TabIndex = 1;
            this.nudGeneralLaneLength.Value = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudGeneralLaneLength.ValueChanged += new System.EventHandler(this.nudGeneralLaneLength_ValueChanged);
            // 
            // chkGeneralLaneLength
            // 
            this.chkGeneralLaneLength.AutoSize = true;
            this.chkGeneralLaneLength.Location = new System.Drawing.Point(7, 16);
            this.chkGeneralLaneLength.Name = "chkGeneralLaneLength";
            this.chkGeneralLaneLength.Size = new System.Drawing.Size(56, 17);
            this.chkGeneralLaneLength.TabIndex = 0;
            this.chkGeneralLaneLength.Text = "Active";
            this.chkGeneralLaneLength.UseVisualStyleBackColor = true;
            this.chkGeneralLaneLength.CheckedChanged += new System.EventHandler(this.chkGeneralLaneLength_CheckedChanged);
            // 
            // lblUnitLen2
            // 
            this.lblUnitLen2.AutoSize = true;
            this.lblUnitLen2.Location = new System.Drawing.Point(134, 17);
            this.lblUnitLen2.Name = "lblUnitLen2";
            this.lblUnitLen2.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen2.TabIndex = 10;
            this.lblUnitLen2.Text = "[m]";
            // 
            // grpDistanceLines
            // 
            this.grpDistanceLines.Controls.Add(this.nudDistStringSpace);
            this.grpDistanceLines.Controls.Add(this.chkDrawDistanceLines);
            this.grpDistanceLines.Controls.Add(this.lblUnitLen5);
            this.grpDistanceLines.Controls.Add(this.label2);
            this.grpDistanceLines.Controls.Add(this.numericUpDown1);
            this.grpDistanceLines.Location = new System.Drawing.Point(3, 3);
            this.grpDistanceLines.Name = "grpDistanceLines";
            this.grpDistanceLines.Size = new System.Drawing.Size(195, 45);
            this.grpDistanceLines.TabIndex = 8;
            this.grpDistanceLines.TabStop = false;
            this.grpDistanceLines.Text = "Distance Lines";
            // 
            // nudDistStringSpace
            // 
            this.nudDistStringSpace.Location = new System.Drawing.Point(82, 17);
            this.nudDistStringSpace.Maximum = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.nudDistStringSpace.Name = "nudDistStringSpace";
            this.nudDistStringSpace.Size = new System.Drawing.Size(49, 20);
            this.nudDistStringSpace.TabIndex = 7;
            this.nudDistStringSpace.ValueChanged += new System.EventHandler(this.nudDistStringSpace_ValueChanged);
            // 
            // chkDrawDistanceLines
            // 
            this.chkDrawDistanceLines.AutoSize = true;
            this.chkDrawDistanceLines.Location = new System.Drawing.Point(5, 18);
            this.chkDrawDistanceLines.Name = "chkDrawDistanceLines";
            this.chkDrawDistanceLines.Size = new System.Drawing.Size(78, 17);
            this.chkDrawDistanceLines.TabIndex = 6;
            this.chkDrawDistanceLines.Text = "draw every";
            this.chkDrawDistanceLines.UseVisualStyleBackColor = true;
            this.chkDrawDistanceLines.CheckedChanged += new System.EventHandler(this.chkDrawDistanceStrings_CheckedChanged);
            // 
            // lblUnitLen5
            // 
            this.lblUnitLen5.AutoSize = true;
            this.lblUnitLen5.Location = new System.Drawing.Point(137, 19);
            this.lblUnitLen5.Name = "lblUnitLen5";
            this.lblUnitLen5.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen5.TabIndex = 5;
            this.lblUnitLen5.Text = "[m]";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(110, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(21, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "[m]";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.DecimalPlaces = 1;
            this.numericUpDown1.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDown1.Location = new System.Drawing.Point(9, 61);
            this.numericUpDown1.Maximum = new decimal(new int[] {
            2500,
            0,
            0,
            0});
            this.numericUpDown1.Minimum = new decimal(new int[] {
            2500,
            0,
            0,
            -2147483648});
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new System.Drawing.Size(98, 20);
            this.numericUpDown1.TabIndex = 2;
            // 
            // grpApplyBending
            // 
            this.grpApplyBending.Controls.Add(this.btnResetBending);
            this.grpApplyBending.Controls.Add(this.chkbApplyBending);
            this.grpApplyBending.Controls.Add(this.btnBend);
            this.grpApplyBending.IsCollapseButtonVisible = true;
            this.grpApplyBending.Location = new System.Drawing.Point(3, 536);
            this.grpApplyBending.Name = "grpApplyBending";
            this.grpApplyBending.Size = new System.Drawing.Size(195, 149);
            this.grpApplyBending.TabIndex = 9;
            this.grpApplyBending.TabStop = false;
            this.grpApplyBending.Text = "Apply Lane Bending";
            // 
            // btnResetBending
            // 
            this.btnResetBending.Location = new System.Drawing.Point(99, 119);
            this.btnResetBending.Name = "btnResetBending";
            this.btnResetBending.Size = new System.Drawing.Size(86, 23);
            this.btnResetBending.TabIndex = 5;
            this.btnResetBending.Text = "Reset Bending";
            this.btnResetBending.UseVisualStyleBackColor = true;
            this.btnResetBending.Click += new System.EventHandler(this.btnResetBending_Click);
            // 
            // chkbApplyBending
            // 
            this.chkbApplyBending.CheckOnClick = true;
            this.chkbApplyBending.FormattingEnabled = true;
            this.chkbApplyBending.Location = new System.Drawing.Point(10, 19);
            this.chkbApplyBending.Name = "chkbApplyBending";
            this.chkbApplyBending.Size = new System.Drawing.Size(175, 94);
            this.chkbApplyBending.TabIndex = 1;
            this.chkbApplyBending.SelectedIndexChanged += new System.EventHandler(this.chkbApplyBending_SelectedIndexChanged);
            // 
            // btnBend
            // 
            this.btnBend.Location = new System.Drawing.Point(10, 119);
            this.btnBend.Name = "btnBend";
            this.btnBend.Size = new System.Drawing.Size(73, 23);
            this.btnBend.TabIndex = 0;
            this.btnBend.Text = "Bend";
            this.btnBend.UseVisualStyleBackColor = true;
            this.btnBend.Click += new System.EventHandler(this.btnBendLanes_Click);
            // 
            // flpAllControls
            // 
            this.flpAllControls.AutoSize = true;
            this.flpAllControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpAllControls.Controls.Add(this.grpDistanceLines);
            this.flpAllControls.Controls.Add(this.grpAddDeleteLane);
            this.flpAllControls.Controls.Add(this.gridLanes);
            this.flpAllControls.Controls.Add(this.grpGeneralLaneXPos);
            this.flpAllControls.Controls.Add(this.grpGeneralLaneWidth);
            this.flpAllControls.Controls.Add(this.grpGeneralLaneLength);
            this.flpAllControls.Controls.Add(this.grpDefaultLanes);
            this.flpAllControls.Controls.Add(this.grpLaneBending);
            this.flpAllControls.Controls.Add(this.grpApplyBending);
            this.flpAllControls.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpAllControls.Location = new System.Drawing.Point(0, 0);
            this.flpAllControls.Name = "flpAllControls";
            this.flpAllControls.Size = new System.Drawing.Size(201, 688);
            this.flpAllControls.TabIndex = 6;
            // 
            // grpAddDeleteLane
            // 
            this.grpAddDeleteLane.Controls.Add(this.btnAddLane);
            this.grpAddDeleteLane.Controls.Add(this.btnDeleteLane);
            this.grpAddDeleteLane.Location = new System.Drawing.Point(3, 54);
            this.grpAddDeleteLane.Name = "grpAddDeleteLane";
            this.grpAddDeleteLane.Size = new System.Drawing.Size(195, 54);
            this.grpAddDeleteLane.TabIndex = 10;
            this.grpAddDeleteLane.TabStop = false;
            this.grpAddDeleteLane.Text = "Add and Delete Lane";
            // 
            // grpLaneBending
            // 
            this.grpLaneBending.Controls.Add(this.chkLaneBending);
            this.grpLaneBending.Location = new System.Drawing.Point(3, 486);
            this.grpLaneBending.Name = "grpLaneBending";
            this.grpLaneBending.Size = new System.Drawing.Size(195, 44);
            this.grpLaneBending.TabIndex = 11;
            this.grpLaneBending.TabStop = false;
            this.grpLaneBending.Text = "Lane Bending";
            // 
            // chkLaneBending
            // 
            this.chkLaneBending.AutoSize = true;
            this.chkLaneBending.Location = new System.Drawing.Point(10, 20);
            this.chkLaneBending.Name = "chkLaneBending";
            this.chkLaneBending.Size = new System.Drawing.Size(56, 17);
            this.chkLaneBending.TabIndex = 0;
            this.chkLaneBending.Text = "Active";
            this.chkLaneBending.UseVisualStyleBackColor = true;
            this.chkLaneBending.CheckedChanged += new System.EventHandler(this.chkLaneBending_CheckedChanged);
            // 
            // ConfigureLanesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flpAllControls);
            this.Name = "ConfigureLanesControl";
            this.Size = new System.Drawing.Size(204, 691);
            this.Load += new System.EventHandler(this.ConfigureLanesControl_Load);
            this.grpGeneralLaneWidth.ResumeLayout(false);
            this.grpGeneralLaneWidth.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudGeneralLaneWidth)).EndInit();
            this.grpGeneralLaneXPos.ResumeLayout(false);
            this.grpGeneralLaneXPos.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudGeneralLaneXPos)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLanes)).EndInit();
            this.grpDefaultLanes.ResumeLayout(false);
            this.grpDefaultLanes.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDefaultYPos)).EndInit();
            this.grpGeneralLaneLength.ResumeLayout(false);
            this.grpGeneralLaneLength.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudGeneralLaneLength)).EndInit();
            this.grpDistanceLines.ResumeLayout(false);
            this.grpDistanceLines.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDistStringSpace)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.grpApplyBending.ResumeLayout(false);
            this.flpAllControls.ResumeLayout(false);
            this.grpAddDeleteLane.ResumeLayout(false);
            this.grpLaneBending.ResumeLayout(false);
            this.grpLaneBending.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.GroupBox grpGeneralLaneWidth;
        private System.Windows.Forms.NumericUpDown nudGeneralLaneWidth;
        private System.Windows.Forms.CheckBox chkGeneralLaneWidth;
        private System.Windows.Forms.GroupBox grpGeneralLaneXPos;
        private System.Windows.Forms.NumericUpDown nudGeneralLaneXPos;
        private System.Windows.Forms.CheckBox chkGeneralLaneXPos;
        private System.Windows.Forms.DataGridView gridLanes;
        private System.Windows.Forms.Button btnAddLane;
        private System.Windows.Forms.Button btnDeleteLane;
        private System.Windows.Forms.GroupBox grpDefaultLanes;
        private System.Windows.Forms.Button btn4DefaultLanes;
        private System.Windows.Forms.Button btn3DefaultLanes;
        private System.Windows.Forms.Button btn2DefaultLanes;
        private System.Windows.Forms.GroupBox grpGeneralLaneLength;
        private System.Windows.Forms.NumericUpDown nudGeneralLaneLength;
        private System.Windows.Forms.CheckBox chkGeneralLaneLength;
        private System.Windows.Forms.NumericUpDown nudDefaultYPos;
        private System.Windows.Forms.Label lblYPosDefault;
        private System.Windows.Forms.Label lblUnitLen3;
        private System.Windows.Forms.Label lblUnitLen1;
        private System.Windows.Forms.Label lblUnitLen4;
        private System.Windows.Forms.Label lblUnitLen2;
        private System.Windows.Forms.GroupBox grpDistanceLines;
        private System.Windows.Forms.NumericUpDown nudDistStringSpace;
        private System.Windows.Forms.CheckBox chkDrawDistanceLines;
        private System.Windows.Forms.Label lblUnitLen5;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.CheckBox chkStickLanesTogether;
        private SmartFrame.App.Controls.CollapsibleGroupBox grpApplyBending;
        private System.Windows.Forms.Button btnBend;
        private System.Windows.Forms.CheckedListBox chkbApplyBending;
        private System.Windows.Forms.Button btnResetBending;
        private System.Windows.Forms.FlowLayoutPanel flpAllControls;
        private System.Windows.Forms.GroupBox grpAddDeleteLane;
        private System.Windows.Forms.GroupBox grpLaneBending;
        private System.Windows.Forms.CheckBox chkLaneBending;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLaneNr;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLaneYPos;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLaneXPos;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLaneWidth;
        private System.Windows.Forms.DataGridViewTextBoxColumn colLaneLength;
        private System.Windows.Forms.DataGridViewImageColumn colLaneDirection;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colLaneTrafficType;
    }
}
