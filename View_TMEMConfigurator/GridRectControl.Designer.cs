namespace SmartFrame.Modules.View.TMEMConfigurator
{
    partial class GridRectControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gridField = new System.Windows.Forms.DataGridView();
            this.col1stCol = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colTargetNo = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colX = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colY = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            this.colSpeed = new SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridField)).BeginInit();
            this.SuspendLayout();
            // 
            // lblResize
            // 
            this.lblResize.Location = new System.Drawing.Point(-10, -10);
            // 
            // btnMinimize
            // 
            this.btnMinimize.Location = new System.Drawing.Point(171, 2);
            // 
            // lblHeader
            // 
            this.lblHeader.Location = new System.Drawing.Point(8, 5);
            // 
            // gridField
            // 
            this.gridField.AllowUserToAddRows = false;
            this.gridField.AllowUserToDeleteRows = false;
            this.gridField.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.Gray;
            this.gridField.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.gridField.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridField.BackgroundColor = System.Drawing.Color.Black;
            this.gridField.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.gridField.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.gridField.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridField.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.gridField.ColumnHeadersHeight = System.Windows.Forms.TextRenderer.MeasureText("jt", this.gridField.ColumnHeadersDefaultCellStyle.Font).Height + 4;
            this.gridField.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col1stCol,
            this.colTargetNo,
            this.colX,
            this.colY,
            this.colSpeed});
            this.gridField.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.gridField.Location = new System.Drawing.Point(3, this.lblHeader.Size.Height + 5 + 3);
            this.gridField.Name = "gridField";
            this.gridField.RowHeadersVisible = false;
            this.gridField.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.Black;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridField.RowsDefaultCellStyle = dataGridViewCellStyle3;
            this.gridField.RowTemplate.DefaultCellStyle.BackColor = System.Drawing.Color.Black;
            this.gridField.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridField.RowTemplate.DefaultCellStyle.ForeColor = System.Drawing.Color.White;
            this.gridField.RowTemplate.Height = System.Windows.Forms.TextRenderer.MeasureText("jt", this.gridField.RowTemplate.DefaultCellStyle.Font).Height + 4;
            this.gridField.Size = new System.Drawing.Size(181, 8 * this.gridField.RowTemplate.Height + this.gridField.ColumnHeadersHeight + 5);
            this.gridField.TabIndex = 0;
            // 
            // col1stCol
            // 
            this.col1stCol.FillWeight = 10F;
            this.col1stCol.HeaderText = "";
            this.col1stCol.Image = null;
            this.col1stCol.Name = "col1stCol";
            this.col1stCol.ReadOnly = true;
            this.col1stCol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.col1stCol.Visible = false;
            this.col1stCol.Width = 5;
            // 
            // colTargetNo
            // 
            this.colTargetNo.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colTargetNo.FillWeight = 40F;
            this.colTargetNo.HeaderText = "No.";
            this.colTargetNo.Image = null;
            this.colTargetNo.MinimumWidth = 10;
            this.colTargetNo.Name = "colTargetNo";
            this.colTargetNo.ReadOnly = true;
            this.colTargetNo.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colTargetNo.ToolTipText = "Target Number";
            // 
            // colX
            // 
            this.colX.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colX.FillWeight = 50F;
            this.colX.HeaderText = "X [m]";
            this.colX.Image = null;
            this.colX.Name = "colX";
            this.colX.ReadOnly = true;
            this.colX.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colX.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colX.ToolTipText = "X Coordinate";
            // 
            // colY
            // 
            this.colY.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colY.FillWeight = 50F;
            this.colY.HeaderText = "Y [m]";
            this.colY.Image = null;
            this.colY.Name = "colY";
            this.colY.ReadOnly = true;
            this.colY.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colY.ToolTipText = "Y Coordinate";
            // 
            // colSpeed
            // 
            this.colSpeed.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colSpeed.FillWeight = 50F;
            this.colSpeed.HeaderText = "[km/h]";
            this.colSpeed.Image = null;
            this.colSpeed.Name = "colSpeed";
            this.colSpeed.ReadOnly = true;
            this.colSpeed.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colSpeed.ToolTipText = "Target speed";
            // 
            // GridRectControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.gridField);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "GridRectControl";
            this.Size = new System.Drawing.Size(190, this.gridField.Size.Height + this.gridField.Location.Y + 5);
            this.Load += new System.EventHandler(this.GridRectControl_Load);
            this.Controls.SetChildIndex(this.gridField, 0);
            this.Controls.SetChildIndex(this.lblResize, 0);
            this.Controls.SetChildIndex(this.btnMinimize, 0);
            this.Controls.SetChildIndex(this.lblMove, 0);
            this.Controls.SetChildIndex(this.lblHeader, 0);
            ((System.ComponentModel.ISupportInitialize)(this.gridField)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public System.Windows.Forms.DataGridView gridField;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn col1stCol;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colTargetNo;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colX;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colY;
        private SmartFrame.App.Controls.Grid.DataGridViewPlaySoundColumn colSpeed;
    }
}
