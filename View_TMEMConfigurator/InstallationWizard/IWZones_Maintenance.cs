/*
 * Maintenance-side variant of the zones wizard page, mirroring the installation variant: it marks
 * itself as a tool wizard and names the installation page as its counterpart when the wizard is in
 * installation mode.
 */
using Newtonsoft.Json;
using SmartFrame.App;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Windows;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard
{
    public class IWZones_Maintenance : IWZones
    {
        protected override bool isToolWizard { get { return true; } }
        public override Type Buddy(IWizardConfigMode configMode) { return configMode is InstallationMode ? typeof(IWZones_Installation) : null; }

        public IWZones_Maintenance(View_TMEMConfigurator Master)
            : base(Master)
        {
        }
        public override NavigationStatus Status
        {
            get
            {
                // Reports INVALID in InstallationMode, where Buddy points to the installation
                // page; any other mode defers to the base status.
                return (this.Root as Wizard).ConfigMode is InstallationMode ? NavigationStatus.INVALID : base.Status;
            }
        }
    }
}
