/*
 * Describes one trigger output as named values in the base settings store: its key, the sensor,
 * lane and measuring line, the line mode, and nested trigger point and relay pulse settings. The
 * nested settings fall back to factory-built defaults when nothing is stored. RangeAhead and
 * RangeBehind derive a detection window from the trigger point offsets. CompareSettings judges two
 * triggers by key, derived ranges, pulse settings and TISFSettings.areEqual.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public class TriggerSettings : SmartFrame.App.Settings.BaseSettingsSerializable, SmartFrame.Basic.ICompareSettings<TriggerSettings, CompareTISFResult>, HMINamedObject
    {
        public static string DefaultNamePrefix = "O-";

        /// <summary>
        /// Copies each of the low eight bits of par into the flag set and drops higher bits, e.g.
        /// par 0x105 gives 0x05.
        /// </summary>
        public static TriggerFeatures getFeatures(int par)
        {
            TriggerFeatures features = TriggerFeatures.NONE;

            for (int i = 0x01; i < 0x100; i <<= 1)
            {
                if (i == (i & par))
                {
                    features |= (TriggerFeatures)i;
                }
            }
            return features;
        }

        public static float DefaultBehindForPresenceDetection = 0f;
        public static float DefaultAheadForPresenceDetectionAtStart = -20f;
        public static float DefaultAheadForPresenceDetectionOtherwise = -1.8f;


        [Browsable(false)]
        public int Key
        {
            get { return base.GetValue(0, "Key"); }
            set { base.SetValue(value, "Key"); }
        }

        [Browsable(false)]
        public int Sensor
        {
            // -1 is returned when no sensor is stored, and Lane and MeasLine use the same default.
            get { return base.GetValue(-1, "Sensor"); }
            set { base.SetValue(value, "Sensor"); }
        }

        [Browsable(false)]
        public int Lane
        {
            get { return base.GetValue(-1, "Lane"); }
            set { base.SetValue(value, "Lane"); }
        }

        [Browsable(false)]
        public int MeasLine
        {
            get { return base.GetValue(-1, "MeasLine"); }
            set { base.SetValue(value, "MeasLine"); }
        }

        [Browsable(false)]
        public TriggerLineMode TriggerLineMode
        {
            get { return base.GetValue(default(TriggerLineMode), "TriggerLineMode"); }
            set { base.SetValue(value, "TriggerLineMode"); }
        }

        [Browsable(false)]
        public TriggerPointSettings TriggerPointSettings
        {
            // CreateTPS supplies the value when none is stored under this key.
            get { return base.GetValue(() => { return CreateTPS(); }, "TriggerPointSettings"); }
            set { base.SetValue(value, "TriggerPointSettings"); }
        }
        public static TriggerPointSettings CreateTPS()
        {
            TriggerPointSettings tpSettings;
            tpSettings = new TriggerPointSettings();
            // Bike is removed before the bit round trip below, so the rebuilt class list leaves it
            // out.
            tpSettings.VehicleClassesToUse.Remove(TMConfigurator.Controls.StatisticsDisplay.VehicleClasses.Bike);
            // remove unsupported classes
            tpSettings.BitsToVehicleClassListAndTriggerApp(tpSettings.GetObjectClassAndTriggerAppBits());
            // define background
            tpSettings.SetBackValue(101, -200);
            tpSettings.SetBackValue(133, 0);
            tpSettings.SetBackValue(37, 0);
            tpSettings.SetBackValue(69, 50);
            return tpSettings;
        }

        [Browsable(false)]
        public RelayPulseSettings RelayPulseSettings
        {
            get { return base.GetValue(() => { return CreatePulseSettings(); }, "RelayPulseSettings"); }
            set { base.SetValue(value, "RelayPulseSettings"); }
        }
        /// <summary>
        /// Defaults to a holding pulse with a duration of 1, a period of 2, and no delay or
        /// extension.
        /// </summary>
        public static RelayPulseSettings CreatePulseSettings()
        {
            return new RelayPulseSettings()
            {
                PulseCurveType = RelayPulseSettings.PulseCurveTypes.HoldingPulse,
                PulseDuration = 1f,
                PulsePeriod = 2f,
                PulseDelay = 0f,
                Delay = 0f,
                Extension = 0f,
            };
        }
        [Browsable(false)]
        public bool isSpeedBased => TriggerPointSettings.isLimitedRange;
        [Browsable(false)]
        public double RangeAhead
        {
            get
            {
                // In speed-based mode the window widens by 0.4, e.g. RangeOffsetMin -3 gives 3.4.
                if (isSpeedBased)
                    return -TriggerPointSettings.RangeOffsetMin + 0.4;
                // When the offsets span less than 0.8, the window is centred on their midpoint
                // with 0.4 on each side, e.g. Min 1.0 and Max 1.5 give midpoint 1.25 and
                // RangeAhead -0.85.
                if (Math.Abs(TriggerPointSettings.RangeOffsetMax - TriggerPointSettings.RangeOffsetMin) < 0.8) // Mitten-Trigger
                    return -((TriggerPointSettings.RangeOffsetMax + TriggerPointSettings.RangeOffsetMin) / 2 - 0.4);
                else
                    return -TriggerPointSettings.RangeOffsetMin;
            }
        }
        [Browsable(false)]
        public double RangeBehind
        {
            get
            {
                if (isSpeedBased)
                    return TriggerPointSettings.RangeOffsetMax + 0.4;
                // Matches the midpoint case in RangeAhead, so with Min 1.0 and Max 1.5 this gives
                // 1.65, an exact 0.8 wide window.
                if (Math.Abs(TriggerPointSettings.RangeOffsetMax - TriggerPointSettings.RangeOffsetMin) < 0.8) // Mitten-Trigger
                    return (TriggerPointSettings.RangeOffsetMax + TriggerPointSettings.RangeOffsetMin) / 2 + 0.4;
                else
                    return TriggerPointSettings.RangeOffsetMax;
            }
        }

        public void UpdateClassUsage(TMConfigurator.SensorObjectClassMapping mapping)
        {
            // The mapping rewrites the vehicle class bits, and the result replaces the stored
            // ones.
            TriggerPointSettings.VehicleClassesBits = mapping.UpdateClassUsage(TriggerPointSettings.VehicleClassesBits);
        }


        public TriggerSettings() { }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        public TriggerSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Serialization method.
        /// </summary>
        /// <param name="info">Serialization information.</param>
        /// <param name="context">Serialization context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public override string ToString()
        {
            // The name is the prefix followed by the key, e.g. Key 7 gives "O-7", and HMIName
            // reuses it.
            return DefaultNamePrefix + Key.ToString();
        }

        public string HMIName               // interface HMINamedObject
        {
            get { return ToString(); }
        }

        public CompareTISFResult CompareSettings(TriggerSettings other)
        {
            // A null comparand yields no result object rather than a mismatch.
            if (other == null)
            {
                return null;
            }

            CompareTISFResult result = new CompareTISFResult();
            // The derived ranges may differ by up to 0.1. Any other difference clears
            // HasEqualTriggers, and otherwise the result is returned as constructed.
            if (Key != other.Key ||
                Math.Abs(RangeAhead - other.RangeAhead) > 0.1 ||
                Math.Abs(RangeBehind - other.RangeBehind) > 0.1 ||
                !this.RelayPulseSettings.Equals(other.RelayPulseSettings) ||
                !TISFSettings.areEqual(this, other)
                )
            {
                result.HasEqualTriggers = false;
            }
            return result;
        }
    }
}
