namespace SmartFrame.App.Forms
{
    partial class AboutBox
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pnlRegistration = new System.Windows.Forms.Panel();
            this.txtRequestCode5 = new System.Windows.Forms.TextBox();
            this.txtRegistrationAccess5 = new System.Windows.Forms.TextBox();
            this.txtRegistrationAccess4 = new System.Windows.Forms.TextBox();
            this.btnPasteAccessCode = new System.Windows.Forms.Button();
            this.btnCopyRequestCode = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtRegistrationAccess3 = new System.Windows.Forms.TextBox();
            this.txtRegistrationAccess2 = new System.Windows.Forms.TextBox();
            this.txtRegistrationAccess1 = new System.Windows.Forms.TextBox();
            this.txtRegistrationAccess0 = new System.Windows.Forms.TextBox();
            this.txtRequestCode3 = new System.Windows.Forms.TextBox();
            this.txtRequestCode2 = new System.Windows.Forms.TextBox();
            this.txtRequestCode1 = new System.Windows.Forms.TextBox();
            this.txtRequestCode0 = new System.Windows.Forms.TextBox();
            this.txtRequestCode4 = new System.Windows.Forms.TextBox();
            this.pnlStartup = new System.Windows.Forms.Panel();
            this.lblStartUpStatus = new System.Windows.Forms.Label();
            this.progStartupBar = new System.Windows.Forms.ProgressBar();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblVersion = new SmartFrame.App.Forms.TransparentLabel();
            this.lblApp = new SmartFrame.App.Forms.TransparentLabel();
            this.lblCopyright = new SmartFrame.App.Forms.TransparentLabel();
            this.lblRegistrationAccessCode = new SmartFrame.App.Forms.TransparentLabel();
            this.lblRegistrationRequestCode = new SmartFrame.App.Forms.TransparentLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.pnlRegistration.SuspendLayout();
            this.pnlStartup.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(78)))), ((int)(((byte)(131)))));
            this.pictureBox1.Image = global::SmartFrame.App.Properties.Resources.Logo_Large;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(356, 158);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // pnlRegistration
            // 
            this.pnlRegistration.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlRegistration.AutoSize = true;
            this.pnlRegistration.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlRegistration.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(78)))), ((int)(((byte)(135)))));
            this.pnlRegistration.Controls.Add(this.txtRequestCode5);
            this.pnlRegistration.Controls.Add(this.txtRegistrationAccess5);
            this.pnlRegistration.Controls.Add(this.txtRegistrationAccess4);
            this.pnlRegistration.Controls.Add(this.btnPasteAccessCode);
            this.pnlRegistration.Controls.Add(this.btnCopyRequestCode);
            this.pnlRegistration.Controls.Add(this.btnCancel);
            this.pnlRegistration.Controls.Add(this.btnOK);
            this.pnlRegistration.Controls.Add(this.txtRegistrationAccess3);
            this.pnlRegistration.Controls.Add(this.txtRegistrationAccess2);
            this.pnlRegistration.Controls.Add(this.txtRegistrationAccess1);
            this.pnlRegistration.Controls.Add(this.lblRegistrationAccessCode);
            this.pnlRegistration.Controls.Add(this.txtRegistrationAccess0);
            this.pnlRegistration.Controls.Add(this.txtRequestCode3);
            this.pnlRegistration.Controls.Add(this.txtRequestCode2);
            this.pnlRegistration.Controls.Add(this.txtRequestCode1);
            this.pnlRegistration.Controls.Add(this.lblRegistrationRequestCode);
            this.pnlRegistration.Controls.Add(this.txtRequestCode0);
            this.pnlRegistration.Controls.Add(this.txtRequestCode4);
            this.pnlRegistration.Location = new System.Drawing.Point(3, 218);
            this.pnlRegistration.Name = "pnlRegistration";
            this.pnlRegistration.Size = new System.Drawing.Size(359, 172);
            this.pnlRegistration.TabIndex = 0;
            // 
            // txtRequestCode5
            // 
            this.txtRequestCode5.Location = new System.Drawing.Point(95, 45);
            this.txtRequestCode5.MaxLength = 8;
            this.txtRequestCode5.Name = "txtRequestCode5";
            this.txtRequestCode5.ReadOnly = true;
            this.txtRequestCode5.Size = new System.Drawing.Size(82, 20);
            this.txtRequestCode5.TabIndex = 5;
            // 
            // txtRegistrationAccess5
            // 
            this.txtRegistrationAccess5.Location = new System.Drawing.Point(94, 114);
            this.txtRegistrationAccess5.MaxLength = 8;
            this.txtRegistrationAccess5.Name = "txtRegistrationAccess5";
            this.txtRegistrationAccess5.Size = new System.Drawing.Size(82, 20);
            this.txtRegistrationAccess5.TabIndex = 12;
            // 
            // txtRegistrationAccess4
            // 
            this.txtRegistrationAccess4.Location = new System.Drawing.Point(7, 114);
            this.txtRegistrationAccess4.MaxLength = 8;
            this.txtRegistrationAccess4.Name = "txtRegistrationAccess4";
            this.txtRegistrationAccess4.Size = new System.Drawing.Size(82, 20);
            this.txtRegistrationAccess4.TabIndex = 11;
            // 
            // btnPasteAccessCode
            // 
            this.btnPasteAccessCode.BackColor = System.Drawing.SystemColors.Control;
            this.btnPasteAccessCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPasteAccessCode.Location = new System.Drawing.Point(245, 114);
            this.btnPasteAccessCode.Name = "btnPasteAccessCode";
            this.btnPasteAccessCode.Size = new System.Drawing.Size(105, 19);
            this.btnPasteAccessCode.TabIndex = 13;
            this.btnPasteAccessCode.Text = "paste access code";
            this.btnPasteAccessCode.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnPasteAccessCode.UseVisualStyleBackColor = false;
            this.btnPasteAccessCode.Click += new System.EventHandler(this.btnPasteAccessCode_Click);
            // 
            // btnCopyRequestCode
            // 
            this.btnCopyRequestCode.BackColor = System.Drawing.SystemColors.Control;
            this.btnCopyRequestCode.FlatAppearance.BorderSize = 2;
            this.btnCopyRequestCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCopyRequestCode.Location = new System.Drawing.Point(229, 45);
            this.btnCopyRequestCode.Name = "btnCopyRequestCode";
            this.btnCopyRequestCode.Size = new System.Drawing.Size(121, 30);
            this.btnCopyRequestCode.TabIndex = 6;
            this.btnCopyRequestCode.Text = "send request code";
            this.btnCopyRequestCode.UseVisualStyleBackColor = false;
            this.btnCopyRequestCode.Click += new System.EventHandler(this.btnCopyRequestCode_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.SystemColors.Control;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(268, 146);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(82, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.SystemColors.Control;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(180, 146);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(82, 23);
            this.btnOK.TabIndex = 14;
            this.btnOK.Text = "Register";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtRegistrationAccess3
            // 
            this.txtRegistrationAccess3.Location = new System.Drawing.Point(268, 88);
            this.txtRegistrationAccess3.MaxLength = 8;
            this.txtRegistrationAccess3.Name = "txtRegistrationAccess3";
            this.txtRegistrationAccess3.Size = new System.Drawing.Size(82, 20);
            this.txtRegistrationAccess3.TabIndex = 10;
            // 
            // txtRegistrationAccess2
            // 
            this.txtRegistrationAccess2.Location = new System.Drawing.Point(181, 88);
            this.txtRegistrationAccess2.MaxLength = 8;
            this.txtRegistrationAccess2.Name = "txtRegistrationAccess2";
            this.txtRegistrationAccess2.Size = new System.Drawing.Size(82, 20);
            this.txtRegistrationAccess2.TabIndex = 9;
            // 
            // txtRegistrationAccess1
            // 
            this.txtRegistrationAccess1.Location = new System.Drawing.Point(94, 88);
            this.txtRegistrationAccess1.MaxLength = 8;
            this.txtRegistrationAccess1.Name = "txtRegistrationAccess1";
            this.txtRegistrationAccess1.Size = new System.Drawing.Size(82, 20);
            this.txtRegistrationAccess1.TabIndex = 8;
            // 
            // txtRegistrationAccess0
            // 
            this.txtRegistrationAccess0.Location = new System.Drawing.Point(7, 88);
            this.txtRegistrationAccess0.MaxLength = 8;
            this.txtRegistrationAccess0.Name = "txtRegistrationAccess0";
            this.txtRegistrationAccess0.Size = new System.Drawing.Size(82, 20);
            this.txtRegistrationAccess0.TabIndex = 7;
            // 
            // txtRequestCode3
            // 
            this.txtRequestCode3.Location = new System.Drawing.Point(268, 19);
            this.txtRequestCode3.MaxLength = 8;
            this.txtRequestCode3.Name = "txtRequestCode3";
            this.txtRequestCode3.ReadOnly = true;
            this.txtRequestCode3.Size = new System.Drawing.Size(82, 20);
            this.txtRequestCode3.TabIndex = 3;
            // 
            // txtRequestCode2
            // 
            this.txtRequestCode2.Location = new System.Drawing.Point(181, 19);
            this.txtRequestCode2.MaxLength = 8;
            this.txtRequestCode2.Name = "txtRequestCode2";
            this.txtRequestCode2.ReadOnly = true;
            this.txtRequestCode2.Size = new System.Drawing.Size(82, 20);
            this.txtRequestCode2.TabIndex = 2;
            // 
            // txtRequestCode1
            // 
            this.txtRequestCode1.Location = new System.Drawing.Point(94, 19);
            this.txtRequestCode1.MaxLength = 8;
            this.txtRequestCode1.Name = "txtRequestCode1";
            this.txtRequestCode1.ReadOnly = true;
            this.txtRequestCode1.Size = new System.Drawing.Size(82, 20);
            this.txtRequestCode1.TabIndex = 1;
            // 
            // txtRequestCode0
            // 
            this.txtRequestCode0.Location = new System.Drawing.Point(7, 19);
            this.txtRequestCode0.MaxLength = 8;
            this.txtRequestCode0.Name = "txtRequestCode0";
            this.txtRequestCode0.ReadOnly = true;
            this.txtRequestCode0.Size = new System.Drawing.Size(82, 20);
            this.txtRequestCode0.TabIndex = 0;
            // 
            // txtRequestCode4
            // 
            this.txtRequestCode4.Location = new System.Drawing.Point(7, 45);
            this.txtRequestCode4.MaxLength = 8;
            this.txtRequestCode4.Name = "txtRequestCode4";
            this.txtRequestCode4.ReadOnly = true;
            this.txtRequestCode4.Size = new System.Drawing.Size(82, 20);
            this.txtRequestCode4.TabIndex = 4;
            // 
            // pnlStartup
            // 
            this.pnlStartup.AutoSize = true;
            this.pnlStartup.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlStartup.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(78)))), ((int)(((byte)(135)))));
            this.pnlStartup.Controls.Add(this.lblStartUpStatus);
            this.pnlStartup.Controls.Add(this.progStartupBar);
            this.pnlStartup.Location = new System.Drawing.Point(3, 170);
            this.pnlStartup.Name = "pnlStartup";
            this.pnlStartup.Size = new System.Drawing.Size(359, 42);
            this.pnlStartup.TabIndex = 4;
            this.pnlStartup.Visible = false;
            // 
            // lblStartUpStatus
            // 
            this.lblStartUpStatus.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(78)))), ((int)(((byte)(135)))));
            this.lblStartUpStatus.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.lblStartUpStatus.Font = new System.Drawing.Font("Verdana", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStartUpStatus.ForeColor = System.Drawing.Color.White;
            this.lblStartUpStatus.Location = new System.Drawing.Point(3, 26);
            this.lblStartUpStatus.Name = "lblStartUpStatus";
            this.lblStartUpStatus.Size = new System.Drawing.Size(353, 16);
            this.lblStartUpStatus.TabIndex = 0;
            this.lblStartUpStatus.Text = "Loading module settings...";
            // 
            // progStartupBar
            // 
            this.progStartupBar.ForeColor = System.Drawing.Color.White;
            this.progStartupBar.Location = new System.Drawing.Point(3, 2);
            this.progStartupBar.Name = "progStartupBar";
            this.progStartupBar.Size = new System.Drawing.Size(353, 20);
            this.progStartupBar.TabIndex = 0;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Controls.Add(this.pnlStartup);
            this.flowLayoutPanel1.Controls.Add(this.pnlRegistration);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(365, 393);
            this.flowLayoutPanel1.TabIndex = 5;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.Controls.Add(this.lblVersion);
            this.panel1.Controls.Add(this.lblApp);
            this.panel1.Controls.Add(this.lblCopyright);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(359, 161);
            this.panel1.TabIndex = 0;
            // 
            // lblVersion
            // 
            this.lblVersion.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.ForeColor = System.Drawing.Color.White;
            this.lblVersion.Location = new System.Drawing.Point(155, 32);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(139, 23);
            this.lblVersion.TabIndex = 2;
            // 
            // lblApp
            // 
            this.lblApp.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblApp.ForeColor = System.Drawing.Color.White;
            this.lblApp.Location = new System.Drawing.Point(155, 9);
            this.lblApp.Name = "lblApp";
            this.lblApp.Size = new System.Drawing.Size(187, 23);
            this.lblApp.TabIndex = 1;
            // 
            // lblCopyright
            // 
            this.lblCopyright.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCopyright.ForeColor = System.Drawing.Color.White;
            this.lblCopyright.Location = new System.Drawing.Point(155, 55);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(139, 23);
            this.lblCopyright.TabIndex = 3;
            // 
            // lblRegistrationAccessCode
            // 
            this.lblRegistrationAccessCode.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRegistrationAccessCode.ForeColor = System.Drawing.Color.White;
            this.lblRegistrationAccessCode.Location = new System.Drawing.Point(13, 71);
            this.lblRegistrationAccessCode.Name = "lblRegistrationAccessCode";
            this.lblRegistrationAccessCode.Size = new System.Drawing.Size(139, 17);
            this.lblRegistrationAccessCode.TabIndex = 17;
            // 
            // lblRegistrationRequestCode
            // 
            this.lblRegistrationRequestCode.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRegistrationRequestCode.ForeColor = System.Drawing.Color.White;
            this.lblRegistrationRequestCode.Location = new System.Drawing.Point(13, 2);
            this.lblRegistrationRequestCode.Name = "lblRegistrationRequestCode";
            this.lblRegistrationRequestCode.Size = new System.Drawing.Size(139, 16);
            this.lblRegistrationRequestCode.TabIndex = 16;
            // 
            // AboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(78)))), ((int)(((byte)(135)))));
            this.ClientSize = new System.Drawing.Size(437, 453);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.Text = "AboutBox";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AboutBox_FormClosing);
            this.Load += new System.EventHandler(this.AboutBox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.pnlRegistration.ResumeLayout(false);
            this.pnlRegistration.PerformLayout();
            this.pnlStartup.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private TransparentLabel lblVersion;
        private TransparentLabel lblApp;
        private TransparentLabel lblCopyright;
        private System.Windows.Forms.Panel pnlRegistration;
        private System.Windows.Forms.TextBox txtRequestCode3;
        private System.Windows.Forms.TextBox txtRequestCode2;
        private System.Windows.Forms.TextBox txtRequestCode1;
        private TransparentLabel lblRegistrationRequestCode;
        private System.Windows.Forms.TextBox txtRequestCode0;
        private System.Windows.Forms.TextBox txtRegistrationAccess3;
        private System.Windows.Forms.TextBox txtRegistrationAccess1;
        private TransparentLabel lblRegistrationAccessCode;
        private System.Windows.Forms.TextBox txtRegistrationAccess0;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.TextBox txtRegistrationAccess2;
        private System.Windows.Forms.Panel pnlStartup;
        private System.Windows.Forms.Label lblStartUpStatus;
        private System.Windows.Forms.ProgressBar progStartupBar;
        private System.Windows.Forms.Button btnPasteAccessCode;
        private System.Windows.Forms.Button btnCopyRequestCode;
        private System.Windows.Forms.TextBox txtRequestCode5;
        private System.Windows.Forms.TextBox txtRegistrationAccess5;
        private System.Windows.Forms.TextBox txtRegistrationAccess4;
        private System.Windows.Forms.TextBox txtRequestCode4;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
    }
}
