using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    /// <summary>
    /// Tool page on WCameras in Maintanance mode
    /// </summary>
    public class TWCameras_Maintenance : TWCameras
    {
        /// <summary>
        /// Marks this page as the tools-mode variant; the installation variant returns false here.
        /// </summary>
        protected override Boolean isToolWizard {  get {  return true;  }  }

        /// <summary>
        /// Installationmode has been chosen
        /// </summary>
        /// <param name="configMode"></param>
        /// <returns></returns>
        public override Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            // Only a switch to installation mode has a counterpart page; any other mode keeps this
            // page, so null is returned.
            if (!(configMode is InstallationMode)) return null;            
            return typeof(IWSensors_Installation);
        }

        public TWCameras_Maintenance(View_TMEMConfigurator Master) : base(Master) { }


        /// <summary>
        /// Disabled while the wizard is in installation mode
        /// </summary>
        public override SmartFrame.WPF.Controls.NavigationStatus Status
        {
            get
            {
                // Assumes Root is a Wizard; if it is not, the cast yields null and reading
                // ConfigMode throws.
                if (!(((Root as SmartFrame.WPF.Controls.Wizard).ConfigMode) is InstallationMode)) return base.Status;
                return SmartFrame.WPF.Controls.NavigationStatus.Disabled;
            }
        }


    }
    
    /// <summary>
    /// Tool page in installation mode 
    /// </summary>
    public class TWCameras_Installation : TWCameras
    {
        protected override Boolean isToolWizard {  get {  return false;  } }

        /// <summary>
        /// Toolmode has been chosen
        /// </summary>
        /// <param name="configMode"></param>
        /// <returns></returns>
        public override Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
        {
            // Only a switch to tools mode maps to a counterpart page; every other mode yields
            // null.
            if (!(configMode is ToolsMode)) return null;
            return typeof(TWPolygones_Maintenance);
        }

        public TWCameras_Installation(View_TMEMConfigurator Master) : base(Master) { }


        /// <summary>
        /// In instalation mode there are no editable 
        /// </summary>
        public override SmartFrame.WPF.Controls.NavigationStatus Status
        {
            get
            {
                // Always disabled, so this page cannot be navigated to in any mode.
                return SmartFrame.WPF.Controls.NavigationStatus.Disabled;
            }
        }


    }

}
