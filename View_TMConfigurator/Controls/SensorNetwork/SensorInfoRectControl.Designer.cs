namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork
{
    partial class SensorInfoRectControl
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
            this.components = new System.ComponentModel.Container();
            this.lblNextUpdate = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.lblFirmwareVer = new System.Windows.Forms.Label();
            this.lblModelNr = new System.Windows.Forms.Label();
            this.lblFWVValue = new System.Windows.Forms.Label();
            this.lblModelNoValue = new System.Windows.Forms.Label();
            this.lblNextUpdateValue = new System.Windows.Forms.Label();
            this.lblSerialNoValue = new System.Windows.Forms.Label();
            this.lblSerialNumber = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // lblResize
            // 
            this.lblResize.Location = new System.Drawing.Point(-10, -10);
            // 
            // btnMinimize
            // 
            this.btnMinimize.Location = new System.Drawing.Point(185, 2);
            // 
            // lblHeader
            // 
            this.lblHeader.Size = new System.Drawing.Size(57, 13);
            // 
            // lblNextUpdate
            // 
            this.lblNextUpdate.AutoSize = true;
            this.lblNextUpdate.Location = new System.Drawing.Point(6, 20);
            this.lblNextUpdate.Name = "lblNextUpdate";
            this.lblNextUpdate.Size = new System.Drawing.Size(113, 13);
            this.lblNextUpdate.TabIndex = 7;
            this.lblNextUpdate.Text = "Next Statistic Update:";
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(3, 80);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(154, 22);
            this.btnUpdate.TabIndex = 8;
            this.btnUpdate.Text = "Update FW Ver. and Ser. No";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Visible = false;
            // 
            // lblFirmwareVer
            // 
            this.lblFirmwareVer.AutoSize = true;
            this.lblFirmwareVer.Location = new System.Drawing.Point(6, 35);
            this.lblFirmwareVer.Name = "lblFirmwareVer";
            this.lblFirmwareVer.Size = new System.Drawing.Size(78, 13);
            this.lblFirmwareVer.TabIndex = 9;
            this.lblFirmwareVer.Text = "Firmware Ver.:";
            // 
            // lblModelNr
            // 
            this.lblModelNr.AutoSize = true;
            this.lblModelNr.Location = new System.Drawing.Point(6, 50);
            this.lblModelNr.Name = "lblModelNr";
            this.lblModelNr.Size = new System.Drawing.Size(59, 13);
            this.lblModelNr.TabIndex = 10;
            this.lblModelNr.Text = "Model No.:";
            // 
            // lblFWVValue
            // 
            this.lblFWVValue.AutoSize = true;
            this.lblFWVValue.Location = new System.Drawing.Point(81, 35);
            this.lblFWVValue.Name = "lblFWVValue";
            this.lblFWVValue.Size = new System.Drawing.Size(12, 13);
            this.lblFWVValue.TabIndex = 11;
            this.lblFWVValue.Text = "?";
            this.lblFWVValue.Visible = false;
            // 
            // lblModelNoValue
            // 
            this.lblModelNoValue.AutoSize = true;
            this.lblModelNoValue.Location = new System.Drawing.Point(62, 50);
            this.lblModelNoValue.Name = "lblModelNoValue";
            this.lblModelNoValue.Size = new System.Drawing.Size(12, 13);
            this.lblModelNoValue.TabIndex = 12;
            this.lblModelNoValue.Text = "?";
            this.lblModelNoValue.Visible = false;
            // 
            // lblNextUpdateValue
            // 
            this.lblNextUpdateValue.AutoSize = true;
            this.lblNextUpdateValue.Location = new System.Drawing.Point(122, 20);
            this.lblNextUpdateValue.Name = "lblNextUpdateValue";
            this.lblNextUpdateValue.Size = new System.Drawing.Size(12, 13);
            this.lblNextUpdateValue.TabIndex = 13;
            this.lblNextUpdateValue.Text = "?";
            this.lblNextUpdateValue.Visible = false;
            // 
            // lblSerialNoValue
            // 
            this.lblSerialNoValue.AutoSize = true;
            this.lblSerialNoValue.Location = new System.Drawing.Point(62, 64);
            this.lblSerialNoValue.Name = "lblSerialNoValue";
            this.lblSerialNoValue.Size = new System.Drawing.Size(12, 13);
            this.lblSerialNoValue.TabIndex = 15;
            this.lblSerialNoValue.Text = "?";
            this.lblSerialNoValue.Visible = false;
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.AutoSize = true;
            this.lblSerialNumber.Location = new System.Drawing.Point(6, 64);
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.Size = new System.Drawing.Size(57, 13);
            this.lblSerialNumber.TabIndex = 14;
            this.lblSerialNumber.Text = "Serial No.:";
            // 
            // SensorInfoRectControl
            // 
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.lblSerialNoValue);
            this.Controls.Add(this.lblSerialNumber);
            this.Controls.Add(this.lblNextUpdateValue);
            this.Controls.Add(this.lblModelNoValue);
            this.Controls.Add(this.lblFWVValue);
            this.Controls.Add(this.lblModelNr);
            this.Controls.Add(this.lblFirmwareVer);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.lblNextUpdate);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.White;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "SensorInfoRectControl";
            this.Size = new System.Drawing.Size(204, 82);
            this.toolTip.SetToolTip(this, "Sensor Information");
            this.Load += new System.EventHandler(this.SensorInfoRectControl_Load);
            this.Controls.SetChildIndex(this.btnClose, 0);
            this.Controls.SetChildIndex(this.lblNextUpdate, 0);
            this.Controls.SetChildIndex(this.btnUpdate, 0);
            this.Controls.SetChildIndex(this.lblFirmwareVer, 0);
            this.Controls.SetChildIndex(this.lblModelNr, 0);
            this.Controls.SetChildIndex(this.lblFWVValue, 0);
            this.Controls.SetChildIndex(this.lblHeader, 0);
            this.Controls.SetChildIndex(this.lblMove, 0);
            this.Controls.SetChildIndex(this.lblResize, 0);
            this.Controls.SetChildIndex(this.btnMinimize, 0);
            this.Controls.SetChildIndex(this.lblModelNoValue, 0);
            this.Controls.SetChildIndex(this.lblNextUpdateValue, 0);
            this.Controls.SetChildIndex(this.lblSerialNumber, 0);
            this.Controls.SetChildIndex(this.lblSerialNoValue, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblNextUpdate;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Label lblFirmwareVer;
        private System.Windows.Forms.Label lblModelNr;
        private System.Windows.Forms.Label lblFWVValue;
        private System.Windows.Forms.Label lblModelNoValue;
        private System.Windows.Forms.Label lblNextUpdateValue;
        private System.Windows.Forms.Label lblSerialNoValue;
        private System.Windows.Forms.Label lblSerialNumber;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
