namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    partial class PerVehicleCountViewControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.grpManualExport = new System.Windows.Forms.GroupBox();
            this.btnManualExport = new System.Windows.Forms.Button();
            this.grpPeriodicExport = new System.Windows.Forms.GroupBox();
            this.btnSetupExport = new System.Windows.Forms.Button();
            this.chkAutoExportActive = new System.Windows.Forms.CheckBox();
            this.grpManualExport.SuspendLayout();
            this.grpPeriodicExport.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpManualExport
            // 
            this.grpManualExport.Controls.Add(this.btnManualExport);
            this.grpManualExport.Location = new System.Drawing.Point(56, 3);
            this.grpManualExport.Name = "grpManualExport";
            this.grpManualExport.Size = new System.Drawing.Size(96, 45);
            this.grpManualExport.TabIndex = 5;
            this.grpManualExport.TabStop = false;
            this.grpManualExport.Text = "Manual Export";
            // 
            // btnManualExport
            // 
            this.btnManualExport.Location = new System.Drawing.Point(6, 16);
            this.btnManualExport.Name = "btnManualExport";
            this.btnManualExport.Size = new System.Drawing.Size(79, 23);
            this.btnManualExport.TabIndex = 0;
            this.btnManualExport.Text = Properties.Resources.str_CreateCSVManuell;
            this.btnManualExport.UseVisualStyleBackColor = true;
            this.btnManualExport.Click += new System.EventHandler(this.btnManualExport_Click);
            // 
            // grpPeriodicExport
            // 
            this.grpPeriodicExport.Controls.Add(this.btnSetupExport);
            this.grpPeriodicExport.Controls.Add(this.chkAutoExportActive);
            this.grpPeriodicExport.Location = new System.Drawing.Point(158, 3);
            this.grpPeriodicExport.Name = "grpPeriodicExport";
            this.grpPeriodicExport.Size = new System.Drawing.Size(157, 45);
            this.grpPeriodicExport.TabIndex = 6;
            this.grpPeriodicExport.TabStop = false;
            this.grpPeriodicExport.Text = "Periodic Export";
            // 
            // btnSetupExport
            // 
            this.btnSetupExport.Location = new System.Drawing.Point(98, 14);
            this.btnSetupExport.Name = "btnSetupExport";
            this.btnSetupExport.Size = new System.Drawing.Size(53, 23);
            this.btnSetupExport.TabIndex = 1;
            this.btnSetupExport.Text = "Setup...";
            this.btnSetupExport.UseVisualStyleBackColor = true;
            this.btnSetupExport.Click += new System.EventHandler(this.btnSetupExport_Click);
            // 
            // chkAutoExportActive
            // 
            this.chkAutoExportActive.AutoSize = true;
            this.chkAutoExportActive.Location = new System.Drawing.Point(15, 19);
            this.chkAutoExportActive.Name = "chkAutoExportActive";
            this.chkAutoExportActive.Size = new System.Drawing.Size(81, 17);
            this.chkAutoExportActive.TabIndex = 0;
            this.chkAutoExportActive.Text = "Periodic Export";
            this.chkAutoExportActive.UseVisualStyleBackColor = true;
            this.chkAutoExportActive.CheckedChanged += new System.EventHandler(this.chkAutoExportActive_CheckedChanged);
            // 
            // PerVehicleCountViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpManualExport);
            this.Controls.Add(this.grpPeriodicExport);
            this.Load += new System.EventHandler(this.PerVehicleCountViewControl_Load);
            this.Name = "PerVehicleCountViewControl";
            this.Controls.SetChildIndex(this.grpPeriodicExport, 0);
            this.Controls.SetChildIndex(this.grpManualExport, 0);
            this.grpManualExport.ResumeLayout(false);
            this.grpPeriodicExport.ResumeLayout(false);
            this.grpPeriodicExport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.GroupBox grpManualExport;
        private System.Windows.Forms.Button btnManualExport;
        private System.Windows.Forms.GroupBox grpPeriodicExport;
        private System.Windows.Forms.Button btnSetupExport;
        private System.Windows.Forms.CheckBox chkAutoExportActive;
    }
}
