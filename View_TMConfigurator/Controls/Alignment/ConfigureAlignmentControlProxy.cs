/*
 * Subclasses CustomConfigurationControlBase with AlignmentSettingsPerSensor as its settings type;
 * both constructors only forward to the base class, and the class adds no members.
 */
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Alignment
{
    public class ConfigureAlignmentControlProxy : CustomConfigurationControlBase<AlignmentSettingsPerSensor>
    {
        public ConfigureAlignmentControlProxy()
            : base()
        {
        }

        public ConfigureAlignmentControlProxy(MDXTMConfiguratorControl mdxConfigControl)
            : base(mdxConfigControl)
        {

        }
    }
}
