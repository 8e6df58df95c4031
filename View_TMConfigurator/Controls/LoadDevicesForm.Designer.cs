namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    partial class LoadDevicesForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.clbDevices = new System.Windows.Forms.CheckedListBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.rbOverride = new System.Windows.Forms.RadioButton();
            this.rbMerge = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 62);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(120, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Select devices to import";
            // 
            // clbDevices
            // 
            this.clbDevices.CheckOnClick = true;
            this.clbDevices.Enabled = false;
            this.clbDevices.FormattingEnabled = true;
            this.clbDevices.Location = new System.Drawing.Point(12, 85);
            this.clbDevices.Name = "clbDevices";
            this.clbDevices.Size = new System.Drawing.Size(163, 214);
            this.clbDevices.TabIndex = 2;
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(56, 305);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(75, 23);
            this.btnImport.TabIndex = 3;
            this.btnImport.Text = "OK";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.OnbtnImportClicked);
            // 
            // rbOverride
            // 
            this.rbOverride.AutoSize = true;
            this.rbOverride.Checked = true;
            this.rbOverride.Location = new System.Drawing.Point(12, 13);
            this.rbOverride.Name = "rbOverride";
            this.rbOverride.Size = new System.Drawing.Size(115, 17);
            this.rbOverride.TabIndex = 5;
            this.rbOverride.TabStop = true;
            this.rbOverride.Text = "override all settings";
            this.rbOverride.UseVisualStyleBackColor = true;
            this.rbOverride.CheckedChanged += new System.EventHandler(this.OnrbCheckedChanged);
            // 
            // rbMerge
            // 
            this.rbMerge.AutoSize = true;
            this.rbMerge.Location = new System.Drawing.Point(12, 36);
            this.rbMerge.Name = "rbMerge";
            this.rbMerge.Size = new System.Drawing.Size(136, 17);
            this.rbMerge.TabIndex = 6;
            this.rbMerge.Text = "import selected devices";
            this.rbMerge.UseVisualStyleBackColor = true;
            this.rbMerge.CheckedChanged += new System.EventHandler(this.OnrbCheckedChanged);
            // 
            // LoadDevicesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(187, 338);
            this.ControlBox = false;
            this.Controls.Add(this.rbMerge);
            this.Controls.Add(this.rbOverride);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.clbDevices);
            this.Controls.Add(this.label1);
            this.Name = "LoadDevicesForm";
            this.Text = "Import UI Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckedListBox clbDevices;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.RadioButton rbOverride;
        private System.Windows.Forms.RadioButton rbMerge;
    }
}
