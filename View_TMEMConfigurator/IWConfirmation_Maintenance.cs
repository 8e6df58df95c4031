/*
 * Maintenance variant of the coverage page: after marking coverage checked, getNext returns null.
 * It names the installation page as its buddy in installation mode and reports Completed whenever
 * the wizard is in installation mode.
 */
using System;
using System.Windows;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWConfirmation_Maintenance : IWConfirmation
    {
        protected override bool isToolWizard => true;

        public override Type Buddy(IWizardConfigMode configMode) => (configMode is InstallationMode) ? 
            typeof(IWConfirmation_Installation) : null;

        public IWConfirmation_Maintenance(View_TMEMConfigurator Master) : base (Master) 
        { }

        public override NavigationStatus Status {
            get {
                if ((Root as Wizard).ConfigMode is InstallationMode)
                    return NavigationStatus.Completed;
                return base.Status;
            }
        }
    }
}
