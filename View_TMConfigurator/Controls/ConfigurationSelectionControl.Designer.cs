namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    partial class ConfigurationSelectionControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblCSCConfigure = new System.Windows.Forms.Label();
            this.flpSelectionButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.cmbSensor = new System.Windows.Forms.ComboBox();
            this.cmsBatch = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiLoadBatch = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSaveBatch = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLoadSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSaveSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCancelBatch = new System.Windows.Forms.ToolStripMenuItem();
            this.sfProgressBar1 = new SmartFrame.App.Controls.SFProgressBar();
            this.flpSelectionButtons.SuspendLayout();
            this.cmsBatch.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCSCConfigure
            // 
            this.lblCSCConfigure.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCSCConfigure.Location = new System.Drawing.Point(3, 0);
            this.lblCSCConfigure.Name = "lblCSCConfigure";
            this.lblCSCConfigure.Size = new System.Drawing.Size(70, 25);
            this.lblCSCConfigure.TabIndex = 0;
            this.lblCSCConfigure.Text = DalraVio.Properties.Resources.stringConfigure;
            this.lblCSCConfigure.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // flpSelectionButtons
            // 
            this.flpSelectionButtons.AutoSize = true;
            this.flpSelectionButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpSelectionButtons.Controls.Add(this.lblCSCConfigure);
            this.flpSelectionButtons.Controls.Add(this.cmbSensor);
            this.flpSelectionButtons.Location = new System.Drawing.Point(3, 3);
            this.flpSelectionButtons.Name = "flpSelectionButtons";
            this.flpSelectionButtons.Size = new System.Drawing.Size(213, 27);
            this.flpSelectionButtons.TabIndex = 1;
            // 
            // cmbSensor
            // 
            this.cmbSensor.FormattingEnabled = true;
            this.cmbSensor.Location = new System.Drawing.Point(79, 3);
            this.cmbSensor.Name = "cmbSensor";
            this.cmbSensor.Size = new System.Drawing.Size(131, 21);
            this.cmbSensor.TabIndex = 9;
            this.cmbSensor.DropDown += new System.EventHandler(this.cmbSensor_DropDown);
            this.cmbSensor.SelectedIndexChanged += new System.EventHandler(this.cmbSensor_SelectedIndexChanged);
            // 
            // cmsBatch
            // 
            this.cmsBatch.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiLoadBatch,
            this.tsmiSaveBatch,
            this.tsmiLoadSettings,
            this.tsmiSaveSettings,
            this.tsmiCancelBatch});
            this.cmsBatch.Name = "cmsBatch";
            this.cmsBatch.Size = new System.Drawing.Size(258, 114);
            this.cmsBatch.Opening += new System.ComponentModel.CancelEventHandler(this.cmsBatch_Opening);
            // 
            // tsmiLoadBatch
            // 
            this.tsmiLoadBatch.Name = "tsmiLoadBatch";
            this.tsmiLoadBatch.Size = new System.Drawing.Size(257, 22);
            this.tsmiLoadBatch.Text = "Load Batch";
            // 
            // tsmiSaveBatch
            // 
            this.tsmiSaveBatch.Name = "tsmiSaveBatch";
            this.tsmiSaveBatch.Size = new System.Drawing.Size(257, 22);
            this.tsmiSaveBatch.Text = "Save Batch";
            // 
            // tsmiLoadSettings
            // 
            this.tsmiLoadSettings.Name = "tsmiLoadSettings";
            this.tsmiLoadSettings.Size = new System.Drawing.Size(257, 22);
            this.tsmiLoadSettings.Text = "Load TMC settings from XML file...";
            this.tsmiLoadSettings.Click += new System.EventHandler(this.tsmiLoadSettings_Click);
            // 
            // tsmiSaveSettings
            // 
            this.tsmiSaveSettings.Name = "tsmiSaveSettings";
            this.tsmiSaveSettings.Size = new System.Drawing.Size(257, 22);
            this.tsmiSaveSettings.Text = "Save TMC settings to XML file...";
            this.tsmiSaveSettings.Click += new System.EventHandler(this.tsmiLoadSettings_Click);
            // 
            // tsmiCancelBatch
            // 
            this.tsmiCancelBatch.Name = "tsmiCancelBatch";
            this.tsmiCancelBatch.Size = new System.Drawing.Size(257, 22);
            this.tsmiCancelBatch.Text = "Cancel Batch";
            this.tsmiCancelBatch.Click += new System.EventHandler(this.tsmiDropDown_Click);
            // 
            // sfProgressBar1
            // 
            this.sfProgressBar1.ForeColor = System.Drawing.Color.YellowGreen;
            this.sfProgressBar1.Location = new System.Drawing.Point(0, 0);
            this.sfProgressBar1.Name = "sfProgressBar1";
            this.sfProgressBar1.Size = new System.Drawing.Size(79, 28);
            this.sfProgressBar1.TabIndex = 1;
            this.sfProgressBar1.Visible = false;
            // 
            // ConfigurationSelectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ContextMenuStrip = this.cmsBatch;
            this.Controls.Add(this.sfProgressBar1);
            this.Controls.Add(this.flpSelectionButtons);
            this.Name = "ConfigurationSelectionControl";
            this.Size = new System.Drawing.Size(219, 33);
            this.Load += new System.EventHandler(this.ConfigurationSelectionControl_Load);
            this.Click += new System.EventHandler(this.ConfigurationSelectionControl_Click);
            this.flpSelectionButtons.ResumeLayout(false);
            this.cmsBatch.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblCSCConfigure;
        private System.Windows.Forms.FlowLayoutPanel flpSelectionButtons;
        private System.Windows.Forms.ContextMenuStrip cmsBatch;
        private System.Windows.Forms.ToolStripMenuItem tsmiLoadBatch;
        private System.Windows.Forms.ToolStripMenuItem tsmiSaveBatch;
        private System.Windows.Forms.ToolStripMenuItem tsmiLoadSettings;
        private System.Windows.Forms.ToolStripMenuItem tsmiSaveSettings;
        private SmartFrame.App.Controls.SFProgressBar sfProgressBar1;
        private System.Windows.Forms.ToolStripMenuItem tsmiCancelBatch;
        private System.Windows.Forms.ComboBox cmbSensor;
    }
}
