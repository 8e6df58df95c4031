/*
 * Binds the generic configuration-control base to per-sensor statistics-display settings and adds
 * no behaviour of its own. Both constructors only forward to the base: one without arguments, the
 * other with the configurator control.
 */
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Manager.Helper;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System.Windows.Forms;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMConfigurator;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
	public class ConfigureStatisticsDisplayProxy : CustomConfigurationControlBase<StatisticsDisplaySettingsPerSensor>
	{
		public ConfigureStatisticsDisplayProxy(): base()
		{
        }

        public ConfigureStatisticsDisplayProxy(MDXTMConfiguratorControl mdxConfigControl) :
        base(mdxConfigControl)
		{
		}
	}
}
