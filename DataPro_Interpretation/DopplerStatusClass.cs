/*
 * Holds two small Doppler records. One has up and down lock-detect values. The other has a
 * runtime, a firmware version and a received-message counter. Both clone by memberwise copy, which
 * is complete because all their fields are value types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class DopplerLockDetectClass : ICloneable
    {
        [Description("LockDetectUp")]
        public Int32 i32LockDetectUp;
        [Description("LockDetectDown")]
        public Int32 i32LockDetectDown;

        public object Clone()
        {
            DopplerLockDetectClass _MyClone = this.MemberwiseClone() as DopplerLockDetectClass;  
            return _MyClone;
        }
    }

    public class DopplerStatusClass : ICloneable
    {
        /// <summary>
        /// MsgNames.Runtime lists two spellings, one with and one without a unit suffix.
        /// </summary>
        [Description("Runtime")]
        public UInt32 u32Runtime;
        [Description("Firmwareversion")]
        public Single fFirmwareversion;

        /// <summary>
        /// Has no Description attribute and no entry in MsgNames, unlike the runtime and firmware
        /// version.
        /// </summary>
        public UInt32 u32ReceivedMessages;

        public object Clone()
        {
            DopplerStatusClass _MyClone = this.MemberwiseClone() as DopplerStatusClass;
            return _MyClone;

        }

        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNames
        {
            /// <summary>
            /// Runtime
            /// </summary>
            public static readonly List<string> Runtime = new List<string> { "Runtime", "Runtime [s]" };
            /// <summary>
            /// Firmwareversion
            /// </summary>
            public static readonly List<string> Firmwareversion = new List<string> { "Firmwareversion", "Firmware_Version" };
        }
    }
}
