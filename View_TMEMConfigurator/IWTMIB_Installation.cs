/*
 * Adapts the TMIB wizard page for installation: it is not a tool wizard, and in tools mode it
 * becomes optional and links to a maintenance page.
 */
using System;
using SmartFrame.WPF.Controls;
using System.Windows;
using System.Windows.Threading;
using Microsoft.DirectX.Direct3D;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWTMIB_Installation : IWTMIB
    {

        protected override bool isToolWizard
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Outside tools mode there is no buddy; otherwise the TMIB maintenance page is preferred
        /// when found and Ready, falling back to lanes/zones maintenance.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;

            IWizardPage maint = ((IWizardNavigation)this.Root).findPageOfType(typeof(IWTMIB_Maintenance));
            if (maint != null && ((IWizardNavigation)maint).Status == NavigationStatus.Ready)
                return typeof(IWTMIB_Maintenance);

            return typeof(IWLanesZones_Maintenance);
        }

        public IWTMIB_Installation(View_TMEMConfigurator Master) : base(Master)
        { }

        public override NavigationStatus Status
        {
            get
            {
                // Outside tools mode the base status applies unchanged.
                if (!((Root as SmartFrame.WPF.Controls.Wizard).ConfigMode is ToolsMode))
                    return base.Status;

                return NavigationStatus.Optional;
            }
        }
    }
}
