/*
 * Splits the relays wizard step into a maintenance and an installation variant of IWRelays, both
 * built on the same View_TMEMConfigurator. Each variant hides itself in one config mode:
 * InstallationMode for maintenance, ToolsMode for installation. In that same mode Buddy returns a
 * step type, while in every other mode Status defers to the base step and Buddy returns null.
 */
using System;
using System.IO.Compression;
using System.Windows;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWRelays_Maintenance : IWRelays
    {
        /// <summary>
        /// Returns a type only in InstallationMode, the mode in which Status hides this step.
        /// </summary>
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is InstallationMode))
                return null;
            return typeof(IWSensors_Installation); 
        }
        
        public IWRelays_Maintenance(View_TMEMConfigurator Master) : base(Master) { }
    
        public override NavigationStatus Status
        {
            get // return type is NavigatonStatus
            {
                // Root must be a Wizard: otherwise the cast yields null and reading ConfigMode
                // throws.
                if (!(((Root as Wizard).ConfigMode) is InstallationMode)) // make sure not hidden when config mode is correct
                    return base.Status;
                return NavigationStatus.Hidden;
            }
        }
    }

    public class IWRelays_Installation : IWRelays
    {
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;
            return typeof(IWRelays_Maintenance); 
        }
        
        public IWRelays_Installation(View_TMEMConfigurator Master) : base(Master) { }
    
        public override NavigationStatus Status
        {
            get
            { 
                // Hidden in tools mode, where the maintenance step is the buddy.
                if (!((Root as Wizard).ConfigMode is ToolsMode))
                    return base.Status;
                return NavigationStatus.Hidden;
            }
        }
    }
}
