/*
 * Defines the installation-mode wizard configuration page, which sets a font size of 9 and
 * supplies its configuration name and marker image from resources; it holds no other state.
 */
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// This page is for the installation mode (International, USA, China)
    /// </summary>
    public class InstallationMode : WPF.Controls.WizardConfigControl
    {
        #region Constructors

        public InstallationMode() 
        {
            this.FontSize = 9.0;
        }

        #endregion

        #region WizardPage virtuals

        public override string ConfigName 
        { 
            get { return (Properties.Resources.InstallationConfigName); } 
        }

        public override object Image 
        { 
            get { return Properties.Resources.InstallationMarker; } 
        }  

        #endregion
    }
}
