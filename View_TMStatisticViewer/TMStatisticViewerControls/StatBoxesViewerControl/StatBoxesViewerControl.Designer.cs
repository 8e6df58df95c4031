using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl
{
    partial class StatBoxesViewerControl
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
            if (disposing)
            {
                removeStatBox(this);
                if (components != null)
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
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabStatisticBoxesPerLane = new System.Windows.Forms.TabPage();
            this.grpStatisticBoxesLayout = new System.Windows.Forms.GroupBox();
            this.radAllOnOne = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl.StatisticBoxLayoutTypeRadioButton();
            this.radTabPerSensor = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl.StatisticBoxLayoutTypeRadioButton();
            this.radTabPerLane = new SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl.StatisticBoxLayoutTypeRadioButton();
            this.grpStatBoxSize = new System.Windows.Forms.GroupBox();
            this.lblBoxHeight = new System.Windows.Forms.Label();
            this.nudBoxHeight = new System.Windows.Forms.NumericUpDown();
            this.lblBoxWidth = new System.Windows.Forms.Label();
            this.nudBoxWidth = new System.Windows.Forms.NumericUpDown();
            this.tabControl.SuspendLayout();
            this.grpStatisticBoxesLayout.SuspendLayout();
            this.grpStatBoxSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudBoxHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBoxWidth)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabStatisticBoxesPerLane);
            this.tabControl.Location = new System.Drawing.Point(0, 52);
            this.tabControl.Multiline = true;
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(567, 221);
            this.tabControl.TabIndex = 1;
            // 
            // tabStatisticBoxesPerLane
            // 
            this.tabStatisticBoxesPerLane.Location = new System.Drawing.Point(4, 22);
            this.tabStatisticBoxesPerLane.Name = "tabStatisticBoxesPerLane";
            this.tabStatisticBoxesPerLane.Padding = new System.Windows.Forms.Padding(3);
            this.tabStatisticBoxesPerLane.Size = new System.Drawing.Size(559, 195);
            this.tabStatisticBoxesPerLane.TabIndex = 0;
            this.tabStatisticBoxesPerLane.Text = "tabPage1";
            this.tabStatisticBoxesPerLane.UseVisualStyleBackColor = true;
            // 
            // grpStatisticBoxesLayout
            // 
            this.grpStatisticBoxesLayout.Controls.Add(this.radAllOnOne);
            this.grpStatisticBoxesLayout.Controls.Add(this.radTabPerSensor);
            this.grpStatisticBoxesLayout.Controls.Add(this.radTabPerLane);
            this.grpStatisticBoxesLayout.Location = new System.Drawing.Point(0, 4);
            this.grpStatisticBoxesLayout.Name = "grpStatisticBoxesLayout";
            this.grpStatisticBoxesLayout.Size = new System.Drawing.Size(338, 45);
            this.grpStatisticBoxesLayout.TabIndex = 2;
            this.grpStatisticBoxesLayout.TabStop = false;
            this.grpStatisticBoxesLayout.Text = "Statistic Boxes Layout";
            // 
            // radAllOnOne
            // 
            this.radAllOnOne.AutoSize = true;
            this.radAllOnOne.Location = new System.Drawing.Point(238, 17);
            this.radAllOnOne.Name = "radAllOnOne";
            this.radAllOnOne.Size = new System.Drawing.Size(90, 17);
            this.radAllOnOne.StatisticBoxesTabLayoutType = SmartFrame.Modules.View.TMStatisticViewer.Settings.StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.AllOnOne;
            this.radAllOnOne.TabIndex = 2;
            this.radAllOnOne.TabStop = true;
            this.radAllOnOne.Text = "All on one tab";
            this.radAllOnOne.UseVisualStyleBackColor = true;
            // 
            // radTabPerSensor
            // 
            this.radTabPerSensor.AutoSize = true;
            this.radTabPerSensor.Location = new System.Drawing.Point(117, 17);
            this.radTabPerSensor.Name = "radTabPerSensor";
            this.radTabPerSensor.Size = new System.Drawing.Size(115, 17);
            this.radTabPerSensor.StatisticBoxesTabLayoutType = SmartFrame.Modules.View.TMStatisticViewer.Settings.StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.OneTabPerSensor;
            this.radTabPerSensor.TabIndex = 1;
            this.radTabPerSensor.TabStop = true;
            this.radTabPerSensor.Text = "One tab per sensor";
            this.radTabPerSensor.UseVisualStyleBackColor = true;
            // 
            // radTabPerLane
            // 
            this.radTabPerLane.AutoSize = true;
            this.radTabPerLane.Location = new System.Drawing.Point(7, 17);
            this.radTabPerLane.Name = "radTabPerLane";
            this.radTabPerLane.Size = new System.Drawing.Size(104, 17);
            this.radTabPerLane.StatisticBoxesTabLayoutType = SmartFrame.Modules.View.TMStatisticViewer.Settings.StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.OneTabPerLane;
            this.radTabPerLane.TabIndex = 0;
            this.radTabPerLane.TabStop = true;
            this.radTabPerLane.Text = "One tab per lane";
            this.radTabPerLane.UseVisualStyleBackColor = true;
            // 
            // grpStatBoxSize
            // 
            this.grpStatBoxSize.Controls.Add(this.lblBoxHeight);
            this.grpStatBoxSize.Controls.Add(this.nudBoxHeight);
            this.grpStatBoxSize.Controls.Add(this.lblBoxWidth);
            this.grpStatBoxSize.Controls.Add(this.nudBoxWidth);
            this.grpStatBoxSize.Location = new System.Drawing.Point(345, 4);
            this.grpStatBoxSize.Name = "grpStatBoxSize";
            this.grpStatBoxSize.Size = new System.Drawing.Size(217, 45);
            this.grpStatBoxSize.TabIndex = 3;
            this.grpStatBoxSize.TabStop = false;
            this.grpStatBoxSize.Text = "Size of Boxes";
            // 
            // lblBoxHeight
            // 
            this.lblBoxHeight.AutoSize = true;
            this.lblBoxHeight.Location = new System.Drawing.Point(108, 19);
            this.lblBoxHeight.Name = "lblBoxHeight";
            this.lblBoxHeight.Size = new System.Drawing.Size(41, 13);
            this.lblBoxHeight.TabIndex = 3;
            this.lblBoxHeight.Text = "Height:";
            // 
            // nudBoxHeight
            // 
            this.nudBoxHeight.Location = new System.Drawing.Point(155, 14);
            this.nudBoxHeight.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.nudBoxHeight.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nudBoxHeight.Name = "nudBoxHeight";
            this.nudBoxHeight.Size = new System.Drawing.Size(52, 20);
            this.nudBoxHeight.TabIndex = 2;
            this.nudBoxHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudBoxHeight.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // lblBoxWidth
            // 
            this.lblBoxWidth.AutoSize = true;
            this.lblBoxWidth.Location = new System.Drawing.Point(6, 19);
            this.lblBoxWidth.Name = "lblBoxWidth";
            this.lblBoxWidth.Size = new System.Drawing.Size(38, 13);
            this.lblBoxWidth.TabIndex = 1;
            this.lblBoxWidth.Text = "Width:";
            // 
            // nudBoxWidth
            // 
            this.nudBoxWidth.Location = new System.Drawing.Point(50, 14);
            this.nudBoxWidth.Maximum = new decimal(new int[] {
            1500,
            0,
            0,
            0});
            this.nudBoxWidth.Minimum = new decimal(new int[] {
            400,
            0,
            0,
            0});
            this.nudBoxWidth.Name = "nudBoxWidth";
            this.nudBoxWidth.Size = new System.Drawing.Size(52, 20);
            this.nudBoxWidth.TabIndex = 0;
            this.nudBoxWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudBoxWidth.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // StatBoxesViewerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpStatBoxSize);
            this.Controls.Add(this.grpStatisticBoxesLayout);
            this.Controls.Add(this.tabControl);
            this.Name = "StatBoxesViewerControl";
            this.Size = new System.Drawing.Size(567, 273);
            this.Load += new System.EventHandler(this.StatBoxesViewerControl_Load);
            this.Controls.SetChildIndex(this.tabControl, 0);
            this.Controls.SetChildIndex(this.grpStatisticBoxesLayout, 0);
            this.Controls.SetChildIndex(this.grpStatBoxSize, 0);
            this.tabControl.ResumeLayout(false);
            this.grpStatisticBoxesLayout.ResumeLayout(false);
            this.grpStatisticBoxesLayout.PerformLayout();
            this.grpStatBoxSize.ResumeLayout(false);
            this.grpStatBoxSize.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudBoxHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudBoxWidth)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Collections.Generic.List<StatisticBoxesTabPage> tabPages = new System.Collections.Generic.List<StatisticBoxesTabPage>();
        private System.Windows.Forms.TabPage tabStatisticBoxesPerLane;
        private GroupBox grpStatisticBoxesLayout;
        private StatisticBoxLayoutTypeRadioButton radAllOnOne;
        private StatisticBoxLayoutTypeRadioButton radTabPerSensor;
        private StatisticBoxLayoutTypeRadioButton radTabPerLane;
        private GroupBox grpStatBoxSize;
        private Label lblBoxWidth;
        private NumericUpDown nudBoxWidth;
        private Label lblBoxHeight;
        private NumericUpDown nudBoxHeight;
        private TabControl tabControl;
    }
}
