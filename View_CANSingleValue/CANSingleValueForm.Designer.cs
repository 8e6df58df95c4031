namespace SmartFrame.Modules.View.CANSingleValue
{
    partial class CANSingleValueForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CANSingleValueForm));
            this.lblValue = new System.Windows.Forms.Label();
            this.flpValueControls = new System.Windows.Forms.FlowLayoutPanel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblMinMax = new System.Windows.Forms.Label();
            this.lblHorizontalBar = new SmartFrame.Modules.View.CANSingleValue.Controls.HorizontalBarLabel();
            this.cmsValueControls = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.resetValuesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flpValueControls.SuspendLayout();
            this.cmsValueControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Font = new System.Drawing.Font("Tahoma", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValue.Location = new System.Drawing.Point(3, 5);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(30, 33);
            this.lblValue.TabIndex = 0;
            this.lblValue.Text = "0";
            this.lblValue.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // flpValueControls
            // 
            this.flpValueControls.Controls.Add(this.lblValue);
            this.flpValueControls.Controls.Add(this.lblTitle);
            this.flpValueControls.Controls.Add(this.lblMinMax);
            this.flpValueControls.Controls.Add(this.lblHorizontalBar);
            this.flpValueControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpValueControls.Location = new System.Drawing.Point(0, 0);
            this.flpValueControls.Name = "flpValueControls";
            this.flpValueControls.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.flpValueControls.Size = new System.Drawing.Size(146, 94);
            this.flpValueControls.TabIndex = 1;
            this.flpValueControls.SizeChanged += new System.EventHandler(this.flpValueControls_SizeChanged);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(39, 5);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(15, 16);
            this.lblTitle.TabIndex = 1;
            this.lblTitle.Text = "0";
            // 
            // lblMinMax
            // 
            this.lblMinMax.AutoSize = true;
            this.flpValueControls.SetFlowBreak(this.lblMinMax, true);
            this.lblMinMax.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMinMax.Location = new System.Drawing.Point(60, 5);
            this.lblMinMax.Name = "lblMinMax";
            this.lblMinMax.Size = new System.Drawing.Size(47, 32);
            this.lblMinMax.TabIndex = 2;
            this.lblMinMax.Text = "Min: 0\r\nMax: 0";
            // 
            // lblHorizontalBar
            // 
            this.lblHorizontalBar.BarColor = System.Drawing.Color.Blue;
            this.lblHorizontalBar.FillingState = ((uint)(0u));
            this.lblHorizontalBar.Location = new System.Drawing.Point(3, 38);
            this.lblHorizontalBar.Name = "lblHorizontalBar";
            this.lblHorizontalBar.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.lblHorizontalBar.Size = new System.Drawing.Size(0, 13);
            this.lblHorizontalBar.TabIndex = 3;
            // 
            // cmsValueControls
            // 
            this.cmsValueControls.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.resetValuesToolStripMenuItem});
            this.cmsValueControls.Name = "cmsValueControls";
            this.cmsValueControls.Size = new System.Drawing.Size(140, 26);
            // 
            // resetValuesToolStripMenuItem
            // 
            this.resetValuesToolStripMenuItem.Name = "resetValuesToolStripMenuItem";
            this.resetValuesToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
            this.resetValuesToolStripMenuItem.Text = "Reset Values";
            this.resetValuesToolStripMenuItem.Click += new System.EventHandler(this.resetValuesToolStripMenuItem_Click);
            // 
            // CANSingleValueForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(146, 94);
            this.ContextMenuStrip = this.cmsValueControls;
            this.Controls.Add(this.flpValueControls);
            this.Icon = global::SmartFrame.App.StaticResources.SF_Transparent_Icon;
            this.Name = "CANSingleValueForm";
            this.Text = SmartFrame.Modules.View.CANSingleValue.Properties.Resources.ModuleName;
            this.Load += new System.EventHandler(this.CANSingleValueForm_Load);
            this.flpValueControls.ResumeLayout(false);
            this.flpValueControls.PerformLayout();
            this.cmsValueControls.ResumeLayout(false);
            this.ResumeLayout(false);

        }
      

        #endregion

        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.FlowLayoutPanel flpValueControls;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblMinMax;
        private System.Windows.Forms.ContextMenuStrip cmsValueControls;
        private System.Windows.Forms.ToolStripMenuItem resetValuesToolStripMenuItem;
        private Controls.HorizontalBarLabel lblHorizontalBar;

    }
}
