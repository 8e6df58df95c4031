/*
 * Binds status section 306 to five uint spline parameters numbered 0 to 4: version, maximum count,
 * maximum control points, valid-spline count and a status word.
 */
using System;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]// This is the status of the tracking (spline + polygon).
    public class SplineStatus : DeviceStatusBase
    {
       public const int Section = 306;

        [BatchParameterNumber(0, "", "Version")]
        public uint Version { get; private set; }

        [BatchParameterNumber(1, "", "MaxNumber")]
        public uint MaxNumber { get; private set; }

        [BatchParameterNumber(2, "", "MaxNumberOfCtrlPoints")]
        public uint MaxNumberOfCtrlPoints { get; private set; }

        [BatchParameterNumber(3, "", "NumberOfValidSplines")]
        public uint NumberOfValidSplines { get; private set; }

        /// <summary>
        /// ParNoStatus names parameter 4 so the status word's number can be referred to by name. A
        /// const may be used before the line that declares it.
        /// </summary>
        [BatchParameterNumber(ParNoStatus, "", "Status_0_31")]
        public uint Status_0_31 { get; private set; }
        
        public const int ParNoStatus = 4;
    }
}
