namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    partial class StatMessageViewerControl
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
            this.chkAutoExportActive = new System.Windows.Forms.CheckBox();
            this.btnSetupAutoExport = new System.Windows.Forms.Button();
            this.grpAutoExport = new System.Windows.Forms.GroupBox();
            this.grpManualExport.SuspendLayout();
            this.grpAutoExport.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpManualExport
            // 
            this.grpManualExport.Controls.Add(this.btnManualExport);
            this.grpManualExport.Location = new System.Drawing.Point(3, 4);
            this.grpManualExport.Name = "grpManualExport";
            this.grpManualExport.Size = new System.Drawing.Size(96, 45);
            this.grpManualExport.TabIndex = 2;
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
            // grpAutoExport
            // 
            this.grpAutoExport.Controls.Add(this.chkAutoExportActive);
            this.grpAutoExport.Controls.Add(this.btnSetupAutoExport);
            this.grpAutoExport.Location = new System.Drawing.Point(105, 4);
            this.grpAutoExport.Name = "grpAutoExport";
            this.grpAutoExport.Size = new System.Drawing.Size(157, 45);
            this.grpAutoExport.TabIndex = 3;
            this.grpAutoExport.TabStop = false;
            this.grpAutoExport.Text = "Automatic Export";
            // 
            // StatMessageViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpManualExport);
            this.Controls.Add(this.grpAutoExport);
            this.Name = "StatMessageViewerControl";
            this.Size = new System.Drawing.Size(1058, 632);
            this.Load += new System.EventHandler(this.StatMessageViewerControl_Load);
            this.Controls.SetChildIndex(this.grpAutoExport, 0);
            this.Controls.SetChildIndex(this.grpManualExport, 0);
            this.grpManualExport.ResumeLayout(false);
            this.grpAutoExport.ResumeLayout(false);
            this.grpAutoExport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.GroupBox grpManualExport;
        private System.Windows.Forms.CheckBox chkAutoExportActive;
        private System.Windows.Forms.Button btnManualExport;
        private System.Windows.Forms.GroupBox grpAutoExport;
        private System.Windows.Forms.Button btnSetupAutoExport;
    }
}
