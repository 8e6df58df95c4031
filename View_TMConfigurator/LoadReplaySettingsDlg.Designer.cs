namespace SmartFrame.Modules.View.TMConfigurator
{
    partial class LoadReplaySettingsDlg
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadReplaySettingsDlg));
            this.picQuestion = new System.Windows.Forms.PictureBox();
            this.lblUseStoredSettingsQ = new System.Windows.Forms.TextBox();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.chkShowAgain = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.picQuestion)).BeginInit();
            this.SuspendLayout();
            // 
            // picQuestion
            // 
            this.picQuestion.Image = ((System.Drawing.Image)(resources.GetObject("picQuestion.Image")));
            this.picQuestion.Location = new System.Drawing.Point(8, 9);
            this.picQuestion.Name = "picQuestion";
            this.picQuestion.Size = new System.Drawing.Size(32, 32);
            this.picQuestion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picQuestion.TabIndex = 1;
            this.picQuestion.TabStop = false;
            // 
            // lblUseStoredSettingsQ
            // 
            this.lblUseStoredSettingsQ.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUseStoredSettingsQ.BackColor = System.Drawing.SystemColors.Control;
            this.lblUseStoredSettingsQ.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblUseStoredSettingsQ.Location = new System.Drawing.Point(46, 12);
            this.lblUseStoredSettingsQ.Multiline = true;
            this.lblUseStoredSettingsQ.Name = "lblUseStoredSettingsQ";
            this.lblUseStoredSettingsQ.ReadOnly = true;
            this.lblUseStoredSettingsQ.Size = new System.Drawing.Size(348, 41);
            this.lblUseStoredSettingsQ.TabIndex = 2;
            this.lblUseStoredSettingsQ.TabStop = false;
            this.lblUseStoredSettingsQ.Text = "TMC specific settings were stored when the file to replay was generated.\r\nOverwrite current settings with stored settings?";
            // 
            // btnYes
            // 
            this.btnYes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYes.Location = new System.Drawing.Point(49, 59);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(75, 23);
            this.btnYes.TabIndex = 4;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            // 
            // btnNo
            // 
            this.btnNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.Location = new System.Drawing.Point(135, 59);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(75, 23);
            this.btnNo.TabIndex = 5;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            // 
            // chkShowAgain
            // 
            this.chkShowAgain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkShowAgain.AutoSize = true;
            this.chkShowAgain.Location = new System.Drawing.Point(49, 88);
            this.chkShowAgain.Name = "chkShowAgain";
            this.chkShowAgain.Size = new System.Drawing.Size(110, 17);
            this.chkShowAgain.TabIndex = 6;
            this.chkShowAgain.Text = "Do not ask again!";
            this.chkShowAgain.UseVisualStyleBackColor = true;
            this.chkShowAgain.CheckedChanged += new System.EventHandler(this.chkShowAgain_CheckedChanged);
            // 
            // LoadReplaySettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(414, 112);
            this.Controls.Add(this.chkShowAgain);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lblUseStoredSettingsQ);
            this.Controls.Add(this.picQuestion);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LoadReplaySettingsDlg";
            this.Text = "Use stored settings?";
            this.Load += new System.EventHandler(this.LoadReplaySettingsDlg_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picQuestion)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox picQuestion;
        private System.Windows.Forms.TextBox lblUseStoredSettingsQ;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.CheckBox chkShowAgain;
    }
}
