using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.Lanes
{
    /// <summary>
    /// Control for setting lane settings
    /// </summary>
    public class ConfigureLanesControlProxy : CustomConfigurationControlBase<LaneSettingsPerSensor>
    {
        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ConfigureLanesControlProxy()
            : base()
        {
        }

        /// <summary>
        /// Constructor used to get a reference to the MDX Config Control
        /// </summary>
        /// <param name="mdxConfigControl">The MDXTMConfiguratorControl instance</param>
        public ConfigureLanesControlProxy(MDXTMConfiguratorControl mdxConfigControl)
            : base(mdxConfigControl)
        {
        }
        #endregion
    }
}
