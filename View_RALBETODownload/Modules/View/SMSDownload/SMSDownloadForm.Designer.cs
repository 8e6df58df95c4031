using System;
using System.Windows.Forms;
using System.ComponentModel;
using SmartFrame.App.View;
using SmartFrame.App.Controls.Grid;

namespace SmartFrame.Modules.View.SMSDownload
{
    partial class SMSDownloadForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.Label lblStatus;
        
        private Panel panel1;
        internal System.Windows.Forms.ProgressBar progressBar1;
        internal System.Windows.Forms.TextBox txtFileName;
        private TabControl ModeSel;
        private TabPage SensorPage;
        private ComboBox cmbDeviceType;
        private TabPage SNPage;
        private TextBox txtSN;
        private TabPage ManualPage;
        private CheckBox UATBox;
        private CheckBox J2SCBox;
        private ComboBox cmbDeviceNumber;
        private Label lblVersion;
        private ComboBox cmbCANNumber;
        private Label lblDevice;
        private Label lblCAN;
        internal DynamicColumnDataGridControl gridDataBlocks;
        internal System.Windows.Forms.Button btnStartDL;
        internal System.Windows.Forms.Button btnChooseFile;
        internal System.Windows.Forms.Button btnCancelDL;
        internal System.Windows.Forms.ComboBox cbbDownloadDst;
        private Label lblDownloadDst;
        

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                if (settings != null)
                {
                    settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged);
                }
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.txtFileName = new System.Windows.Forms.TextBox();
			this.btnChooseFile = new System.Windows.Forms.Button();
			this.btnStartDL = new System.Windows.Forms.Button();
			this.lblStatus = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnCancelDL = new System.Windows.Forms.Button();
			this.ModeSel = new System.Windows.Forms.TabControl();
			this.SensorPage = new System.Windows.Forms.TabPage();
			this.cmbDeviceType = new System.Windows.Forms.ComboBox();
			this.SNPage = new System.Windows.Forms.TabPage();
			this.txtSN = new System.Windows.Forms.TextBox();
			this.ManualPage = new System.Windows.Forms.TabPage();
			this.UATBox = new System.Windows.Forms.CheckBox();
			this.J2SCBox = new System.Windows.Forms.CheckBox();
			this.cmbDeviceNumber = new System.Windows.Forms.ComboBox();
			this.lblVersion = new System.Windows.Forms.Label();
			this.cmbCANNumber = new System.Windows.Forms.ComboBox();
			this.lblDevice = new System.Windows.Forms.Label();
			this.lblCAN = new System.Windows.Forms.Label();
			this.gridDataBlocks = new SmartFrame.App.Controls.Grid.DynamicColumnDataGridControl();
			this.cbbDownloadDst = new System.Windows.Forms.ComboBox();
			this.lblDownloadDst = new System.Windows.Forms.Label();
			this.panel1.SuspendLayout();
			this.ModeSel.SuspendLayout();
			this.SensorPage.SuspendLayout();
			this.SNPage.SuspendLayout();
			this.ManualPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.progressBar1.Location = new System.Drawing.Point(9, 339);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(663, 23);
			this.progressBar1.TabIndex = 14;
			// 
			// txtFileName
			// 
			this.txtFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFileName.Location = new System.Drawing.Point(12, 14);
			this.txtFileName.Name = "txtFileName";
			this.txtFileName.ReadOnly = true;
			this.txtFileName.Size = new System.Drawing.Size(579, 20);
			this.txtFileName.TabIndex = 25;
			this.txtFileName.TextAlign = HorizontalAlignment.Right;
			// 
			// btnChooseFile
			// 
			this.btnChooseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnChooseFile.Location = new System.Drawing.Point(597, 12);
			this.btnChooseFile.Name = "btnChooseFile";
			this.btnChooseFile.Size = new System.Drawing.Size(75, 23);
			this.btnChooseFile.TabIndex = 16;
			this.btnChooseFile.Text = global::SmartFrame.Modules.View.SMSDownload.Properties.Resources.btnChooseFile;
			this.btnChooseFile.UseVisualStyleBackColor = true;
			this.btnChooseFile.Click += new System.EventHandler(this.btnChooseFile_Click);
			// 
			// btnStartDL
			// 
			this.btnStartDL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnStartDL.Location = new System.Drawing.Point(577, 313);
			this.btnStartDL.Name = "btnStartDL";
			this.btnStartDL.Size = new System.Drawing.Size(95, 23);
			this.btnStartDL.TabIndex = 17;
			this.btnStartDL.Text = global::SmartFrame.Modules.View.SMSDownload.Properties.Resources.btnStartDownload;
			this.btnStartDL.UseVisualStyleBackColor = true;
			// 
			// lblStatus
			// 
			this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblStatus.Location = new System.Drawing.Point(13, 313);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(461, 23);
			this.lblStatus.TabIndex = 4;
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnCancelDL);
			this.panel1.Controls.Add(this.ModeSel);
			this.panel1.Controls.Add(this.cmbDeviceNumber);
			this.panel1.Controls.Add(this.lblVersion);
			this.panel1.Controls.Add(this.cmbCANNumber);
			this.panel1.Controls.Add(this.lblDevice);
			this.panel1.Controls.Add(this.lblCAN);
			this.panel1.Controls.Add(this.gridDataBlocks);
			this.panel1.Controls.Add(this.lblStatus);
			this.panel1.Controls.Add(this.btnStartDL);
			this.panel1.Controls.Add(this.btnChooseFile);
			this.panel1.Controls.Add(this.txtFileName);
			this.panel1.Controls.Add(this.progressBar1);
			this.panel1.Controls.Add(this.cbbDownloadDst);
			this.panel1.Controls.Add(this.lblDownloadDst);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(684, 377);
			this.panel1.TabIndex = 13;
			// 
			// btnCancelDL
			// 
			this.btnCancelDL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancelDL.Enabled = false;
			this.btnCancelDL.Location = new System.Drawing.Point(464, 313);
			this.btnCancelDL.Name = "btnCancelDL";
			this.btnCancelDL.Size = new System.Drawing.Size(107, 23);
			this.btnCancelDL.TabIndex = 24;
			this.btnCancelDL.Text = global::SmartFrame.Modules.View.SMSDownload.Properties.Resources.Cancel_Download;
			this.btnCancelDL.UseVisualStyleBackColor = true;
			// 
			// ModeSel
			// 
			this.ModeSel.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.ModeSel.Controls.Add(this.SensorPage);
			this.ModeSel.Controls.Add(this.SNPage);
			this.ModeSel.Controls.Add(this.ManualPage);
			this.ModeSel.Location = new System.Drawing.Point(293, 39);
			this.ModeSel.Name = "ModeSel";
			this.ModeSel.SelectedIndex = 0;
			this.ModeSel.ShowToolTips = true;
			this.ModeSel.Size = new System.Drawing.Size(181, 54);
			this.ModeSel.TabIndex = 23;
			this.ModeSel.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tabCModeSel_Selecting);
			// 
			// SensorPage
			// 
			this.SensorPage.Controls.Add(this.cmbDeviceType);
			this.SensorPage.Location = new System.Drawing.Point(4, 25);
			this.SensorPage.Name = "SensorPage";
			this.SensorPage.Padding = new System.Windows.Forms.Padding(3);
			this.SensorPage.Size = new System.Drawing.Size(173, 25);
			this.SensorPage.TabIndex = 0;
			this.SensorPage.UseVisualStyleBackColor = true;
			// 
			// cmbDeviceType
			// 
			this.cmbDeviceType.BackColor = System.Drawing.SystemColors.Window;
			this.cmbDeviceType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbDeviceType.FormattingEnabled = true;
			this.cmbDeviceType.Location = new System.Drawing.Point(6, 2);
			this.cmbDeviceType.MaxDropDownItems = 16;
			this.cmbDeviceType.Name = "cmbDeviceType";
			this.cmbDeviceType.Size = new System.Drawing.Size(154, 21);
			this.cmbDeviceType.TabIndex = 0;
			this.cmbDeviceType.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbDeviceType_DrawItem);
			this.cmbDeviceType.DropDown += new System.EventHandler(this.cmbDeviceType_DropDown);
			this.cmbDeviceType.SelectedIndexChanged += new System.EventHandler(this.cmbDeviceType_SelectedIndexChanged);
			this.cmbDeviceType.SelectionChangeCommitted += new System.EventHandler(this.cmbDeviceType_SelectionChangedCommitted);
			this.cmbDeviceType.Validated += new System.EventHandler(this.cmbDeviceType_Validated);
			// 
			// SNPage
			// 
			this.SNPage.Controls.Add(this.txtSN);
			this.SNPage.Location = new System.Drawing.Point(4, 25);
			this.SNPage.Name = "SNPage";
			this.SNPage.Padding = new System.Windows.Forms.Padding(3);
			this.SNPage.Size = new System.Drawing.Size(215, 25);
			this.SNPage.TabIndex = 1;
			this.SNPage.UseVisualStyleBackColor = true;
			// 
			// txtSN
			// 
			this.txtSN.Location = new System.Drawing.Point(6, 3);
			this.txtSN.Name = "txtSN";
			this.txtSN.Size = new System.Drawing.Size(135, 20);
			this.txtSN.TabIndex = 1;
			this.txtSN.Validated += new System.EventHandler(this.txtSN_Validated);
			// 
			// ManualPage
			// 
			this.ManualPage.Controls.Add(this.UATBox);
			this.ManualPage.Controls.Add(this.J2SCBox);
			this.ManualPage.Location = new System.Drawing.Point(4, 25);
			this.ManualPage.Name = "ManualPage";
			this.ManualPage.Padding = new System.Windows.Forms.Padding(3);
			this.ManualPage.Size = new System.Drawing.Size(215, 25);
			this.ManualPage.TabIndex = 2;
			this.ManualPage.UseVisualStyleBackColor = true;
			// 
			// UATBox
			// 
			this.UATBox.AutoSize = true;
			this.UATBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.UATBox.Location = new System.Drawing.Point(94, 3);
			this.UATBox.Name = "UATBox";
			this.UATBox.Size = new System.Drawing.Size(45, 17);
			this.UATBox.TabIndex = 1;
			this.UATBox.Text = "UAT";
			this.UATBox.UseVisualStyleBackColor = true;
			this.UATBox.CheckedChanged += new System.EventHandler(this.UATBox_CheckedChanged);
			// 
			// J2SCBox
			// 
			this.J2SCBox.AutoSize = true;
			this.J2SCBox.Checked = true;
			this.J2SCBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.J2SCBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.J2SCBox.Location = new System.Drawing.Point(15, 3);
			this.J2SCBox.Name = "J2SCBox";
			this.J2SCBox.Size = new System.Drawing.Size(48, 17);
			this.J2SCBox.TabIndex = 0;
			this.J2SCBox.Text = "J2SC";
			this.J2SCBox.UseVisualStyleBackColor = true;
			this.J2SCBox.CheckedChanged += new System.EventHandler(this.J2SCBox_CheckedChanged);
			// 
			// cmbDeviceNumber
			// 
			this.cmbDeviceNumber.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbDeviceNumber.FormattingEnabled = true;
			this.cmbDeviceNumber.Location = new System.Drawing.Point(63, 67);
			this.cmbDeviceNumber.Name = "cmbDeviceNumber";
			this.cmbDeviceNumber.Size = new System.Drawing.Size(122, 21);
			this.cmbDeviceNumber.TabIndex = 13;
			this.cmbDeviceNumber.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbDeviceNumber_DrawItem);
			this.cmbDeviceNumber.DropDown += new System.EventHandler(this.cmbDeviceNumber_DropDown);
			this.cmbDeviceNumber.SelectedIndexChanged += new System.EventHandler(this.cmbDeviceNumber_SelectedIndexChanged);
			this.cmbDeviceNumber.SelectionChangeCommitted += new System.EventHandler(this.cmbDeviceNumber_SelectionChangeCommitted);
			this.cmbDeviceNumber.Validated += new System.EventHandler(this.cmbDeviceNumber_Validated);
			// 
			// lblVersion
			// 
			this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblVersion.AutoSize = true;
			this.lblVersion.Location = new System.Drawing.Point(421, 318);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(37, 13);
			this.lblVersion.TabIndex = 22;
			this.lblVersion.Text = "V0.XX";
			// 
			// cmbCANNumber
			// 
			this.cmbCANNumber.FormattingEnabled = true;
			this.cmbCANNumber.Location = new System.Drawing.Point(63, 38);
			this.cmbCANNumber.Name = "cmbCANNumber";
			this.cmbCANNumber.Size = new System.Drawing.Size(224, 21);
			this.cmbCANNumber.TabIndex = 21;
			this.cmbCANNumber.DropDown += new System.EventHandler(this.cmbCANNumber_DropDown);
			this.cmbCANNumber.SelectionChangeCommitted += new System.EventHandler(this.cmbCANNumber_SelectionChangeCommitted);
			// 
			// lblDevice
			// 
			this.lblDevice.AutoSize = true;
			this.lblDevice.Location = new System.Drawing.Point(13, 70);
			this.lblDevice.Name = "lblDevice";
			this.lblDevice.Size = new System.Drawing.Size(44, 13);
			this.lblDevice.TabIndex = 20;
			this.lblDevice.Text = "Device:";
			// 
			// lblCAN
			// 
			this.lblCAN.AutoSize = true;
			this.lblCAN.Location = new System.Drawing.Point(13, 41);
			this.lblCAN.Name = "lblCAN";
			this.lblCAN.Size = new System.Drawing.Size(35, 13);
			this.lblCAN.TabIndex = 19;
			this.lblCAN.Text = "CAN: ";
			// 
			// gridDataBlocks
			// 
			this.gridDataBlocks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
			this.gridDataBlocks.ListItemType = null;
			this.gridDataBlocks.Location = new System.Drawing.Point(9, 99);
			this.gridDataBlocks.Name = "gridDataBlocks";
			this.gridDataBlocks.Size = new System.Drawing.Size(663, 211);
			this.gridDataBlocks.TabIndex = 18;
			// 
			// cbbDownloadDst
			// 
			this.cbbDownloadDst.FormattingEnabled = true;
			this.cbbDownloadDst.Location = new System.Drawing.Point(542, 64);
			this.cbbDownloadDst.Name = "cbbDownloadDst";
			this.cbbDownloadDst.Size = new System.Drawing.Size(131, 21);
			this.cbbDownloadDst.TabIndex = 27;
			this.cbbDownloadDst.Visible = false;
			this.cbbDownloadDst.DropDown += new System.EventHandler(this.cbbDownloadDst_DropDown);
			this.cbbDownloadDst.SelectedValueChanged += new System.EventHandler(this.lbDownloadDst_SelectedValueChanged);
			// 
			// lblDownloadDst
			// 
			this.lblDownloadDst.AutoSize = true;
			this.lblDownloadDst.Location = new System.Drawing.Point(476, 69);
			this.lblDownloadDst.Name = "lblDownloadDst";
			this.lblDownloadDst.Size = new System.Drawing.Size(63, 13);
			this.lblDownloadDst.TabIndex = 26;
			this.lblDownloadDst.Text = "Destination:";
			this.lblDownloadDst.Visible = false;
			// 
			// SMSDownloadForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(684, 377);
			this.Controls.Add(this.panel1);
			this.Name = "SMSDownloadForm";
			this.Load += new System.EventHandler(this.SMSDownloadForm_Load);
			this.Shown += new System.EventHandler(this.SMSDownloadForm_Shown);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ModeSel.ResumeLayout(false);
			this.SensorPage.ResumeLayout(false);
			this.SNPage.ResumeLayout(false);
			this.SNPage.PerformLayout();
			this.ManualPage.ResumeLayout(false);
			this.ManualPage.PerformLayout();
			this.ResumeLayout(false);

        }
        #endregion

    }
}
