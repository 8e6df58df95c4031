/*
 * Serializable filter settings for log output and speed windows. They hold a combinable log level
 * mask, a log service and core selector, two time values and an array of float pairs. Values live
 * in the base class store, and each getter supplies its own default. CompareSettings requires the
 * scalar fields to match exactly and accepts the speed pairs when their bounds match within 0.1.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

using SmartFrame.App.Settings;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class SpeedFilterSettings : BaseSettingsSerializable, ICompareSettings<SpeedFilterSettings, bool>
    {
        /// <summary>
        /// Levels combine bitwise; for example Info | Warning is 0x05, and None (0) is the default.
        /// </summary>
        [Flags()]
        public enum FilterLogLevels : byte
        {
            None = 0x00,
            Info = 0x01,
            Debug = 0x02,
            Warning = 0x04,
            Error = 0x08
        };
        /// <summary>
        /// Display text for these values comes through ResourceEnumConverter.
        /// </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum FilterLogServices : byte
        {
            COM,
            INST,
            ICC,
            LIFE
        };
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum FilterLogCores : byte
        {
            All,
            IPUX,
            DSPX
        };

        [Browsable(false)]
        public FilterLogLevels LogLevel
        {
            get { return GetValue(default(FilterLogLevels)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public FilterLogCores LogCores
        {
            get { return GetValue(default(FilterLogCores)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public FilterLogServices LogService
        {
            get { return GetValue(default(FilterLogServices)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt32 Time
        {
            get { return GetValue(default(UInt32)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt32 TimeRange
        {
            get { return GetValue(default(UInt32)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public Tuple<float, float>[] FilterSpeedLimits
        {
            // The default is a clone of DefSpeedLimits, so replacing elements of the returned
            // array leaves the shared static array unchanged; the Tuple elements themselves are
            // immutable.
            get { return GetValue<Tuple<float, float>[]>(() => { return (Tuple<float, float>[])DefSpeedLimits.Clone(); }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Five pairs, each 2 wide, built by adding +9 and +11 to -20 through -60 in steps of -10:
        /// the first pair is (-11, -9) and the last is (-51, -49).
        /// </summary>
        static readonly public Tuple<float, float>[] DefSpeedLimits = new Tuple<float, float>[]
        {
            new Tuple<float, float>(-20.0f + 9.0f, -20.0f + 11.0f),
            new Tuple<float, float>(-30.0f + 9.0f, -30.0f + 11.0f),
            new Tuple<float, float>(-40.0f + 9.0f, -40.0f + 11.0f),
            new Tuple<float, float>(-50.0f + 9.0f, -50.0f + 11.0f),
            new Tuple<float,float>(-60.0f + 9.0f, -60.0f + 11.0f)
        };

        #region Constructors

        public SpeedFilterSettings() : base() { }
        public SpeedFilterSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors

        #region Compare Interface

        public bool CompareSettings(SpeedFilterSettings other)
        {
            // Lengths are compared before the loop so that indexing other.FilterSpeedLimits by i
            // stays within bounds.
            if ((LogLevel != other.LogLevel) ||
                (LogCores != other.LogCores) ||
                (LogService != other.LogService) ||
                (Time != other.Time) ||
                (TimeRange != other.TimeRange) ||
                (FilterSpeedLimits.Length != other.FilterSpeedLimits.Length))
            {
                return false;
            }
            for (int i = 0; i < FilterSpeedLimits.Length; ++i)
            {
                // Both bounds of each pair go to CalcUtil.isEqual with 0.1 as the tolerance, so
                // floats that differ only slightly still count as equal.
                if (!CalcUtil.isEqual(FilterSpeedLimits[i].Item1, other.FilterSpeedLimits[i].Item1, 0.1) ||
                    !CalcUtil.isEqual(FilterSpeedLimits[i].Item2, other.FilterSpeedLimits[i].Item2, 0.1))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion Compare Interface
    }
}
