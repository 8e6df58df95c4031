/*
 * Maintenance variant of the mounting-plan page, flagged as the tool wizard, with the installation
 * page's logic and the modes swapped. In installation mode it pairs with the installation page and
 * always reports CanAdvance. Otherwise it has no buddy, and the base page decides navigation.
 */
using System;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWMountingPlan_Maintenance : IWMountingPlan
    {
        protected override bool isToolWizard => true;

        // In installation mode the installation plan is coupled with this view
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is InstallationMode))
                return null;

            return typeof(IWMountingPlan_Installation);
        }

        public IWMountingPlan_Maintenance(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override NavigationStatus Status
        {
            get
            {
                // A Root that is not a Wizard, or a different mode, falls through to the base
                // status.
                if (Root is Wizard w && w.ConfigMode is InstallationMode)
                    return NavigationStatus.CanAdvance;

                return base.Status;
            }
        }
    }
}
