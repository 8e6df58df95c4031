/*
 * Supplies a coverage test that keeps a warning angle and a maximum traffic angle per sensor type,
 * and passes that table as the single parameter of the check named by GetMethodName. The getter
 * begins from a hard-coded default table and tops it up so each supported antenna type has limits.
 * The result is edited through a dictionary editor in the Parameter category. Each entry is a
 * TrafficAngleLimits, whose parameterless constructor gives the same 23/35 pair that the top-up
 * uses for missing types.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using Evvaro.Design;
using System.Collections.Generic;
using SmartFrame.Util;
using SmartFrame.Generic.TypeConverters;
using System.Drawing.Design;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    public class TrafficAngleCoverageTest : CoverageTest
    {
        /// <summary>
        /// Adds a new TrafficAngleLimits(23.0, 35.0) for each supported type that is not yet
        /// present, which matches the parameterless constructor, and returns the same dictionary
        /// with existing entries unchanged. A null table throws once the loop checks a key, unless
        /// the supported list is empty.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, TrafficAngleLimits> AdjustDefaultTrafficAngleLimits(Dictionary<SmartFrame.SensorBeamTypes, TrafficAngleLimits> refDefinition)
        {
            foreach (var sensortype in TMEMConfiguratorSettings.SupportedAntennaTypes)
            {
                if (!refDefinition.ContainsKey(sensortype))
                    refDefinition[sensortype] = new TrafficAngleLimits(23.0, 35.0);
            }
            return refDefinition;
        }

        /// <summary>
        /// Built anew on each call. Entries written as new TrafficAngleLimits() get a warning of 23
        /// and a maximum of 35, while explicit entries use 35 and 45. For example,
        /// SmartMicro_SRRComboHD14_67deg gets 35/45 and SmartMicro_SRRComboHD14_32deg gets 23/35. A
        /// type listed twice would throw ArgumentException when the initializer runs; the trailing
        /// comma after the last entry is allowed in C#.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, TrafficAngleLimits> CreateDefaultTrafficAngleLimits()
        { 
            return new Dictionary<SmartFrame.SensorBeamTypes, TrafficAngleLimits>()
            {
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Fine,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_Trailer_2T2R_28GHz,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_Trailer_2T2RP_26GHz,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRC177_2T2R_28GHz ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRC177_2T2RP_26GHz ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRC176_Trailer_2T2R_28GHz ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRRComboHD14_67deg ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Fine_Slim ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567_Fine_Slim ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567_Fine ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRRComboHD14_32deg ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.ARS430 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.KBPAlternateFrequency ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.Hikvision_6mmLens5MP ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.Hikvision_FSD341_6mmLens5MP ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.Hikvision_2FG_Facility ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRR_DRVEGRD169 ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRR_DRVEGRD169SR ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRD167_DRVEGRC349RR ,new TrafficAngleLimits(35.0, 45.0)},
                {SmartFrame.SensorBeamTypes.RS400DH_HSR_870 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS400DH_HSR_870_Fine ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157_Fine ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157_Trailer ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS400CD_CSR_058 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.KBPAlternateFrequencyRplus ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.KBPShortRangeN75 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.KBPShortRangeN75RPlus ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_VRW ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Adjusted ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_2T2R_28GHz ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.Hirain_HRR100 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.Hirain_HRR150 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.Hirain_HRR150_MOD ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.Hirain_HRR300 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.Hirain_HRR350_EU ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.Hirain_HRR750 ,new TrafficAngleLimits()},
                {SmartFrame.SensorBeamTypes.ARS408_SR_27Deg_Steer ,new TrafficAngleLimits()},
            };
        }

        /// <summary>
        /// The editor receives the topped-up table. Keys are made read-only through
        /// ReadOnlyAttributeProvider, and each value uses ExpandableObjectConverter, so its two
        /// limits can be expanded and edited one by one.
        /// </summary>
        [Category("Parameter")]
        [Editor(typeof(Evvaro.Design.GenericDictionaryEditorNoAdd<SmartFrame.SensorBeamTypes, TrafficAngleLimits>), typeof(UITypeEditor))]
        [GenericDictionaryEditor(Title = "Traffic-Beam Angle Limits",
            KeyDisplayName = "Sensor Type",
            ValueDisplayName = "Angle Limits",
            DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.ValueOnly,
            ValueConverterType = typeof(ExpandableObjectConverter),
            KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider))]
        public Dictionary<SmartFrame.SensorBeamTypes, TrafficAngleLimits> TrafficAngleCoverageLimits
        {
            // GetValue receives a factory, so the default table is built only if GetValue calls
            // it. Whatever it returns is then topped up in place before being handed out.
            get { return AdjustDefaultTrafficAngleLimits(GetValue(() => CreateDefaultTrafficAngleLimits())); }
            set { SetValue(value); }
        }

        public override string GetMethodName()
        {
            return "CheckTrafficAngle";
        }

        public override object[] GetMethodParameters()
        {
            // Read through the getter, so the single parameter covers every supported type when it
            // is built.
            return new object[] { TrafficAngleCoverageLimits };
        }

        #region Constructors

        public TrafficAngleCoverageTest()
        {
        }

        public TrafficAngleCoverageTest(Dictionary<SmartFrame.SensorBeamTypes, TrafficAngleLimits> limits)
        {
            // The given table is stored through the setter unchanged and is completed only on the
            // next read.
            TrafficAngleCoverageLimits = limits;
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public TrafficAngleCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Nested Classes

        [Serializable]
        [Editor(typeof(TrafficAngleLimits), typeof(UITypeEditor))]
        [Description("Defined limits for traffic angle issues")]
        [Browsable(true)]
        public class TrafficAngleLimits
        {
            /// <summary>
            /// In every default, MaxLimitWarning is below MaxLimit (23 &lt; 35 and 35 &lt; 45), but
            /// nothing in this class enforces that.
            /// </summary>
            [TypeConverter(typeof(FloatTypeConverter0))]
            public double MaxLimit { get; set; }
            [TypeConverter(typeof(FloatTypeConverter0))]
            public double MaxLimitWarning { get; set; }

            /// <summary>
            /// Chains to the two-argument constructor, so the parameterless defaults are a warning
            /// of 23 and a maximum of 35.
            /// </summary>
            public TrafficAngleLimits() : this(23, 35) { }
            /// <summary>
            /// The argument order is warning first, then maximum, which is the reverse of the order
            /// in which the properties are declared.
            /// </summary>
            public TrafficAngleLimits(double MW, double M)
            {
                MaxLimitWarning = MW;
                MaxLimit = M;
            }

            public override string ToString()
            {
                // Renders the warning and then the maximum, each with one decimal in the current
                // culture; for the defaults this gives <23.0<35.0.
                return $"<{MaxLimitWarning.ToString("F1")}<{MaxLimit.ToString("F1")}";
            }
        }

        #endregion
    }
}
