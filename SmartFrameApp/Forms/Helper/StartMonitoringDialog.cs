/*
 * A modal Yes/No prompt asking whether to start monitoring, with manual steps and a screenshot
 * below it. A checkbox's state is exposed as DontShowAgain. The Yes and No buttons carry
 * DialogResult values, so clicking either closes the dialog and ShowDialog returns Yes or No. On
 * Load, the designer's default texts are replaced with resource strings.
 */
using SmartFrame.App.Properties;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SmartFrame.App.Forms.Helper
{
	public class StartMonitoringDialog : Form
	{
		private IContainer components;

		private PictureBox picControllerScreenshot;

		private PictureBox picQuestion;

		private Label lblQuestionStartMonitoring;

		private Button btnYes;

		private Button btnNo;

		private CheckBox chkShowAgain;

		private Label lblStepsManuallyStartMonitoring;

		private Panel panel1;

		public bool DontShowAgain
		{
			get;
			set;
		}

		public StartMonitoringDialog()
		{
			InitializeComponent();
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The TopMost toggle brings the window to the front only when it is shown with
			// ShowDialog.
			if (base.Modal)
			{
				base.TopMost = true;
				base.TopMost = false;
			}
		}

		private void chkShowAgain_CheckedChanged(object sender, EventArgs e)
		{
			// Callers read this after the dialog closes.
			DontShowAgain = chkShowAgain.Checked;
		}

		private void StartMonitoringDialog_Load(object sender, EventArgs e)
		{
			Text = Resources.title_StartMonitoringDlg;
			chkShowAgain.Text = Resources.stringDoNotAskAgain;
			lblQuestionStartMonitoring.Text = Resources.lblQuestionStartMonitoring;
			lblStepsManuallyStartMonitoring.Text = Resources.lblStepsManuallyStartMonitoring;
			btnYes.Text = Resources.yesVal;
			btnNo.Text = Resources.noVal;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(StartMonitoringDialog));
			picControllerScreenshot = new System.Windows.Forms.PictureBox();
			picQuestion = new System.Windows.Forms.PictureBox();
			lblQuestionStartMonitoring = new System.Windows.Forms.Label();
			btnYes = new System.Windows.Forms.Button();
			btnNo = new System.Windows.Forms.Button();
			chkShowAgain = new System.Windows.Forms.CheckBox();
			lblStepsManuallyStartMonitoring = new System.Windows.Forms.Label();
			panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)picControllerScreenshot).BeginInit();
			((System.ComponentModel.ISupportInitialize)picQuestion).BeginInit();
			panel1.SuspendLayout();
			SuspendLayout();
			picControllerScreenshot.Image = SmartFrame.App.Properties.Resources.ControllerRecordMonitoring;
			picControllerScreenshot.Location = new System.Drawing.Point(37, 57);
			picControllerScreenshot.Name = "picControllerScreenshot";
			picControllerScreenshot.Size = new System.Drawing.Size(168, 260);
			picControllerScreenshot.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			picControllerScreenshot.TabIndex = 0;
			picControllerScreenshot.TabStop = false;
			picQuestion.Image = StaticResources.question32x32_bitmap;
			picQuestion.Location = new System.Drawing.Point(8, 9);
			picQuestion.Name = "picQuestion";
			picQuestion.Size = new System.Drawing.Size(32, 32);
			picQuestion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			picQuestion.TabIndex = 1;
			picQuestion.TabStop = false;
			lblQuestionStartMonitoring.AutoSize = true;
			lblQuestionStartMonitoring.Location = new System.Drawing.Point(46, 9);
			lblQuestionStartMonitoring.Name = "lblQuestionStartMonitoring";
			lblQuestionStartMonitoring.Size = new System.Drawing.Size(221, 26);
			lblQuestionStartMonitoring.TabIndex = 2;
			lblQuestionStartMonitoring.Text = "Hardware interface was successfully initiated.\r\nStart monitoring?";
			btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			btnYes.Location = new System.Drawing.Point(32, 59);
			btnYes.Name = "btnYes";
			btnYes.Size = new System.Drawing.Size(75, 23);
			btnYes.TabIndex = 4;
			btnYes.Text = "Yes";
			btnYes.UseVisualStyleBackColor = true;
			btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
			btnNo.Location = new System.Drawing.Point(113, 59);
			btnNo.Name = "btnNo";
			btnNo.Size = new System.Drawing.Size(75, 23);
			btnNo.TabIndex = 5;
			btnNo.Text = "No";
			btnNo.UseVisualStyleBackColor = true;
			chkShowAgain.AutoSize = true;
			chkShowAgain.Location = new System.Drawing.Point(32, 89);
			chkShowAgain.Name = "chkShowAgain";
			chkShowAgain.Size = new System.Drawing.Size(110, 17);
			chkShowAgain.TabIndex = 6;
			chkShowAgain.Text = "Do not ask again!";
			chkShowAgain.UseVisualStyleBackColor = true;
			chkShowAgain.CheckedChanged += new System.EventHandler(chkShowAgain_CheckedChanged);
			lblStepsManuallyStartMonitoring.AutoSize = true;
			lblStepsManuallyStartMonitoring.Location = new System.Drawing.Point(35, 11);
			lblStepsManuallyStartMonitoring.Name = "lblStepsManuallyStartMonitoring";
			lblStepsManuallyStartMonitoring.Size = new System.Drawing.Size(167, 39);
			lblStepsManuallyStartMonitoring.TabIndex = 7;
			lblStepsManuallyStartMonitoring.Text = "Steps to manually start monitoring:\r\n1. Open Record Tab in Controller\r\n2. Press 'M' button";
			panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			panel1.Controls.Add(picControllerScreenshot);
			panel1.Controls.Add(lblStepsManuallyStartMonitoring);
			panel1.Location = new System.Drawing.Point(-7, 112);
			panel1.Name = "panel1";
			panel1.Size = new System.Drawing.Size(319, 370);
			panel1.TabIndex = 10;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(272, 449);
			base.Controls.Add(panel1);
			base.Controls.Add(chkShowAgain);
			base.Controls.Add(btnNo);
			base.Controls.Add(btnYes);
			base.Controls.Add(lblQuestionStartMonitoring);
			base.Controls.Add(picQuestion);
			base.Icon = StaticResources.SF_Transparent_Icon;
			base.MaximumSize = new System.Drawing.Size(280, 477);
			base.MinimumSize = new System.Drawing.Size(280, 477);
			base.Name = "StartMonitoringDialog";
			Text = "Start Monitoring?";
			base.Load += new System.EventHandler(StartMonitoringDialog_Load);
			((System.ComponentModel.ISupportInitialize)picControllerScreenshot).EndInit();
			((System.ComponentModel.ISupportInitialize)picQuestion).EndInit();
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
