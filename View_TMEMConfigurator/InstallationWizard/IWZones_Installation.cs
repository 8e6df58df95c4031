/*
 * Installation-side variant of the zones wizard page: it marks itself as not a tool wizard and
 * names the maintenance variant as its counterpart when the wizard is in tools mode.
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
    public class IWZones_Installation : IWZones
    {
        protected override bool isToolWizard { get { return false; } }
        public override Type Buddy(IWizardConfigMode configMode) { return configMode is ToolsMode ? typeof(IWZones_Maintenance) : null; }

        public IWZones_Installation(View_TMEMConfigurator Master)
            : base(Master)
        {
        }
        public override NavigationStatus Status
        {
            get
            {
                // Reports INVALID whenever the wizard's config mode is ToolsMode, the same mode in
                // which Buddy names the maintenance page; otherwise the base status applies.
                return (this.Root as Wizard).ConfigMode is ToolsMode ? NavigationStatus.INVALID : base.Status;
            }
        }
    }
}
