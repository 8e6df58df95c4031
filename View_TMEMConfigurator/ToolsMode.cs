/*
 * Defines the tools-mode wizard configuration page, which sets a font size of 9 and supplies its
 * configuration name and maintenance marker image from resources, with no further logic.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// This page is for the tools mode
    /// </summary>
    public class ToolsMode : WPF.Controls.WizardConfigControl
    {
        #region Constructors

        public ToolsMode()
        {
            this.FontSize = 9.0;
        }

        #endregion

        #region WizardPage virtuals

        public override string ConfigName
        {
            get { return (Properties.Resources.ToolConfigName); }
        }

        public override object Image
        {
            get { return Properties.Resources.MaintenanceMarker; }
        }

        #endregion
    }
}
