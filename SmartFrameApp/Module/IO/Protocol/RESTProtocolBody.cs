/*
 * Carries a REST message as UTF-8 text in the payload, with CRC values fixed at zero so the
 * with-CRC byte list is the plain one; Content converts between text and bytes on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;

namespace SmartFrame.App.Module.IO.Protocol
{
    public class RESTProtocolBody : ProtocolBody
    {
        public override ApplicationProtocolType ApplicationProtocolType { get { return ApplicationProtocolType.RESTMsg; } }

        public override UInt16 ReceivedCRC { get { return 0; } }
        public override UInt16 CRC { get { return 0; } }

        public override string ToString()
        {
            return string.Format(" PayloadLength: {0} {1}",
                                 Payload?.Count ?? 0,
                                 Content ?? string.Empty);
        }

        public string Content
        { 
            get
            {
                // Decoded anew on each read, so edits made directly to Payload show up in Content;
                // bytes that are not valid UTF-8 decode to replacement characters.
                return System.Text.Encoding.UTF8.GetString(Payload.ToArray());
            }
            set
            {
                Payload = System.Text.Encoding.UTF8.GetBytes(value).ToList();
            }
        }

        public static RESTProtocolBody Create(object data = null)
        {
            try
            {
                // Null yields an empty body rather than null; strings are encoded, byte sequences
                // copied, and any other type or exception gives null.
                if (data == null) return new RESTProtocolBody { Content = string.Empty };

                if (data is string)
                    return new RESTProtocolBody { Content = (data as string) };

                if (data is IEnumerable<byte>)
                    return new RESTProtocolBody { Payload = new List<byte>(data as IEnumerable<byte>) };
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
