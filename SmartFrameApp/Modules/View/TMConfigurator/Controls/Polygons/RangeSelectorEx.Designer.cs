namespace SmartFrame.Modules.View.TMConfigurator.Controls.Polygons
{
    partial class RangeSelectorEx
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.nudRightRange = new System.Windows.Forms.NumericUpDown();
            this.nudLeftRange = new System.Windows.Forms.NumericUpDown();
            this.lblRange = new System.Windows.Forms.Label();
            this.rangeSelectorControl1 = new SmartFrame.App.Controls.RangeSelectorControl();
            ((System.ComponentModel.ISupportInitialize)(this.nudRightRange)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLeftRange)).BeginInit();
            this.SuspendLayout();
            // 
            // nudRightRange
            // 
            this.nudRightRange.Location = new System.Drawing.Point(156, 70);
            this.nudRightRange.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.nudRightRange.Minimum = new decimal(new int[] {
            300,
            0,
            0,
            -2147483648});
            this.nudRightRange.Name = "nudRightRange";
            this.nudRightRange.Size = new System.Drawing.Size(70, 20);
            this.nudRightRange.TabIndex = 22;
            this.nudRightRange.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudRightRange.ValueChanged += new System.EventHandler(this.nudMax_ValueChanged);
            // 
            // nudLeftRange
            // 
            this.nudLeftRange.Location = new System.Drawing.Point(3, 70);
            this.nudLeftRange.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.nudLeftRange.Minimum = new decimal(new int[] {
            300,
            0,
            0,
            -2147483648});
            this.nudLeftRange.Name = "nudLeftRange";
            this.nudLeftRange.Size = new System.Drawing.Size(75, 20);
            this.nudLeftRange.TabIndex = 21;
            this.nudLeftRange.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudLeftRange.ValueChanged += new System.EventHandler(this.nudMin_ValueChanged);
            // 
            // lblRange
            // 
            this.lblRange.AutoSize = true;
            this.lblRange.Location = new System.Drawing.Point(84, 72);
            this.lblRange.Name = "lblRange";
            this.lblRange.Size = new System.Drawing.Size(72, 13);
            this.lblRange.TabIndex = 20;
            this.lblRange.Text = "< LabelText <";
            // 
            // rangeSelectorControl1
            // 
            this.rangeSelectorControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rangeSelectorControl1.BackColor = System.Drawing.SystemColors.Control;
            this.rangeSelectorControl1.DisabledBarColor = System.Drawing.Color.DimGray;
            this.rangeSelectorControl1.DisabledRangeLabelColor = System.Drawing.Color.Gray;
            this.rangeSelectorControl1.GapFromLeftMargin = ((uint)(10u));
            this.rangeSelectorControl1.GapFromRightMargin = ((uint)(10u));
            this.rangeSelectorControl1.HeightOfThumb = 20F;
            this.rangeSelectorControl1.InFocusBarColor = System.Drawing.Color.DarkOrange;
            this.rangeSelectorControl1.InFocusRangeLabelColor = System.Drawing.Color.Green;
            this.rangeSelectorControl1.LabelFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.rangeSelectorControl1.LeftRange = 0F;
            this.rangeSelectorControl1.Location = new System.Drawing.Point(0, 3);
            this.rangeSelectorControl1.MiddleBarWidth = ((uint)(3u));
            this.rangeSelectorControl1.Name = "rangeSelectorControl1";
            this.rangeSelectorControl1.NumberOfDigits = 1;
            this.rangeSelectorControl1.NumberOfTicks = 1;
            this.rangeSelectorControl1.OutputStringFontColor = System.Drawing.Color.Black;
            this.rangeSelectorControl1.RangeMax = 300F;
            this.rangeSelectorControl1.RangeMin = -300F;
            this.rangeSelectorControl1.RightRange = 60F;
            this.rangeSelectorControl1.ShowMidValue = true;
            this.rangeSelectorControl1.Size = new System.Drawing.Size(231, 61);
            this.rangeSelectorControl1.TabIndex = 19;
            this.rangeSelectorControl1.ThumbColor = System.Drawing.Color.Crimson;
            this.rangeSelectorControl1.WidthOfThumb = 10F;
            this.rangeSelectorControl1.RangeValuesChanged += new System.EventHandler(this.rangeSelectorControl1_RangeValuesChanged);
            // 
            // RangeSelectorEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.nudRightRange);
            this.Controls.Add(this.nudLeftRange);
            this.Controls.Add(this.lblRange);
            this.Controls.Add(this.rangeSelectorControl1);
            this.Name = "RangeSelectorEx";
            this.Size = new System.Drawing.Size(234, 99);
            this.Load += new System.EventHandler(this.RangeSelectorEx_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudRightRange)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudLeftRange)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NumericUpDown nudRightRange;
        private System.Windows.Forms.NumericUpDown nudLeftRange;
        private System.Windows.Forms.Label lblRange;
        private App.Controls.RangeSelectorControl rangeSelectorControl1;
    }
}
