/*
 * Maintenance variant of the Ethernet wizard page, forbidden while the root wizard is in
 * installation mode and otherwise keeping the base status. From installation mode it moves on to a
 * topology or test-protocol installation page, chosen by the working mode.
 */
using SmartFrame.WPF.Controls;
using System;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    public class TWEthernet_Maintenance : TWEthernet
    {
        public TWEthernet_Maintenance(View_TMEMConfigurator Master) : base (Master) { }

        //Ermöglicht es Seiten, abhängig von ihrer Herkunft verschiedene Folgeseiten aufzurufen
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is InstallationMode)
            {
                // RS422 leads to the topology page next, while any other working mode goes
                // straight to the test protocol page.
                if (Master.contextIW.EMWorkingMode == TISF.TISFConfiguration.WorkingMode.RS422)
                    return typeof(IWCommunicationTopology_Installation);
                else
                {
                    return typeof(IWCommunicationTestProtocol_Installation);
                }
            }
            return null;
        }

        public override NavigationStatus Status
        {
            get
            {
                if (((Wizard)base.Root).ConfigMode is InstallationMode) //Deaktiviert die Seite im Installations-Modus
                    return NavigationStatus.Forbidden;
                return base.Status;
            }
        }      
    }
}
