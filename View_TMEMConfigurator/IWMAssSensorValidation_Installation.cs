using System;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.DataRecorder;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Suppresses the "Remote-In" page, when the configurator is in tools mode.
    /// </summary>
    public class IWMAssSensorValidation_Installation : IWMAssSensorValidation
    {
        /// <summary>
        /// Returns the maintenance version of this page when the configurator is in tools mode.
        /// </summary>
        /// <param name="configMode"></param>
        /// <returns></returns>
        public override Type Buddy(IWizardConfigMode configMode)
        {
            // Only tools mode pairs this page with the maintenance version; every other mode gets
            // no replacement type.
            if (!(configMode is TMEMConfigurator.ToolsMode))
                return null;
            return typeof(TMEMConfigurator.IWMAssSensorValidation_Maintenance);
        }
        public IWMAssSensorValidation_Installation(View_TMEMConfigurator Master)
            : base(Master)
        {
        }
        /// <summary>
        /// Skipped in tools mode, where the maintenance version of the class replaces this one.
        /// </summary>
        public override NavigationStatus Status
        {
            get
            {
                // Assumes Root is a Wizard; any other root makes the cast null and the property
                // access throws.
                if (((Root as Wizard).ConfigMode is TMEMConfigurator.ToolsMode))
                    return NavigationStatus.Skip;
                return base.Status;
            }
        }
    }
}
