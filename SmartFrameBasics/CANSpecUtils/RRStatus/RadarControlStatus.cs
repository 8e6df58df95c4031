/*
 * Binds status section 3045 to a parameter-valid word, the system time held as two uint halves,
 * and a float TXPower.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class RadarControlStatus : DeviceStatusBase
    {
        [BatchParameterNumber(1, "", "ParameterValid")]
        public uint ParameterValid { get; private set; }
        /// <summary>
        /// Numbers jump from 1 to 10, and the time halves at 10 and 11 stay separate properties
        /// that nothing here combines.
        /// </summary>
        [BatchParameterNumber(10, "", "SysTime_LowDWORD")]
        public uint SysTime_LowDWORD { get; private set; }
        [BatchParameterNumber(11, "", "SysTime_HighDWORD")]
        public uint SysTime_HighDWORD { get; private set; }
        [BatchParameterNumber(12, "", "TXPower")]
        public float TXPower { get; private set; }
        
        public const int Section = 3045;

    }
}
