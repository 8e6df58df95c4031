/*
 * Holds a TSDG status record: hardware revision, status flags, two signed error numbers and a
 * center frequency. MsgNameClass gives the message names for these values. Clone is a complete
 * memberwise copy because every field is a value type.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class TSDGStatusClass : ICloneable
    {
        /// <summary>
        /// These fields carry no Description attributes, unlike the other interpreted classes.
        /// MsgNameClass lists five names, one for each value.
        /// </summary>
        public UInt16 u16HardwareRevision;
        public UInt32 u32Status;
        /// <summary>
        /// Signed 16-bit, so negative values can be held, unlike the unsigned hardware revision and
        /// status fields.
        /// </summary>
        public Int16 i16ErrorNumberUpConv;
        public Int16 i16ErrorNumberDownConv;
        public Single fCenterFrequency;

        public object Clone()
        {
            TSDGStatusClass _MyClone = this.MemberwiseClone() as TSDGStatusClass;
            return _MyClone;
        }

        #region Msg Definition
        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNameClass
        {
            /// <summary>
            /// Hardware_Revision
            /// </summary>
            public static readonly List<string> HardwareRevision = new List<string> { "Hardware_Revision" };
            /// <summary>
            /// Status_Flags
            /// </summary>
            public static readonly List<string> StatusFlags = new List<string> { "Status_Flags" };
            /// <summary>
            /// Up_error_register_number
            /// </summary>
            public static readonly List<string> UpErrorRegisterNumber = new List<string> { "Up_error_register_number" };
            /// <summary>
            /// Down_error_register_number
            /// </summary>
            public static readonly List<string> DownErrorRegisterNumber = new List<string> { "Down_error_register_number" };
            /// <summary>
            /// Center_Frequency
            /// </summary>
            public static readonly List<string> CenterFrequency = new List<string> { "Center_Frequency" };
        }
        #endregion
    }
}
