namespace SmartFrame.Modules.HW.CAN
{
    partial class BaudrateGenerator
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaudrateGenerator));
            this.cmbPredefinedTimings = new System.Windows.Forms.ComboBox();
            this.txtGeneratedBaudrate = new System.Windows.Forms.TextBox();
            this.txtSJW = new System.Windows.Forms.TextBox();
            this.txtTSeg1 = new System.Windows.Forms.TextBox();
            this.lblPrescaler = new System.Windows.Forms.Label();
            this.lblSJW = new System.Windows.Forms.Label();
            this.lblTSeg1 = new System.Windows.Forms.Label();
            this.txtPrescaler = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.gbPreDefined = new System.Windows.Forms.GroupBox();
            this.gpDefine = new System.Windows.Forms.GroupBox();
            this.txtTSeg2 = new System.Windows.Forms.TextBox();
            this.gpChoosen = new System.Windows.Forms.GroupBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbAutoDetect = new System.Windows.Forms.GroupBox();
            this.chkEnableAuto = new System.Windows.Forms.CheckBox();
            this.chkCANFD = new System.Windows.Forms.CheckBox();
            this.gpDefineFD = new System.Windows.Forms.GroupBox();
            this.txtTSeg2FD = new System.Windows.Forms.TextBox();
            this.lblPrescalerFD = new System.Windows.Forms.Label();
            this.lblSJWFD = new System.Windows.Forms.Label();
            this.txtSJWFD = new System.Windows.Forms.TextBox();
            this.txtTSeg1FD = new System.Windows.Forms.TextBox();
            this.txtPrescalerFD = new System.Windows.Forms.TextBox();
            this.lblTSeg2FD = new System.Windows.Forms.Label();
            this.lblTSeg1FD = new System.Windows.Forms.Label();
            this.lblSeperator = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.gpPreDefinedFD = new System.Windows.Forms.GroupBox();
            this.cmbPredefinedTimingsFD = new System.Windows.Forms.ComboBox();
            this.gbPreDefined.SuspendLayout();
            this.gpDefine.SuspendLayout();
            this.gpChoosen.SuspendLayout();
            this.gbAutoDetect.SuspendLayout();
            this.gpDefineFD.SuspendLayout();
            this.gpPreDefinedFD.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbPredefinedTimings
            // 
            this.cmbPredefinedTimings.FormattingEnabled = true;
            this.cmbPredefinedTimings.Location = new System.Drawing.Point(6, 19);
            this.cmbPredefinedTimings.Name = "cmbPredefinedTimings";
            this.cmbPredefinedTimings.Size = new System.Drawing.Size(146, 21);
            this.cmbPredefinedTimings.TabIndex = 0;
            this.cmbPredefinedTimings.SelectionChangeCommitted += new System.EventHandler(this.cmbPredefinedTimings_SelectionChangeCommitted);
            // 
            // txtGeneratedBaudrate
            // 
            this.txtGeneratedBaudrate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                ((byte)0));
            this.txtGeneratedBaudrate.Location = new System.Drawing.Point(6, 19);
            this.txtGeneratedBaudrate.Name = "txtGeneratedBaudrate";
            this.txtGeneratedBaudrate.ReadOnly = true;
            this.txtGeneratedBaudrate.Size = new System.Drawing.Size(144, 20);
            this.txtGeneratedBaudrate.TabIndex = 3;
            // 
            // txtSJW
            // 
            this.txtSJW.Location = new System.Drawing.Point(45, 48);
            this.txtSJW.Name = "txtSJW";
            this.txtSJW.Size = new System.Drawing.Size(28, 20);
            this.txtSJW.TabIndex = 4;
            this.txtSJW.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // txtTSeg1
            // 
            this.txtTSeg1.Location = new System.Drawing.Point(122, 19);
            this.txtTSeg1.Name = "txtTSeg1";
            this.txtTSeg1.Size = new System.Drawing.Size(28, 20);
            this.txtTSeg1.TabIndex = 5;
            this.txtTSeg1.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // lblPrescaler
            // 
            this.lblPrescaler.AutoSize = true;
            this.lblPrescaler.Location = new System.Drawing.Point(3, 22);
            this.lblPrescaler.Name = "lblPrescaler";
            this.lblPrescaler.Size = new System.Drawing.Size(37, 13);
            this.lblPrescaler.TabIndex = 6;
            this.lblPrescaler.Text = "Presc:";
            // 
            // lblSJW
            // 
            this.lblSJW.AutoSize = true;
            this.lblSJW.Location = new System.Drawing.Point(6, 51);
            this.lblSJW.Name = "lblSJW";
            this.lblSJW.Size = new System.Drawing.Size(33, 13);
            this.lblSJW.TabIndex = 7;
            this.lblSJW.Text = "SJW:";
            // 
            // lblTSeg1
            // 
            this.lblTSeg1.AutoSize = true;
            this.lblTSeg1.Location = new System.Drawing.Point(82, 22);
            this.lblTSeg1.Name = "lblTSeg1";
            this.lblTSeg1.Size = new System.Drawing.Size(42, 13);
            this.lblTSeg1.TabIndex = 8;
            this.lblTSeg1.Text = "TSeg1:";
            // 
            // txtPrescaler
            // 
            this.txtPrescaler.Location = new System.Drawing.Point(45, 19);
            this.txtPrescaler.Name = "txtPrescaler";
            this.txtPrescaler.Size = new System.Drawing.Size(28, 20);
            this.txtPrescaler.TabIndex = 9;
            this.txtPrescaler.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(82, 51);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "TSeg2:";
            // 
            // gbPreDefined
            // 
            this.gbPreDefined.Controls.Add(this.cmbPredefinedTimings);
            this.gbPreDefined.Location = new System.Drawing.Point(12, 12);
            this.gbPreDefined.Name = "gbPreDefined";
            this.gbPreDefined.Size = new System.Drawing.Size(158, 46);
            this.gbPreDefined.TabIndex = 11;
            this.gbPreDefined.TabStop = false;
            this.gbPreDefined.Text = "Predefined CANTimings";
            // 
            // gpDefine
            // 
            this.gpDefine.Controls.Add(this.txtTSeg2);
            this.gpDefine.Controls.Add(this.lblPrescaler);
            this.gpDefine.Controls.Add(this.lblSJW);
            this.gpDefine.Controls.Add(this.txtSJW);
            this.gpDefine.Controls.Add(this.txtTSeg1);
            this.gpDefine.Controls.Add(this.txtPrescaler);
            this.gpDefine.Controls.Add(this.label3);
            this.gpDefine.Controls.Add(this.lblTSeg1);
            this.gpDefine.Location = new System.Drawing.Point(12, 64);
            this.gpDefine.Name = "gpDefine";
            this.gpDefine.Size = new System.Drawing.Size(158, 76);
            this.gpDefine.TabIndex = 12;
            this.gpDefine.TabStop = false;
            this.gpDefine.Text = "Define CANTiming";
            // 
            // txtTSeg2
            // 
            this.txtTSeg2.Location = new System.Drawing.Point(122, 48);
            this.txtTSeg2.Name = "txtTSeg2";
            this.txtTSeg2.Size = new System.Drawing.Size(28, 20);
            this.txtTSeg2.TabIndex = 11;
            this.txtTSeg2.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // gpChoosen
            // 
            this.gpChoosen.Controls.Add(this.txtGeneratedBaudrate);
            this.gpChoosen.Location = new System.Drawing.Point(12, 146);
            this.gpChoosen.Name = "gpChoosen";
            this.gpChoosen.Size = new System.Drawing.Size(158, 47);
            this.gpChoosen.TabIndex = 13;
            this.gpChoosen.TabStop = false;
            this.gpChoosen.Text = "Chosen  Baudrate";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(10, 451);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 14;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(91, 451);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // gbAutoDetect
            // 
            this.gbAutoDetect.Controls.Add(this.chkEnableAuto);
            this.gbAutoDetect.Location = new System.Drawing.Point(12, 199);
            this.gbAutoDetect.Name = "gbAutoDetect";
            this.gbAutoDetect.Size = new System.Drawing.Size(158, 47);
            this.gbAutoDetect.TabIndex = 14;
            this.gbAutoDetect.TabStop = false;
            this.gbAutoDetect.Text = "Auto CANTiming Detection";
            // 
            // chkEnableAuto
            // 
            this.chkEnableAuto.AutoSize = true;
            this.chkEnableAuto.Location = new System.Drawing.Point(14, 19);
            this.chkEnableAuto.Name = "chkEnableAuto";
            this.chkEnableAuto.Size = new System.Drawing.Size(59, 17);
            this.chkEnableAuto.TabIndex = 0;
            this.chkEnableAuto.Text = "Enable";
            this.chkEnableAuto.UseVisualStyleBackColor = true;
            this.chkEnableAuto.CheckedChanged += new System.EventHandler(this.chkEnableAuto_CheckedChanged);
            // 
            // chkCANFD
            // 
            this.chkCANFD.AutoSize = true;
            this.chkCANFD.Location = new System.Drawing.Point(10, 288);
            this.chkCANFD.Name = "chkCANFD";
            this.chkCANFD.Size = new System.Drawing.Size(101, 17);
            this.chkCANFD.TabIndex = 16;
            this.chkCANFD.Text = "Enable CAN FD";
            this.chkCANFD.UseVisualStyleBackColor = true;
            this.chkCANFD.CheckedChanged += new System.EventHandler(this.OncbCANFDChanged);
            // 
            // gpDefineFD
            // 
            this.gpDefineFD.Controls.Add(this.txtTSeg2FD);
            this.gpDefineFD.Controls.Add(this.lblPrescalerFD);
            this.gpDefineFD.Controls.Add(this.lblSJWFD);
            this.gpDefineFD.Controls.Add(this.txtSJWFD);
            this.gpDefineFD.Controls.Add(this.txtTSeg1FD);
            this.gpDefineFD.Controls.Add(this.txtPrescalerFD);
            this.gpDefineFD.Controls.Add(this.lblTSeg2FD);
            this.gpDefineFD.Controls.Add(this.lblTSeg1FD);
            this.gpDefineFD.Location = new System.Drawing.Point(12, 363);
            this.gpDefineFD.Name = "gpDefineFD";
            this.gpDefineFD.Size = new System.Drawing.Size(158, 76);
            this.gpDefineFD.TabIndex = 13;
            this.gpDefineFD.TabStop = false;
            this.gpDefineFD.Text = "Define CANTiming";
            // 
            // txtTSeg2FD
            // 
            this.txtTSeg2FD.Location = new System.Drawing.Point(122, 48);
            this.txtTSeg2FD.Name = "txtTSeg2FD";
            this.txtTSeg2FD.ReadOnly = true;
            this.txtTSeg2FD.Size = new System.Drawing.Size(28, 20);
            this.txtTSeg2FD.TabIndex = 11;
            this.txtTSeg2FD.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // lblPrescalerFD
            // 
            this.lblPrescalerFD.AutoSize = true;
            this.lblPrescalerFD.Location = new System.Drawing.Point(3, 22);
            this.lblPrescalerFD.Name = "lblPrescalerFD";
            this.lblPrescalerFD.Size = new System.Drawing.Size(37, 13);
            this.lblPrescalerFD.TabIndex = 6;
            this.lblPrescalerFD.Text = "Presc:";
            // 
            // lblSJWFD
            // 
            this.lblSJWFD.AutoSize = true;
            this.lblSJWFD.Location = new System.Drawing.Point(6, 51);
            this.lblSJWFD.Name = "lblSJWFD";
            this.lblSJWFD.Size = new System.Drawing.Size(33, 13);
            this.lblSJWFD.TabIndex = 7;
            this.lblSJWFD.Text = "SJW:";
            // 
            // txtSJWFD
            // 
            this.txtSJWFD.Location = new System.Drawing.Point(45, 48);
            this.txtSJWFD.Name = "txtSJWFD";
            this.txtSJWFD.ReadOnly = true;
            this.txtSJWFD.Size = new System.Drawing.Size(28, 20);
            this.txtSJWFD.TabIndex = 4;
            this.txtSJWFD.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // txtTSeg1FD
            // 
            this.txtTSeg1FD.Location = new System.Drawing.Point(122, 19);
            this.txtTSeg1FD.Name = "txtTSeg1FD";
            this.txtTSeg1FD.ReadOnly = true;
            this.txtTSeg1FD.Size = new System.Drawing.Size(28, 20);
            this.txtTSeg1FD.TabIndex = 5;
            this.txtTSeg1FD.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // txtPrescalerFD
            // 
            this.txtPrescalerFD.Location = new System.Drawing.Point(45, 19);
            this.txtPrescalerFD.Name = "txtPrescalerFD";
            this.txtPrescalerFD.ReadOnly = true;
            this.txtPrescalerFD.Size = new System.Drawing.Size(28, 20);
            this.txtPrescalerFD.TabIndex = 9;
            this.txtPrescalerFD.TextChanged += new System.EventHandler(this.txtTimingValue_TextChanged);
            // 
            // lblTSeg2FD
            // 
            this.lblTSeg2FD.AutoSize = true;
            this.lblTSeg2FD.Location = new System.Drawing.Point(82, 51);
            this.lblTSeg2FD.Name = "lblTSeg2FD";
            this.lblTSeg2FD.Size = new System.Drawing.Size(42, 13);
            this.lblTSeg2FD.TabIndex = 10;
            this.lblTSeg2FD.Text = "TSeg2:";
            // 
            // lblTSeg1FD
            // 
            this.lblTSeg1FD.AutoSize = true;
            this.lblTSeg1FD.Location = new System.Drawing.Point(82, 22);
            this.lblTSeg1FD.Name = "lblTSeg1FD";
            this.lblTSeg1FD.Size = new System.Drawing.Size(42, 13);
            this.lblTSeg1FD.TabIndex = 8;
            this.lblTSeg1FD.Text = "TSeg1:";
            // 
            // lblSeperator
            // 
            this.lblSeperator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSeperator.Location = new System.Drawing.Point(-1, 253);
            this.lblSeperator.Name = "lblSeperator";
            this.lblSeperator.Size = new System.Drawing.Size(185, 2);
            this.lblSeperator.TabIndex = 18;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 263);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(87, 13);
            this.label6.TabIndex = 19;
            this.label6.Text = "CAN FD Settings";
            // 
            // label7
            // 
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label7.Location = new System.Drawing.Point(-1, 445);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(185, 2);
            this.label7.TabIndex = 20;
            // 
            // gpPreDefinedFD
            // 
            this.gpPreDefinedFD.Controls.Add(this.cmbPredefinedTimingsFD);
            this.gpPreDefinedFD.Location = new System.Drawing.Point(12, 311);
            this.gpPreDefinedFD.Name = "gpPreDefinedFD";
            this.gpPreDefinedFD.Size = new System.Drawing.Size(158, 46);
            this.gpPreDefinedFD.TabIndex = 12;
            this.gpPreDefinedFD.TabStop = false;
            this.gpPreDefinedFD.Text = "Predefined CANTimings";
            // 
            // cmbPredefinedTimingsFD
            // 
            this.cmbPredefinedTimingsFD.FormattingEnabled = true;
            this.cmbPredefinedTimingsFD.Location = new System.Drawing.Point(6, 19);
            this.cmbPredefinedTimingsFD.Name = "cmbPredefinedTimingsFD";
            this.cmbPredefinedTimingsFD.Size = new System.Drawing.Size(146, 21);
            this.cmbPredefinedTimingsFD.TabIndex = 0;
            this.cmbPredefinedTimingsFD.SelectedIndexChanged += new System.EventHandler(this.cmbPredefinedTimingsFD_SelectionChangeCommitted);
            // 
            // BaudrateGenerator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(183, 483);
            this.Controls.Add(this.gpPreDefinedFD);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.gpDefineFD);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.lblSeperator);
            this.Controls.Add(this.chkCANFD);
            this.Controls.Add(this.gbAutoDetect);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gpChoosen);
            this.Controls.Add(this.gpDefine);
            this.Controls.Add(this.gbPreDefined);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BaudrateGenerator";
            this.Text = "BaudrateGenerator";
            this.Load += new System.EventHandler(this.BaudrateGenerator_Load);
            this.gbPreDefined.ResumeLayout(false);
            this.gpDefine.ResumeLayout(false);
            this.gpDefine.PerformLayout();
            this.gpChoosen.ResumeLayout(false);
            this.gpChoosen.PerformLayout();
            this.gbAutoDetect.ResumeLayout(false);
            this.gbAutoDetect.PerformLayout();
            this.gpDefineFD.ResumeLayout(false);
            this.gpDefineFD.PerformLayout();
            this.gpPreDefinedFD.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.ComboBox cmbPredefinedTimings;
        private System.Windows.Forms.TextBox txtGeneratedBaudrate;
        private System.Windows.Forms.TextBox txtSJW;
        private System.Windows.Forms.TextBox txtTSeg1;
        private System.Windows.Forms.Label lblPrescaler;
        private System.Windows.Forms.Label lblSJW;
        private System.Windows.Forms.Label lblTSeg1;
        private System.Windows.Forms.TextBox txtPrescaler;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox gbPreDefined;
        private System.Windows.Forms.GroupBox gpDefine;
        private System.Windows.Forms.TextBox txtTSeg2;
        private System.Windows.Forms.GroupBox gpChoosen;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox gbAutoDetect;
        private System.Windows.Forms.CheckBox chkEnableAuto;
        private System.Windows.Forms.CheckBox chkCANFD;
        private System.Windows.Forms.GroupBox gpDefineFD;
        private System.Windows.Forms.TextBox txtTSeg2FD;
        private System.Windows.Forms.Label lblPrescalerFD;
        private System.Windows.Forms.Label lblSJWFD;
        private System.Windows.Forms.TextBox txtSJWFD;
        private System.Windows.Forms.TextBox txtTSeg1FD;
        private System.Windows.Forms.TextBox txtPrescalerFD;
        private System.Windows.Forms.Label lblTSeg2FD;
        private System.Windows.Forms.Label lblTSeg1FD;
        private System.Windows.Forms.Label lblSeperator;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox gpPreDefinedFD;
        private System.Windows.Forms.ComboBox cmbPredefinedTimingsFD;
    }
}
