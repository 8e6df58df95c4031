/*
 * Ethernet wizard page variant whose navigation status is always Forbidden; from tools mode its
 * follow-up page is the maintenance variant.
 */
using System;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    public class TWEthernet_Installation : TWEthernet
    {
        public TWEthernet_Installation(View_TMEMConfigurator Master) : base (Master) { }

        //Ermöglicht es Seiten, abhängig von ihrer Herkunft verschiedene Folgeseiten aufzurufen
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is ToolsMode)
                return typeof(TWEthernet_Maintenance);
            // Any other mode, including a null mode, gets no follow-up page.
            return null;
        }

        public override NavigationStatus Status
        {
            get { return NavigationStatus.Forbidden; }
        }      
    }
}
