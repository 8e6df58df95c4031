namespace SmartFrame.Modules.View.TMConfigurator.Controls.Alignment
{
    partial class ConfigureAlignmentControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;        

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.nudAlignment = new System.Windows.Forms.NumericUpDown();
            this.lblTrackBarMax = new System.Windows.Forms.Label();
            this.lblTrackBarMin = new System.Windows.Forms.Label();
            this.grpAngleToRoad = new System.Windows.Forms.GroupBox();
            this.lblAzimuth = new System.Windows.Forms.Label();
            this.chkUpsideDown = new System.Windows.Forms.CheckBox();
            this.nudRoll = new System.Windows.Forms.NumericUpDown();
            this.lblElevation = new System.Windows.Forms.Label();
            this.lblRoll = new System.Windows.Forms.Label();
            this.nudElevation = new System.Windows.Forms.NumericUpDown();
            this.grpSensorHeight = new System.Windows.Forms.GroupBox();
            this.lblUnitLen1 = new System.Windows.Forms.Label();
            this.nudSensorHeight = new System.Windows.Forms.NumericUpDown();
            this.grpAntennaType = new System.Windows.Forms.GroupBox();
            this.cmbAntennaType = new System.Windows.Forms.ComboBox();
            this.flpAllControls = new System.Windows.Forms.FlowLayoutPanel();
            this.grpShowTargetsOrObjects = new System.Windows.Forms.GroupBox();
            this.radShowObjects = new System.Windows.Forms.RadioButton();
            this.radShowTargets = new System.Windows.Forms.RadioButton();
            this.grpBeamOnPlane = new System.Windows.Forms.GroupBox();
            this.lblBeamOnPlaneDrawMode = new System.Windows.Forms.Label();
            this.cmbBeamOnPlaneDrawMode = new System.Windows.Forms.ComboBox();
            this.chkBeamOnPlaneContours = new System.Windows.Forms.CheckBox();
            this.lblBeamOnPlaneOpacity = new System.Windows.Forms.Label();
            this.trackBeamOnPlaneAlpha = new System.Windows.Forms.TrackBar();
            this.btnRefineBeam = new System.Windows.Forms.Button();
            this.btnUseHAndElForAllSensors = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAlignment)).BeginInit();
            this.grpAngleToRoad.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRoll)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudElevation)).BeginInit();
            this.grpSensorHeight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSensorHeight)).BeginInit();
            this.grpAntennaType.SuspendLayout();
            this.flpAllControls.SuspendLayout();
            this.grpShowTargetsOrObjects.SuspendLayout();
            this.grpBeamOnPlane.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBeamOnPlaneAlpha)).BeginInit();
            this.SuspendLayout();
            // 
            // trackBar1
            // 
            this.trackBar1.Location = new System.Drawing.Point(8, 41);
            this.trackBar1.Maximum = 120;
            this.trackBar1.Minimum = -120;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.trackBar1.Size = new System.Drawing.Size(140, 45);
            this.trackBar1.TabIndex = 1;
            this.trackBar1.TickFrequency = 20;
            this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.Both;
            // 
            // nudAlignment
            // 
            this.nudAlignment.DecimalPlaces = 1;
            this.nudAlignment.Location = new System.Drawing.Point(81, 92);
            this.nudAlignment.Name = "nudAlignment";
            this.nudAlignment.Size = new System.Drawing.Size(56, 20);
            this.nudAlignment.TabIndex = 2;
            this.nudAlignment.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblTrackBarMax
            // 
            this.lblTrackBarMax.AutoSize = true;
            this.lblTrackBarMax.Location = new System.Drawing.Point(10, 28);
            this.lblTrackBarMax.Name = "lblTrackBarMax";
            this.lblTrackBarMax.Size = new System.Drawing.Size(32, 13);
            this.lblTrackBarMax.TabIndex = 3;
            this.lblTrackBarMax.Text = "-120°";
            // 
            // lblTrackBarMin
            // 
            this.lblTrackBarMin.AutoSize = true;
            this.lblTrackBarMin.Location = new System.Drawing.Point(119, 28);
            this.lblTrackBarMin.Name = "lblTrackBarMin";
            this.lblTrackBarMin.Size = new System.Drawing.Size(29, 13);
            this.lblTrackBarMin.TabIndex = 4;
            this.lblTrackBarMin.Text = "120°";
            // 
            // grpAngleToRoad
            // 
            this.grpAngleToRoad.Controls.Add(this.lblAzimuth);
            this.grpAngleToRoad.Controls.Add(this.chkUpsideDown);
            this.grpAngleToRoad.Controls.Add(this.nudRoll);
            this.grpAngleToRoad.Controls.Add(this.lblElevation);
            this.grpAngleToRoad.Controls.Add(this.lblRoll);
            this.grpAngleToRoad.Controls.Add(this.nudElevation);
            this.grpAngleToRoad.Controls.Add(this.nudAlignment);
            this.grpAngleToRoad.Controls.Add(this.lblTrackBarMin);
            this.grpAngleToRoad.Controls.Add(this.trackBar1);
            this.grpAngleToRoad.Controls.Add(this.lblTrackBarMax);
            this.grpAngleToRoad.Location = new System.Drawing.Point(3, 54);
            this.grpAngleToRoad.Name = "grpAngleToRoad";
            this.grpAngleToRoad.Size = new System.Drawing.Size(154, 196);
            this.grpAngleToRoad.TabIndex = 7;
            this.grpAngleToRoad.TabStop = false;
            this.grpAngleToRoad.Text = "Angle to road [°]";
            // 
            // lblAzimuth
            // 
            this.lblAzimuth.AutoSize = true;
            this.lblAzimuth.Location = new System.Drawing.Point(8, 94);
            this.lblAzimuth.Name = "lblAzimuth";
            this.lblAzimuth.Size = new System.Drawing.Size(44, 13);
            this.lblAzimuth.TabIndex = 10;
            this.lblAzimuth.Text = global::SmartFrame.WPF.Controls.Properties.Resources.str_Azimuth;
            // 
            // chkUpsideDown
            // 
            this.chkUpsideDown.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkUpsideDown.Location = new System.Drawing.Point(8, 170);
            this.chkUpsideDown.Name = "chkUpsideDown";
            this.chkUpsideDown.Size = new System.Drawing.Size(129, 24);
            this.chkUpsideDown.TabIndex = 9;
            this.chkUpsideDown.Text = global::SmartFrame.WPF.Controls.Properties.Resources.str_UpsideDown;
            this.chkUpsideDown.UseVisualStyleBackColor = true;
            this.chkUpsideDown.CheckedChanged += new System.EventHandler(this.chkUpsideDown_Changed);            
            //
            // nudRoll
            // 
            this.nudRoll.DecimalPlaces = 3;
            this.nudRoll.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudRoll.Location = new System.Drawing.Point(81, 144);
            this.nudRoll.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudRoll.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            -2147483648});
            this.nudRoll.Name = "nudRoll";
            this.nudRoll.Size = new System.Drawing.Size(56, 20);
            this.nudRoll.TabIndex = 8;
            this.nudRoll.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudRoll.ValueChanged += new System.EventHandler(this.nudRoll_ValueChanged);
            // 
            // lblElevation
            // 
            this.lblElevation.AutoSize = true;
            this.lblElevation.Location = new System.Drawing.Point(8, 120);
            this.lblElevation.Name = "lblElevation";
            this.lblElevation.Size = new System.Drawing.Size(51, 13);
            this.lblElevation.TabIndex = 7;
            this.lblElevation.Text = global::SmartFrame.WPF.Controls.Properties.Resources.str_Elevation;
            // 
            // lblRoll
            // 
            this.lblRoll.AutoSize = true;
            this.lblRoll.Location = new System.Drawing.Point(8, 146);
            this.lblRoll.Name = "lblRoll";
            this.lblRoll.Size = new System.Drawing.Size(25, 13);
            this.lblRoll.TabIndex = 5;
            this.lblRoll.Text = global::SmartFrame.WPF.Controls.Properties.Resources.str_Roll;
            // 
            // nudElevation
            // 
            this.nudElevation.DecimalPlaces = 3;
            this.nudElevation.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudElevation.Location = new System.Drawing.Point(81, 118);
            this.nudElevation.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudElevation.Minimum = new decimal(new int[] {
            20,
            0,
            0,
            -2147483648});
            this.nudElevation.Name = "nudElevation";
            this.nudElevation.Size = new System.Drawing.Size(56, 20);
            this.nudElevation.TabIndex = 6;
            this.nudElevation.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudElevation.ValueChanged += new System.EventHandler(this.nudElevation_ValueChanged);
            // 
            // grpSensorHeight
            // 
            this.grpSensorHeight.Controls.Add(this.lblUnitLen1);
            this.grpSensorHeight.Controls.Add(this.nudSensorHeight);
            this.grpSensorHeight.Location = new System.Drawing.Point(3, 256);
            this.grpSensorHeight.Name = "grpSensorHeight";
            this.grpSensorHeight.Size = new System.Drawing.Size(154, 50);
            this.grpSensorHeight.TabIndex = 8;
            this.grpSensorHeight.TabStop = false;
            this.grpSensorHeight.Text = "Mounting height";
            // 
            // lblUnitLen1
            // 
            this.lblUnitLen1.AutoSize = true;
            this.lblUnitLen1.Location = new System.Drawing.Point(116, 23);
            this.lblUnitLen1.Name = "lblUnitLen1";
            this.lblUnitLen1.Size = new System.Drawing.Size(21, 13);
            this.lblUnitLen1.TabIndex = 7;
            this.lblUnitLen1.Text = "[m]";
            // 
            // nudSensorHeight
            //
            this.nudSensorHeight.DecimalPlaces = 1;
            this.nudSensorHeight.Location = new System.Drawing.Point(44, 21);
            this.nudSensorHeight.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSensorHeight.Name = "nudSensorHeight";
            this.nudSensorHeight.Size = new System.Drawing.Size(61, 20);
            this.nudSensorHeight.TabIndex = 6;
            this.nudSensorHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudSensorHeight.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudSensorHeight.ValueChanged += new System.EventHandler(this.nudSensorHeight_ValueChanged);
            // 
            // grpAntennaType
            // 
            this.grpAntennaType.Controls.Add(this.cmbAntennaType);
            this.grpAntennaType.Location = new System.Drawing.Point(3, 312);
            this.grpAntennaType.Name = "grpAntennaType";
            this.grpAntennaType.Size = new System.Drawing.Size(154, 50);
            this.grpAntennaType.TabIndex = 9;
            this.grpAntennaType.TabStop = false;
            this.grpAntennaType.Text = "Antenna Type";
            // 
            // cmbAntennaType
            // 
            this.cmbAntennaType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAntennaType.FormattingEnabled = true;
            this.cmbAntennaType.Location = new System.Drawing.Point(7, 20);
            this.cmbAntennaType.Name = "cmbAntennaType";
            this.cmbAntennaType.Size = new System.Drawing.Size(141, 21);
            this.cmbAntennaType.TabIndex = 0;
            this.cmbAntennaType.SelectedIndexChanged += new System.EventHandler(this.cmbAntennaType_SelectedIndexChanged);
            // 
            // flpAllControls
            // 
            this.flpAllControls.AutoSize = true;
            this.flpAllControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpAllControls.Controls.Add(this.grpShowTargetsOrObjects);
            this.flpAllControls.Controls.Add(this.grpAngleToRoad);
            this.flpAllControls.Controls.Add(this.grpSensorHeight);
            this.flpAllControls.Controls.Add(this.grpAntennaType);
            this.flpAllControls.Controls.Add(this.grpBeamOnPlane);
            this.flpAllControls.Controls.Add(this.btnUseHAndElForAllSensors);
            this.flpAllControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpAllControls.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpAllControls.Location = new System.Drawing.Point(0, 0);
            this.flpAllControls.Name = "flpAllControls";
            this.flpAllControls.Size = new System.Drawing.Size(160, 566);
            this.flpAllControls.TabIndex = 20;
            // 
            // grpShowTargetsOrObjects
            // 
            this.grpShowTargetsOrObjects.Controls.Add(this.radShowObjects);
            this.grpShowTargetsOrObjects.Controls.Add(this.radShowTargets);
            this.grpShowTargetsOrObjects.Location = new System.Drawing.Point(3, 3);
            this.grpShowTargetsOrObjects.Name = "grpShowTargetsOrObjects";
            this.grpShowTargetsOrObjects.Size = new System.Drawing.Size(154, 45);
            this.grpShowTargetsOrObjects.TabIndex = 9;
            this.grpShowTargetsOrObjects.TabStop = false;
            this.grpShowTargetsOrObjects.Text = "Show";
            this.grpShowTargetsOrObjects.Visible = false;
            // 
            // radShowObjects
            // 
            this.radShowObjects.AutoSize = true;
            this.radShowObjects.Location = new System.Drawing.Point(76, 20);
            this.radShowObjects.Name = "radShowObjects";
            this.radShowObjects.Size = new System.Drawing.Size(61, 17);
            this.radShowObjects.TabIndex = 1;
            this.radShowObjects.TabStop = true;
            this.radShowObjects.Text = "Objects";
            this.radShowObjects.UseVisualStyleBackColor = true;
            // 
            // radShowTargets
            // 
            this.radShowTargets.AutoSize = true;
            this.radShowTargets.Location = new System.Drawing.Point(9, 20);
            this.radShowTargets.Name = "radShowTargets";
            this.radShowTargets.Size = new System.Drawing.Size(61, 17);
            this.radShowTargets.TabIndex = 0;
            this.radShowTargets.TabStop = true;
            this.radShowTargets.Text = "Targets";
            this.radShowTargets.UseVisualStyleBackColor = true;
            // 
            // grpBeamOnPlane
            // 
            this.grpBeamOnPlane.Controls.Add(this.lblBeamOnPlaneDrawMode);
            this.grpBeamOnPlane.Controls.Add(this.cmbBeamOnPlaneDrawMode);
            this.grpBeamOnPlane.Controls.Add(this.chkBeamOnPlaneContours);
            this.grpBeamOnPlane.Controls.Add(this.lblBeamOnPlaneOpacity);
            this.grpBeamOnPlane.Controls.Add(this.trackBeamOnPlaneAlpha);
            this.grpBeamOnPlane.Controls.Add(this.btnRefineBeam);
            this.grpBeamOnPlane.Location = new System.Drawing.Point(3, 368);
            this.grpBeamOnPlane.Name = "grpBeamOnPlane";
            this.grpBeamOnPlane.Size = new System.Drawing.Size(154, 166);
            this.grpBeamOnPlane.TabIndex = 22;
            this.grpBeamOnPlane.TabStop = false;
            this.grpBeamOnPlane.Text = "Beam on Plane";
            // 
            // lblBeamOnPlaneDrawMode
            // 
            this.lblBeamOnPlaneDrawMode.AutoSize = true;
            this.lblBeamOnPlaneDrawMode.Location = new System.Drawing.Point(8, 113);
            this.lblBeamOnPlaneDrawMode.Name = "lblBeamOnPlaneDrawMode";
            this.lblBeamOnPlaneDrawMode.Size = new System.Drawing.Size(34, 13);
            this.lblBeamOnPlaneDrawMode.TabIndex = 5;
            this.lblBeamOnPlaneDrawMode.Text = "Mode";
            // 
            // cmbBeamOnPlaneDrawMode
            // 
            this.cmbBeamOnPlaneDrawMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBeamOnPlaneDrawMode.FormattingEnabled = true;
            this.cmbBeamOnPlaneDrawMode.Location = new System.Drawing.Point(44, 110);
            this.cmbBeamOnPlaneDrawMode.Name = "cmbBeamOnPlaneDrawMode";
            this.cmbBeamOnPlaneDrawMode.Size = new System.Drawing.Size(104, 21);
            this.cmbBeamOnPlaneDrawMode.TabIndex = 4;
            this.cmbBeamOnPlaneDrawMode.SelectedIndexChanged += new System.EventHandler(this.cmbBeamOnPlaneDrawMode_SelectedIndexChanged);
            // 
            // chkBeamOnPlaneContours
            // 
            this.chkBeamOnPlaneContours.AutoSize = true;
            this.chkBeamOnPlaneContours.Location = new System.Drawing.Point(9, 87);
            this.chkBeamOnPlaneContours.Name = "chkBeamOnPlaneContours";
            this.chkBeamOnPlaneContours.Size = new System.Drawing.Size(96, 17);
            this.chkBeamOnPlaneContours.TabIndex = 3;
            this.chkBeamOnPlaneContours.Text = "Draw Contours";
            this.chkBeamOnPlaneContours.UseVisualStyleBackColor = true;
            this.chkBeamOnPlaneContours.CheckedChanged += new System.EventHandler(this.chkBeamOnPlaneContours_CheckedChanged);
            // 
            // lblBeamOnPlaneOpacity
            // 
            this.lblBeamOnPlaneOpacity.AutoSize = true;
            this.lblBeamOnPlaneOpacity.Location = new System.Drawing.Point(6, 20);
            this.lblBeamOnPlaneOpacity.Name = "lblBeamOnPlaneOpacity";
            this.lblBeamOnPlaneOpacity.Size = new System.Drawing.Size(43, 13);
            this.lblBeamOnPlaneOpacity.TabIndex = 2;
            this.lblBeamOnPlaneOpacity.Text = "Opacity";
            // 
            // trackBeamOnPlaneAlpha
            // 
            this.trackBeamOnPlaneAlpha.LargeChange = 10;
            this.trackBeamOnPlaneAlpha.Location = new System.Drawing.Point(6, 36);
            this.trackBeamOnPlaneAlpha.Maximum = 255;
            this.trackBeamOnPlaneAlpha.Name = "trackBeamOnPlaneAlpha";
            this.trackBeamOnPlaneAlpha.Size = new System.Drawing.Size(142, 45);
            this.trackBeamOnPlaneAlpha.TabIndex = 1;
            this.trackBeamOnPlaneAlpha.Tag = "";
            this.trackBeamOnPlaneAlpha.TickFrequency = 20;
            this.trackBeamOnPlaneAlpha.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.trackBeamOnPlaneAlpha.Scroll += new System.EventHandler(this.trackBeamOnPlaneAlpha_Scroll);
            // 
            // btnRefineBeam
            // 
            this.btnRefineBeam.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRefineBeam.Location = new System.Drawing.Point(17, 137);
            this.btnRefineBeam.Name = "btnRefineBeam";
            this.btnRefineBeam.Size = new System.Drawing.Size(119, 23);
            this.btnRefineBeam.TabIndex = 0;
            this.btnRefineBeam.Text = "Refine Beam";
            this.btnRefineBeam.UseVisualStyleBackColor = true;
            this.btnRefineBeam.Click += new System.EventHandler(this.btnRefineBeam_Click);
            // 
            // btnUseHAndElForAllSensors
            // 
            this.btnUseHAndElForAllSensors.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnUseHAndElForAllSensors.Location = new System.Drawing.Point(20, 540);
            this.btnUseHAndElForAllSensors.Name = "btnUseHAndElForAllSensors";
            this.btnUseHAndElForAllSensors.Size = new System.Drawing.Size(119, 23);
            this.btnUseHAndElForAllSensors.TabIndex = 9;
            this.btnUseHAndElForAllSensors.Text = "Use H+El. for all";
            this.btnUseHAndElForAllSensors.UseVisualStyleBackColor = true;
            this.btnUseHAndElForAllSensors.Click += new System.EventHandler(this.btnUseHAndElForAllSensors_Click);
            // 
            // ConfigureAlignmentControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flpAllControls);
            this.Name = "ConfigureAlignmentControl";
            this.Size = new System.Drawing.Size(160, 566);
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAlignment)).EndInit();
            this.grpAngleToRoad.ResumeLayout(false);
            this.grpAngleToRoad.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudRoll)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudElevation)).EndInit();
            this.grpSensorHeight.ResumeLayout(false);
            this.grpSensorHeight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSensorHeight)).EndInit();
            this.grpAntennaType.ResumeLayout(false);
            this.flpAllControls.ResumeLayout(false);
            this.grpShowTargetsOrObjects.ResumeLayout(false);
            this.grpShowTargetsOrObjects.PerformLayout();
            this.grpBeamOnPlane.ResumeLayout(false);
            this.grpBeamOnPlane.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBeamOnPlaneAlpha)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.NumericUpDown nudAlignment;
        private System.Windows.Forms.Label lblTrackBarMax;
        private System.Windows.Forms.Label lblTrackBarMin;
        private System.Windows.Forms.GroupBox grpAngleToRoad;
        private System.Windows.Forms.GroupBox grpSensorHeight;
        private System.Windows.Forms.Label lblUnitLen1;
        private System.Windows.Forms.NumericUpDown nudSensorHeight;
        private System.Windows.Forms.GroupBox grpAntennaType;
        private System.Windows.Forms.ComboBox cmbAntennaType;
        private System.Windows.Forms.FlowLayoutPanel flpAllControls;
        private System.Windows.Forms.Label lblElevation;
        private System.Windows.Forms.NumericUpDown nudElevation;
        private System.Windows.Forms.Button btnUseHAndElForAllSensors;
        private System.Windows.Forms.GroupBox grpShowTargetsOrObjects;
        private System.Windows.Forms.RadioButton radShowObjects;
        private System.Windows.Forms.RadioButton radShowTargets;
        private System.Windows.Forms.Label lblRoll;
        private System.Windows.Forms.GroupBox grpBeamOnPlane;
        private System.Windows.Forms.Button btnRefineBeam;
        private System.Windows.Forms.TrackBar trackBeamOnPlaneAlpha;
        private System.Windows.Forms.Label lblBeamOnPlaneOpacity;
        private System.Windows.Forms.CheckBox chkBeamOnPlaneContours;
        private System.Windows.Forms.Label lblBeamOnPlaneDrawMode;
        private System.Windows.Forms.ComboBox cmbBeamOnPlaneDrawMode;
        private System.Windows.Forms.CheckBox chkUpsideDown;
        private System.Windows.Forms.NumericUpDown nudRoll;
        private System.Windows.Forms.Label lblAzimuth;
    }
}
