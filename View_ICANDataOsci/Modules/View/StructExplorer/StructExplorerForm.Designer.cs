namespace SmartFrame.Modules.View.StructExplorer
{
    partial class StructExplorerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gridView = new System.Windows.Forms.DataGridView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.pnlChooseData = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnXAxisPlot = new System.Windows.Forms.Button();
            this.btnChooseData = new System.Windows.Forms.Button();
            this.btnXValue = new System.Windows.Forms.Button();
            this.lblXAxis = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.chkHoldPlot = new System.Windows.Forms.CheckBox();
            this.nudOffset = new System.Windows.Forms.NumericUpDown();
            this.lblOffset = new System.Windows.Forms.Label();
            this.lblTimespan = new System.Windows.Forms.Label();
            this.txtTimeArea = new System.Windows.Forms.TextBox();
            this.lblDivision = new System.Windows.Forms.Label();
            this.btnClear = new System.Windows.Forms.Button();
            this.txtDivision = new System.Windows.Forms.TextBox();
            this.scalingPlot = new SmartFrame.App.Controls.Plot.Plot2DControlScale();
            this.colTxtArrayIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colChkPlot = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.pnlChooseData.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // gridView
            // 
            this.gridView.AllowUserToAddRows = false;
            this.gridView.AllowUserToDeleteRows = false;
            this.gridView.AllowUserToResizeRows = false;
            this.gridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.gridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridView.DefaultCellStyle = dataGridViewCellStyle1;
            this.gridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridView.Location = new System.Drawing.Point(0, 29);
            this.gridView.Name = "gridView";
            this.gridView.RowHeadersVisible = false;
            this.gridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.gridView.Size = new System.Drawing.Size(400, 268);
            this.gridView.TabIndex = 2;
            this.gridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridView_CellValueChanged);
            this.gridView.SelectionChanged += new System.EventHandler(this.gridView_SelectionChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.pnlChooseData);
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.AutoScroll = true;
            this.splitContainer1.Panel2.Controls.Add(this.chkHoldPlot);
            this.splitContainer1.Panel2.Controls.Add(this.nudOffset);
            this.splitContainer1.Panel2.Controls.Add(this.lblOffset);
            this.splitContainer1.Panel2.Controls.Add(this.lblTimespan);
            this.splitContainer1.Panel2.Controls.Add(this.txtTimeArea);
            this.splitContainer1.Panel2.Controls.Add(this.lblDivision);
            this.splitContainer1.Panel2.Controls.Add(this.btnClear);
            this.splitContainer1.Panel2.Controls.Add(this.txtDivision);
            this.splitContainer1.Panel2.Controls.Add(this.scalingPlot);
            this.splitContainer1.Size = new System.Drawing.Size(1033, 297);
            this.splitContainer1.SplitterDistance = 400;
            this.splitContainer1.TabIndex = 2;
            // 
            // pnlChooseData
            // 
            this.pnlChooseData.Controls.Add(this.panel3);
            this.pnlChooseData.Controls.Add(this.btnChooseData);
            this.pnlChooseData.Controls.Add(this.btnXValue);
            this.pnlChooseData.Controls.Add(this.lblXAxis);
            this.pnlChooseData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlChooseData.Location = new System.Drawing.Point(0, 0);
            this.pnlChooseData.MaximumSize = new System.Drawing.Size(9999999, 29);
            this.pnlChooseData.Name = "pnlChooseData";
            this.pnlChooseData.Size = new System.Drawing.Size(400, 29);
            this.pnlChooseData.TabIndex = 120;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnXAxisPlot);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel3.Location = new System.Drawing.Point(280, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(120, 29);
            this.panel3.TabIndex = 120;
            // 
            // btnXAxisPlot
            // 
            this.btnXAxisPlot.Location = new System.Drawing.Point(3, 3);
            this.btnXAxisPlot.Name = "btnXAxisPlot";
            this.btnXAxisPlot.Size = new System.Drawing.Size(115, 23);
            this.btnXAxisPlot.TabIndex = 119;
            this.btnXAxisPlot.Text = "Value";
            this.btnXAxisPlot.UseVisualStyleBackColor = true;
            this.btnXAxisPlot.Click += new System.EventHandler(this.btn_X_axis_Plot_Click);
            // 
            // btnChooseData
            // 
            this.btnChooseData.Location = new System.Drawing.Point(12, 3);
            this.btnChooseData.Name = "btnChooseData";
            this.btnChooseData.Size = new System.Drawing.Size(84, 23);
            this.btnChooseData.TabIndex = 113;
            this.btnChooseData.Text = "Choose Data";
            this.btnChooseData.UseVisualStyleBackColor = true;
            this.btnChooseData.Click += new System.EventHandler(this.btnSelectData_Click);
            // 
            // btnXValue
            // 
            this.btnXValue.Location = new System.Drawing.Point(104, 3);
            this.btnXValue.Name = "btnXValue";
            this.btnXValue.Size = new System.Drawing.Size(28, 23);
            this.btnXValue.TabIndex = 117;
            this.btnXValue.Text = "X";
            this.btnXValue.UseVisualStyleBackColor = true;
            this.btnXValue.Click += new System.EventHandler(this.btn_X_Click);
            // 
            // lblXAxis
            // 
            this.lblXAxis.AutoSize = true;
            this.lblXAxis.Location = new System.Drawing.Point(138, 8);
            this.lblXAxis.Name = "lblXAxis";
            this.lblXAxis.Size = new System.Drawing.Size(42, 13);
            this.lblXAxis.TabIndex = 118;
            this.lblXAxis.Text = "X-Axis: ";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.gridView);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(400, 297);
            this.panel1.TabIndex = 121;
            // 
            // panel2
            // 
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(400, 29);
            this.panel2.TabIndex = 3;
            // 
            // chkHoldPlot
            // 
            this.chkHoldPlot.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkHoldPlot.AutoSize = true;
            this.chkHoldPlot.Location = new System.Drawing.Point(562, 5);
            this.chkHoldPlot.Name = "chkHoldPlot";
            this.chkHoldPlot.Size = new System.Drawing.Size(60, 23);
            this.chkHoldPlot.TabIndex = 128;
            this.chkHoldPlot.Text = "Hold Plot";
            this.chkHoldPlot.UseVisualStyleBackColor = true;
            this.chkHoldPlot.CheckedChanged += new System.EventHandler(this.chb_HoldPlot_CheckedChanged);
            // 
            // nudOffset
            // 
            this.nudOffset.Location = new System.Drawing.Point(350, 5);
            this.nudOffset.Maximum = new decimal(new int[] {
            1215752191,
            23,
            0,
            0});
            this.nudOffset.Minimum = new decimal(new int[] {
            1215752191,
            23,
            0,
            -2147483648});
            this.nudOffset.Name = "nudOffset";
            this.nudOffset.Size = new System.Drawing.Size(42, 20);
            this.nudOffset.TabIndex = 127;
            this.nudOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudOffset.ValueChanged += new System.EventHandler(this.nUD_Offset_ValueChanged);
            // 
            // lblOffset
            // 
            this.lblOffset.AutoSize = true;
            this.lblOffset.Location = new System.Drawing.Point(311, 8);
            this.lblOffset.Name = "lblOffset";
            this.lblOffset.Size = new System.Drawing.Size(38, 13);
            this.lblOffset.TabIndex = 126;
            this.lblOffset.Text = "Offset:";
            // 
            // lblTimespan
            // 
            this.lblTimespan.AutoSize = true;
            this.lblTimespan.Location = new System.Drawing.Point(411, 7);
            this.lblTimespan.Name = "lblTimespan";
            this.lblTimespan.Size = new System.Drawing.Size(75, 13);
            this.lblTimespan.TabIndex = 124;
            this.lblTimespan.Text = "Timespan in s:";
            // 
            // txtTimeArea
            // 
            this.txtTimeArea.Location = new System.Drawing.Point(487, 5);
            this.txtTimeArea.Name = "txtTimeArea";
            this.txtTimeArea.Size = new System.Drawing.Size(45, 20);
            this.txtTimeArea.TabIndex = 122;
            this.txtTimeArea.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtTimeArea.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtTimeArea_KeyUp);
            // 
            // lblDivision
            // 
            this.lblDivision.AutoSize = true;
            this.lblDivision.Location = new System.Drawing.Point(275, 8);
            this.lblDivision.Name = "lblDivision";
            this.lblDivision.Size = new System.Drawing.Size(30, 13);
            this.lblDivision.TabIndex = 121;
            this.lblDivision.Text = "/DIV";
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(128, 3);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(84, 23);
            this.btnClear.TabIndex = 116;
            this.btnClear.Text = "Clear";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btClear_Click);
            // 
            // txtDivision
            // 
            this.txtDivision.Location = new System.Drawing.Point(235, 4);
            this.txtDivision.Name = "txtDivision";
            this.txtDivision.Size = new System.Drawing.Size(35, 20);
            this.txtDivision.TabIndex = 120;
            this.txtDivision.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtDivision.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtDivision_KeyUp);
            // 
            // scalingPlot
            // 
            this.scalingPlot.AutoScaleOn = false;
            this.scalingPlot.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.scalingPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scalingPlot.HideScalingButtons = false;
            this.scalingPlot.Location = new System.Drawing.Point(0, 0);
            this.scalingPlot.Name = "scalingPlot";
            this.scalingPlot.Size = new System.Drawing.Size(629, 297);
            this.scalingPlot.TabIndex = 114;
            this.scalingPlot.UseGlobalBorders = false;
            this.scalingPlot.XAbsolutMax = 999999999D;
            this.scalingPlot.XAbsolutMin = -999999999D;
            this.scalingPlot.XAxisAutoScale = true;
            this.scalingPlot.XMax = 1D;
            this.scalingPlot.XMin = 0D;
            this.scalingPlot.YAbsolutMax = 999999999D;
            this.scalingPlot.YAbsolutMin = -999999999D;
            this.scalingPlot.YMax = 10D;
            this.scalingPlot.YMaxLock = false;
            this.scalingPlot.YMin = 0D;
            this.scalingPlot.YMinLock = false;
            // 
            // colTxtArrayIndex
            // 
            this.colTxtArrayIndex.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colTxtArrayIndex.HeaderText = "Array Index";
            this.colTxtArrayIndex.Name = "colTxtArrayIndex";
            this.colTxtArrayIndex.ReadOnly = true;
            // 
            // colChkPlot
            // 
            this.colChkPlot.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.colChkPlot.HeaderText = "Plot";
            this.colChkPlot.Name = "colChkPlot";
            // 
            // StructExplorerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1033, 297);
            this.Controls.Add(this.splitContainer1);
            this.Name = "StructExplorerForm";
            this.Text = "StructExplorerForm";
            this.Load += new System.EventHandler(this.StructExplorerForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StructExplorerForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.pnlChooseData.ResumeLayout(false);
            this.pnlChooseData.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudOffset)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnChooseData;
        private SmartFrame.App.Controls.Plot.Plot2DControlScale scalingPlot;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.DataGridView gridView;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colChkPlot;
        private System.Windows.Forms.DataGridViewTextBoxColumn colTxtArrayIndex;
        private System.Windows.Forms.Button btnXValue;
        private System.Windows.Forms.Label lblXAxis;
        private System.Windows.Forms.TextBox txtDivision;
        private System.Windows.Forms.Label lblDivision;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TextBox txtTimeArea;
        private System.Windows.Forms.Panel pnlChooseData;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblTimespan;
        private System.Windows.Forms.Label lblOffset;
        private System.Windows.Forms.NumericUpDown nudOffset;
        private System.Windows.Forms.CheckBox chkHoldPlot;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnXAxisPlot;
    }
}
