/*
 * Installation variant of the mounting-plan wizard page, flagged as not the tool wizard. In tools
 * mode it pairs with the maintenance page and always lets navigation advance. In any other mode it
 * has no buddy page and uses the base page's status.
 */
using System;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWMountingPlan_Installation : IWMountingPlan
    {
        protected override bool isToolWizard => false;

        // In tools mode the maintenance plan is coupled with this view
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;

            return typeof(IWMountingPlan_Maintenance);
        }
        public IWMountingPlan_Installation(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override NavigationStatus Status
        {
            get
            {
                // If Root is not a Wizard, or its mode is not ToolsMode, the base page decides.
                if (Root is Wizard w && w.ConfigMode is ToolsMode)
                    return NavigationStatus.CanAdvance;

                return base.Status;
            }
        }
    }
}
