/*
 * Wizard page showing server configuration information, with an optional help video. In tools
 * mode, Buddy returns a page type chosen by the working mode and Status reports the page as
 * active. While the page is current it handles the wizard's context-help request. Help visibility
 * follows the ShowWizardHelp setting, which the page's never-show-again option writes, and help
 * errors are reported as warnings through ErrorManager.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    using System;
    using System.Net.NetworkInformation;
    using System.Windows;
    using System.Windows.Controls;
    using SmartFrame.App.Manager;
    using SmartFrame.Generic;
    using SmartFrame.Modules.View.TMEMConfigurator.Helper;
    using SmartFrame.WPF;
    using SmartFrame.WPF.Controls;

    using SmartFrame.Modules.View.TMEMConfigurator.TISF;
    using SmartFrame.Modules.View.TMEMConfigurator.ToolWizard;
    using SmartFrame.Basic;

    public partial class IWServerConfigInfo : WizardPage
    {
        View_TMEMConfigurator Master;

        public IWServerConfigInfo(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            this.InitializeComponent();
            this.KeyText = Properties.Resources.str_IWServerConfigInfo_KeyText;
            this.Title = Properties.Resources.str_IWServerConfigInfo_Title;
            this.Subtitle = Properties.Resources.str_IWServerConfigInfo_Subtitle;

            // Points the help control at the prerequisites video and attaches its action and error
            // hooks once for each page instance.
            ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_PREREQUISITES;
            ShowHelp.ActionHook += new System.EventHandler(ShowHelp_ActionHook);
            ShowHelp.ErrorHook += new System.IO.ErrorEventHandler(ShowHelp_ErrorHook);
        }

        #region inherited

        public override Type Buddy(IWizardConfigMode configMode)
        {
            // Outside tools mode no type is returned.
            if (configMode is ToolsMode)
            {
                // Maintenance Mode?
                if(Master.contextIW.EMWorkingMode == TISF.TISFConfiguration.WorkingMode.Maintenance)
                {
                    return typeof(IWCommunicationTopology_Maintenance);
                }
                else 
                {
                    return typeof(TWEthernet_Maintenance);
                }            
            }
            return null;
        }

        public override NavigationStatus Status
        {
            get
            {
                // tool mode has auto continue, installation mode is not required to take a decision in here
                return (Root as SmartFrame.WPF.Controls.Wizard).ConfigMode is ToolsMode ? NavigationStatus.Active : base.Status;
            }
        }

        /// <summary>
        /// load help
        /// </summary>
        public override void OnPageEnter()
        {
            (Root as SmartFrame.WPF.Controls.Wizard).ContextHelp += IWServerConfigInfo_ContextHelp;

            // Help appears only when the setting allows it and the help control reports valid
            // help.
            ShowHelp.Visibility = (Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ? Visibility.Visible : Visibility.Collapsed);
            base.OnPageEnter();
        }

        /// <summary>
        /// Removing the handler added in OnPageEnter keeps repeated visits from stacking handlers
        /// on the wizard.
        /// </summary>
        public override void OnPageLeave()
        {
            (Root as SmartFrame.WPF.Controls.Wizard).ContextHelp -= IWServerConfigInfo_ContextHelp;
            base.OnPageLeave();
        }

        private void IWServerConfigInfo_ContextHelp(object sender, EventArgs e)
        {
            // Failures from showing help are swallowed, so a context-help request never throws out
            // of this handler.
            try
            {
                ShowHelp.DoShowHelp();
            }
            catch
            { 
            }
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            // NeverShowAgain is inverted into ShowWizardHelp, which the next OnPageEnter reads.
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        /// <summary>
        /// Clears the wizard window's Topmost flag when the help control signals an action.
        /// </summary>
        private void ShowHelp_ActionHook(object sender, System.EventArgs e)
        {
            (Root as SmartFrame.WPF.Controls.Wizard).Topmost = false;
        }

        private void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e)
        {
            System.IO.FileNotFoundException fnfe = e.GetException() as System.IO.FileNotFoundException;

            // A missing file is reported with its file name through the resource format string;
            // any other error uses its own message.
            string info = (fnfe != null ? string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_ShowHelp_VideoFileNotFound, fnfe.FileName) : e.GetException().Message);

            ErrorManager.Instance.HandleError(info, SwitchLevel.Warning);
        }

        #endregion
    }
}
