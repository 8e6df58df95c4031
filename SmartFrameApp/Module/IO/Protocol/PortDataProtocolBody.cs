/*
 * Carries raw port bytes as a protocol body with CRC values fixed at zero, so the with-CRC byte
 * list is the plain one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;

namespace SmartFrame.App.Module.IO.Protocol
{
    public class PortDataProtocolBody : ProtocolBody
    {
        public override ApplicationProtocolType ApplicationProtocolType { get { return ApplicationProtocolType.PortData; } }

        public override UInt16 ReceivedCRC { get { return 0; } }
        public override UInt16 CRC { get { return 0; } }

        public override string ToString()
        {
            return string.Format(" PayloadLength: {0}",
                                 Payload.Count);
        }

        /// <summary>
        /// Only byte sequences are accepted and they are copied into a new list, so later changes
        /// to the caller's collection don't reach the body; null, other types and exceptions give
        /// null.
        /// </summary>
        public static PortDataProtocolBody Create(object data = null)
        {
            try
            {
                if (data == null) return null;
                if (data is IEnumerable<byte>)
                    return new PortDataProtocolBody { Payload = new List<byte>(data as IEnumerable<byte>) };
            }
            catch { }

            return null;
        }

        public override List<byte> convertToByteListWithCRC()
        {
            return convertToByteListWithoutCRC();
        }
    }
}
