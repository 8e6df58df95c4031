/*
 * Supplies a coverage test that keeps one set of mounting height limits per sensor type and passes
 * that table as the only parameter of the check named by GetMethodName. There is no hard-coded
 * table: the getter's default factory yields an empty dictionary. The getter then tops that
 * dictionary up so each supported antenna type has limits. Each entry is a MountingHeightLimits
 * holding four bounds, which are edited as an expandable object and rendered as text.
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
    public class MountingHighCoverageTest : CoverageTest
    {
        /// <summary>
        /// Each missing supported type gets its own new MountingHeightLimits(1.0, 2.0, 8.0, 10.0),
        /// so entries never share an instance, and editing one type's limits leaves the others
        /// alone. Existing entries are kept, and the same dictionary is returned.
        /// </summary>
        public static Dictionary<SmartFrame.SensorBeamTypes, MountingHeightLimits> AdjustDefaultMountingHighLimits(Dictionary<SmartFrame.SensorBeamTypes, MountingHeightLimits> refDefinition)
        {
            foreach (var sensortype in TMEMConfiguratorSettings.SupportedAntennaTypes)
            {
                if (!refDefinition.ContainsKey(sensortype))
                    refDefinition[sensortype] = new MountingHeightLimits(1.0, 2.0, 8.0, 10.0);
            }
            return refDefinition;
        }

        [Category("Parameter")]
        [Editor(typeof(Evvaro.Design.GenericDictionaryEditorNoAdd<SmartFrame.SensorBeamTypes, MountingHeightLimits>), typeof(UITypeEditor))]
        [GenericDictionaryEditor(Title = "Mounting Height Limits",
            KeyDisplayName = "Sensor Type",
            ValueDisplayName = "Height Limits",
            DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.ValueOnly,
            ValueConverterType = typeof(ExpandableObjectConverter),
            KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider))]
        public Dictionary<SmartFrame.SensorBeamTypes, MountingHeightLimits> MountingHeightCoverageLimits
        {
            // Because the factory yields an empty table, a new test reports every supported type
            // at 1.0 / 2.0 / 8.0 / 10.0.
            get { return AdjustDefaultMountingHighLimits(GetValue(() => new Dictionary<SmartFrame.SensorBeamTypes, MountingHeightLimits>())); }
            set { SetValue(value); }
        }

        public override string GetMethodName()
        {
            return "CheckMountingHeight";
        }

        public override object[] GetMethodParameters()
        {
            return new object[] { MountingHeightCoverageLimits };
        }

        #region Constructors

        public MountingHighCoverageTest()
        {
        }

        public MountingHighCoverageTest(Dictionary<SmartFrame.SensorBeamTypes, MountingHeightLimits> Limits)
        {
            // The setter stores Limits unchanged, and missing types are filled in on the next
            // read.
            MountingHeightCoverageLimits = Limits;
        }

        // This Serialization Constructor is needed due to [Serializable] attribute.
        // Private data that needs to be serialized needs to be defined in the ISerializable interface implementation.
        public MountingHighCoverageTest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Nested Classes

        [Serializable]
        [Editor(typeof(MountingHeightLimits), typeof(UITypeEditor))]
        [Description("Defined limits for coverage issues")]
        [Browsable(true)]
        public class MountingHeightLimits
        {
            [TypeConverter(typeof(ShortDistanceTypeConverterCoarse))]
            public double MinLimit { get; set; }
            [TypeConverter(typeof(ShortDistanceTypeConverterCoarse))]
            public double MinLimitWarning { get; set; }
            [TypeConverter(typeof(ShortDistanceTypeConverterCoarse))]
            public double MaxLimitWarning { get; set; }
            [TypeConverter(typeof(ShortDistanceTypeConverterCoarse))]
            public double MaxLimit { get; set; }

            /// <summary>
            /// The arguments run from the outer low bound to the outer high bound: m is MinLimit,
            /// mW is MinLimitWarning, MW is MaxLimitWarning and M is MaxLimit. Their ordering is
            /// not checked.
            /// </summary>
            public MountingHeightLimits(double m, double mW, double MW, double M)
            {
                MinLimit = m;
                MinLimitWarning = mW;
                MaxLimitWarning = MW;
                MaxLimit = M;
            }

            public override string ToString()
            {
                // Writes the four bounds in constructor order, each with one decimal in the
                // current culture; the fallback limits render as <1.0<2.0:8.0>10.0>.
                return $"<{MinLimit.ToString("F1")}<{MinLimitWarning.ToString("F1")}:{MaxLimitWarning.ToString("F1")}>{MaxLimit.ToString("F1")}>";
            }
        }

        #endregion
    }
}
