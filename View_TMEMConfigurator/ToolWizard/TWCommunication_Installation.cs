/*
 * Installation-side communication step of the tool wizard: its status is always Accessible, and in
 * tools mode it pairs with the maintenance step.
 */
using SmartFrame.WPF.Controls;
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard {
    public class TWCommunication_Installation : TWCommunication {
        /// <summary>
        /// Any config mode other than ToolsMode gives null.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode) =>
            (configMode is ToolsMode)
            ? typeof(TWCommunication_Maintenance)
            : null;

        public TWCommunication_Installation(View_TMEMConfigurator Master) : base(Master) {
        }

        public override NavigationStatus Status => NavigationStatus.Accessible;
    }
}
