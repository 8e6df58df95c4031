namespace SmartFrame.Modules.View.BitStates
{
	partial class BitStatesForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.FlowLayoutPanel flpBumperControls;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.flpBumperControls = new System.Windows.Forms.FlowLayoutPanel();
			this.SuspendLayout();
			// 
			// flpBumperControls
			// 
			this.flpBumperControls.AutoSize = true;
			this.flpBumperControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.flpBumperControls.Location = new System.Drawing.Point(4, 5);
			this.flpBumperControls.Name = "flpBumperControls";
			this.flpBumperControls.Size = new System.Drawing.Size(0, 0);
			this.flpBumperControls.TabIndex = 3;
			// 
			// BitStatesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(418, 83);
			this.Controls.Add(this.flpBumperControls);
			this.Name = "BitStatesForm";
			this.Text = "SensorStates";
			this.Load += new System.EventHandler(this.BitStatesForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
