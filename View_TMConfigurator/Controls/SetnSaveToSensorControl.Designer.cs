namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    partial class SetnSaveToSensorControl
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

        private void InitializeComponent()
        {
            this.btnSet = new System.Windows.Forms.Button();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnLoadFromSensor = new System.Windows.Forms.Button();
            this.btnSaveInSensor = new System.Windows.Forms.Button();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSet
            // 
            this.btnSet.Location = new System.Drawing.Point(3, 32);
            this.btnSet.Name = "btnSet";
            this.btnSet.Size = new System.Drawing.Size(149, 23);
            this.btnSet.TabIndex = 5;
            this.btnSet.Text = "Send to Sensor";
            this.btnSet.UseVisualStyleBackColor = true;
            this.btnSet.EnabledChanged += new System.EventHandler(this.btn_EnabledChanged);
            this.btnSet.Click += new System.EventHandler(this.btnSendToSensor_Click);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.btnLoadFromSensor);
            this.flowLayoutPanel1.Controls.Add(this.btnSet);
            this.flowLayoutPanel1.Controls.Add(this.btnSaveInSensor);
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(155, 87);
            this.flowLayoutPanel1.TabIndex = 6;
            // 
            // btnLoadFromSensor
            // 
            this.btnLoadFromSensor.Location = new System.Drawing.Point(3, 3);
            this.btnLoadFromSensor.Name = "btnLoadFromSensor";
            this.btnLoadFromSensor.Size = new System.Drawing.Size(149, 23);
            this.btnLoadFromSensor.TabIndex = 6;
            this.btnLoadFromSensor.Text = "Load from Sensor";
            this.btnLoadFromSensor.UseVisualStyleBackColor = true;
            this.btnLoadFromSensor.EnabledChanged += new System.EventHandler(this.btn_EnabledChanged);
            this.btnLoadFromSensor.Click += new System.EventHandler(this.btnLoadFromSensor_Click);
            // 
            // btnSaveInSensor
            // 
            this.btnSaveInSensor.Location = new System.Drawing.Point(3, 61);
            this.btnSaveInSensor.Name = "btnSaveInSensor";
            this.btnSaveInSensor.Size = new System.Drawing.Size(149, 23);
            this.btnSaveInSensor.TabIndex = 7;
            this.btnSaveInSensor.Text = "Save in Sensor";
            this.btnSaveInSensor.UseVisualStyleBackColor = true;
            this.btnSaveInSensor.Click += new System.EventHandler(this.btnSaveInSensor_Click);
            // 
            // SetnSaveToSensorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "SetnSaveToSensorControl";
            this.Size = new System.Drawing.Size(158, 90);
            this.Load += new System.EventHandler(this.SetnSaveToSensorControl_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnSet;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnLoadFromSensor;
        private System.Windows.Forms.Button btnSaveInSensor;
    }
}
