using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork {
    /// <summary>
    /// Proxy for the pro field sensor network & TMIB controls. Just used to bind the WPF control <seealso cref="ConfigureSensorNetworkControl"/>.
    /// </summary>
    public class ConfigureSensorNetworkProxy : CustomConfigurationControlBase<SensorNetworkSettingsPerSensor> {

        /// <summary>
        /// Just here to make WFP designer work
        /// </summary>
        public ConfigureSensorNetworkProxy() : base() {
                //Nothing to do
        }

        /// <summary>
        /// Used at runtime; the parameterless constructor exists only for the designer and passes
        /// no configurator control to the base.
        /// </summary>
        public ConfigureSensorNetworkProxy(MDXTMConfiguratorControl mdxConfigControl) : base(mdxConfigControl) {
            
        }


    }
}
