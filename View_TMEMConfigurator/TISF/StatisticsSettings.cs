/*
 * Holds one statistics configuration (its key, the sensor, the lane and measurement line, the
 * chosen statistic features and the vehicle classes to count) in the settings store of its
 * serializable base class, and converts between the flag forms and list forms of these choices.
 * Feature flags and StatisticItems values are mapped both ways, one item at a time or as a whole
 * set, and vehicle classes are kept as an integer bit mask that the list property packs and
 * unpacks on every access. CompareSettings sets HasEqualStatistics to false on the result when any
 * of the six stored values differ.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    using Controls = SmartFrame.Modules.View.TMConfigurator.Controls;

    [Serializable]
    public class StatisticsSettings
        : SmartFrame.App.Settings.BaseSettingsSerializable, ICompareSettings<StatisticsSettings, CompareTISFResult>, Generic.Interfaces.HMINamedObject
    {
        /// <summary>
        /// Copies each set bit among the lowest eight bits of par into the result and drops higher
        /// bits; for example par 261 (256+4+1) gives flags 1 and 4 combined, and 0 gives NONE.
        /// </summary>
        public static StatisticsFeatures getFeatures(int par)
        {
            var returnValue = StatisticsFeatures.NONE;
            for (int i = 1; i < 256; i <<= 1)
            {
                if (i == (i & par))
                {
                    returnValue |= (StatisticsFeatures)i;
                }
            }
            return returnValue;
        }

        [System.ComponentModel.Browsable(false)]
        public int Key
        {
            get { return GetValue(0); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Static and writable, so changing it renames every instance through ToString and HMIName.
        /// </summary>
        public static string DefaultNamePrefix = "S-";

        [System.ComponentModel.Browsable(false)]
        public StatisticsFeatures ActiveStatisticsFeatures
        {
            get { return GetValue(StatisticsFeatures.ALL_FEATURES); }
            set { SetValue(value); }
        }
        public int Sensor
        {
            get { return GetValue(0); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public int Lane
        {
            get { return GetValue(-1); }
            set { SetValue(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public int MeasLine
        {
            get { return GetValue(-1); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Kept out of XML because the classes are stored only as VehicleClassesBits; each get
        /// builds a new list, so changing the returned list stores nothing, and only assigning a
        /// whole list replaces the mask.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.Xml.Serialization.XmlIgnore]
        public List<Controls.StatisticsDisplay.VehicleClasses> VehicleClassesToUse
        {
            get { return BitsToVehicleClassListApp(VehicleClassesBits); }
            set { VehicleClassesBits = GetObjectClassBits(value); }
        }
        [System.ComponentModel.Browsable(false)]
        public int VehicleClassesBits
        {
            // 255 sets bits 0 to 7, so an instance with nothing stored selects every class whose
            // value is below 8.
            get { return GetValue(255); }
            set { SetValue(value); }
        }
        /// <summary>
        /// The mapping computes the new mask from the current one, and the result replaces the
        /// stored mask.
        /// </summary>
        public void UpdateClassUsage(SensorObjectClassMapping mapping)
        {
            VehicleClassesBits = mapping.UpdateClassUsage(VehicleClassesBits);
        }
        /// <summary>
        /// Packs a list into a mask by adding 1 shifted by each enum member's value for members
        /// found in the list; for example members with values 0 and 2 give 1 + 4 = 5, and an empty
        /// list gives 0.
        /// </summary>
        public static int GetObjectClassBits(List<Controls.StatisticsDisplay.VehicleClasses> vehicleToUse)
        {
            int returnValue = 0;
            foreach (var item in Enum.GetValues(typeof(Controls.StatisticsDisplay.VehicleClasses)))
            {
                if (vehicleToUse.Contains((Controls.StatisticsDisplay.VehicleClasses)item))
                {
                    returnValue += (byte)(1 << (int)(Controls.StatisticsDisplay.VehicleClasses)item);
                }

            }
            return returnValue;
        }

        /// <summary>
        /// Unpacks a mask in the order Enum.GetValues returns the members, adding each member whose
        /// bit is set; the Contains check keeps a value out of the list twice when two enum names
        /// share it. For example, mask 5 yields the members with values 0 and 2.
        /// </summary>
        public static List<Controls.StatisticsDisplay.VehicleClasses> BitsToVehicleClassListApp(int bits)
        {
            List<Controls.StatisticsDisplay.VehicleClasses> returnValue = new List<Controls.StatisticsDisplay.VehicleClasses>();
            foreach (var item in Enum.GetValues(typeof(Controls.StatisticsDisplay.VehicleClasses)))
            {
                if (CalcUtil.IsBitSet(bits, (int)item) && !returnValue.Contains((Controls.StatisticsDisplay.VehicleClasses)item))
                {
                    returnValue.Add((Controls.StatisticsDisplay.VehicleClasses)item);
                }
            }
            return returnValue;
        }
        public static readonly int DefaultVehicleClassMask = 65533;

        #region Constructors

        public StatisticsSettings()
            : base()
        { }

        /// <summary>
        /// Copies the six stored values through the public setters, so the copy has its own stored
        /// values and later changes to source do not reach it.
        /// </summary>
        public StatisticsSettings(StatisticsSettings source)
        {
            this.Key = source.Key;
            this.ActiveStatisticsFeatures = source.ActiveStatisticsFeatures;
            this.Sensor = source.Sensor;
            this.Lane = source.Lane;
            this.MeasLine = source.MeasLine;
            this.VehicleClassesBits = source.VehicleClassesBits;
        }

        /// <summary>
        /// Used when deserializing; everything the properties read is restored by the base class.
        /// </summary>
        public StatisticsSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion Constructors

        #region Overrides

        public override string ToString()
        {
            // For example, Key 3 gives "S-3".
            return DefaultNamePrefix + Key.ToString();
        }

        public string HMIName { get { return ToString(); } }
        #endregion Overrides

        #region Conversion Functions

        /// <summary>
        /// The switch matches exact values, so NONE or a value that combines several flags maps to
        /// Unknown.
        /// </summary>
        public static Controls.StatisticsDisplay.StatisticItems ItemFromFeature(StatisticsFeatures f)
        {
            switch (f)
            {
                case StatisticsFeatures.VOLUME:
                    return Controls.StatisticsDisplay.StatisticItems.Volume;
                case StatisticsFeatures.OCCUPANCY:
                    return Controls.StatisticsDisplay.StatisticItems.Occupancy;
                case StatisticsFeatures.AVG_SPEED:
                    return Controls.StatisticsDisplay.StatisticItems.AvgSpeed;
                case StatisticsFeatures.SPEED85PERCENTILE:
                    return Controls.StatisticsDisplay.StatisticItems.Speed85Percentile;
                case StatisticsFeatures.HEADWAY:
                    return Controls.StatisticsDisplay.StatisticItems.Headway;
                case StatisticsFeatures.GAP:
                    return Controls.StatisticsDisplay.StatisticItems.Gap;
                default:
                    return Controls.StatisticsDisplay.StatisticItems.Unknown;
            }
        }
        /// <summary>
        /// Tests each of the six flags on its own, so a combined value yields several items; they
        /// always come in the order Volume, Occupancy, AvgSpeed, Speed85Percentile, Headway, Gap,
        /// whatever order the bits are in.
        /// </summary>
        public static IList<Controls.StatisticsDisplay.StatisticItems> ItemListFromFeature(StatisticsFeatures f)
        {
            List<Controls.StatisticsDisplay.StatisticItems> returnValue = new List<Controls.StatisticsDisplay.StatisticItems>();

            if ((f & StatisticsFeatures.VOLUME) == StatisticsFeatures.VOLUME)
            {
                returnValue.Add(Controls.StatisticsDisplay.StatisticItems.Volume);
            }
            if ((f & StatisticsFeatures.OCCUPANCY) == StatisticsFeatures.OCCUPANCY)
            {
                returnValue.Add(Controls.StatisticsDisplay.StatisticItems.Occupancy);
            }
            if ((f & StatisticsFeatures.AVG_SPEED) == StatisticsFeatures.AVG_SPEED)
            {
                returnValue.Add(Controls.StatisticsDisplay.StatisticItems.AvgSpeed);
            }
            if ((f & StatisticsFeatures.SPEED85PERCENTILE) == StatisticsFeatures.SPEED85PERCENTILE)
            {
                returnValue.Add(Controls.StatisticsDisplay.StatisticItems.Speed85Percentile);
            }
            if ((f & StatisticsFeatures.HEADWAY) == StatisticsFeatures.HEADWAY)
            {
                returnValue.Add(Controls.StatisticsDisplay.StatisticItems.Headway);
            }
            if ((f & StatisticsFeatures.GAP) == StatisticsFeatures.GAP)
            {
                returnValue.Add(Controls.StatisticsDisplay.StatisticItems.Gap);
            }
            return returnValue;
        }

        /// <summary>
        /// Any item without its own case, Unknown among them, becomes ALL_FEATURES rather than
        /// NONE.
        /// </summary>
        public static StatisticsFeatures FeatureFromItem(Controls.StatisticsDisplay.StatisticItems i)
        {
            switch (i)
            {
                case Controls.StatisticsDisplay.StatisticItems.Volume:
                    return StatisticsFeatures.VOLUME;
                case Controls.StatisticsDisplay.StatisticItems.Occupancy:
                    return StatisticsFeatures.OCCUPANCY;
                case Controls.StatisticsDisplay.StatisticItems.AvgSpeed:
                    return StatisticsFeatures.AVG_SPEED;
                case Controls.StatisticsDisplay.StatisticItems.Speed85Percentile:
                    return StatisticsFeatures.SPEED85PERCENTILE;
                case Controls.StatisticsDisplay.StatisticItems.Headway:
                    return StatisticsFeatures.HEADWAY;
                case Controls.StatisticsDisplay.StatisticItems.Gap:
                    return StatisticsFeatures.GAP;
                default:
                    return StatisticsFeatures.ALL_FEATURES;
            }
        }
        /// <summary>
        /// Ors the flags of all items together; an empty list gives NONE, and a single unmapped
        /// item widens the result to ALL_FEATURES.
        /// </summary>
        public static StatisticsFeatures FeatureFromItem(IList<Controls.StatisticsDisplay.StatisticItems> list)
        {
            StatisticsFeatures returnValue = StatisticsFeatures.NONE;
            foreach (var itm in list)
            {
                returnValue |= FeatureFromItem(itm);
            }
            return returnValue;
        }

        /// <summary>
        /// A null other gives null instead of a result; the check compares the raw class mask, not
        /// the unpacked list.
        /// </summary>
        public CompareTISFResult CompareSettings(StatisticsSettings other)
        {
            if (other == null)
                return null;

            var result = new CompareTISFResult();
            if (Key != other.Key
                || ActiveStatisticsFeatures != other.ActiveStatisticsFeatures
                || Sensor != other.Sensor
                || Lane != other.Lane
                || MeasLine != other.MeasLine
                || VehicleClassesBits != other.VehicleClassesBits)
            {
                result.HasEqualStatistics = false;
            }
            return result;
        }
        #endregion
    }
}
