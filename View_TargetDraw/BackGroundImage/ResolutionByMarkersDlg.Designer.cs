namespace SmartFrame.Modules.View.TargetDraw.BackGroundImage
{
    partial class ResolutionByMarkersDlg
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
            this.lblChooseMarkerA = new System.Windows.Forms.Label();
            this.lblChooseMarkerB = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtDistanceBetweenMarkers = new System.Windows.Forms.TextBox();
            this.lblMarkerDistanceUnit = new System.Windows.Forms.Label();
            this.lblEnterDistance = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnDiscard = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblChooseMarkerA
            // 
            this.lblChooseMarkerA.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblChooseMarkerA.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblChooseMarkerA.Location = new System.Drawing.Point(1, 9);
            this.lblChooseMarkerA.Name = "lblChooseMarkerA";
            this.lblChooseMarkerA.Size = new System.Drawing.Size(163, 23);
            this.lblChooseMarkerA.TabIndex = 0;
            this.lblChooseMarkerA.Text = "Choose position for marker A";
            this.lblChooseMarkerA.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblChooseMarkerB
            // 
            this.lblChooseMarkerB.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblChooseMarkerB.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblChooseMarkerB.Location = new System.Drawing.Point(1, 37);
            this.lblChooseMarkerB.Name = "lblChooseMarkerB";
            this.lblChooseMarkerB.Size = new System.Drawing.Size(163, 23);
            this.lblChooseMarkerB.TabIndex = 1;
            this.lblChooseMarkerB.Text = "Choose position for marker B";
            this.lblChooseMarkerB.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.txtDistanceBetweenMarkers);
            this.panel1.Controls.Add(this.lblMarkerDistanceUnit);
            this.panel1.Controls.Add(this.lblEnterDistance);
            this.panel1.Location = new System.Drawing.Point(1, 66);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(163, 63);
            this.panel1.TabIndex = 2;
            // 
            // txtDistanceBetweenMarkers
            // 
            this.txtDistanceBetweenMarkers.Location = new System.Drawing.Point(14, 34);
            this.txtDistanceBetweenMarkers.Name = "txtDistanceBetweenMarkers";
            this.txtDistanceBetweenMarkers.Size = new System.Drawing.Size(89, 20);
            this.txtDistanceBetweenMarkers.TabIndex = 3;
            this.txtDistanceBetweenMarkers.TextChanged += new System.EventHandler(this.txtDistanceBetweenMarkers_TextChanged);
            // 
            // lblMarkerDistanceUnit
            // 
            this.lblMarkerDistanceUnit.AutoSize = true;
            this.lblMarkerDistanceUnit.Location = new System.Drawing.Point(109, 37);
            this.lblMarkerDistanceUnit.Name = "lblMarkerDistanceUnit";
            this.lblMarkerDistanceUnit.Size = new System.Drawing.Size(21, 13);
            this.lblMarkerDistanceUnit.TabIndex = 2;
            this.lblMarkerDistanceUnit.Text = "[m]";
            // 
            // lblEnterDistance
            // 
            this.lblEnterDistance.AutoSize = true;
            this.lblEnterDistance.Location = new System.Drawing.Point(11, 4);
            this.lblEnterDistance.Name = "lblEnterDistance";
            this.lblEnterDistance.Size = new System.Drawing.Size(119, 26);
            this.lblEnterDistance.TabIndex = 0;
            this.lblEnterDistance.Text = "Enter distance between\r\nMarker A and B:";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(1, 134);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnDiscard
            // 
            this.btnDiscard.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnDiscard.Location = new System.Drawing.Point(87, 134);
            this.btnDiscard.Name = "btnDiscard";
            this.btnDiscard.Size = new System.Drawing.Size(77, 23);
            this.btnDiscard.TabIndex = 7;
            this.btnDiscard.Text = "Discard";
            this.btnDiscard.UseVisualStyleBackColor = true;
            this.btnDiscard.Click += new System.EventHandler(this.btnDiscard_Click);
            // 
            // ResolutionByMarkersDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(184, 182);
            this.ControlBox = false;
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnDiscard);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblChooseMarkerB);
            this.Controls.Add(this.lblChooseMarkerA);
            this.MaximumSize = new System.Drawing.Size(200, 220);
            this.MinimumSize = new System.Drawing.Size(200, 220);
            this.Name = "ResolutionByMarkersDlg";
            this.Text = "Resolution by Marker Distance";
            this.Load += new System.EventHandler(this.ResolutionByMarkersDlg_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblChooseMarkerA;
        private System.Windows.Forms.Label lblChooseMarkerB;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblEnterDistance;
        private System.Windows.Forms.TextBox txtDistanceBetweenMarkers;
        private System.Windows.Forms.Label lblMarkerDistanceUnit;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnDiscard;
    }
}
