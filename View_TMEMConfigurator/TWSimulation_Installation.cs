/*
 * A simulation page whose navigation status is always disabled, and which names a buddy page type
 * only when the config mode is tools mode.
 */
using System;

using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator {
    public class TWSimulation_Installation : TWSimulation {
        /// <summary>
        /// Any mode other than ToolsMode returns null.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode) => configMode is ToolsMode ? typeof(IWRelays_Maintenance) : null;

        public TWSimulation_Installation(View_TMEMConfigurator Master) : base(Master) {
        }

        public override NavigationStatus Status => NavigationStatus.Disabled;
    }
}
