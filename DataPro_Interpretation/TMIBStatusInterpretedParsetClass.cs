/*
 * Holds an interpreted TMIB status record: status and error flags, connected and assigned UMRR
 * counts, an ID, runtime, lifetime, firmware and ATX versions, a product number, a temperature and
 * a nested date and time object. MsgNameClass lists the message names each value may be read from.
 * Clone copies the nested time object as well, so the clone shares no mutable state with the
 * original.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class TMIBStatusInterpretedParsetClass : ICloneable
    {
        /// <summary>
        /// For every field except cTimeData, the Description string equals the first name in the
        /// matching MsgNameClass list, such as "Status_Flags" or "Firmware_Version".
        /// </summary>
        [Description("Status_Flags")]
        public UInt32 StatusFlags;
        [Description("Error_Flag")]
        public UInt32 ErrorFlag;
        /// <summary>
        /// UInt32 like most fields here; only Firmwareversion and Temperature are Single.
        /// </summary>
        [Description("Nof_Connected_UMRR")]
        public UInt32 NofConnectedUmrr;
        [Description("Nof_Assigned_UMRR")]
        public UInt32 NofAssignedUmrr;
        [Description("TMIB_ID")]
        public UInt32 TmibId;
        /// <summary>
        /// MsgNameClass accepts "Runtime" and "Runtime [s]". Lifetime likewise has a second name
        /// with the unit suffix.
        /// </summary>
        [Description("Runtime")]
        public UInt32 Runtime;
        [Description("Lifetime")]
        public UInt32 Lifetime;
        [Description("Firmware_Version")]
        public Single Firmwareversion;
        /// <summary>
        /// Stored as an unsigned integer, while Firmwareversion is a Single.
        /// </summary>
        [Description("SW_Version_ATX")]
        public UInt32 VersionAtx;
        [Description("Product_Number")]
        public UInt32 ProductNumber;
        /// <summary>
        /// MsgNameClass accepts only "Temperature" here, unlike the Stellaris tag class, which also
        /// accepts "Temperatur" and a prefixed form.
        /// </summary>
        [Description("Temperature")]
        public Single Temperature;

        /// <summary>
        /// Sub struct with the  Time
        /// </summary>
        public class TimeClass
        {
            /// <summary>
            /// Same layout as the TimeClass in the Stellaris tag class but a distinct nested type,
            /// so an instance of one cannot be assigned where the other is expected.
            /// </summary>
            public UInt32 u32Runtime;
            public UInt32 u32Second;
            public UInt32 u32Minute;
            public UInt32 u32Hour;
            public UInt32 u32Day;
            public UInt32 u32Month;
            public UInt32 u32Year;

            /// <summary>
            /// Every field is UInt32, so the memberwise copy is complete and shares nothing.
            /// </summary>
            public TimeClass Clone()
            {
                return this.MemberwiseClone() as TimeClass;
            }
        }

        /// <summary>
        /// Created with the instance, so it is not null at the start. Clone calls its Clone, which
        /// would throw if it were null.
        /// </summary>
        [Description("Time")]
        public TimeClass cTimeData = new TimeClass();

        public object Clone()
        {
            TMIBStatusInterpretedParsetClass _MyClone = this.MemberwiseClone() as TMIBStatusInterpretedParsetClass;
            // Overwrites the reference that MemberwiseClone copied, so changing the clone's time
            // fields leaves the original's untouched.
            _MyClone.cTimeData        = this.cTimeData.Clone();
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
            public static readonly List<string> StatusFlags = new List<string> { "Status_Flags" };
            /// <summary>
            /// Error_Flag
            /// </summary>
            public static readonly List<string> ErrorFlag = new List<string> { "Error_Flag" };
            /// <summary>
            /// Nof_Connected_UMRR
            /// </summary>
            public static readonly List<string> NofConnectedUmrr = new List<string> { "Nof_Connected_UMRR" };
            /// <summary>
            /// Nof_Assigned_UMRR
            /// </summary>
            public static readonly List<string> NofAssignedUmrr = new List<string> { "Nof_Assigned_UMRR" };
            /// <summary>
            /// TMIB_ID
            /// </summary>
            public static readonly List<string> TmibId = new List<string> { "TMIB_ID" };
            /// <summary>
            /// Runtime
            /// </summary>
            public static readonly List<string> Runtime = new List<string> { "Runtime", "Runtime [s]" };
            /// <summary>
            /// Lifetime
            /// </summary>
            public static readonly List<string> Lifetime = new List<string> { "Lifetime", "Lifetime [s]" };
            /// <summary>
            /// Firmware_Version
            /// </summary>
            public static readonly List<string> Firmwareversion = new List<string> { "Firmware_Version" };
            /// <summary>
            /// SW_Version_ATX
            /// </summary>
            public static readonly List<string> VersionAtx = new List<string> { "SW_Version_ATX" };
            /// <summary>
            /// Product_Number
            /// </summary>
            public static readonly List<string> ProductNumber = new List<string> { "Product_Number" };
            /// <summary>
            /// Temperature
            /// </summary>
            public static readonly List<string> Temperature = new List<string> { "Temperature" };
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
