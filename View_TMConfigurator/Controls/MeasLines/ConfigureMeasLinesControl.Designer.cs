namespace SmartFrame.Modules.View.TMConfigurator.Controls.MeasLines
{
    using System.ComponentModel;
    using SmartFrame.App.Controls;
    using SmartFrame.Modules.View.TMConfigurator.MDXControl;
    
    partial class ConfigureMeasLinesControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.DataGridView gridMeasLines;
        private System.Windows.Forms.Button btnAddMeasLine;
        private System.Windows.Forms.Button btnDeleteMeasLine;
        private System.Windows.Forms.GroupBox grpDefaultMeasLines;
        private System.Windows.Forms.GroupBox grpGeneralMeasLineDist;
        private System.Windows.Forms.Button btn4DefaultMeasLines;
        private System.Windows.Forms.Button btn3DefaultMeasLines;
        private System.Windows.Forms.Button btn2DefaultMeasLines;
        private System.Windows.Forms.NumericUpDown nudDefaultXPos;
        private System.Windows.Forms.Label lblXPosDefault;
        private System.Windows.Forms.NumericUpDown nudGeneralMeasLineXPosDist;
        private System.Windows.Forms.CheckBox chkGeneralMeasLineXPosDist;
        private System.Windows.Forms.Label lblUnitLen1;
        private CollapsibleGroupBox grpCountingZoneOffset;
        private System.Windows.Forms.Label lblUnitLen2;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMeasLineNr;
        private System.Windows.Forms.DataGridViewTextBoxColumn colMeasLineXPos;
        private System.Windows.Forms.FlowLayoutPanel flpAllControls;
        private System.Windows.Forms.GroupBox grpNrOfSpeedTriggerMeasLines;
        private System.Windows.Forms.Label lblMLForSpeedTriggerCount;
        private System.Windows.Forms.ComboBox cmbMLForSpeedTriggerCount;
        
        private System.Windows.Forms.NumericUpDown nudCountingZoneOffset;
        private System.Windows.Forms.TableLayoutPanel tlpCountingZoneOffsets;
        private System.Windows.Forms.Panel pnlCountingZoneOffsetSelection;
        
        /// <summary>
        /// Coordinate string shown at the selected line end.
        /// </summary>
        private String2D lineEndCoordinateString = new String2D(LineTypes.Click, new System.Drawing.PointF(0, 0), string.Empty);

        private enum MeasLineGridColumns
        {
            MeasLineNr = 0,
            XPos
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridMeasLines = new System.Windows.Forms.DataGridView();
	        this.colMeasLineNr = new System.Windows.Forms.DataGridViewTextBoxColumn();
	        this.colMeasLineXPos = new System.Windows.Forms.DataGridViewTextBoxColumn();
	        this.btnAddMeasLine = new System.Windows.Forms.Button();
	        this.btnDeleteMeasLine = new System.Windows.Forms.Button();
	        this.grpDefaultMeasLines = new System.Windows.Forms.GroupBox();
	        this.lblUnitLen1 = new System.Windows.Forms.Label();
	        this.nudDefaultXPos = new System.Windows.Forms.NumericUpDown();
	        this.lblXPosDefault = new System.Windows.Forms.Label();
	        this.btn4DefaultMeasLines = new System.Windows.Forms.Button();
	        this.btn3DefaultMeasLines = new System.Windows.Forms.Button();
	        this.btn2DefaultMeasLines = new System.Windows.Forms.Button();
	        this.grpGeneralMeasLineDist = new System.Windows.Forms.GroupBox();
	        this.grpNrOfSpeedTriggerMeasLines = new System.Windows.Forms.GroupBox();
	        this.cmbMLForSpeedTriggerCount = new System.Windows.Forms.ComboBox();
	        this.lblMLForSpeedTriggerCount = new System.Windows.Forms.Label();
	        this.lblUnitLen2 = new System.Windows.Forms.Label();
	        this.nudGeneralMeasLineXPosDist = new System.Windows.Forms.NumericUpDown();
	        this.chkGeneralMeasLineXPosDist = new System.Windows.Forms.CheckBox();
	        this.grpCountingZoneOffset = new SmartFrame.App.Controls.CollapsibleGroupBox();
	        this.pnlCountingZoneOffsetSelection = new System.Windows.Forms.Panel();
	        this.tlpCountingZoneOffsets = new System.Windows.Forms.TableLayoutPanel();
	        this.nudCountingZoneOffset = new System.Windows.Forms.NumericUpDown();
	        this.flpAllControls = new System.Windows.Forms.FlowLayoutPanel();
	        ((System.ComponentModel.ISupportInitialize)(this.gridMeasLines)).BeginInit();
	        this.grpDefaultMeasLines.SuspendLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.nudDefaultXPos)).BeginInit();
	        this.grpGeneralMeasLineDist.SuspendLayout();
	        this.grpNrOfSpeedTriggerMeasLines.SuspendLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.nudGeneralMeasLineXPosDist)).BeginInit();
	        this.grpCountingZoneOffset.SuspendLayout();
	        this.pnlCountingZoneOffsetSelection.SuspendLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.nudCountingZoneOffset)).BeginInit();
	        this.flpAllControls.SuspendLayout();
	        this.SuspendLayout();
	        // 
	        // gridMeasLines
	        // 
	        this.gridMeasLines.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
	        this.gridMeasLines.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
	        this.colMeasLineNr,
	        this.colMeasLineXPos});
	        this.gridMeasLines.Location = new System.Drawing.Point(3, 61);
	        this.gridMeasLines.Name = "gridMeasLines";
	        this.gridMeasLines.RowHeadersVisible = false;
	        this.gridMeasLines.RowTemplate.Height = 18;
	        this.gridMeasLines.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
	        this.gridMeasLines.Size = new System.Drawing.Size(146, 107);
	        this.gridMeasLines.TabIndex = 3;
	        this.gridMeasLines.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridMeasLines_CellValueChanged);
	        this.gridMeasLines.CurrentCellChanged += new System.EventHandler(this.gridMeasLines_CurrentCellChanged);
	        // 
	        // colMeasLineNr
	        // 
	        this.colMeasLineNr.HeaderText = "ML";
	        this.colMeasLineNr.Name = "colMeasLineNr";
	        this.colMeasLineNr.Resizable = System.Windows.Forms.DataGridViewTriState.False;
	        this.colMeasLineNr.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
	        this.colMeasLineNr.Width = 30;
	        // 
	        // colMeasLineXPos
	        // 
	        this.colMeasLineXPos.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
	        this.colMeasLineXPos.HeaderText = "XPos";
	        this.colMeasLineXPos.Name = "colMeasLineXPos";
	        this.colMeasLineXPos.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
	        // 
	        // btnAddMeasLine
	        // 
	        this.btnAddMeasLine.Location = new System.Drawing.Point(3, 3);
	        this.btnAddMeasLine.Name = "btnAddMeasLine";
	        this.btnAddMeasLine.Size = new System.Drawing.Size(146, 23);
	        this.btnAddMeasLine.TabIndex = 4;
	        this.btnAddMeasLine.Text = "Add Measurement Line";
	        this.btnAddMeasLine.UseVisualStyleBackColor = true;
	        this.btnAddMeasLine.Click += new System.EventHandler(this.btnAddMeasLine_Click);
	        // 
	        // btnDeleteMeasLine
	        // 
	        this.btnDeleteMeasLine.Location = new System.Drawing.Point(3, 32);
	        this.btnDeleteMeasLine.Name = "btnDeleteMeasLine";
	        this.btnDeleteMeasLine.Size = new System.Drawing.Size(144, 23);
	        this.btnDeleteMeasLine.TabIndex = 5;
	        this.btnDeleteMeasLine.Text = "Delete Measurement Line";
	        this.btnDeleteMeasLine.UseVisualStyleBackColor = true;
	        this.btnDeleteMeasLine.Click += new System.EventHandler(this.btnRemoveMeasLine_Click);
	        // 
	        // grpDefaultMeasLines
	        // 
	        this.grpDefaultMeasLines.Controls.Add(this.lblUnitLen1);
	        this.grpDefaultMeasLines.Controls.Add(this.nudDefaultXPos);
	        this.grpDefaultMeasLines.Controls.Add(this.lblXPosDefault);
	        this.grpDefaultMeasLines.Controls.Add(this.btn4DefaultMeasLines);
	        this.grpDefaultMeasLines.Controls.Add(this.btn3DefaultMeasLines);
	        this.grpDefaultMeasLines.Controls.Add(this.btn2DefaultMeasLines);
	        this.grpDefaultMeasLines.Location = new System.Drawing.Point(3, 325);
	        this.grpDefaultMeasLines.Name = "grpDefaultMeasLines";
	        this.grpDefaultMeasLines.Size = new System.Drawing.Size(146, 89);
	        this.grpDefaultMeasLines.TabIndex = 6;
	        this.grpDefaultMeasLines.TabStop = false;
	        this.grpDefaultMeasLines.Text = "Set MLs to default";
	        // 
	        // lblUnitLen1
	        // 
	        this.lblUnitLen1.AutoSize = true;
	        this.lblUnitLen1.Location = new System.Drawing.Point(110, 63);
	        this.lblUnitLen1.Name = "lblUnitLen1";
	        this.lblUnitLen1.Size = new System.Drawing.Size(21, 13);
	        this.lblUnitLen1.TabIndex = 4;
	        this.lblUnitLen1.Text = "[m]";
	        // 
	        // nudDefaultXPos
	        // 
	        this.nudDefaultXPos.DecimalPlaces = 1;
	        this.nudDefaultXPos.Increment = new decimal(new int[] {
	        1,
	        0,
	        0,
	        65536});
	        this.nudDefaultXPos.Location = new System.Drawing.Point(9, 61);
	        this.nudDefaultXPos.Maximum = new decimal(new int[] {
	        2500,
	        0,
	        0,
	        0});
	        this.nudDefaultXPos.Minimum = new decimal(new int[] {
	        2500,
	        0,
	        0,
	        -2147483648});
	        this.nudDefaultXPos.Name = "nudDefaultXPos";
	        this.nudDefaultXPos.Size = new System.Drawing.Size(98, 20);
	        this.nudDefaultXPos.TabIndex = 2;
	        this.nudDefaultXPos.ValueChanged += new System.EventHandler(this.nudDefaultXPos_ValueChanged);
	        // 
	        // lblXPosDefault
	        // 
	        this.lblXPosDefault.AutoSize = true;
	        this.lblXPosDefault.Location = new System.Drawing.Point(6, 45);
	        this.lblXPosDefault.Name = "lblXPosDefault";
	        this.lblXPosDefault.Size = new System.Drawing.Size(101, 13);
	        this.lblXPosDefault.TabIndex = 3;
	        this.lblXPosDefault.Text = "XPos 1st MeasLine:";
	        // 
	        // btn4DefaultMeasLines
	        // 
	        this.btn4DefaultMeasLines.Location = new System.Drawing.Point(90, 19);
	        this.btn4DefaultMeasLines.Name = "btn4DefaultMeasLines";
	        this.btn4DefaultMeasLines.Size = new System.Drawing.Size(33, 23);
	        this.btn4DefaultMeasLines.TabIndex = 2;
	        this.btn4DefaultMeasLines.Text = "4";
	        this.btn4DefaultMeasLines.UseVisualStyleBackColor = true;
	        this.btn4DefaultMeasLines.Click += new System.EventHandler(this.btn4DefaultMeasLines_Click);
	        // 
	        // btn3DefaultMeasLines
	        // 
	        this.btn3DefaultMeasLines.Location = new System.Drawing.Point(49, 19);
	        this.btn3DefaultMeasLines.Name = "btn3DefaultMeasLines";
	        this.btn3DefaultMeasLines.Size = new System.Drawing.Size(33, 23);
	        this.btn3DefaultMeasLines.TabIndex = 1;
	        this.btn3DefaultMeasLines.Text = "3";
	        this.btn3DefaultMeasLines.UseVisualStyleBackColor = true;
	        this.btn3DefaultMeasLines.Click += new System.EventHandler(this.btn3DefaultMeasLines_Click);
	        // 
	        // btn2DefaultMeasLines
	        // 
	        this.btn2DefaultMeasLines.Location = new System.Drawing.Point(8, 19);
	        this.btn2DefaultMeasLines.Name = "btn2DefaultMeasLines";
	        this.btn2DefaultMeasLines.Size = new System.Drawing.Size(33, 23);
	        this.btn2DefaultMeasLines.TabIndex = 0;
	        this.btn2DefaultMeasLines.Text = "2";
	        this.btn2DefaultMeasLines.UseVisualStyleBackColor = true;
	        this.btn2DefaultMeasLines.Click += new System.EventHandler(this.btn2DefaultMeasLines_Click);
	        // 
	        // grpGeneralMeasLineDist
	        // 
	        this.grpGeneralMeasLineDist.Controls.Add(this.grpNrOfSpeedTriggerMeasLines);
	        this.grpGeneralMeasLineDist.Controls.Add(this.lblUnitLen2);
	        this.grpGeneralMeasLineDist.Controls.Add(this.nudGeneralMeasLineXPosDist);
	        this.grpGeneralMeasLineDist.Controls.Add(this.chkGeneralMeasLineXPosDist);
	        this.grpGeneralMeasLineDist.Location = new System.Drawing.Point(3, 224);
	        this.grpGeneralMeasLineDist.Name = "grpGeneralMeasLineDist";
	        this.grpGeneralMeasLineDist.Size = new System.Drawing.Size(146, 95);
	        this.grpGeneralMeasLineDist.TabIndex = 7;
	        this.grpGeneralMeasLineDist.TabStop = false;
	        this.grpGeneralMeasLineDist.Text = "General Meas. Line Dist";
	        // 
	        // grpNrOfSpeedTriggerMeasLines
	        // 
	        this.grpNrOfSpeedTriggerMeasLines.Controls.Add(this.cmbMLForSpeedTriggerCount);
	        this.grpNrOfSpeedTriggerMeasLines.Controls.Add(this.lblMLForSpeedTriggerCount);
	        this.grpNrOfSpeedTriggerMeasLines.Location = new System.Drawing.Point(6, 44);
	        this.grpNrOfSpeedTriggerMeasLines.Name = "grpNrOfSpeedTriggerMeasLines";
	        this.grpNrOfSpeedTriggerMeasLines.Size = new System.Drawing.Size(134, 48);
	        this.grpNrOfSpeedTriggerMeasLines.TabIndex = 8;
	        this.grpNrOfSpeedTriggerMeasLines.TabStop = false;
	        this.grpNrOfSpeedTriggerMeasLines.Text = "MLs for SpeedTrig/ETA";
	        // 
	        // cmbMLForSpeedTriggerCount
	        // 
	        this.cmbMLForSpeedTriggerCount.FormattingEnabled = true;
	        this.cmbMLForSpeedTriggerCount.Location = new System.Drawing.Point(58, 18);
	        this.cmbMLForSpeedTriggerCount.Name = "cmbMLForSpeedTriggerCount";
	        this.cmbMLForSpeedTriggerCount.Size = new System.Drawing.Size(53, 21);
	        this.cmbMLForSpeedTriggerCount.TabIndex = 6;
	        this.cmbMLForSpeedTriggerCount.SelectedIndexChanged += new System.EventHandler(this.cmbMLForSpeedTriggerCount_SelectedIndexChanged);
	        // 
	        // lblMLForSpeedTriggerCount
	        // 
	        this.lblMLForSpeedTriggerCount.AutoSize = true;
	        this.lblMLForSpeedTriggerCount.Location = new System.Drawing.Point(6, 21);
	        this.lblMLForSpeedTriggerCount.Name = "lblMLForSpeedTriggerCount";
	        this.lblMLForSpeedTriggerCount.Size = new System.Drawing.Size(38, 13);
	        this.lblMLForSpeedTriggerCount.TabIndex = 5;
	        this.lblMLForSpeedTriggerCount.Text = "Count:";
	        // 
	        // lblUnitLen2
	        // 
	        this.lblUnitLen2.AutoSize = true;
	        this.lblUnitLen2.Location = new System.Drawing.Point(122, 20);
	        this.lblUnitLen2.Name = "lblUnitLen2";
	        this.lblUnitLen2.Size = new System.Drawing.Size(21, 13);
	        this.lblUnitLen2.TabIndex = 5;
	        this.lblUnitLen2.Text = "[m]";
	        // 
	        // nudGeneralMeasLineXPosDist
	        // 
	        this.nudGeneralMeasLineXPosDist.DecimalPlaces = 1;
	        this.nudGeneralMeasLineXPosDist.Increment = new decimal(new int[] {
	        1,
	        0,
	        0,
	        65536});
	        this.nudGeneralMeasLineXPosDist.Location = new System.Drawing.Point(64, 16);
	        this.nudGeneralMeasLineXPosDist.Maximum = new decimal(new int[] {
	        2500,
	        0,
	        0,
	        0});
	        this.nudGeneralMeasLineXPosDist.Name = "nudGeneralMeasLineXPosDist";
	        this.nudGeneralMeasLineXPosDist.Size = new System.Drawing.Size(53, 20);
	        this.nudGeneralMeasLineXPosDist.TabIndex = 1;
	        this.nudGeneralMeasLineXPosDist.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
	        this.nudGeneralMeasLineXPosDist.ValueChanged += new System.EventHandler(this.nudGeneralMeasLineXPosDist_ValueChanged);
	        // 
	        // chkGeneralMeasLineXPosDist
	        // 
	        this.chkGeneralMeasLineXPosDist.AutoSize = true;
	        this.chkGeneralMeasLineXPosDist.Location = new System.Drawing.Point(6, 19);
	        this.chkGeneralMeasLineXPosDist.Name = "chkGeneralMeasLineXPosDist";
	        this.chkGeneralMeasLineXPosDist.Size = new System.Drawing.Size(56, 17);
	        this.chkGeneralMeasLineXPosDist.TabIndex = 0;
	        this.chkGeneralMeasLineXPosDist.Text = "Active";
	        this.chkGeneralMeasLineXPosDist.UseVisualStyleBackColor = true;
	        this.chkGeneralMeasLineXPosDist.CheckedChanged += new System.EventHandler(this.chkGeneralMeasLineXPosDist_CheckedChanged);
	        // 
	        // grpCountingZoneOffset
	        // 
	        this.grpCountingZoneOffset.AutoSize = true;
	        this.grpCountingZoneOffset.Controls.Add(this.pnlCountingZoneOffsetSelection);
	        this.grpCountingZoneOffset.Controls.Add(this.nudCountingZoneOffset);
	        this.grpCountingZoneOffset.IsCollapseButtonVisible = true;
	        this.grpCountingZoneOffset.Location = new System.Drawing.Point(3, 174);
	        this.grpCountingZoneOffset.MinimumSize = new System.Drawing.Size(146, 0);
	        this.grpCountingZoneOffset.Name = "grpCountingZoneOffset";
	        this.grpCountingZoneOffset.Size = new System.Drawing.Size(146, 44);
	        this.grpCountingZoneOffset.TabIndex = 14;
	        this.grpCountingZoneOffset.TabStop = false;
	        this.grpCountingZoneOffset.Text = " Counting Zone Offset";
	        // 
	        // pnlCountingZoneOffsetSelection
	        // 
	        this.pnlCountingZoneOffsetSelection.AutoSize = true;
	        this.pnlCountingZoneOffsetSelection.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
	        this.pnlCountingZoneOffsetSelection.BackColor = System.Drawing.SystemColors.Control;
	        this.pnlCountingZoneOffsetSelection.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	        this.pnlCountingZoneOffsetSelection.Controls.Add(this.tlpCountingZoneOffsets);
	        this.pnlCountingZoneOffsetSelection.Dock = System.Windows.Forms.DockStyle.Fill;
	        this.pnlCountingZoneOffsetSelection.Location = new System.Drawing.Point(3, 16);
	        this.pnlCountingZoneOffsetSelection.Name = "pnlCountingZoneOffsetSelection";
	        this.pnlCountingZoneOffsetSelection.Size = new System.Drawing.Size(140, 5);
	        this.pnlCountingZoneOffsetSelection.TabIndex = 24;
	        // 
	        // tlpCountingZoneOffsets
	        // 
	        this.tlpCountingZoneOffsets.AutoSize = true;
	        this.tlpCountingZoneOffsets.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
	        this.tlpCountingZoneOffsets.ColumnCount = 1;
	        this.tlpCountingZoneOffsets.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
	        this.tlpCountingZoneOffsets.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
	        this.tlpCountingZoneOffsets.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
	        this.tlpCountingZoneOffsets.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
	        this.tlpCountingZoneOffsets.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
	        this.tlpCountingZoneOffsets.Location = new System.Drawing.Point(0, 0);
	        this.tlpCountingZoneOffsets.Name = "tlpCountingZoneOffsets";
	        this.tlpCountingZoneOffsets.RowCount = 1;
	        this.tlpCountingZoneOffsets.RowStyles.Add(new System.Windows.Forms.RowStyle());
	        this.tlpCountingZoneOffsets.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
	        this.tlpCountingZoneOffsets.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
	        this.tlpCountingZoneOffsets.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
	        this.tlpCountingZoneOffsets.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
	        this.tlpCountingZoneOffsets.Size = new System.Drawing.Size(0, 0);
	        this.tlpCountingZoneOffsets.TabIndex = 19;
	        // 
	        // nudCountingZoneOffset
	        // 
	        this.nudCountingZoneOffset.DecimalPlaces = 2;
	        this.nudCountingZoneOffset.Dock = System.Windows.Forms.DockStyle.Bottom;
	        this.nudCountingZoneOffset.Location = new System.Drawing.Point(3, 21);
	        this.nudCountingZoneOffset.Maximum = new decimal(new int[] {
	        10000,
	        0,
	        0,
	        0});
	        this.nudCountingZoneOffset.Minimum = new decimal(new int[] {
	        10000,
	        0,
	        0,
	        -2147483648});
	        this.nudCountingZoneOffset.MinimumSize = new System.Drawing.Size(140, 0);
	        this.nudCountingZoneOffset.Name = "nudCountingZoneOffset";
	        this.nudCountingZoneOffset.Size = new System.Drawing.Size(140, 20);
	        this.nudCountingZoneOffset.TabIndex = 7;
	        this.nudCountingZoneOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
	        this.nudCountingZoneOffset.ValueChanged += new System.EventHandler(this.nudCountingZoneOffset_ValueChanged);
	        // 
	        // flpAllControls
	        // 
	        this.flpAllControls.AutoSize = true;
	        this.flpAllControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
	        this.flpAllControls.Controls.Add(this.btnAddMeasLine);
	        this.flpAllControls.Controls.Add(this.btnDeleteMeasLine);
	        this.flpAllControls.Controls.Add(this.gridMeasLines);
	        this.flpAllControls.Controls.Add(this.grpCountingZoneOffset);
	        this.flpAllControls.Controls.Add(this.grpGeneralMeasLineDist);
	        this.flpAllControls.Controls.Add(this.grpDefaultMeasLines);
	        this.flpAllControls.Dock = System.Windows.Forms.DockStyle.Fill;
	        this.flpAllControls.Location = new System.Drawing.Point(0, 0);
	        this.flpAllControls.MaximumSize = new System.Drawing.Size(190, 0);
	        this.flpAllControls.Name = "flpAllControls";
	        this.flpAllControls.Size = new System.Drawing.Size(152, 417);
	        this.flpAllControls.TabIndex = 8;
	        // 
	        // ConfigureMeasLinesControl
	        // 
	        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	        this.AutoSize = true;
	        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
	        this.Controls.Add(this.flpAllControls);
	        this.Name = "ConfigureMeasLinesControl";
	        this.Size = new System.Drawing.Size(152, 417);
	        this.Load += new System.EventHandler(this.ConfigureMeasLinesControl_Load);
	        ((System.ComponentModel.ISupportInitialize)(this.gridMeasLines)).EndInit();
	        this.grpDefaultMeasLines.ResumeLayout(false);
	        this.grpDefaultMeasLines.PerformLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.nudDefaultXPos)).EndInit();
	        this.grpGeneralMeasLineDist.ResumeLayout(false);
	        this.grpGeneralMeasLineDist.PerformLayout();
	        this.grpNrOfSpeedTriggerMeasLines.ResumeLayout(false);
	        this.grpNrOfSpeedTriggerMeasLines.PerformLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.nudGeneralMeasLineXPosDist)).EndInit();
	        this.grpCountingZoneOffset.ResumeLayout(false);
	        this.grpCountingZoneOffset.PerformLayout();
	        this.pnlCountingZoneOffsetSelection.ResumeLayout(false);
	        this.pnlCountingZoneOffsetSelection.PerformLayout();
	        ((System.ComponentModel.ISupportInitialize)(this.nudCountingZoneOffset)).EndInit();
	        this.flpAllControls.ResumeLayout(false);
	        this.flpAllControls.PerformLayout();
	        this.ResumeLayout(false);
	        this.PerformLayout();

        }

        #endregion
    }
}
