using System.Collections.Generic;

namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// Header of an SMS transport frame (see SMSTransportProtocolAdapter), read from the start of
    /// a datagram: the protocol version and the source ID (the sender's client ID, the low four
    /// bytes of the 8-byte field).
    /// </summary>
    public class SMSTransportProtocolHeader
    {
        public byte ProtocolVersion { get; private set; }

        public bool ContainsSourceID { get; private set; }

        public uint SourceID { get; private set; }

        /// <summary>
        /// Null when the data does not start with a complete header with a valid CRC.
        /// </summary>
        public static SMSTransportProtocolHeader Create(byte[] data)
        {
            List<byte> bytes = new List<byte>(data ?? new byte[0]);
            if (!SMSTransportProtocolAdapter.Sync(bytes) || bytes[2] > bytes.Count)
            {
                return null;
            }
            SMSTransportProtocolHeader header = new SMSTransportProtocolHeader
            {
                ProtocolVersion = bytes[1],
                ContainsSourceID = (bytes[9] & SMSTransportProtocolAdapter.FlagSourceID) != 0
            };
            if (header.ContainsSourceID)
            {
                int idOffset = 10 + (((bytes[9] & SMSTransportProtocolAdapter.FlagMessageCounter) != 0) ? 2 : 0);
                for (int i = 4; i < 8; i++)
                {
                    header.SourceID = (header.SourceID << 8) | bytes[idOffset + i];
                }
            }
            return header;
        }
    }
}
