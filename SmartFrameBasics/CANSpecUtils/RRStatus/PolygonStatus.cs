/*
 * Binds status section 307 to five uint parameters numbered 0 to 4: version, maximum count,
 * maximum control points and two status words.
 */
using System;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]// This is the status of the tracking (spline + polygon).
    public class PolygonStatus : DeviceStatusBase
    {
        public const int Section = 307;

        [BatchParameterNumber(0, "", "Version")]
        public uint Version { get; private set; }

        [BatchParameterNumber(1, "", "MaxNumber")]
        public uint MaxNumber { get; private set; }

        [BatchParameterNumber(2, "", "MaxNumberOfCtrlPoints")]
        public uint MaxNumberOfCtrlPoints { get; private set; }

        /// <summary>
        /// The two status words split by index range, 0 to 7 and 8 to 15, in the same way
        /// TMPolygonStatus does for parameters 14 and 15 of section 2008.
        /// </summary>
        [BatchParameterNumber(3, "", "Status_0_7")]
        public uint Status_0_7 { get; private set; }

        [BatchParameterNumber(4, "", "Status_8_15")]
        public uint Status_8_15 { get; private set; }
    }
}
