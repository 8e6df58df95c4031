/*
 * Two TWParameters tasks that name a paired task type per configuration mode through Buddy and
 * override Status. The maintenance task reports Done when the wizard root is in InstallationMode
 * and otherwise defers to the base.
 */
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Maintance task (not part of wizard)
    /// If received wizard view injectoin, instance,else null
    /// if null do nothing.
    /// </summary>
    public class TWParameters_Maintenance : TWParameters
    {
        public override Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            // Only InstallationMode pairs this task with IWSensors_Installation; other modes, or
            // null, yield null.
            if (configMode is InstallationMode)
                return typeof(IWSensors_Installation);
            return null;
        }

        public TWParameters_Maintenance(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override SmartFrame.WPF.Controls.NavigationStatus Status
        {
            get
            {
                // The cast throws InvalidCastException when Root is not a Wizard.
                if (((SmartFrame.WPF.Controls.Wizard)Root).ConfigMode is InstallationMode)
                    return SmartFrame.WPF.Controls.NavigationStatus.Done;
                else
                    return base.Status;
            }
    }
    }

    /// <summary>
    /// Installation. This is part of wizard tasks.
    /// </summary>
    public class TWParameters_Installation : TWParameters
    {
        public override Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            // Only ToolsMode pairs this task with TWParameters_Maintenance.
            if (configMode is ToolsMode)
                return typeof(TWParameters_Maintenance);
            return null;
        }

        public TWParameters_Installation(View_TMEMConfigurator Master) : base(Master)
        {
        }

        public override SmartFrame.WPF.Controls.NavigationStatus Status 
        { 
            get
            {
                // Done in every mode, unlike the maintenance task.
                return SmartFrame.WPF.Controls.NavigationStatus.Done;
            }
        }
    }
}
