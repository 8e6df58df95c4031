namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    partial class CountResultsViewerControl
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.grpManualExport = new System.Windows.Forms.GroupBox();
            this.btnManualExport = new System.Windows.Forms.Button();
            this.grpAutoExport = new System.Windows.Forms.GroupBox();
            this.chkAutoExportActive = new System.Windows.Forms.CheckBox();
            this.btnSetupAutoExport = new System.Windows.Forms.Button();
            this.btn_ActivateMessages_perTimeSpan = new System.Windows.Forms.CheckBox();
            this.grpManualExport.SuspendLayout();
            this.grpAutoExport.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpManualExport
            // 
            this.grpManualExport.Controls.Add(this.btnManualExport);
            this.grpManualExport.Location = new System.Drawing.Point(56, 3);
            this.grpManualExport.Name = "grpManualExport";
            this.grpManualExport.Size = new System.Drawing.Size(96, 45);
            this.grpManualExport.TabIndex = 4;
            this.grpManualExport.TabStop = false;
            this.grpManualExport.Text = "Manual Export";
            // 
            // btnManualExport
            // 
            this.btnManualExport.Location = new System.Drawing.Point(6, 16);
            this.btnManualExport.Name = "btnManualExport";
            this.btnManualExport.Size = new System.Drawing.Size(79, 23);
            this.btnManualExport.TabIndex = 0;
            this.btnManualExport.Text = global::SmartFrame.Modules.View.TMStatisticViewer.Properties.Resources.str_CreateCSVManuell;
            this.btnManualExport.UseVisualStyleBackColor = true;
            this.btnManualExport.Click += new System.EventHandler(this.btnManualExport_Click);
            // 
            // grpAutoExport
            // 
            this.grpAutoExport.Controls.Add(this.chkAutoExportActive);
            this.grpAutoExport.Controls.Add(this.btnSetupAutoExport);
            this.grpAutoExport.Location = new System.Drawing.Point(158, 3);
            this.grpAutoExport.Name = "grpAutoExport";
            this.grpAutoExport.Size = new System.Drawing.Size(157, 45);
            this.grpAutoExport.TabIndex = 5;
            this.grpAutoExport.TabStop = false;
            this.grpAutoExport.Text = "Automatic Export";
            // 
            // chkAutoExportActive
            // 
            this.chkAutoExportActive.AutoSize = true;
            this.chkAutoExportActive.Location = new System.Drawing.Point(15, 19);
            this.chkAutoExportActive.Name = "chkAutoExportActive";
            this.chkAutoExportActive.Size = new System.Drawing.Size(81, 17);
            this.chkAutoExportActive.TabIndex = 1;
            this.chkAutoExportActive.Text = "Auto Export";
            this.chkAutoExportActive.UseVisualStyleBackColor = true;
            this.chkAutoExportActive.CheckedChanged += new System.EventHandler(this.chkAutoExport_CheckedChanged);
            // 
            // btnSetupAutoExport
            // 
            this.btnSetupAutoExport.Location = new System.Drawing.Point(98, 14);
            this.btnSetupAutoExport.Name = "btnSetupAutoExport";
            this.btnSetupAutoExport.Size = new System.Drawing.Size(53, 23);
            this.btnSetupAutoExport.TabIndex = 2;
            this.btnSetupAutoExport.Text = "Setup...";
            this.btnSetupAutoExport.UseVisualStyleBackColor = true;
            this.btnSetupAutoExport.Click += new System.EventHandler(this.btnSetupAutoExport_Click);
            // 
            // btn_ActivateMessages_perTimeSpan
            // 
            this.btn_ActivateMessages_perTimeSpan.AutoSize = true;
            this.btn_ActivateMessages_perTimeSpan.Checked = true;
            this.btn_ActivateMessages_perTimeSpan.CheckState = System.Windows.Forms.CheckState.Checked;
            this.btn_ActivateMessages_perTimeSpan.Location = new System.Drawing.Point(321, 21);
            this.btn_ActivateMessages_perTimeSpan.Name = "btn_ActivateMessages_perTimeSpan";
            this.btn_ActivateMessages_perTimeSpan.Size = new System.Drawing.Size(123, 17);
            this.btn_ActivateMessages_perTimeSpan.TabIndex = 3;
            this.btn_ActivateMessages_perTimeSpan.Text = "ShowIntervalResults";
            this.btn_ActivateMessages_perTimeSpan.UseVisualStyleBackColor = true;
            this.btn_ActivateMessages_perTimeSpan.CheckedChanged += new System.EventHandler(this.ShowIntervallResults_CheckedChanged);
            // 
            // CountResultsViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_ActivateMessages_perTimeSpan);
            this.Controls.Add(this.grpManualExport);
            this.Controls.Add(this.grpAutoExport);
            this.Name = "CountResultsViewerControl";
            this.Load += new System.EventHandler(this.CountResultsViewerControl_Load);
            this.Controls.SetChildIndex(this.grpAutoExport, 0);
            this.Controls.SetChildIndex(this.grpManualExport, 0);
            this.Controls.SetChildIndex(this.btn_ActivateMessages_perTimeSpan, 0);
            this.grpManualExport.ResumeLayout(false);
            this.grpAutoExport.ResumeLayout(false);
            this.grpAutoExport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox grpManualExport;
        private System.Windows.Forms.Button btnManualExport;
        private System.Windows.Forms.GroupBox grpAutoExport;
        private System.Windows.Forms.CheckBox chkAutoExportActive;
        private System.Windows.Forms.Button btnSetupAutoExport;
        private System.Windows.Forms.CheckBox btn_ActivateMessages_perTimeSpan;
    }
}
