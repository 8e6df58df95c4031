/*
 * Defines coverage checks and their settings. Each CoverageTest subclass names its check through
 * GetMethodName and passes its arguments through GetMethodParameters. Parameters are kept in
 * base-class storage under string keys. The per-sensor-type tables for lane counts and
 * counting-zone limits start from fixed defaults. On every read they are topped up so that each
 * type in TMEMConfiguratorSettings.SupportedAntennaTypes has an entry.
 * CoverageConfigurationSettings holds the list of tests to conduct, nine by default, and a minimum
 * beam level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using SmartFrame;
using SmartFrame.App.Settings;
using SmartFrame.Generic.TypeConverters;
using Evvaro.Design;
using System.Reflection;
using SmartFrame.Util;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Check whose single argument is a table of maximum recommended lane counts, keyed by sensor
    /// beam type.
    /// </summary>
    [Serializable]
    public class LanesCoverageTest : CoverageTest
    {
        /// <summary>
        /// Fills gaps in the given table in place and returns that same instance. Every supported
        /// antenna type without a key gets int.MaxValue, the largest int, so no lane count can
        /// exceed it. Existing entries, including keys for types outside the supported list, are
        /// left untouched. A null table throws on ContainsKey.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, int> AdjustDefaultMaxNumberRecommendedLanes(Dictionary<SmartFrame.SensorBeamTypes, int> refDefinition)
        {
            // Loops over the supported types rather than the dictionary's own keys, so adding keys
            // inside the loop does not invalidate an enumerator.
            foreach(SmartFrame.SensorBeamTypes type in TMEMConfiguratorSettings.SupportedAntennaTypes)
                if (!refDefinition.ContainsKey(type))
                    refDefinition[type] = int.MaxValue;
            return refDefinition;
        }

        /// <summary>
        /// Builds a new table on every call, so a caller can change the result without affecting
        /// later defaults. Every value is 3, 6 or int.MaxValue. Supported types not listed here are
        /// filled in later by AdjustDefaultMaxNumberRecommendedLanes.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, int> CreateDefaultMaxNumberRecommendedLanes()
        {
            return new Dictionary<SmartFrame.SensorBeamTypes, int>
            {
                {SmartFrame.SensorBeamTypes.Eti_MM_AD, 3},
                {SmartFrame.SensorBeamTypes.Eti_MM_AS, 3},
                {SmartFrame.SensorBeamTypes.Eti_MM_AD230, 3},
                {SmartFrame.SensorBeamTypes.Eti_MMW_AS, 3},
                {SmartFrame.SensorBeamTypes.Eti_MM_AD_Buch, 3},
                {SmartFrame.SensorBeamTypes.Eti_MM_ASTM2, 3},
                {SmartFrame.SensorBeamTypes.EtiMerge_NARROW, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_INT_XWide, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_TRA_XSlim, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_TRA_SlimPlus, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_B2, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_TRA_M2, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_INT_XSlim, 3},
                {SmartFrame.SensorBeamTypes.EtiMerge_INT_Pro, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_10, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_20, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_40, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_80, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_3dB, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_6dB, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_9dB, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_XXwide, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_B5, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_B6, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_BT, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_B4, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_B3, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_JAM, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_TEM, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_BLUETOOTH, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_PERI, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_PERISC1, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_PERIST1, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_ARRAY_SC1, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_ARRAY_8, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_QT_IEEE_MULTI, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_ARRAY_HOV12, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_HOV20, int.MaxValue},
                {SmartFrame.SensorBeamTypes.EtiMerge_HOV30, 6},
                {SmartFrame.SensorBeamTypes.EtiMerge_HOV40, int.MaxValue},
            };
        }

        /// <summary>
        /// The grid shows each entry as key and value, with the beam type as the key and the lane
        /// limit as the integer value.
        /// </summary>
        [Category("Parameter")]
        [System.ComponentModel.Editor(typeof(GenericDictionaryEditorNoAdd<SmartFrame.SensorBeamTypes, int>), typeof(System.Drawing.Design.UITypeEditor))]
        [GenericDictionaryEditor(Title = "Maximum number of Recommended Lanes", KeyDisplayName = "SensorBeamType", ValueDisplayName = "MaxNumberRecommendedLanes", DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.KeyValue, KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider))]
        public Dictionary<SmartFrame.SensorBeamTypes, int> MaxNumberRecommendedLanes
        {
            get 
            { 
                // Reads the table stored under "MaxNumberRecommendedLanes", with the delegate
                // supplying the built-in table as the default.
                var rv = base.get<Dictionary<SmartFrame.SensorBeamTypes, int>>("MaxNumberRecommendedLanes", delegate
                {
                    return CreateDefaultMaxNumberRecommendedLanes();
                });
                // Tops up whatever came back, so a stored table that lacks a supported type still
                // gets an entry for it.
                return AdjustDefaultMaxNumberRecommendedLanes(rv);
            }
            // Stores the table as given under the same key the getter reads. Gaps are filled on
            // the next read, not here.
            set { base.set("MaxNumberRecommendedLanes", value); }
        }

        /// <summary>
        /// The returned string identifies the check, and GetMethodParameters supplies its
        /// arguments.
        /// </summary>
        public override string GetMethodName() { return "CheckLanes"; }
        /// <summary>
        /// Reads through the getter, so the argument table is always topped up for every supported
        /// type.
        /// </summary>
        public override object[] GetMethodParameters() { return new object[] { MaxNumberRecommendedLanes }; }
        public LanesCoverageTest() { }
        /// <summary>
        /// Goes through the property setter, so the table lands under the same key the getter
        /// reads.
        /// </summary>
        public LanesCoverageTest(Dictionary<SmartFrame.SensorBeamTypes, int> maxNumberRecommendedLanes) { this.MaxNumberRecommendedLanes = maxNumberRecommendedLanes; }
        /// <summary>
        /// Deserialization constructor that leaves restoring stored values to the base class.
        /// </summary>
        public LanesCoverageTest(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Check with no parameters of its own. Because it does not override GetMethodParameters, its
    /// arguments come from CoverageTest.
    /// </summary>
    [Serializable]
    public class ZonesCoverageTest : CoverageTest
    {
        public override string GetMethodName() { return "CheckZones"; }
        public ZonesCoverageTest() { }
        public ZonesCoverageTest(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Check on the area of interest ahead of each measuring zone, taking a distance and two signal
    /// thresholds.
    /// </summary>
    [Serializable]
    public class ZonesAOICoverageTest : CoverageTest
    {
        [Category("Parameter")]
        [System.ComponentModel.Description("Distance ahead of measuring zone to be checked for coverage")]
        [DisplayName("AOI Distance")]
        public double AOIDistance
        {
            // The delegate supplies 20.0 as the default distance, read and written under the
            // "AOIDistance" key.
            get { return base.GetValue(delegate { return 20.0; }, "AOIDistance"); }
            set { base.SetValue(value, "AOIDistance"); }
        }

        [Category("Parameter")]
        [System.ComponentModel.Description("Any part of AOI covered below this level lead to crucial coverage issue")]
        [DisplayName("Min signal level [dBm]")]
        public double MinWarningLevel
        {
            // The default of 5.0 is the lower threshold. Per the descriptions, coverage below it
            // is a crucial issue, while coverage between it and MaxWarningLevel's default of 10.0
            // is a plain issue.
            get { return base.GetValue(delegate { return 5.0; }, "MinWarningLevel"); }
            set { base.SetValue(value, "MinWarningLevel"); }
        }

        [Category("Parameter")]
        [System.ComponentModel.Description("Any part of AOI covered below this level lead to coverage issue")]
        [DisplayName("Warning signal level [dBm]")]
        public double MaxWarningLevel
        {
            // The default of 10.0 is the warning threshold, which sits above MinWarningLevel's
            // default of 5.0.
            get { return base.GetValue(delegate { return 10.0; }, "MaxWarningLevel"); }
            set { base.SetValue(value, "MaxWarningLevel"); }
        }

        public override string GetMethodName() { return "CheckZoneAOI"; }
        /// <summary>
        /// An object array carries no names, so this position order (distance, minimum level,
        /// warning level) is the only link between each value and the argument it fills.
        /// </summary>
        public override object[] GetMethodParameters() { return new object[] { AOIDistance, MinWarningLevel, MaxWarningLevel }; }
        public ZonesAOICoverageTest() { }
        /// <summary>
        /// The parameters share the property names, so this. is needed to reach the properties.
        /// Each value passes through its setter and its storage key.
        /// </summary>
        public ZonesAOICoverageTest(double AOIDistance, double MinWarningLevel, double MaxWarningLevel) { this.AOIDistance = AOIDistance; this.MinWarningLevel = MinWarningLevel; this.MaxWarningLevel = MaxWarningLevel; }
        public ZonesAOICoverageTest(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Check of counting zones against per-sensor-type limits on zone length, beam coverage and
    /// distance ranges.
    /// </summary>
    [Serializable]
    public class CountingZoneCoverageTest : CoverageTest
    {
        /// <summary>
        /// A pair of distances shown as an expandable node in the grid. The values are stored as
        /// given, and nothing here keeps Min at or below Max.
        /// </summary>
        [Serializable] 
        [System.ComponentModel.Description("Defined distance limits for counting zone issues")]
        [System.ComponentModel.Browsable(true)]
        public class DistanceLimits
        {
            /// <summary>
            /// Both bounds use the same TypeConverter for display and entry in the grid.
            /// </summary>
            [TypeConverter(typeof(ShortDistanceTypeConverterCoarse))]
            public double Min { get; set; }
            [TypeConverter(typeof(ShortDistanceTypeConverterCoarse))]
            public double Max { get; set; }

            /// <summary>
            /// The parameterless form chains to the two-argument constructor with 20 and 180.
            /// </summary>
            public DistanceLimits() : this(20, 180) { }
            public DistanceLimits(double m, double M) { Min = m; Max = M; }
            /// <summary>
            /// Formats each bound with one decimal place in the current culture. For the defaults
            /// 20 and 180 this gives &lt;20.0:180.0&gt; where the decimal separator is a point.
            /// </summary>
            public override string ToString() { return $"<{Min.ToString("F1")}:{Max.ToString("F1")}>"; }
        }

        /// <summary>
        /// Limits for one sensor type. Each property starts from its initializer here, and the
        /// default table replaces only the two distance ranges.
        /// </summary>
        [Serializable]
        [System.ComponentModel.Description("Defined limits for counting zone issues")]
        [System.ComponentModel.Browsable(true)]
        [Editor(typeof(CountingZoneLimits), typeof(UITypeEditor))]
        public class CountingZoneLimits
        {
            /// <summary>
            /// Defaults to 10..40, and no entry in the default table overrides it.
            /// </summary>
            [TypeConverter(typeof(ExpandableObjectConverter))]
            [DisplayName("Zone Length")]
            [System.ComponentModel.Description("Counting Zone Length")]
            public DistanceLimits ZoneLength { get; set; } = new DistanceLimits(10, 40);
            /// <summary>
            /// Both minimum lengths default to 10, and the default table keeps that value for every
            /// sensor type.
            /// </summary>
            [DisplayName("Min zone length covered")]
            [System.ComponentModel.Description("Minimal length of the part of counting zone covered with sensor beam")]
            public double MinLengthInBeam { get; set; } = 10;
            [DisplayName("Min zone length in range")]
            [System.ComponentModel.Description("Minimal length of the part of counting zone within defined distance range")]
            public double MinLengthInDistance { get; set; } = 10;

            /// <summary>
            /// Defaults to 20..90 for any type that is not given its own range.
            /// </summary>
            [TypeConverter(typeof(ExpandableObjectConverter))]
            [DisplayName("Range (approaching)")]
            [System.ComponentModel.Description("Distance range for counting of approaching objects")]
            public DistanceLimits DistanceLimitsApproaching { get; set; } = new DistanceLimits(20, 90);
            /// <summary>
            /// Defaults to 50..120. Together with the approaching range, this is what a supported
            /// type missing from the table receives.
            /// </summary>
            [TypeConverter(typeof(ExpandableObjectConverter))]
            [DisplayName("Range (receding)")]
            [System.ComponentModel.Description("Distance range for counting of receding objects")]
            public DistanceLimits DistanceLimitsRecedinging { get; set; } = new DistanceLimits(50, 120);
            public CountingZoneLimits() { }
            /// <summary>
            /// Shows only ZoneLength, for example &lt;10.0:40.0&gt; for the default. Every entry in
            /// the default table therefore reads the same in the dictionary editor, even though
            /// their ranges differ.
            /// </summary>
            public override string ToString() { return ZoneLength.ToString(); }
        }

        /// <summary>
        /// Performs the same top-up as the lane table and mutates and returns the passed table.
        /// Each missing supported type gets its own new CountingZoneLimits, so editing one entry
        /// cannot change another.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, CountingZoneLimits> AdjustDefaultCountiongZoneLimits(Dictionary<SmartFrame.SensorBeamTypes, CountingZoneLimits> refDefinition)
        {
            // Iterates the supported types, not the dictionary, so adding keys during the loop is
            // allowed.
            foreach (SmartFrame.SensorBeamTypes type in TMEMConfiguratorSettings.SupportedAntennaTypes)
                if (!refDefinition.ContainsKey(type))
                    refDefinition[type] = new CountingZoneLimits();
            return refDefinition;
        }

        /// <summary>
        /// Each entry is a separate instance that overrides only the approaching and receding
        /// ranges. ZoneLength 10..40 and both minimum lengths of 10 come from the class
        /// initializers. For example, EtiMerge_INT_Pro gets approaching 40..100 and receding
        /// 70..180.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, CountingZoneLimits> CreateDefaultCountingZoneLimits()
        {
            return new Dictionary<SmartFrame.SensorBeamTypes, CountingZoneLimits>
            {
                {SmartFrame.SensorBeamTypes.EtiMerge_INT_Pro, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 100), DistanceLimitsRecedinging = new DistanceLimits(70, 180) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_INT_XSlim, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(30, 100), DistanceLimitsRecedinging = new DistanceLimits(70, 140) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_INT_XWide, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 120) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_TRA_XSlim, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 120) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_TRA_SlimPlus, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 120) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_B2, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 120) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_TRA_M2, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 120) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_NARROW, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 90) } },
                {SmartFrame.SensorBeamTypes.Eti_MM_AD, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.Eti_MM_AS, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.Eti_MM_AD230, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.Eti_MMW_AS, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.Eti_MM_AD_Buch, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.Eti_MM_ASTM2, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_10, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 130) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_20, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 130) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_40, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 130) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_80, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 130) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_3dB, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_6dB, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 100) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_9dB, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 90), DistanceLimitsRecedinging = new DistanceLimits(70, 100) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_LANE_XXwide, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 250) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_B5, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 60), DistanceLimitsRecedinging = new DistanceLimits(40, 80) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_B6, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 190) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_BT, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 250) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_B4, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_B3, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 40), DistanceLimitsRecedinging = new DistanceLimits(25, 50) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_JAM, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 60), DistanceLimitsRecedinging = new DistanceLimits(40, 80) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_TEM, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 60), DistanceLimitsRecedinging = new DistanceLimits(40, 80) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_BLUETOOTH, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 190) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_PERI, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 250) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_PERISC1, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_PERIST1, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 40), DistanceLimitsRecedinging = new DistanceLimits(25, 50) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_ARRAY_SC1, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 60), DistanceLimitsRecedinging = new DistanceLimits(40, 80) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_ARRAY_8, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 190) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_QT_IEEE_MULTI, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 250) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_ARRAY_HOV12, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_HOV20, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 40), DistanceLimitsRecedinging = new DistanceLimits(25, 50) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_HOV30, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(40, 120), DistanceLimitsRecedinging = new DistanceLimits(90, 250) } },
                {SmartFrame.SensorBeamTypes.EtiMerge_HOV40, new CountingZoneLimits() { DistanceLimitsApproaching = new DistanceLimits(20, 50), DistanceLimitsRecedinging = new DistanceLimits(50, 110) } }
            };
        }

        [Category("Parameter")]
        [System.ComponentModel.Editor(typeof(GenericDictionaryEditorNoAdd<SmartFrame.SensorBeamTypes, CountingZoneLimits>), typeof(System.Drawing.Design.UITypeEditor))]
        [GenericDictionaryEditor(Title = "Counting Zone Limits", KeyDisplayName = "Sensor Type", ValueDisplayName = "Counting Zone Limits", DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.KeyValue, ValueConverterType = typeof(System.ComponentModel.ExpandableObjectConverter), KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider))]
        public Dictionary<SmartFrame.SensorBeamTypes, CountingZoneLimits> CountingZoneCoverageLimits
        {
            // Reads the table stored under "CountingZoneCoverageLimits", with the built-in table
            // as the delegate default. It then tops the table up so every supported type has
            // limits.
            get { return AdjustDefaultCountiongZoneLimits(base.GetValue(delegate { return CreateDefaultCountingZoneLimits();  }, "CountingZoneCoverageLimits")); }
            // Stores the table as given. Missing types are filled on read, not on write.
            set { base.SetValue(value, "CountingZoneCoverageLimits"); }
        }

        /// <summary>
        /// Names the counting-zone check, and GetMethodParameters below supplies its one argument.
        /// </summary>
        public override string GetMethodName() { return "CheckCountingZones"; }
        /// <summary>
        /// The whole dictionary is the single argument. It is read through the getter, so it is
        /// already topped up.
        /// </summary>
        public override object[] GetMethodParameters() { return new object[] { CountingZoneCoverageLimits }; }
        public CountingZoneCoverageTest() { }
        /// <summary>
        /// Goes through the setter, so the table ends up under the same key the getter reads.
        /// </summary>
        public CountingZoneCoverageTest(Dictionary<SmartFrame.SensorBeamTypes, CountingZoneLimits> limits) { CountingZoneCoverageLimits = limits; }
        public CountingZoneCoverageTest(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }


    /// <summary>
    /// Settings for a coverage run: the tests to conduct and a minimum beam level.
    /// </summary>
    [Serializable]
    public class CoverageConfigurationSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// Returns a new list of new test instances on each call, so lists from separate calls
        /// share no objects. CountingZoneCoverageTest is not among the nine defaults.
        /// </summary>
        public static List<CoverageTest> CreateDefaultCoverageTests()
        {
            return new List<CoverageTest>()
            {
                new TriggerStatisticsCoverageTest(),
                new TrafficAngleCoverageTest(),
                new SensorTypeCoverageTest(),
                new ZonesCoverageTest(),
                new ZonesAOICoverageTest(),
                new MountingHighCoverageTest(),           
                new ElevationCoverageTest(),
                new InterferencesCoverageTest(),
                new LanesCoverageTest()
            };
        }
        
        /// <summary>
        /// A collection editor edits this list in the grid, under the "Tasks to conduct" category.
        /// </summary>
        [Category("Tasks to conduct")]
        [System.ComponentModel.Editor(typeof(CoverageTestCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public List<CoverageTest> CoverageTests
        {
            // Reads the list stored under "CoverageTests", with the delegate supplying the nine
            // default tests.
            get { return base.GetValue(delegate { return  CreateDefaultCoverageTests(); }, "CoverageTests"); }
            // Stores the list as given under the same key.
            set { base.SetValue(value, "CoverageTests"); }
        }

        /// <summary>
        /// A plain auto-property with an initializer of 10. Unlike the other properties, it is not
        /// routed through GetValue or SetValue.
        /// </summary>
        [Category("Parameter")]
        [TypeConverter(typeof(FloatTypeConverter0))]
        [DisplayName("Min SensorBeam Level [dBm]")]
        public double MinLevel { get; set; } = 10;

        public CoverageConfigurationSettings() { }
        /// <summary>
        /// Goes through the setter, so the given list is stored under "CoverageTests".
        /// </summary>
        public CoverageConfigurationSettings(List<CoverageTest> coverageTests) { this.CoverageTests = coverageTests; }
        /// <summary>
        /// Deserialization constructor that leaves restoring stored values to the base class.
        /// </summary>
        public CoverageConfigurationSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Counts the tests in the list, for example "Active tasks: 9" for the default list. It
        /// reads through the getter, so the default factory applies here too.
        /// </summary>
        public override string ToString() { return string.Format("Active tasks: {0}", CoverageTests.Count); }
        
    }
}
