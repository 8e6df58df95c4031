/*
 * Maintenance-side communication step of the tool wizard. In installation mode it points to the
 * topology or test-protocol installation step, depending on the working mode, and is always
 * accessible. In other modes it takes its status from the base class.
 */
using static SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFConfiguration;
using SmartFrame.WPF.Controls;
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard {
    public class TWCommunication_Maintenance : TWCommunication {
        public override Type Buddy(IWizardConfigMode configMode) {
            if (configMode is InstallationMode) {
                // A null Master makes this comparison false, so the test-protocol step is chosen.
                if (Master?.contextIW.EMWorkingMode == WorkingMode.Production) {
                    return typeof(IWCommunicationTopology_Installation);
                } else {
                    return typeof(IWCommunicationTestProtocol_Installation);
                }
            }
            return null;
        }

        public TWCommunication_Maintenance(View_TMEMConfigurator Master) : base(Master) {
        }

        public override NavigationStatus Status =>
            ((Root as Wizard).ConfigMode is InstallationMode)
            ? NavigationStatus.Accessible
            : base.Status;
    }
}
