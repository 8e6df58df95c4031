/*
 * A section 6000 class with no bound properties; its parameter numbers 0, 1 and 2 appear only as
 * public constants.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class SerialInfoStatus : DeviceStatusBase
    {
        public SerialInfoStatus()
            : base()
        {
        }


        public const int Section = 6000;
        public const int ProductSerialNumber = 0;
        public const int DSPSerialNumber = 1;
        public const int RFSerialNumber = 2;
    }
}
