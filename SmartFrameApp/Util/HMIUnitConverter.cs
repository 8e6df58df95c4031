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
        public static readonly ShortDistanceTypeConverter lengthHeightConverter = new ShortDistanceTypeConverter();

        /// <summary>
        /// Speeds given in km/h, shown in the views' speed unit.
        /// </summary>
        public static readonly SpeedTypeConverter speedHourConverter = new SpeedTypeConverter();

        /// <summary>
        /// Angles, in degrees (View_Sensor3DPosition). Made on first use: AngleTypeConverter is also a WPF
        /// converter, and a field of that type keeps this class from loading under Mono.
        /// </summary>
        public static AngleTypeConverter angleConverterDeg => (AngleTypeConverter)(angleConverter ?? (angleConverter = new AngleTypeConverter()));
        private static TypeConverter angleConverter;

        /// <summary>
        /// Units speeds are measured in.
        /// </summary>
        public enum SpeedUnits
        {
            MeterSecond,
            KiloMeterHour,
            MilesPerHour,
        }

        /// <summary>
        /// Units lengths are measured in.
        /// </summary>
        public enum LengthUnits
        {
            Metre,
            Feet,
            Millimeter,
        }

        /// <summary>
        /// The unit the views show lengths in (GlobalUnitSettings.GlobalLengthUnit).
        /// </summary>
        public static LengthUnits GlobalLengthUnit => SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalLengthUnit == SmartFrame.App.Settings.Module.App.LengthUnit.Feet ? LengthUnits.Feet : LengthUnits.Metre;

        public static bool isMetricSystem => GlobalLengthUnit != LengthUnits.Feet;

        /// <summary>
        /// Distances in metres, shown in the views' length unit.
        /// </summary>
        public static readonly ShortDistanceTypeConverter distanceConverter = new ShortDistanceTypeConverter();
        public static readonly ShortDistanceTypeConverter distanceShortConverter = new ShortDistanceTypeConverter();
        public static readonly ShortDistanceTypeConverter distanceFineConverter = new ShortDistanceTypeConverter();
        public static readonly ShortDistanceTypeConverter resolutionConverter = new ShortDistanceTypeConverter();

        /// <summary>
        /// Speeds in m/s only, and in km/h only.
        /// </summary>
        public static readonly SpeedTypeConverter speedConverterMSOnly = new SpeedTypeConverter(SpeedUnits.MeterSecond);
        public static readonly SpeedTypeConverter speedHourConverterKMH = new SpeedTypeConverter(SpeedUnits.KiloMeterHour);

        /// <summary>
        /// Angles in whole degrees.
        /// </summary>
        public static AngleTypeConverter angleConverterCoarseDeg => (AngleTypeConverter)(angleConverterCoarse ?? (angleConverterCoarse = new AngleTypeConverter() { useCourseDeg = true }));
        private static TypeConverter angleConverterCoarse;

        /// <summary>
        /// A length given in one unit, in another.
        /// </summary>
        public static double convertLengthValue(double value, LengthUnits from, LengthUnits to)
        {
            double metres = from == LengthUnits.Feet ? value * 0.3048
                : from == LengthUnits.Millimeter ? value / 1000.0
                : value;
            return to == LengthUnits.Feet ? metres / 0.3048
                : to == LengthUnits.Millimeter ? metres * 1000.0
                : metres;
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

        /// <summary>
        /// A speed given in one unit, in another.
        /// </summary>
        public static double convertSpeedValue(double value, SpeedUnits from, SpeedUnits to)
        {
            double metersPerSecond = from == SpeedUnits.KiloMeterHour ? value / 3.6
                : from == SpeedUnits.MilesPerHour ? value * 0.44704
                : value;
            return to == SpeedUnits.KiloMeterHour ? metersPerSecond * 3.6
                : to == SpeedUnits.MilesPerHour ? metersPerSecond / 0.44704
                : metersPerSecond;
        }
    }
}
