using System.Collections.Generic;

namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// Base of the protocol headers. Derived headers append their fields to the (empty) byte list
    /// of the base.
    /// </summary>
    public abstract class ProtocolHeader : IConvertToByteList
    {
        public abstract byte ExpectedHeaderLength { get; }
        public abstract byte StartPattern { get; }
        public abstract ushort CRC { get; }

        public byte ProtocolVersion { get; set; }

        /// <summary>
        /// Length of the header as read or written.
        /// </summary>
        public byte HeaderLength { get; set; }

        /// <summary>
        /// Length of the body that follows the header.
        /// </summary>
        public ushort PayloadLength { get; set; }

        public abstract List<byte> convertToByteListWithCRC();

        public virtual List<byte> convertToByteListWithoutCRC()
        {
            return new List<byte>();
        }
    }

    /// <summary>
    /// Base of the protocol bodies: the payload bytes with an optional CRC.
    /// </summary>
    public abstract class ProtocolBody : IProtocolBody
    {
        public virtual ApplicationProtocolType ApplicationProtocolType { get; set; }

        public virtual List<byte> Payload { get; set; } = new List<byte>();

        public virtual ushort ReceivedCRC { get; set; }

        public abstract ushort CRC { get; }

        public bool AreCRCsEqual => ReceivedCRC == CRC;

        public abstract List<byte> convertToByteListWithCRC();

        public virtual List<byte> convertToByteListWithoutCRC()
        {
            return new List<byte>(Payload ?? new List<byte>());
        }
    }

    /// <summary>
    /// A header followed by a body.
    /// </summary>
    public class ProtocolMessage : IConvertToByteList
    {
        public ProtocolMessage()
        {
        }

        public ProtocolMessage(ProtocolHeader header, IProtocolBody body)
        {
            Header = header;
            Body = body;
        }

        public ProtocolHeader Header { get; set; }

        public IProtocolBody Body { get; set; }

        /// <summary>
        /// Header bytes followed by body bytes, each with or without its CRC.
        /// </summary>
        public List<byte> convertToByteList(bool headerWithCRC, bool bodyWithCRC)
        {
            List<byte> result = new List<byte>();
            if (Header != null)
            {
                result.AddRange(headerWithCRC ? Header.convertToByteListWithCRC() : Header.convertToByteListWithoutCRC());
            }
            if (Body != null)
            {
                result.AddRange(bodyWithCRC ? Body.convertToByteListWithCRC() : Body.convertToByteListWithoutCRC());
            }
            return result;
        }

        public List<byte> convertToByteListWithCRC()
        {
            return convertToByteList(true, true);
        }

        public List<byte> convertToByteListWithoutCRC()
        {
            return convertToByteList(false, false);
        }
    }
}
