/*
 * Two variants of one lanes-and-zones wizard page, one for tool runs and one for installation
 * runs. Each hides itself while the wizard's config mode belongs to the other variant, and Buddy
 * maps that mode to the other variant's type.
 */
using System;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    ///<summary>Wizard page.</summary>
    public class IWLanesZones_Maintenance : IWLanesZones
    {
        /// <summary>
        /// Marks this as the tool variant for the base page.
        /// </summary>
        protected override bool isToolWizard => true;

        public override Type Buddy(IWizardConfigMode configMode)
        {
            switch (configMode)
            {
                // Only InstallationMode has a counterpart here; any other mode, null included,
                // yields null.
                case InstallationMode _: return typeof(IWLanesZones_Installation);
            };
            return null;
        }

        public IWLanesZones_Maintenance(View_TMEMConfigurator Master) : base(Master)
        {
        }

        /// <summary>
        /// Hidden under InstallationMode, where the installation variant stands in; otherwise the
        /// base decides.
        /// </summary>
        public override NavigationStatus Status =>
            (Root as Wizard).ConfigMode is InstallationMode ? NavigationStatus.Hidden : base.Status;

    }

    ///<summary>Wizard page.</summary>
    public class IWLanesZones_Installation : IWLanesZones
    {
        protected override bool isToolWizard => false;

        public override Type Buddy(IWizardConfigMode configMode)
        {
            switch (configMode)
            {
                // Mirrors the maintenance page: only ToolsMode maps across.
                case ToolsMode _: return typeof(IWLanesZones_Maintenance);
            };
            return null;
        }

        public IWLanesZones_Installation(View_TMEMConfigurator Master) : base(Master)
        {
        }

        /// <summary>
        /// Hidden under ToolsMode so only one variant shows at a time.
        /// </summary>
        public override NavigationStatus Status =>
            (Root as Wizard).ConfigMode is ToolsMode ? NavigationStatus.Hidden : base.Status;
    }
}
