/*
 * Wraps a fixed 12-byte payload with a client ID at offset 0, a server IPv4 address at offset 4
 * and a server port at offset 8. Each field is read and written in place in the base class's byte
 * buffer. Instances come only from Create, which returns a zero-filled new item, a copy of another
 * AliveDataItem, or the first 12 bytes of a byte list. Any other input, or any exception, yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using SF = SmartFrame.Basic.Protocol.Helper;

namespace SmartFrame.Basic
{
    [DebuggerDisplay("0x{Ident.ToString(\"X3\")} - {DataString}")]
    public sealed class AliveDataItem : SFDataItem
    {
        /// <summary>
        /// Both limits are 12, so MaxDataLength caps DataLength at 12 bytes.
        /// </summary>
        public const int LENGTH_MIN = 12;
        public const int LENGTH_MAX = 12;

        public const int OFFSET_CLIENTID = 0;   // 4 bytes: Client ID (UDP server port)
        public const int OFFSET_SERVERIP = 4;   // 4 bytes: IPv4 Alive Server IP address 
        public const int OFFSET_UDP_PORT = 8;   // 4 bytes: IPv4 Alive Server Port 

        protected override int MaxDataLength
        {
            get { return AliveDataItem.LENGTH_MAX; }
        }

        public override string Type
        {
            get { return "AliveDevice"; }
        }

        /// <summary>
        /// The getter builds a new IPAddress from a copy of bytes 4 to 7. The setter writes only
        /// the first four bytes of the address's byte form into that slot.
        /// </summary>
        public IPAddress ServerIP
        {
            get
            {
                byte[] bIP = new byte[4];
                System.Buffer.BlockCopy(Data, OFFSET_SERVERIP, bIP, 0, 4);
                return new IPAddress(bIP);
            }
            set
            {
                System.Buffer.BlockCopy(value.GetAddressBytes(), 0, Data, OFFSET_SERVERIP, 4);
            }
        }

        public ushort ServerPort
        {
            get
            {
                return SF.GetUInt16(Data, OFFSET_UDP_PORT);
            }
            set
            {
                SF.Set(Data, OFFSET_UDP_PORT, value);
            }
        }

        public IPEndPoint ServerEndPoint
        {
            get
            {
                return new IPEndPoint(ServerIP, ServerPort);
            }
        }

        public uint ClientID
        {
            get
            {
                return SF.GetUInt32(Data, OFFSET_CLIENTID);
            }
            set
            {
                SF.Set(Data, OFFSET_CLIENTID, value);
            }
        }

        /// <summary>
        /// Returns a fresh list copied from the whole buffer and trimmed to at most LENGTH_MIN
        /// bytes, so edits to the list don't reach the item.
        /// </summary>
        public List<byte> Payload
        {
            get
            {
                List<byte> d = new List<byte>(Data);
                for (int i = d.Count - 1; i >= AliveDataItem.LENGTH_MIN; i--)
                    d.RemoveAt(i);      // removing the remaining bytes
                return d;
            }
        }

        public static AliveDataItem Create(object data = null)
        {
            try
            {
                if (data == null)
                {
                    return new AliveDataItem(AliveDataItem.LENGTH_MIN);
                }
                if (data is AliveDataItem)
                {
                    return new AliveDataItem(data as AliveDataItem);
                }
                else if (data is List<byte>)
                {
                    List<byte> l = data as List<byte>;
                    // A list under 12 bytes gives null. A longer list is cut to 12, because the
                    // Data setter copies no more than the DataLength the constructor already set.
                    if (l.Count < AliveDataItem.LENGTH_MIN) return null;
                    return new AliveDataItem(AliveDataItem.LENGTH_MIN) { Data = l.ToArray() };
                }
            }
            catch { }
            return null;
        }

        private AliveDataItem(int len)
        {
            DataLength = len;
        }

        private AliveDataItem(AliveDataItem inData)
        {
            this.Update(inData);
        }

        public override string ToString()
        {
            // The placeholders don't follow argument order: {3} is the client ID as eight hex
            // digits, {1}:{2} the server address and port, and {4} the dotted hex payload.
            return string.Format(" Type: {0} ID: 0x{3} Link: {1}:{2} [{4}]",
                                    Type,
                                    ServerIP.ToString(),
                                    ServerPort,
                                    ClientID.ToString("X8"),
                                    DataString);
        }

        public override object Clone()
        {
            return new AliveDataItem(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// The other object must itself be an AliveDataItem before the base compares type name,
        /// IDs, length, channel and payload.
        /// </summary>
        public override bool Equals(Object obj)
        {
            return (obj is AliveDataItem) && base.Equals(obj);
        }
    }
}
