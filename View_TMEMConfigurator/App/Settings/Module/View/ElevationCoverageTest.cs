/*
 * Supplies a coverage test that keeps a minimum elevation table and a maximum elevation table per
 * sensor type, and passes both as the parameters of the check named by GetMethodName. Each table
 * begins from a hard-coded default. It is read back through a getter that adds a fallback value
 * for every type in TMEMConfiguratorSettings.SupportedAntennaTypes. Because this top-up runs on
 * every read, GetMethodParameters gets tables with a key for each supported type, whether the data
 * was stored earlier or passed to the constructor, as long as the stored table is not null.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using Evvaro.Design;
using System.Collections.Generic;
using SmartFrame.Util;
using System.Drawing.Design;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    public class ElevationCoverageTest : CoverageTest
    {
        /// <summary>
        /// Adds the value -6.0, in place, for every supported antenna type the given table lacks,
        /// and returns the same dictionary instance. Existing entries are left unchanged, including
        /// entries for types outside the supported list. Example: a table holding only ARS430 at
        /// -9.0 comes back with ARS430 still at -9.0 and every other supported type at -6.0.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, double> AdjustDefaultMinElevation(Dictionary<SmartFrame.SensorBeamTypes, double> refDefinition)
        {
            foreach (var sensortype in TMEMConfiguratorSettings.SupportedAntennaTypes)
            {
                // A null table throws here unless the supported list is empty; in that case the
                // loop never runs and null is returned.
                if (!refDefinition.ContainsKey(sensortype))
                    refDefinition[sensortype] = -6.0;
            }
            return refDefinition;
        }

        /// <summary>
        /// Same top-up as AdjustDefaultMinElevation, but the fallback is 0.0, so a supported type
        /// missing from both tables gets the range -6.0 to 0.0.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, double> AdjustDefaultMaxElevation(Dictionary<SmartFrame.SensorBeamTypes, double> refDefinition)
        {
            foreach (var sensortype in TMEMConfiguratorSettings.SupportedAntennaTypes)
            {
                if (!refDefinition.ContainsKey(sensortype))
                    refDefinition[sensortype] = 0.0;
            }
            return refDefinition;
        }

        /// <summary>
        /// Builds a new table on each call, so changing the result does not alter later defaults.
        /// The collection initializer calls Add, so listing a type twice would throw
        /// ArgumentException when the table is built. A type left out is later given -6.0 by
        /// AdjustDefaultMinElevation instead.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, double> CreateDefaultMinElevations()
        { 
            return new Dictionary<SmartFrame.SensorBeamTypes, double>()
            {
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_Trailer_2T2RP_26GHz, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_Trailer_2T2R_28GHz, -9.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Fine, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRC177_2T2R_28GHz, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRC177_2T2RP_26GHz, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRC176_Trailer_2T2R_28GHz, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRRComboHD14_67deg, -9.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Fine_Slim, -9.0},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567_Fine_Slim, -9.0},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567_Fine, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRRComboHD14_32deg, -9.0},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567, -9.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787, -9.0},
                {SmartFrame.SensorBeamTypes.ARS430, -9.0},
                {SmartFrame.SensorBeamTypes.KBPAlternateFrequency, -6.0},
                {SmartFrame.SensorBeamTypes.Hikvision_6mmLens5MP, -9.0},
                {SmartFrame.SensorBeamTypes.Hikvision_FSD341_6mmLens5MP, -12.0},
                {SmartFrame.SensorBeamTypes.Hikvision_2FG_Facility, -12.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRR_DRVEGRD169, -12.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRR_DRVEGRD169SR, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRD167_DRVEGRC349RR, -12.0},
                {SmartFrame.SensorBeamTypes.RS400DH_HSR_870, -6.0},
                {SmartFrame.SensorBeamTypes.RS400DH_HSR_870_Fine, -12.0},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157, -6.0},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157_Fine, -6.0},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157_Trailer, -9.0},
                {SmartFrame.SensorBeamTypes.RS400CD_CSR_058, -12.0},
                {SmartFrame.SensorBeamTypes.KBPAlternateFrequencyRplus, -12.0},
                {SmartFrame.SensorBeamTypes.KBPShortRangeN75, -12.0},
                {SmartFrame.SensorBeamTypes.KBPShortRangeN75RPlus, -6.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_VRW, -6.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Adjusted, -9.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_2T2R_28GHz, -60.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR100, -12.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR150, -6.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR150_MOD, -6.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR300, -9.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR350_EU, -60.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR750, -6.0},
                {SmartFrame.SensorBeamTypes.ARS408_SR_27Deg_Steer, -9.0}
            };
        }
        
        /// <summary>
        /// Counterpart of CreateDefaultMinElevations, also built anew on each call. A type's
        /// minimum and maximum come from two separate tables, so a new sensor type needs an entry
        /// in both. For example, RS300DH_HSR_787 gets -9.0 to 5.0, while RS400_HSR_157 gets -6.0 to
        /// 0.0.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, double> CreateDefaultMaxElevations()
        {
            return new Dictionary<SmartFrame.SensorBeamTypes, double>()
            {
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_Trailer_2T2RP_26GHz, 5.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_Trailer_2T2R_28GHz, 5.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRC177_2T2R_28GHz, 5.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRC177_2T2RP_26GHz, 5.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRC176_Trailer_2T2R_28GHz, 5.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRRComboHD14_67deg, 5.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Fine_Slim, 5.0},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567_Fine_Slim, 5.0},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567_Fine, 5.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRRComboHD14_32deg, 5.0},
                {SmartFrame.SensorBeamTypes.RS150D_HSR_567, 5.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787, 5.0},
                {SmartFrame.SensorBeamTypes.ARS430, 5.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Fine, 0.0},
                {SmartFrame.SensorBeamTypes.KBPAlternateFrequency, 0.0},
                {SmartFrame.SensorBeamTypes.Hikvision_6mmLens5MP, 0.0},
                {SmartFrame.SensorBeamTypes.Hikvision_FSD341_6mmLens5MP, 0.0},
                {SmartFrame.SensorBeamTypes.Hikvision_2FG_Facility, 0.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRR_DRVEGRD169, 0.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_SRR_DRVEGRD169SR, 0.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_TRXEGRD167_DRVEGRC349RR, 0.0},
                {SmartFrame.SensorBeamTypes.RS400DH_HSR_870, 0.0},
                {SmartFrame.SensorBeamTypes.RS400DH_HSR_870_Fine, 0.0},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157, 0.0},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157_Fine, 0.0},
                {SmartFrame.SensorBeamTypes.RS400_HSR_157_Trailer, 0.0},
                {SmartFrame.SensorBeamTypes.RS400CD_CSR_058, 0.0},
                {SmartFrame.SensorBeamTypes.KBPAlternateFrequencyRplus, 0.0},
                {SmartFrame.SensorBeamTypes.KBPShortRangeN75, 0.0},
                {SmartFrame.SensorBeamTypes.KBPShortRangeN75RPlus, 0.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_VRW, 0.0},
                {SmartFrame.SensorBeamTypes.RS300DH_HSR_787_Adjusted, 0.0},
                {SmartFrame.SensorBeamTypes.SmartMicro_DRVEGRD169_2T2R_28GHz, 0.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR100, 0.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR150, 0.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR150_MOD, 0.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR300, 0.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR350_EU, 0.0},
                {SmartFrame.SensorBeamTypes.Hirain_HRR750, 0.0},
                {SmartFrame.SensorBeamTypes.ARS408_SR_27Deg_Steer, 0.0}
            };
        }
        /// <summary>
        /// The editor receives the dictionary returned by the getter, which already holds an entry
        /// for each supported type. Keys get ReadOnlyAttributeProvider, and values are shown
        /// through ShortDistanceTypeConverterCoarse in the value-only format.
        /// </summary>
        [Category("Parameter")]
        [Editor(typeof(Evvaro.Design.GenericDictionaryEditorNoAdd<SmartFrame.SensorBeamTypes, double>), typeof(UITypeEditor))]
        [GenericDictionaryEditor(Title = "Minimum Elevations",
            KeyDisplayName = "SensorBeamType",
            ValueDisplayName = "MinElevation",
            DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.ValueOnly,
            KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider), ValueConverterType = typeof(ShortDistanceTypeConverterCoarse))]
        public Dictionary<SmartFrame.SensorBeamTypes, double> MinElevations
        {
            // The lambda only defers the call, so the default table is built only if @get invokes
            // it. Whatever @get returns is then topped up in place by AdjustDefaultMinElevation.
            get { return AdjustDefaultMinElevation(this.@get(nameof(MinElevations), () => CreateDefaultMinElevations())); }
            // Stores the given dictionary as it is; gaps are filled only on the next read.
            set { this.set(nameof(MinElevations), value); }
        }

        [Category("Parameter")]
        [Editor(typeof(Evvaro.Design.GenericDictionaryEditorNoAdd<SmartFrame.SensorBeamTypes, double>), typeof(UITypeEditor))]
        [GenericDictionaryEditor(Title = "Maximum Elevations",
            KeyDisplayName = "SensorBeamType",
            ValueDisplayName = "MaxElevation",
            DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.ValueOnly,
            KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider), ValueConverterType = typeof(ShortDistanceTypeConverterCoarse))]
        public Dictionary<SmartFrame.SensorBeamTypes, double> MaxElevations
        {
            // Same pattern as MinElevations, using the maximum defaults and a 0.0 fallback.
            get { return AdjustDefaultMaxElevation(this.@get(nameof(MaxElevations), () => CreateDefaultMaxElevations())); }
            set { this.set(nameof(MaxElevations), value); }
        }

        public override string GetMethodName()
        {
            return "CheckElevation";
        }

        public override object[] GetMethodParameters()
        {
            // The order is the minimum table first, then the maximum table. Each is read through
            // its getter, so both cover every supported type at the moment of the call.
            return new object[] { MinElevations, MaxElevations };
        }

        #region Constructors

        public ElevationCoverageTest()
        {
        }

        /// <summary>
        /// Partial tables are accepted here, because the setters store them unchanged and the
        /// getters complete them when they are read.
        /// </summary>
        public ElevationCoverageTest(Dictionary<SmartFrame.SensorBeamTypes, double> minElevations, Dictionary<SmartFrame.SensorBeamTypes, double> maxElevations)
        {
            this.MinElevations = minElevations;
            this.MaxElevations = maxElevations;
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public ElevationCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
