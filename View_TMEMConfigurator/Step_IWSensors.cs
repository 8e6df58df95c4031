/*
 * Splits the sensors wizard step into maintenance and installation variants of IWSensors, which
 * differ by their isToolWizard override and by the config mode in which they hide. Maintenance
 * hides in InstallationMode and installation in ToolsMode. In its hiding mode each variant's Buddy
 * returns the other variant's type, and in other modes it returns null while Status defers to the
 * base.
 */
using System;
using System.IO.Compression;
using System.Windows;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class IWSensors_Maintenance : IWSensors
    {
        /// <summary>
        /// Marks this variant as the tool wizard for the IWSensors base; the installation variant
        /// returns false.
        /// </summary>
        protected override bool isToolWizard => true;
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is InstallationMode))
                return null;
            return typeof(IWSensors_Installation); 
        }
        
        public IWSensors_Maintenance(View_TMEMConfigurator Master) : base(Master) { }
    
        public override NavigationStatus Status
        {
            get // return type is NavigatonStatus
            {
                if (!(((Root as Wizard).ConfigMode) is InstallationMode)) // make sure not hidden when config mode is correct
                    return base.Status;
                return NavigationStatus.Hidden;
            }
        }
    }

    public class IWSensors_Installation : IWSensors
    {
        protected override bool isToolWizard => false;
        public override Type Buddy(IWizardConfigMode configMode)
        {
            if (!(configMode is ToolsMode))
                return null;
            return typeof(IWSensors_Maintenance); 
        }
        
        public IWSensors_Installation(View_TMEMConfigurator Master) : base(Master) { }
    
        public override NavigationStatus Status
        {
            get
            { 
                // Root must be a Wizard: otherwise the cast yields null and reading ConfigMode
                // throws.
                if (!(((Root as Wizard).ConfigMode) is ToolsMode)) // make sure not hidden when config mode is correct
                    return base.Status;
                return NavigationStatus.Hidden;
            }
        }
    }
    
}
