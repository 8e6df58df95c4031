/*
 * Holds an interpreted status record: status flags, firmware version, two field counts, runtime,
 * lifetime, temperature, active configuration and a nested date and time object. MsgNameClass
 * gives the message names each value may be read from, often several spellings, some in German or
 * with a unit suffix. Clone copies the nested time object too, so editing the clone's time leaves
 * the original untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class StellarisTagInterpretedparsetClass : ICloneable
    {
        /// <summary>
        /// A signed int here, while the TMIB status class uses UInt32 for its status flags.
        /// </summary>
        [Description("StatusFlags")]
        public int StatusFlags;
        [Description("Firmwareversion")]
        public Single Firmwareversion;
        [Description("Nof_CF_Felder")]
        public int Nof_CF_Felder;
        [Description("Nof_EF_Felder")]
        public int Nof_EF_Felder;
        /// <summary>
        /// MsgNameClass lists three names for runtime, and likewise three each for lifetime and
        /// temperature; one of the three carries a "CoPro_Status_" prefix.
        /// </summary>
        [Description("Runtime")]
        public UInt32 Runtime;
        [Description("Lifetime")]
        public UInt32 Lifetime;
        [Description("Temperature")]
        public Single Temperature;
        /// <summary>
        /// The only UInt16 field in the class.
        /// </summary>
        [Description("ActiveConfig")]
        public UInt16 ActiveConfig;

        /// <summary>
        /// Sub struct with the  Time
        /// </summary>
        public class TimeClass
        {
            /// <summary>
            /// A runtime field of its own, separate from the outer Runtime. MsgNameClass has no
            /// name list for it, only lists for the date and time parts.
            /// </summary>
            public UInt32 u32Runtime;
            public UInt32 u32Second;
            public UInt32 u32Minute;
            public UInt32 u32Hour;
            public UInt32 u32Day;
            public UInt32 u32Month;
            /// <summary>
            /// Every part is UInt32. MsgNameClass accepts a German spelling for all parts except
            /// the minute, such as "Jahr" for the year.
            /// </summary>
            public UInt32 u32Year;

            /// <summary>
            /// All fields are value types, so the memberwise copy is a full copy.
            /// </summary>
            public TimeClass Clone()
            {
                return this.MemberwiseClone() as TimeClass;
            }

        }

        /// <summary>
        /// Created with the instance, so cTimeData is never null on a new object. Clone calls its
        /// Clone and would throw if it were set to null.
        /// </summary>
        [Description("Time")]
        public TimeClass cTimeData = new TimeClass();

        public object Clone()
        {
            StellarisTagInterpretedparsetClass _MyClone = this.MemberwiseClone() as StellarisTagInterpretedparsetClass;
            // MemberwiseClone copied the cTimeData reference, so a fresh copy is assigned here to
            // keep the two instances independent.
            _MyClone.cTimeData = this.cTimeData.Clone();
            return _MyClone;
        }


        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNameClass
        {
            /// <summary>
            /// Status_Flags
            /// </summary>
            public static readonly List<string> StatusFlags = new List<string> { "Status_Flags", "StatusFlags" };
            /// <summary>
            /// Firmware_Version
            /// </summary>
            public static readonly List<string> FirmwareVersion = new List<string> { "Firmware_Version", "Firmwareversion" };
            /// <summary>
            /// Active_Config
            /// </summary>
            public static readonly List<string> ActiveConfig = new List<string> { "Active_Config" };
            /// <summary>
            /// Nof_CF_Felder
            /// </summary>
            public static readonly List<string> NofCfFelder = new List<string> { "Nof_CF_Felder" };
            /// <summary>
            /// Nof_EF_Felder
            /// </summary>
            public static readonly List<string> NofEfFelder = new List<string> { "Nof_EF_Felder" };
            /// <summary>
            /// Lifetime
            /// </summary>
            public static readonly List<string> Lifetime = new List<string> { "Lifetime", "Lifetime [s]", "CoPro_Status_Lifetime" };
            /// <summary>
            /// Temperature
            /// </summary>
            public static readonly List<string> Temperature = new List<string> { "Temperature", "Temperatur", "CoPro_Status_Temperature" };
            /// <summary>
            /// Runtime
            /// </summary>
            public static readonly List<string> Runtime = new List<string> { "Runtime", "Runtime [s]", "CoPro_Status_Runtime" };
            /// <summary>
            /// Second
            /// </summary>
            public static readonly List<string> TimeSecond = new List<string> { "Second", "Sekunde [s]", "Second [s]" };
            /// <summary>
            /// Minute
            /// </summary>
            public static readonly List<string> TimeMinute = new List<string> { "Minute" };
            /// <summary>
            /// Hour
            /// </summary>
            public static readonly List<string> TimeHour = new List<string> { "Hour", "Stunde" };
            /// <summary>
            /// Day
            /// </summary>
            public static readonly List<string> TimeDay = new List<string> { "Day", "Tag" };
            /// <summary>
            /// Month
            /// </summary>
            public static readonly List<string> TimeMonth = new List<string> { "Month", "Monat" };
            /// <summary>
            /// Year
            /// </summary>
            public static readonly List<string> TimeYear = new List<string> { "Year", "Jahr" };
        }


    }
}
