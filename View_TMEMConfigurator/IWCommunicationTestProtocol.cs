/*
 * Two communication test protocol wizard pages, one for maintenance and one for installation, each
 * name a counterpart page type for a given configuration mode, and each hides itself when it
 * should not show.
 */
using SmartFrame.WPF.Controls;
using System;
using SmartFrame.Modules.View.TMEMConfigurator.ToolWizard;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWCommunicationTestProtocol_Maintenance : IWCommunicationTestProtocol
    {
        /// <summary>
        /// Only in installation mode does this return the installation page type as the
        /// counterpart; in any other mode it returns null.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is InstallationMode == false)
                return null;

            return typeof(IWCommunicationTestProtocol_Installation);
        }
        public IWCommunicationTestProtocol_Maintenance(View_TMEMConfigurator Master) : base(Master) { }

        public override NavigationStatus Status => NavigationStatus.Invisible;
    }

    public class IWCommunicationTestProtocol_Installation : IWCommunicationTestProtocol
    {
        /// <summary>
        /// In tools mode the counterpart is the tools wizard's maintenance communication page; in
        /// other modes there is none.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (configMode is ToolsMode == false)
                return null;

            return typeof(TWCommunication_Maintenance);
        }

        public IWCommunicationTestProtocol_Installation(View_TMEMConfigurator Master) : base(Master) { }

        /// <summary>
        /// Hidden while the root wizard is in tools mode; otherwise the base page decides.
        /// </summary>
        public override NavigationStatus Status => (Root as Wizard).ConfigMode is ToolsMode ? NavigationStatus.Invisible : base.Status;
    }
}
