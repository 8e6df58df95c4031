/*
 * Formats speeds kept in km/h as text with one decimal, in either a fixed unit or the views' speed
 * unit read from the settings on each call; parsing text is left to DoubleConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using SmartFrame.App.Manager;

namespace SmartFrame.Util
{
    /// <summary>
    /// Shows a speed given in km/h as text in the unit the views show speeds in
    /// (GlobalUnitSettings.GlobalSpeedUnit).
    /// </summary>
    public class SpeedTypeConverter : DoubleConverter
    {
        /// <summary>
        /// Null after the parameterless constructor, which makes Unit follow the global setting.
        /// </summary>
        private readonly HMIUnitConverter.SpeedUnits? fixedUnit;

        public SpeedTypeConverter()
        {
        }

        /// <summary>
        /// Shows speeds always in the given unit (the TMEM configurator's m/s-only and km/h-only converters).
        /// </summary>
        public SpeedTypeConverter(HMIUnitConverter.SpeedUnits unit)
        {
            fixedUnit = unit;
        }

        /// <summary>
        /// Without a fixed unit, the setting's value is taken as a SpeedUnits by its number, so 1
        /// reads as KiloMeterHour and 2 as MilesPerHour.
        /// </summary>
        public HMIUnitConverter.SpeedUnits Unit => fixedUnit ?? (HMIUnitConverter.SpeedUnits)(int)SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalSpeedUnit;

        public string UnitText => Unit2Text(Unit);

        public string UnitTextEmbraced => "[" + Unit2Text(Unit) + "]";

        public static string Unit2Text(HMIUnitConverter.SpeedUnits unit)
        {
            switch (unit)
            {
                case HMIUnitConverter.SpeedUnits.KiloMeterHour:
                    return "km/h";
                case HMIUnitConverter.SpeedUnits.MilesPerHour:
                    return "mph";
                default:
                    // Any other value, MeterSecond included, is labelled m/s.
                    return "m/s";
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && (value is float || value is double))
            {
                // The input is always taken as km/h: 36 km/h shows as 10.0 in m/s and 22.4 in mph.
                double speed = HMIUnitConverter.convertSpeedValue(Convert.ToDouble(value), HMIUnitConverter.SpeedUnits.KiloMeterHour, Unit);
                // A null culture formats with the current culture.
                return speed.ToString("0.0", culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
