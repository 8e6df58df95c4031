using System;
using System.Globalization;
using System.Windows.Data;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Lets a SpeedTypeConverter serve as a WPF binding converter: km/h values are shown as text
    /// in the converter's unit, and text typed in that unit is read back as km/h.
    /// </summary>
    public class SpeedValueConverter : IValueConverter
    {
        private readonly SpeedTypeConverter speed;

        public SpeedValueConverter(SpeedTypeConverter speed)
        {
            this.speed = speed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return speed.ConvertTo(null, culture, value, typeof(string));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HMIUnitConverter.convertSpeedValue(HMIConverter.getDouble(value as string), speed.Unit, HMIUnitConverter.SpeedUnits.KiloMeterHour);
        }
    }
}
