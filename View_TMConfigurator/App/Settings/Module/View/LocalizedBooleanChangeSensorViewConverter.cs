/*
 * Boolean converter that gives localized text: true reads as the sensor-selection string, false as
 * the start-configuration string.
 */
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.View
{
    public class LocalizedBooleanChangeSensorViewConverter : LocalizedBooleanConverter
    {
        public LocalizedBooleanChangeSensorViewConverter() 
        {
            trueVal = global::SmartFrame.App.Properties.Resources.strAtSensorSelection;
            falseVal = global::SmartFrame.App.Properties.Resources.strAtStartConfig;
        }
    }
}
