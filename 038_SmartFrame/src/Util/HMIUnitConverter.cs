using System.ComponentModel;

namespace SmartFrame.Util
{
    /// <summary>
    /// Converters between values and the text the user reads and types.
    /// </summary>
    public static class HMIUnitConverter
    {
        /// <summary>
        /// Lengths and heights, in metres.
        /// </summary>
        public static readonly TypeConverter lengthHeightConverter = new DoubleConverter();

        /// <summary>
        /// Units speeds are measured in.
        /// </summary>
        public enum SpeedUnits
        {
            MeterSecond,
            KiloMeterHour,
            MilesPerHour,
            mps = MeterSecond,
        }

        /// <summary>
        /// A speed given in one unit, in the unit the views show speeds in.
        /// </summary>
        public static float convertSpeedValue(float value, SpeedUnits from, SmartFrame.App.Settings.Module.App.SpeedUnit to)
        {
            float metersPerSecond = from == SpeedUnits.KiloMeterHour ? value / 3.6f
                : from == SpeedUnits.MilesPerHour ? value * 0.44704f
                : value;
            switch (to)
            {
                case SmartFrame.App.Settings.Module.App.SpeedUnit.KilometerPerHour:
                    return metersPerSecond * 3.6f;
                case SmartFrame.App.Settings.Module.App.SpeedUnit.MilesPerHour:
                    return metersPerSecond / 0.44704f;
                default:
                    return metersPerSecond;
            }
        }
    }
}
