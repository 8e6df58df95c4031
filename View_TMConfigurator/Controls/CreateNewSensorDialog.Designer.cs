namespace SmartFrame.Modules.View.TMConfigurator.Controls {
    partial class CreateNewSensorDialog {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblSensorKey = new System.Windows.Forms.Label();
            this.lblBusNr = new System.Windows.Forms.Label();
            this.lblSensorID = new System.Windows.Forms.Label();
            this.nudBusNr = new System.Windows.Forms.NumericUpDown();
            this.nudSensorID = new System.Windows.Forms.NumericUpDown();
            this.dropDownSensorKey = new System.Windows.Forms.ComboBox();
            this.lblError = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cbMappedTMIB = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.nudBusNr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSensorID)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCreate
            // 
            this.btnCreate.Location = new System.Drawing.Point(7, 139);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(83, 23);
            this.btnCreate.TabIndex = 0;
            this.btnCreate.Text = "Create Sensor";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(114, 139);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = global::DalraVio.Properties.Resources.txtCancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblSensorKey
            // 
            this.lblSensorKey.AutoSize = true;
            this.lblSensorKey.Location = new System.Drawing.Point(13, 13);
            this.lblSensorKey.Name = "lblSensorKey";
            this.lblSensorKey.Size = new System.Drawing.Size(57, 13);
            this.lblSensorKey.TabIndex = 2;
            this.lblSensorKey.Text = global::DalraVio.Properties.Resources.lblSensorKey;
            // 
            // lblBusNr
            // 
            this.lblBusNr.AutoSize = true;
            this.lblBusNr.Location = new System.Drawing.Point(13, 65);
            this.lblBusNr.Name = "lblBusNr";
            this.lblBusNr.Size = new System.Drawing.Size(28, 13);
            this.lblBusNr.TabIndex = 3;
            this.lblBusNr.Text = global::DalraVio.Properties.Resources.lblBusNr;
            // 
            // lblSensorID
            // 
            this.lblSensorID.AutoSize = true;
            this.lblSensorID.Location = new System.Drawing.Point(13, 39);
            this.lblSensorID.Name = "lblSensorID";
            this.lblSensorID.Size = new System.Drawing.Size(58, 13);
            this.lblSensorID.TabIndex = 4;
            this.lblSensorID.Text = global::DalraVio.Properties.Resources.lblSensorID;
            // 
            // nudBusNr
            // 
            this.nudBusNr.Location = new System.Drawing.Point(114, 63);
            this.nudBusNr.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
            this.nudBusNr.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBusNr.Name = "nudBusNr";
            this.nudBusNr.Size = new System.Drawing.Size(87, 20);
            this.nudBusNr.TabIndex = 6;
            this.nudBusNr.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudBusNr.ValueChanged += new System.EventHandler(this.nudBusNr_ValueChanged);
            // 
            // nudSensorID
            // 
            this.nudSensorID.Location = new System.Drawing.Point(114, 37);
            this.nudSensorID.Maximum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.nudSensorID.Name = "nudSensorID";
            this.nudSensorID.Size = new System.Drawing.Size(87, 20);
            this.nudSensorID.TabIndex = 7;
            this.nudSensorID.ValueChanged += new System.EventHandler(this.nudSensorID_ValueChanged);
            // 
            // dropDownSensorKey
            // 
            this.dropDownSensorKey.FormattingEnabled = true;
            this.dropDownSensorKey.Location = new System.Drawing.Point(114, 10);
            this.dropDownSensorKey.Name = "dropDownSensorKey";
            this.dropDownSensorKey.Size = new System.Drawing.Size(87, 21);
            this.dropDownSensorKey.TabIndex = 8;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.ForeColor = System.Drawing.Color.Red;
            this.lblError.Location = new System.Drawing.Point(4, 121);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(186, 13);
            this.lblError.TabIndex = 9;
            this.lblError.Text = global::DalraVio.Properties.Resources.lblDuplicateSensor;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 93);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Mapped TMIB";
            // 
            // cbMappedTMIB
            // 
            this.cbMappedTMIB.FormattingEnabled = true;
            this.cbMappedTMIB.Location = new System.Drawing.Point(114, 90);
            this.cbMappedTMIB.Name = "cbMappedTMIB";
            this.cbMappedTMIB.Size = new System.Drawing.Size(87, 21);
            this.cbMappedTMIB.TabIndex = 11;
            this.cbMappedTMIB.SelectedIndexChanged += new System.EventHandler(this.cbMappedTMIB_SelectedIndexChanged);
            this.cbMappedTMIB.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.cbMappedTMIB_Format);
            // 
            // CreateNewSensorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(213, 172);
            this.Controls.Add(this.cbMappedTMIB);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblError);
            this.Controls.Add(this.dropDownSensorKey);
            this.Controls.Add(this.nudSensorID);
            this.Controls.Add(this.nudBusNr);
            this.Controls.Add(this.lblSensorID);
            this.Controls.Add(this.lblBusNr);
            this.Controls.Add(this.lblSensorKey);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreate);
            this.Name = "CreateNewSensorDialog";
            this.Text = global::DalraVio.Properties.Resources.strCreateNewSensorTitle;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CreateNewSensorDialog_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CreateNewSensorDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.nudBusNr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSensorID)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblSensorKey;
        private System.Windows.Forms.Label lblBusNr;
        private System.Windows.Forms.Label lblSensorID;
        private System.Windows.Forms.NumericUpDown nudBusNr;
        private System.Windows.Forms.NumericUpDown nudSensorID;
        private System.Windows.Forms.ComboBox dropDownSensorKey;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbMappedTMIB;
    }
}
