/*
 * Binds the generic configuration control base to measurement-line settings as a concrete class,
 * passing either nothing or the MDX configurator control to the base constructor.
 */
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.MeasLines {
    public class ConfigureMeasLineControlProxy : CustomConfigurationControlBase<MeasLineSettingsPerSensor> {
        public ConfigureMeasLineControlProxy() : base() { }
        public ConfigureMeasLineControlProxy(MDXTMConfiguratorControl mdxConfigControl) : base(mdxConfigControl) { }
    }
}
