namespace SmartFrame.Modules.File.Video.Overlay
{
  partial class SetupOverlayDlg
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupOverlayDlg));
      this.camPosPlus = new System.Windows.Forms.Button();
      this.camPosMinus = new System.Windows.Forms.Button();
      this.txtFieldOfView = new System.Windows.Forms.TextBox();
      this.btnReset = new System.Windows.Forms.Button();
      this.grpCameraDirection = new System.Windows.Forms.GroupBox();
      this.bgiPosChangeSelector = new SmartFrame.App.Controls.Selectors.StepWidthSelector();
      this.arcBtnE = new SmartFrame.App.Controls.Selectors.ArcButton();
      this.arcBtnS = new SmartFrame.App.Controls.Selectors.ArcButton();
      this.arcBtnW = new SmartFrame.App.Controls.Selectors.ArcButton();
      this.arcBtnN = new SmartFrame.App.Controls.Selectors.ArcButton();
      this.grpCameraPosition = new System.Windows.Forms.GroupBox();
      this.label4 = new System.Windows.Forms.Label();
      this.nudCamPosZ = new System.Windows.Forms.NumericUpDown();
      this.label3 = new System.Windows.Forms.Label();
      this.nudCamPosY = new System.Windows.Forms.NumericUpDown();
      this.label2 = new System.Windows.Forms.Label();
      this.nudCamPosX = new System.Windows.Forms.NumericUpDown();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.label6 = new System.Windows.Forms.Label();
      this.camPosDown = new System.Windows.Forms.Button();
      this.camPosUP = new System.Windows.Forms.Button();
      this.camPosLeft = new System.Windows.Forms.Button();
      this.camPosRight = new System.Windows.Forms.Button();
      this.textBox1 = new System.Windows.Forms.TextBox();
      this.chkRenderLanes = new System.Windows.Forms.CheckBox();
      this.grpScaling = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      this.nudScalingZ = new System.Windows.Forms.NumericUpDown();
      this.label5 = new System.Windows.Forms.Label();
      this.nudScalingY = new System.Windows.Forms.NumericUpDown();
      this.label7 = new System.Windows.Forms.Label();
      this.nudScalingX = new System.Windows.Forms.NumericUpDown();
      this.grpObjectDrawing = new System.Windows.Forms.GroupBox();
      this.lblGeneralZPosOffset = new System.Windows.Forms.Label();
      this.nudObjectZPos = new System.Windows.Forms.NumericUpDown();
      this.lblObjectsZoom = new System.Windows.Forms.Label();
      this.nudObjZoomFactor = new System.Windows.Forms.NumericUpDown();
      this.grpFieldOfView = new System.Windows.Forms.GroupBox();
      this.label8 = new System.Windows.Forms.Label();
      this.grpLineItems = new System.Windows.Forms.GroupBox();
      this.chkRenderStrings = new System.Windows.Forms.CheckBox();
      this.chkRenderGuideLines = new System.Windows.Forms.CheckBox();
      this.chkRenderTriggerZones = new System.Windows.Forms.CheckBox();
      this.chkRenderMeasLines = new System.Windows.Forms.CheckBox();
      this.btnOK = new System.Windows.Forms.Button();
      this.grpCameraDirection.SuspendLayout();
      this.grpCameraPosition.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudCamPosZ)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudCamPosY)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudCamPosX)).BeginInit();
      this.groupBox3.SuspendLayout();
      this.grpScaling.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudScalingZ)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudScalingY)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudScalingX)).BeginInit();
      this.grpObjectDrawing.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudObjectZPos)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudObjZoomFactor)).BeginInit();
      this.grpFieldOfView.SuspendLayout();
      this.grpLineItems.SuspendLayout();
      this.SuspendLayout();
      // 
      // camPosPlus
      // 
      this.camPosPlus.Location = new System.Drawing.Point(23, 15);
      this.camPosPlus.Name = "camPosPlus";
      this.camPosPlus.Size = new System.Drawing.Size(22, 23);
      this.camPosPlus.TabIndex = 9;
      this.camPosPlus.Text = "+";
      this.camPosPlus.UseVisualStyleBackColor = true;
      // 
      // camPosMinus
      // 
      this.camPosMinus.Location = new System.Drawing.Point(82, 16);
      this.camPosMinus.Name = "camPosMinus";
      this.camPosMinus.Size = new System.Drawing.Size(23, 23);
      this.camPosMinus.TabIndex = 10;
      this.camPosMinus.Text = "-";
      this.camPosMinus.UseVisualStyleBackColor = true;
      // 
      // txtFieldOfView
      // 
      this.txtFieldOfView.Location = new System.Drawing.Point(18, 17);
      this.txtFieldOfView.Name = "txtFieldOfView";
      this.txtFieldOfView.Size = new System.Drawing.Size(56, 20);
      this.txtFieldOfView.TabIndex = 12;
      this.txtFieldOfView.TextChanged += new System.EventHandler(this.txtFieldOfView_TextChanged);
      // 
      // btnReset
      // 
      this.btnReset.Location = new System.Drawing.Point(293, 169);
      this.btnReset.Name = "btnReset";
      this.btnReset.Size = new System.Drawing.Size(86, 23);
      this.btnReset.TabIndex = 13;
      this.btnReset.Text = "Set to Default";
      this.btnReset.UseVisualStyleBackColor = true;
      this.btnReset.Click += new System.EventHandler(this.btnSetToDefault_Click);
      // 
      // grpCameraDirection
      // 
      this.grpCameraDirection.Controls.Add(this.bgiPosChangeSelector);
      this.grpCameraDirection.Controls.Add(this.arcBtnE);
      this.grpCameraDirection.Controls.Add(this.arcBtnS);
      this.grpCameraDirection.Controls.Add(this.arcBtnW);
      this.grpCameraDirection.Controls.Add(this.arcBtnN);
      this.grpCameraDirection.Location = new System.Drawing.Point(2, 3);
      this.grpCameraDirection.Name = "grpCameraDirection";
      this.grpCameraDirection.Size = new System.Drawing.Size(119, 111);
      this.grpCameraDirection.TabIndex = 15;
      this.grpCameraDirection.TabStop = false;
      this.grpCameraDirection.Text = "Camera Direction";
      // 
      // bgiPosChangeSelector
      // 
      this.bgiPosChangeSelector.HoverColor = System.Drawing.Color.Orange;
      this.bgiPosChangeSelector.LabelAlignment = SmartFrame.App.Controls.Selectors.StepWidthSelector.LabelHeightAligments.Center;
      this.bgiPosChangeSelector.Location = new System.Drawing.Point(45, 41);
      this.bgiPosChangeSelector.Name = "bgiPosChangeSelector";
      this.bgiPosChangeSelector.SelectedColor = System.Drawing.Color.OrangeRed;
      this.bgiPosChangeSelector.SelectedValueIndex = 2;
      this.bgiPosChangeSelector.Size = new System.Drawing.Size(31, 33);
      this.bgiPosChangeSelector.TabIndex = 26;
      this.bgiPosChangeSelector.Unit = "°";
      this.bgiPosChangeSelector.UnSelectedColor = System.Drawing.Color.YellowGreen;
      this.bgiPosChangeSelector.Values = ((System.Collections.Generic.List<float>)(resources.GetObject("bgiPosChangeSelector.Values")));
      // 
      // arcBtnE
      // 
      this.arcBtnE.BackColor = System.Drawing.Color.Transparent;
      this.arcBtnE.CircleDiameter = 90F;
      this.arcBtnE.ForeColor = System.Drawing.Color.YellowGreen;
      this.arcBtnE.GapAngle = 3F;
      this.arcBtnE.InnerRingWidth = 16F;
      this.arcBtnE.Location = new System.Drawing.Point(15, 15);
      this.arcBtnE.Name = "arcBtnE";
      this.arcBtnE.OuterRingWidth = 20F;
      this.arcBtnE.Size = new System.Drawing.Size(104, 104);
      this.arcBtnE.StartAngle = -45F;
      this.arcBtnE.SweepAngle = 90F;
      this.arcBtnE.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
      this.arcBtnE.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
      this.arcBtnE.SymbolHeight = 8F;
      this.arcBtnE.SymbolWidth = 10F;
      this.arcBtnE.TabIndex = 25;
      this.arcBtnE.Click += new System.EventHandler(this.btnDirection_Click);
      // 
      // arcBtnS
      // 
      this.arcBtnS.BackColor = System.Drawing.Color.Transparent;
      this.arcBtnS.CircleDiameter = 90F;
      this.arcBtnS.ForeColor = System.Drawing.Color.YellowGreen;
      this.arcBtnS.GapAngle = 3F;
      this.arcBtnS.InnerRingWidth = 16F;
      this.arcBtnS.Location = new System.Drawing.Point(15, 15);
      this.arcBtnS.Name = "arcBtnS";
      this.arcBtnS.OuterRingWidth = 20F;
      this.arcBtnS.Size = new System.Drawing.Size(104, 104);
      this.arcBtnS.StartAngle = 45F;
      this.arcBtnS.SweepAngle = 90F;
      this.arcBtnS.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
      this.arcBtnS.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
      this.arcBtnS.SymbolHeight = 8F;
      this.arcBtnS.SymbolWidth = 10F;
      this.arcBtnS.TabIndex = 23;
      this.arcBtnS.Click += new System.EventHandler(this.btnDirection_Click);
      // 
      // arcBtnW
      // 
      this.arcBtnW.BackColor = System.Drawing.Color.Transparent;
      this.arcBtnW.CircleDiameter = 90F;
      this.arcBtnW.ForeColor = System.Drawing.Color.YellowGreen;
      this.arcBtnW.GapAngle = 3F;
      this.arcBtnW.InnerRingWidth = 16F;
      this.arcBtnW.Location = new System.Drawing.Point(15, 15);
      this.arcBtnW.Name = "arcBtnW";
      this.arcBtnW.OuterRingWidth = 20F;
      this.arcBtnW.Size = new System.Drawing.Size(104, 104);
      this.arcBtnW.StartAngle = 135F;
      this.arcBtnW.SweepAngle = 90F;
      this.arcBtnW.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
      this.arcBtnW.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
      this.arcBtnW.SymbolHeight = 8F;
      this.arcBtnW.SymbolWidth = 10F;
      this.arcBtnW.TabIndex = 21;
      this.arcBtnW.Click += new System.EventHandler(this.btnDirection_Click);
      // 
      // arcBtnN
      // 
      this.arcBtnN.BackColor = System.Drawing.Color.Transparent;
      this.arcBtnN.CircleDiameter = 90F;
      this.arcBtnN.ForeColor = System.Drawing.Color.YellowGreen;
      this.arcBtnN.GapAngle = 3F;
      this.arcBtnN.InnerRingWidth = 16F;
      this.arcBtnN.Location = new System.Drawing.Point(15, 15);
      this.arcBtnN.Name = "arcBtnN";
      this.arcBtnN.OuterRingWidth = 20F;
      this.arcBtnN.Size = new System.Drawing.Size(104, 104);
      this.arcBtnN.StartAngle = 225F;
      this.arcBtnN.SweepAngle = 90F;
      this.arcBtnN.Symbol = SmartFrame.App.Controls.Selectors.ArcButton.Symbols.triangleUp;
      this.arcBtnN.SymbolColor = System.Drawing.Color.LightGoldenrodYellow;
      this.arcBtnN.SymbolHeight = 8F;
      this.arcBtnN.SymbolWidth = 10F;
      this.arcBtnN.TabIndex = 19;
      this.arcBtnN.Click += new System.EventHandler(this.btnDirection_Click);
      // 
      // grpCameraPosition
      // 
      this.grpCameraPosition.Controls.Add(this.label4);
      this.grpCameraPosition.Controls.Add(this.nudCamPosZ);
      this.grpCameraPosition.Controls.Add(this.label3);
      this.grpCameraPosition.Controls.Add(this.nudCamPosY);
      this.grpCameraPosition.Controls.Add(this.label2);
      this.grpCameraPosition.Controls.Add(this.nudCamPosX);
      this.grpCameraPosition.Location = new System.Drawing.Point(127, 3);
      this.grpCameraPosition.Name = "grpCameraPosition";
      this.grpCameraPosition.Size = new System.Drawing.Size(123, 111);
      this.grpCameraPosition.TabIndex = 16;
      this.grpCameraPosition.TabStop = false;
      this.grpCameraPosition.Text = "Camera Position";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(14, 73);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(17, 13);
      this.label4.TabIndex = 5;
      this.label4.Text = "Z:";
      // 
      // nudCamPosZ
      // 
      this.nudCamPosZ.DecimalPlaces = 2;
      this.nudCamPosZ.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudCamPosZ.Location = new System.Drawing.Point(37, 70);
      this.nudCamPosZ.Name = "nudCamPosZ";
      this.nudCamPosZ.Size = new System.Drawing.Size(77, 20);
      this.nudCamPosZ.TabIndex = 4;
      this.nudCamPosZ.ValueChanged += new System.EventHandler(this.nudCamPosZ_ValueChanged);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(14, 47);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(17, 13);
      this.label3.TabIndex = 3;
      this.label3.Text = "Y:";
      // 
      // nudCamPosY
      // 
      this.nudCamPosY.DecimalPlaces = 2;
      this.nudCamPosY.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudCamPosY.Location = new System.Drawing.Point(37, 44);
      this.nudCamPosY.Name = "nudCamPosY";
      this.nudCamPosY.Size = new System.Drawing.Size(77, 20);
      this.nudCamPosY.TabIndex = 2;
      this.nudCamPosY.ValueChanged += new System.EventHandler(this.nudCamPosZ_ValueChanged);
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(14, 21);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(17, 13);
      this.label2.TabIndex = 1;
      this.label2.Text = "X:";
      // 
      // nudCamPosX
      // 
      this.nudCamPosX.DecimalPlaces = 2;
      this.nudCamPosX.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudCamPosX.Location = new System.Drawing.Point(37, 18);
      this.nudCamPosX.Name = "nudCamPosX";
      this.nudCamPosX.Size = new System.Drawing.Size(77, 20);
      this.nudCamPosX.TabIndex = 0;
      this.nudCamPosX.ValueChanged += new System.EventHandler(this.nudCamPosZ_ValueChanged);
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.Add(this.label6);
      this.groupBox3.Controls.Add(this.camPosDown);
      this.groupBox3.Controls.Add(this.camPosUP);
      this.groupBox3.Controls.Add(this.camPosLeft);
      this.groupBox3.Controls.Add(this.camPosRight);
      this.groupBox3.Controls.Add(this.textBox1);
      this.groupBox3.Controls.Add(this.camPosMinus);
      this.groupBox3.Controls.Add(this.camPosPlus);
      this.groupBox3.Location = new System.Drawing.Point(400, 3);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new System.Drawing.Size(147, 99);
      this.groupBox3.TabIndex = 18;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "Camera Position";
      this.groupBox3.Visible = false;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(2, 77);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(90, 13);
      this.label6.TabIndex = 17;
      this.label6.Text = "Delta PosChange";
      // 
      // camPosDown
      // 
      this.camPosDown.Location = new System.Drawing.Point(51, 45);
      this.camPosDown.Name = "camPosDown";
      this.camPosDown.Size = new System.Drawing.Size(23, 23);
      this.camPosDown.TabIndex = 8;
      this.camPosDown.Text = "v";
      this.camPosDown.UseVisualStyleBackColor = true;
      // 
      // camPosUP
      // 
      this.camPosUP.Location = new System.Drawing.Point(51, 16);
      this.camPosUP.Name = "camPosUP";
      this.camPosUP.Size = new System.Drawing.Size(23, 23);
      this.camPosUP.TabIndex = 5;
      this.camPosUP.Text = "^";
      this.camPosUP.UseVisualStyleBackColor = true;
      // 
      // camPosLeft
      // 
      this.camPosLeft.Location = new System.Drawing.Point(23, 45);
      this.camPosLeft.Name = "camPosLeft";
      this.camPosLeft.Size = new System.Drawing.Size(22, 23);
      this.camPosLeft.TabIndex = 6;
      this.camPosLeft.Text = "<";
      this.camPosLeft.UseVisualStyleBackColor = true;
      // 
      // camPosRight
      // 
      this.camPosRight.Location = new System.Drawing.Point(82, 45);
      this.camPosRight.Name = "camPosRight";
      this.camPosRight.Size = new System.Drawing.Size(22, 23);
      this.camPosRight.TabIndex = 7;
      this.camPosRight.Text = ">";
      this.camPosRight.UseVisualStyleBackColor = true;
      // 
      // textBox1
      // 
      this.textBox1.Location = new System.Drawing.Point(98, 74);
      this.textBox1.Name = "textBox1";
      this.textBox1.Size = new System.Drawing.Size(39, 20);
      this.textBox1.TabIndex = 11;
      this.textBox1.Text = "0,2";
      this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      // 
      // chkRenderLanes
      // 
      this.chkRenderLanes.AutoSize = true;
      this.chkRenderLanes.Location = new System.Drawing.Point(6, 19);
      this.chkRenderLanes.Name = "chkRenderLanes";
      this.chkRenderLanes.Size = new System.Drawing.Size(93, 17);
      this.chkRenderLanes.TabIndex = 19;
      this.chkRenderLanes.TabStop = false;
      this.chkRenderLanes.Text = "Render Lanes";
      this.chkRenderLanes.UseVisualStyleBackColor = true;
      this.chkRenderLanes.CheckedChanged += new System.EventHandler(this.chkRenderLineItems_CheckedChanged);
      // 
      // grpScaling
      // 
      this.grpScaling.Controls.Add(this.label1);
      this.grpScaling.Controls.Add(this.nudScalingZ);
      this.grpScaling.Controls.Add(this.label5);
      this.grpScaling.Controls.Add(this.nudScalingY);
      this.grpScaling.Controls.Add(this.label7);
      this.grpScaling.Controls.Add(this.nudScalingX);
      this.grpScaling.Location = new System.Drawing.Point(256, 3);
      this.grpScaling.Name = "grpScaling";
      this.grpScaling.Size = new System.Drawing.Size(123, 111);
      this.grpScaling.TabIndex = 20;
      this.grpScaling.TabStop = false;
      this.grpScaling.Text = "Scaling";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(14, 73);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(17, 13);
      this.label1.TabIndex = 5;
      this.label1.Text = "Z:";
      // 
      // nudScalingZ
      // 
      this.nudScalingZ.DecimalPlaces = 2;
      this.nudScalingZ.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudScalingZ.Location = new System.Drawing.Point(37, 70);
      this.nudScalingZ.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
      this.nudScalingZ.Name = "nudScalingZ";
      this.nudScalingZ.Size = new System.Drawing.Size(77, 20);
      this.nudScalingZ.TabIndex = 4;
      this.nudScalingZ.Value = new decimal(new int[] { 1, 0, 0, 0 });
      this.nudScalingZ.ValueChanged += new System.EventHandler(this.nudScaling_ValueChanged);
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(14, 47);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(17, 13);
      this.label5.TabIndex = 3;
      this.label5.Text = "Y:";
      // 
      // nudScalingY
      // 
      this.nudScalingY.DecimalPlaces = 2;
      this.nudScalingY.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudScalingY.Location = new System.Drawing.Point(37, 44);
      this.nudScalingY.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
      this.nudScalingY.Name = "nudScalingY";
      this.nudScalingY.Size = new System.Drawing.Size(77, 20);
      this.nudScalingY.TabIndex = 2;
      this.nudScalingY.Value = new decimal(new int[] { 1, 0, 0, 0 });
      this.nudScalingY.ValueChanged += new System.EventHandler(this.nudScaling_ValueChanged);
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(14, 21);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(17, 13);
      this.label7.TabIndex = 1;
      this.label7.Text = "X:";
      // 
      // nudScalingX
      // 
      this.nudScalingX.DecimalPlaces = 2;
      this.nudScalingX.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudScalingX.Location = new System.Drawing.Point(37, 18);
      this.nudScalingX.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
      this.nudScalingX.Name = "nudScalingX";
      this.nudScalingX.Size = new System.Drawing.Size(77, 20);
      this.nudScalingX.TabIndex = 0;
      this.nudScalingX.Value = new decimal(new int[] { 1, 0, 0, 0 });
      this.nudScalingX.ValueChanged += new System.EventHandler(this.nudScaling_ValueChanged);
      // 
      // grpObjectDrawing
      // 
      this.grpObjectDrawing.Controls.Add(this.lblGeneralZPosOffset);
      this.grpObjectDrawing.Controls.Add(this.nudObjectZPos);
      this.grpObjectDrawing.Controls.Add(this.lblObjectsZoom);
      this.grpObjectDrawing.Controls.Add(this.nudObjZoomFactor);
      this.grpObjectDrawing.Location = new System.Drawing.Point(2, 120);
      this.grpObjectDrawing.Name = "grpObjectDrawing";
      this.grpObjectDrawing.Size = new System.Drawing.Size(119, 102);
      this.grpObjectDrawing.TabIndex = 21;
      this.grpObjectDrawing.TabStop = false;
      this.grpObjectDrawing.Text = "ObjectDrawing";
      // 
      // lblGeneralZPosOffset
      // 
      this.lblGeneralZPosOffset.AutoSize = true;
      this.lblGeneralZPosOffset.Location = new System.Drawing.Point(6, 55);
      this.lblGeneralZPosOffset.Name = "lblGeneralZPosOffset";
      this.lblGeneralZPosOffset.Size = new System.Drawing.Size(109, 13);
      this.lblGeneralZPosOffset.TabIndex = 7;
      this.lblGeneralZPosOffset.Text = "General Z-Pos Offset:";
      // 
      // nudObjectZPos
      // 
      this.nudObjectZPos.DecimalPlaces = 2;
      this.nudObjectZPos.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudObjectZPos.Location = new System.Drawing.Point(11, 71);
      this.nudObjectZPos.Name = "nudObjectZPos";
      this.nudObjectZPos.Size = new System.Drawing.Size(77, 20);
      this.nudObjectZPos.TabIndex = 6;
      this.nudObjectZPos.ValueChanged += new System.EventHandler(this.nudObjectZPos_ValueChanged);
      // 
      // lblObjectsZoom
      // 
      this.lblObjectsZoom.AutoSize = true;
      this.lblObjectsZoom.Location = new System.Drawing.Point(4, 16);
      this.lblObjectsZoom.Name = "lblObjectsZoom";
      this.lblObjectsZoom.Size = new System.Drawing.Size(110, 13);
      this.lblObjectsZoom.TabIndex = 5;
      this.lblObjectsZoom.Text = "General Zoom Factor:";
      // 
      // nudObjZoomFactor
      // 
      this.nudObjZoomFactor.DecimalPlaces = 2;
      this.nudObjZoomFactor.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      this.nudObjZoomFactor.Location = new System.Drawing.Point(11, 32);
      this.nudObjZoomFactor.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
      this.nudObjZoomFactor.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
      this.nudObjZoomFactor.Name = "nudObjZoomFactor";
      this.nudObjZoomFactor.Size = new System.Drawing.Size(77, 20);
      this.nudObjZoomFactor.TabIndex = 4;
      this.nudObjZoomFactor.Value = new decimal(new int[] { 1, 0, 0, 0 });
      this.nudObjZoomFactor.ValueChanged += new System.EventHandler(this.nudObjZoomFactor_ValueChanged);
      // 
      // grpFieldOfView
      // 
      this.grpFieldOfView.Controls.Add(this.label8);
      this.grpFieldOfView.Controls.Add(this.txtFieldOfView);
      this.grpFieldOfView.Location = new System.Drawing.Point(255, 120);
      this.grpFieldOfView.Name = "grpFieldOfView";
      this.grpFieldOfView.Size = new System.Drawing.Size(124, 43);
      this.grpFieldOfView.TabIndex = 22;
      this.grpFieldOfView.TabStop = false;
      this.grpFieldOfView.Text = "Field of View";
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Location = new System.Drawing.Point(89, 20);
      this.label8.Name = "label8";
      this.label8.Size = new System.Drawing.Size(17, 13);
      this.label8.TabIndex = 13;
      this.label8.Text = "[°]";
      // 
      // grpLineItems
      // 
      this.grpLineItems.Controls.Add(this.chkRenderStrings);
      this.grpLineItems.Controls.Add(this.chkRenderGuideLines);
      this.grpLineItems.Controls.Add(this.chkRenderLanes);
      this.grpLineItems.Location = new System.Drawing.Point(127, 120);
      this.grpLineItems.Name = "grpLineItems";
      this.grpLineItems.Size = new System.Drawing.Size(123, 102);
      this.grpLineItems.TabIndex = 23;
      this.grpLineItems.TabStop = false;
      this.grpLineItems.Text = "Misc Rendering";
      // 
      // chkRenderStrings
      // 
      this.chkRenderStrings.AutoSize = true;
      this.chkRenderStrings.Location = new System.Drawing.Point(6, 65);
      this.chkRenderStrings.Name = "chkRenderStrings";
      this.chkRenderStrings.Size = new System.Drawing.Size(96, 17);
      this.chkRenderStrings.TabIndex = 23;
      this.chkRenderStrings.TabStop = false;
      this.chkRenderStrings.Text = "Render Strings";
      this.chkRenderStrings.UseVisualStyleBackColor = true;
      this.chkRenderStrings.CheckedChanged += new System.EventHandler(this.chkRenderLineItems_CheckedChanged);
      // 
      // chkRenderGuideLines
      // 
      this.chkRenderGuideLines.AutoSize = true;
      this.chkRenderGuideLines.Location = new System.Drawing.Point(6, 42);
      this.chkRenderGuideLines.Name = "chkRenderGuideLines";
      this.chkRenderGuideLines.Size = new System.Drawing.Size(113, 17);
      this.chkRenderGuideLines.TabIndex = 20;
      this.chkRenderGuideLines.TabStop = false;
      this.chkRenderGuideLines.Text = "Render Guidelines";
      this.chkRenderGuideLines.UseVisualStyleBackColor = true;
      this.chkRenderGuideLines.CheckedChanged += new System.EventHandler(this.chkRenderLineItems_CheckedChanged);
      // 
      // chkRenderTriggerZones
      // 
      this.chkRenderTriggerZones.AutoSize = true;
      this.chkRenderTriggerZones.Location = new System.Drawing.Point(405, 132);
      this.chkRenderTriggerZones.Name = "chkRenderTriggerZones";
      this.chkRenderTriggerZones.Size = new System.Drawing.Size(89, 17);
      this.chkRenderTriggerZones.TabIndex = 22;
      this.chkRenderTriggerZones.TabStop = false;
      this.chkRenderTriggerZones.Text = "TriggerZones";
      this.chkRenderTriggerZones.UseVisualStyleBackColor = true;
      this.chkRenderTriggerZones.CheckedChanged += new System.EventHandler(this.chkRenderLineItems_CheckedChanged);
      // 
      // chkRenderMeasLines
      // 
      this.chkRenderMeasLines.AutoSize = true;
      this.chkRenderMeasLines.Location = new System.Drawing.Point(405, 109);
      this.chkRenderMeasLines.Name = "chkRenderMeasLines";
      this.chkRenderMeasLines.Size = new System.Drawing.Size(115, 17);
      this.chkRenderMeasLines.TabIndex = 21;
      this.chkRenderMeasLines.TabStop = false;
      this.chkRenderMeasLines.Text = "Render MeasLines";
      this.chkRenderMeasLines.UseVisualStyleBackColor = true;
      this.chkRenderMeasLines.CheckedChanged += new System.EventHandler(this.chkRenderLineItems_CheckedChanged);
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(293, 198);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(85, 23);
      this.btnOK.TabIndex = 24;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // SetupOverlayDlg
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(394, 234);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.chkRenderTriggerZones);
      this.Controls.Add(this.chkRenderMeasLines);
      this.Controls.Add(this.grpLineItems);
      this.Controls.Add(this.grpFieldOfView);
      this.Controls.Add(this.grpObjectDrawing);
      this.Controls.Add(this.grpScaling);
      this.Controls.Add(this.groupBox3);
      this.Controls.Add(this.grpCameraPosition);
      this.Controls.Add(this.grpCameraDirection);
      this.Controls.Add(this.btnReset);
      this.Icon = SmartFrame.App.StaticResources.SF_Transparent_Icon;
      this.Name = "SetupOverlayDlg";
      this.Text = "Setup Overlay";
      this.TopMost = true;
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SetupOverlayDlg_FormClosing);
      this.Load += new System.EventHandler(this.SetupOverlayDlg_Load);
      this.grpCameraDirection.ResumeLayout(false);
      this.grpCameraPosition.ResumeLayout(false);
      this.grpCameraPosition.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudCamPosZ)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudCamPosY)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudCamPosX)).EndInit();
      this.groupBox3.ResumeLayout(false);
      this.groupBox3.PerformLayout();
      this.grpScaling.ResumeLayout(false);
      this.grpScaling.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudScalingZ)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudScalingY)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudScalingX)).EndInit();
      this.grpObjectDrawing.ResumeLayout(false);
      this.grpObjectDrawing.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.nudObjectZPos)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.nudObjZoomFactor)).EndInit();
      this.grpFieldOfView.ResumeLayout(false);
      this.grpFieldOfView.PerformLayout();
      this.grpLineItems.ResumeLayout(false);
      this.grpLineItems.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.Windows.Forms.Button camPosPlus;
    private System.Windows.Forms.Button camPosMinus;
    private System.Windows.Forms.TextBox txtFieldOfView;
    private System.Windows.Forms.Button btnReset;
    private System.Windows.Forms.GroupBox grpCameraDirection;
    private System.Windows.Forms.GroupBox grpCameraPosition;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.NumericUpDown nudCamPosZ;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.NumericUpDown nudCamPosY;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.NumericUpDown nudCamPosX;
    private System.Windows.Forms.GroupBox groupBox3;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Button camPosDown;
    private System.Windows.Forms.Button camPosUP;
    private System.Windows.Forms.Button camPosLeft;
    private System.Windows.Forms.Button camPosRight;
    private System.Windows.Forms.TextBox textBox1;
    private System.Windows.Forms.CheckBox chkRenderLanes;
    private System.Windows.Forms.GroupBox grpScaling;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.NumericUpDown nudScalingZ;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.NumericUpDown nudScalingY;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.NumericUpDown nudScalingX;
    private System.Windows.Forms.GroupBox grpObjectDrawing;
    private System.Windows.Forms.Label lblGeneralZPosOffset;
    private System.Windows.Forms.NumericUpDown nudObjectZPos;
    private System.Windows.Forms.Label lblObjectsZoom;
    private System.Windows.Forms.NumericUpDown nudObjZoomFactor;
    private System.Windows.Forms.GroupBox grpFieldOfView;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.GroupBox grpLineItems;
    private System.Windows.Forms.CheckBox chkRenderTriggerZones;
    private System.Windows.Forms.CheckBox chkRenderMeasLines;
    private System.Windows.Forms.CheckBox chkRenderGuideLines;
    private System.Windows.Forms.CheckBox chkRenderStrings;
    private SmartFrame.App.Controls.Selectors.StepWidthSelector bgiPosChangeSelector;
    private SmartFrame.App.Controls.Selectors.ArcButton arcBtnE;
    private SmartFrame.App.Controls.Selectors.ArcButton arcBtnS;
    private SmartFrame.App.Controls.Selectors.ArcButton arcBtnW;
    private SmartFrame.App.Controls.Selectors.ArcButton arcBtnN;
    private System.Windows.Forms.Button btnOK;
  }
}
