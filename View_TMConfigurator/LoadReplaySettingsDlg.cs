using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMConfigurator
{
    /// <summary>
    /// Question if default or stored settings should be used.
    /// </summary>
    public partial class LoadReplaySettingsDlg : Form
    {
        public LoadReplaySettingsDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Should the dialog appear again (before service restart).
        /// </summary>
        public bool DontShowAgain { get; set; }

        private void chkShowAgain_CheckedChanged(object sender, System.EventArgs e)
        {
            // The checkbox reads "do not ask again", so checked maps straight to DontShowAgain
            // without inverting.
            DontShowAgain = chkShowAgain.Checked;
        }

        private void LoadReplaySettingsDlg_Load(object sender, System.EventArgs e)
        {
            // M533615-321
            lblUseStoredSettingsQ.Text = SmartFrameConfigurator.Properties.Resources.lblUseStoredSettingsQ;
            // The question sits in a read-only TextBox, so the text just assigned is deselected to
            // keep it from showing as highlighted.
            lblUseStoredSettingsQ.DeselectAll();
            // M829057-309 begin
            Text = SmartFrameConfigurator.Properties.Resources.titleLoadReplaySettings;
            btnYes.Text = App.Properties.Resources.yesVal;
            btnNo.Text = App.Properties.Resources.noVal;
            chkShowAgain.Text = App.Properties.Resources.stringDoNotAskAgain;
            // M829057-309 end
            btnYes.Focus();
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            // Only a modally shown dialog is raised to the front. A modeless one keeps its normal
            // z-order.
            if (Modal)
            {
                TopMost = true;
                // Signal the user for attention. But reset flag Always on top.
                // Note: This is different to WindowState = FormWindowState.Normal because
                // we need to bring it upfront.
                TopMost = false;
            }
        }
    }
}
