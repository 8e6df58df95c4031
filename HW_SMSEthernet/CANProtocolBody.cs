using System.Collections.Generic;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Basic;

namespace SmartFrame.Modules.HW.SMSEthernet
{
    /// <summary>
    /// Body of an SMS CAN message: the CAN records (ident, data length, data) of one or more CAN
    /// messages, sent together in one transport frame.
    /// </summary>
    public class CANProtocolBody : ProtocolBody
    {
        public CANProtocolBody(CANData data, ApplicationProtocolType applicationProtocolType)
        {
            ApplicationProtocolType = applicationProtocolType;
            Payload = new List<byte>();
            addCANDataToPayload(data);
        }

        public override ushort CRC => CRC16.FFFF.ComputeChecksum(Payload);

        public void addCANDataToPayload(CANData data)
        {
            Payload.AddRange(SMSTransportProtocolAdapter.CANDataToPayload(data));
        }

        public override List<byte> convertToByteListWithCRC()
        {
            List<byte> result = convertToByteListWithoutCRC();
            result.Add((byte)(CRC >> 8));
            result.Add((byte)CRC);
            return result;
        }
    }
}
