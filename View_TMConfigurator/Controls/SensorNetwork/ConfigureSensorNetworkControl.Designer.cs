using System.Windows.Forms;
namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork
{
    partial class ConfigureSensorNetworkControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.NumericUpDown nudXPos;
        private System.Windows.Forms.GroupBox grpSensorPosition;
        private System.Windows.Forms.GroupBox grpSensorInfo;
        private System.Windows.Forms.CheckBox chkShowInfoBox;
        private System.Windows.Forms.Label lblYPos;
        private System.Windows.Forms.Label lblUnitLen1;
        internal System.Windows.Forms.NumericUpDown nudYPos;
        private System.Windows.Forms.Label lblXPos;
        private System.Windows.Forms.Label lblUnitLen2;
        private System.Windows.Forms.Label lblOriUnit;
        internal System.Windows.Forms.NumericUpDown nudOri;
        private System.Windows.Forms.Label lblXOri;
        private System.Windows.Forms.Button btnUpdateFWVersion;
        private System.Windows.Forms.Label lblOnBus;
        private System.Windows.Forms.NumericUpDown nudCANBus;
        private System.Windows.Forms.NumericUpDown nudSensorID;
        private System.Windows.Forms.Label lblSensorID;
        private System.Windows.Forms.GroupBox grpCoProcessorSettings;
        private WPF.Controls.CustomElementHost customElementHost1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.NumericUpDown nudCoProID;
        private System.Windows.Forms.Label lblCoProID;
        private System.Windows.Forms.ComboBox cbUnitType;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.TextBox tbSerialNr;
        private System.Windows.Forms.Label lblSN;
        internal EthernetControlWPF ethernetControlWPF1;
        private System.Windows.Forms.Label label1;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.nudXPos = new System.Windows.Forms.NumericUpDown();
            this.grpSensorPosition = new System.Windows.Forms.GroupBox();
            this.tbSerialNr = new System.Windows.Forms.TextBox();
            this.lblSN = new System.Windows.Forms.Label();
            this.cbUnitType = new System.Windows.Forms.ComboBox();
            this.lblType = new System.Windows.Forms.Label();
            this.nudSensorID = new System.Windows.Forms.NumericUpDown();
            this.lblSensorID = new System.Windows.Forms.Label();
            this.nudCANBus = new System.Windows.Forms.NumericUpDown();
            this.lblOnBus = new System.Windows.Forms.Label();
            this.lblOriUnit = new System.Windows.Forms.Label();
            this.nudOri = new System.Windows.Forms.NumericUpDown();
            this.lblXOri = new System.Windows.Forms.Label();
            this.lblYPos = new System.Windows.Forms.Label();
            this.lblUnitLen1 = new System.Windows.Forms.Label();
            this.nudYPos = new System.Windows.Forms.NumericUpDown();
            this.lblXPos = new System.Windows.Forms.Label();
            this.lblUnitLen2 = new System.Windows.Forms.Label();
            this.grpSensorInfo = new System.Windows.Forms.GroupBox();
            this.btnUpdateFWVersion = new System.Windows.Forms.Button();
            this.chkShowInfoBox = new System.Windows.Forms.CheckBox();
            this.grpCoProcessorSettings = new System.Windows.Forms.GroupBox();
            this.nudCoProID = new System.Windows.Forms.NumericUpDown();
            this.lblCoProID = new System.Windows.Forms.Label();
            this.customElementHost1 = new WPF.Controls.CustomElementHost();
            this.ethernetControlWPF1 = new EthernetControlWPF();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nudXPos)).BeginInit();
            this.grpSensorPosition.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSensorID)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCANBus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOri)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudYPos)).BeginInit();
            this.grpSensorInfo.SuspendLayout();
            this.grpCoProcessorSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCoProID)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // nudXPos
            // 
            this.nudXPos.DecimalPlaces = 1;
            this.nudXPos.Location = new System.Drawing.Point(58, 19);
            this.nudXPos.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudXPos.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.nudXPos.Name = "nudXPos";
            this.nudXPos.Size = new System.Drawing.Size(59, 20);
            this.nudXPos.TabIndex = 2;
            this.nudXPos.ValueChanged += new System.EventHandler(this.numXPos_ValueChanged);
            // 
            // grpSensorPosition
            // 
            this.grpSensorPosition.Controls.Add(this.label1);
            this.grpSensorPosition.Controls.Add(this.tbSerialNr);
            this.grpSensorPosition.Controls.Add(this.lblSN);
            this.grpSensorPosition.Controls.Add(this.cbUnitType);
            this.grpSensorPosition.Controls.Add(this.lblType);
            this.grpSensorPosition.Controls.Add(this.nudSensorID);
            this.grpSensorPosition.Controls.Add(this.lblSensorID);
            this.grpSensorPosition.Controls.Add(this.nudCANBus);
            this.grpSensorPosition.Controls.Add(this.lblOnBus);
            this.grpSensorPosition.Controls.Add(this.lblOriUnit);
            this.grpSensorPosition.Controls.Add(this.nudOri);
            this.grpSensorPosition.Controls.Add(this.lblXOri);
            this.grpSensorPosition.Controls.Add(this.lblYPos);
            this.grpSensorPosition.Controls.Add(this.lblUnitLen1);
            this.grpSensorPosition.Controls.Add(this.nudYPos);
            this.grpSensorPosition.Controls.Add(this.lblXPos);
            this.grpSensorPosition.Controls.Add(this.lblUnitLen2);
            this.grpSensorPosition.Controls.Add(this.nudXPos);
            this.grpSensorPosition.Location = new System.Drawing.Point(3, 93);
            this.grpSensorPosition.Name = "grpSensorPosition";
            this.grpSensorPosition.Size = new System.Drawing.Size(143, 218);
            this.grpSensorPosition.TabIndex = 7;
            this.grpSensorPosition.TabStop = false;
            this.grpSensorPosition.Text = "Sensor Position";
            // 
            // tbSerialNr
            // 
            this.tbSerialNr.Location = new System.Drawing.Point(59, 164);
            this.tbSerialNr.Name = "tbSerialNr";
            this.tbSerialNr.Size = new System.Drawing.Size(78, 20);
            this.tbSerialNr.TabIndex = 22;
            this.tbSerialNr.TextChanged += new System.EventHandler(this.OnSerialNrTextChanged);
            // 
            // lblSN
            // 
            this.lblSN.AutoSize = true;
            this.lblSN.Location = new System.Drawing.Point(6, 167);
            this.lblSN.Name = "lblSN";
            this.lblSN.Size = new System.Drawing.Size(33, 13);
            this.lblSN.TabIndex = 21;
            this.lblSN.Text = "Serial";
            // 
            // cbUnitType
            // 
            this.cbUnitType.FormattingEnabled = true;
            this.cbUnitType.Location = new System.Drawing.Point(58, 190);
            this.cbUnitType.Name = "cbUnitType";
            this.cbUnitType.Size = new System.Drawing.Size(79, 21);
            this.cbUnitType.TabIndex = 20;
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(6, 193);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(31, 13);
            this.lblType.TabIndex = 19;
            this.lblType.Text = "Type";
            // 
            // nudSensorID
            // 
            this.nudSensorID.Location = new System.Drawing.Point(78, 135);
            this.nudSensorID.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudSensorID.Name = "nudSensorID";
            this.nudSensorID.Size = new System.Drawing.Size(39, 20);
            this.nudSensorID.TabIndex = 18;
            this.nudSensorID.ValueChanged += new System.EventHandler(this.nudDeviceID_ValueChanged);
            // 
            // lblSensorID
            // 
            this.lblSensorID.AutoSize = true;
            this.lblSensorID.Location = new System.Drawing.Point(6, 137);
            this.lblSensorID.Name = "lblSensorID";
            this.lblSensorID.Size = new System.Drawing.Size(57, 13);
            this.lblSensorID.TabIndex = 17;
            this.lblSensorID.Text = "Sensor ID:";
            // 
            // nudCANBus
            // 
            this.nudCANBus.Location = new System.Drawing.Point(78, 109);
            this.nudCANBus.Maximum = new decimal(new int[] {
            -2147473649,
            0,
            0,
            0});
            this.nudCANBus.Name = "nudCANBus";
            this.nudCANBus.Size = new System.Drawing.Size(39, 20);
            this.nudCANBus.TabIndex = 16;
            this.nudCANBus.ValueChanged += new System.EventHandler(this.nudCANBus_ValueChanged);
            // 
            // lblOnBus
            // 
            this.lblOnBus.AutoSize = true;
            this.lblOnBus.Location = new System.Drawing.Point(6, 112);
            this.lblOnBus.Name = "lblOnBus";
            this.lblOnBus.Size = new System.Drawing.Size(70, 13);
            this.lblOnBus.TabIndex = 15;
            this.lblOnBus.Text = "On CAN Bus:";
            // 
            // lblOriUnit
            // 
            this.lblOriUnit.AutoSize = true;
            this.lblOriUnit.Location = new System.Drawing.Point(120, 85);
            this.lblOriUnit.Name = "lblOriUnit";
            this.lblOriUnit.Size = new System.Drawing.Size(17, 13);
            this.lblOriUnit.TabIndex = 13;
            this.lblOriUnit.Text = "[°]";
            // 
            // nudOri
            // 
            this.nudOri.DecimalPlaces = 2;
            this.nudOri.Location = new System.Drawing.Point(58, 83);
            this.nudOri.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.nudOri.Name = "nudOri";
            this.nudOri.Size = new System.Drawing.Size(59, 20);
            this.nudOri.TabIndex = 12;
            this.nudOri.ValueChanged += new System.EventHandler(this.numOri_ValueChanged);
            // 
            // lblXOri
            // 
            this.lblXOri.AutoSize = true;
            this.lblXOri.Location = new System.Drawing.Point(6, 67);
            this.lblXOri.Name = "lblXOri";
            this.lblXOri.Size = new System.Drawing.Size(116, 13);
            this.lblXOri.TabIndex = 11;
            this.lblXOri.Text = "Direction of movement:";
            // 
            // lblYPos
            // 
            this.lblYPos.AutoSize = true;
            this.lblYPos.Location = new System.Drawing.Point(6, 44);
            this.lblYPos.Name = "lblYPos";
            this.lblYPos.Size = new System.Drawing.Size(35, 13);
            this.lblYPos.TabIndex = 10;
            this.lblYPos.Text = "YPos:";
            // 
            // lblUnitLen1
            // 
            this.lblUnitLen1.AutoSize = true;
            this.lblUnitLen1.Location = new System.Drawing.Point(119, 44);
            this.lblUnitLen1.Name = "lblUnitLen1";
            this.lblUnitLen1.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen1.TabIndex = 9;
            this.lblUnitLen1.Text = "[m]";
            // 
            // nudYPos
            // 
            this.nudYPos.DecimalPlaces = 1;
            this.nudYPos.Location = new System.Drawing.Point(58, 42);
            this.nudYPos.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudYPos.Minimum = new decimal(new int[] {
            10000,
            0,
            0,
            -2147483648});
            this.nudYPos.Name = "nudYPos";
            this.nudYPos.Size = new System.Drawing.Size(59, 20);
            this.nudYPos.TabIndex = 8;
            this.nudYPos.ValueChanged += new System.EventHandler(this.numYPos_ValueChanged);
            // 
            // lblXPos
            // 
            this.lblXPos.AutoSize = true;
            this.lblXPos.Location = new System.Drawing.Point(6, 21);
            this.lblXPos.Name = "lblXPos";
            this.lblXPos.Size = new System.Drawing.Size(35, 13);
            this.lblXPos.TabIndex = 7;
            this.lblXPos.Text = "XPos:";
            // 
            // lblUnitLen2
            // 
            this.lblUnitLen2.AutoSize = true;
            this.lblUnitLen2.Location = new System.Drawing.Point(120, 21);
            this.lblUnitLen2.Name = "lblUnitLen2";
            this.lblUnitLen2.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen2.TabIndex = 6;
            this.lblUnitLen2.Text = "[m]";
            // 
            // grpSensorInfo
            // 
            this.grpSensorInfo.Controls.Add(this.btnUpdateFWVersion);
            this.grpSensorInfo.Controls.Add(this.chkShowInfoBox);
            this.grpSensorInfo.Location = new System.Drawing.Point(3, 3);
            this.grpSensorInfo.Name = "grpSensorInfo";
            this.grpSensorInfo.Size = new System.Drawing.Size(149, 84);
            this.grpSensorInfo.TabIndex = 8;
            this.grpSensorInfo.TabStop = false;
            this.grpSensorInfo.Text = "Sensor Info ";
            // 
            // btnUpdateFWVersion
            // 
            this.btnUpdateFWVersion.Location = new System.Drawing.Point(6, 42);
            this.btnUpdateFWVersion.Name = "btnUpdateFWVersion";
            this.btnUpdateFWVersion.Size = new System.Drawing.Size(131, 35);
            this.btnUpdateFWVersion.TabIndex = 9;
            this.btnUpdateFWVersion.Text = "Read firmware version + serial number\r\n";
            this.btnUpdateFWVersion.UseVisualStyleBackColor = true;
            this.btnUpdateFWVersion.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // chkShowInfoBox
            // 
            this.chkShowInfoBox.AutoSize = true;
            this.chkShowInfoBox.Location = new System.Drawing.Point(6, 19);
            this.chkShowInfoBox.Name = "chkShowInfoBox";
            this.chkShowInfoBox.Size = new System.Drawing.Size(95, 17);
            this.chkShowInfoBox.TabIndex = 7;
            this.chkShowInfoBox.Text = "Show Info Box";
            this.chkShowInfoBox.UseVisualStyleBackColor = true;
            this.chkShowInfoBox.CheckedChanged += new System.EventHandler(this.chkShowInfoRect_CheckedChanged);
            // 
            // grpCoProcessorSettings
            // 
            this.grpCoProcessorSettings.AutoSize = true;
            this.grpCoProcessorSettings.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.grpCoProcessorSettings.Controls.Add(this.nudCoProID);
            this.grpCoProcessorSettings.Controls.Add(this.lblCoProID);
            this.grpCoProcessorSettings.Controls.Add(this.customElementHost1);
            this.grpCoProcessorSettings.Location = new System.Drawing.Point(3, 317);
            this.grpCoProcessorSettings.Name = "grpCoProcessorSettings";
            this.grpCoProcessorSettings.Size = new System.Drawing.Size(210, 261);
            this.grpCoProcessorSettings.TabIndex = 10;
            this.grpCoProcessorSettings.TabStop = false;
            this.grpCoProcessorSettings.Text = "CoProcessor Settings";
            // 
            // nudCoProID
            // 
            this.nudCoProID.Location = new System.Drawing.Point(95, 20);
            this.nudCoProID.Maximum = new decimal(new int[] {
            55,
            0,
            0,
            0});
            this.nudCoProID.Minimum = new decimal(new int[] {
            52,
            0,
            0,
            0});
            this.nudCoProID.Name = "nudCoProID";
            this.nudCoProID.Size = new System.Drawing.Size(54, 20);
            this.nudCoProID.TabIndex = 2;
            this.nudCoProID.Value = new decimal(new int[] {
            52,
            0,
            0,
            0});
            this.nudCoProID.ValueChanged += new System.EventHandler(this.OnCoProcessorIDChanged);
            // 
            // lblCoProID
            // 
            this.lblCoProID.AutoSize = true;
            this.lblCoProID.Location = new System.Drawing.Point(6, 22);
            this.lblCoProID.Name = "lblCoProID";
            this.lblCoProID.Size = new System.Drawing.Size(81, 13);
            this.lblCoProID.TabIndex = 1;
            this.lblCoProID.Text = "CoProcessor ID";
            // 
            // customElementHost1
            // 
            this.customElementHost1.AutoSize = true;
            this.customElementHost1.Location = new System.Drawing.Point(6, 46);
            this.customElementHost1.Name = "customElementHost1";
            this.customElementHost1.Size = new System.Drawing.Size(198, 196);
            this.customElementHost1.TabIndex = 0;
            this.customElementHost1.Text = "customElementHost1";
            this.customElementHost1.Child = this.ethernetControlWPF1;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.grpSensorInfo);
            this.flowLayoutPanel1.Controls.Add(this.grpSensorPosition);
            this.flowLayoutPanel1.Controls.Add(this.grpCoProcessorSettings);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(216, 581);
            this.flowLayoutPanel1.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(41, 167);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(18, 13);
            this.label1.TabIndex = 23;
            this.label1.Text = "0x";
            // 
            // ConfigureSensorNetworkControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "ConfigureSensorNetworkControl";
            this.Size = new System.Drawing.Size(219, 584);
            this.Load += new System.EventHandler(this.ConfigureSensorNetworkControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudXPos)).EndInit();
            this.grpSensorPosition.ResumeLayout(false);
            this.grpSensorPosition.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSensorID)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCANBus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudOri)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudYPos)).EndInit();
            this.grpSensorInfo.ResumeLayout(false);
            this.grpSensorInfo.PerformLayout();
            this.grpCoProcessorSettings.ResumeLayout(false);
            this.grpCoProcessorSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCoProID)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
