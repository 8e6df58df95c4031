/*
 * Binds parameter 1 of status section 3055 to a uint Temperature, which DeviceStatusBase fills and
 * queries by name.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class ModControlStatus : DeviceStatusBase
    {
        [BatchParameterNumber(1, "", "Temperature")]
        public uint Temperature { get; private set; }

        public const int Section = 3055;

    }
}
