/*
 * Installation variant of the coverage page: it continues to the base class's next page and names
 * the maintenance page as its buddy in tools mode. It reports Completed whenever the wizard is in
 * tools mode.
 */
using System;
using System.Windows;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWConfirmation_Installation : IWConfirmation
    {
        protected override bool isToolWizard => false;

        public override Type Buddy(IWizardConfigMode configMode) => (configMode is ToolsMode) ?
            typeof(IWConfirmation_Maintenance) : null;

        public IWConfirmation_Installation(View_TMEMConfigurator Master) : base (Master)
        { }

        public override NavigationStatus Status
        {
            get {
                if ((Root as Wizard).ConfigMode is ToolsMode)
                    return NavigationStatus.Completed;
                return base.Status;
            }
        }
    }
}
