/*
 * A simulation page that is disabled while the wizard's config mode is installation mode, and
 * otherwise uses the base class status.
 */
using System;

using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator {
    public class TWSimulation_Maintenance : TWSimulation {
        /// <summary>
        /// Only InstallationMode maps to the installation sensors page type; every other mode
        /// returns null.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode) => configMode is InstallationMode
            ? typeof(IWSensors_Installation) : null;

        public TWSimulation_Maintenance(View_TMEMConfigurator Master) : base(Master) {
        }

        /// <summary>
        /// The mode is read from the Root wizard, not from a passed-in mode, so this status follows
        /// the wizard's current config mode.
        /// </summary>
        public override NavigationStatus Status => ((Root as Wizard).ConfigMode is InstallationMode) ? NavigationStatus.Disabled : base.Status;
    }
}
