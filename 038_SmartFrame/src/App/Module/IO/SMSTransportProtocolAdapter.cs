using System;
using System.Collections.Generic;
using SmartFrame.Basic;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Frames of the SMS transport protocol. A frame is a header, the payload and, unless flag
    /// 0x04 is set, a CRC of the payload; multi-byte values are big endian:
    ///  0     start pattern 0x7E
    ///  1     protocol version
    ///  2     header length: 12, plus 2 with a message counter, plus 8 with a source ID
    ///  3..4  payload length (without the payload CRC)
    ///  5     application protocol type
    ///  6..8  reserved
    ///  9     flags: 0x01 message counter, 0x02 source ID, 0x04 no payload CRC
    ///  10..  message counter (2 bytes), source ID (8 bytes) as the flags tell
    ///  last two header bytes: CRC16 (start 0xFFFF) of the header bytes before it
    /// CAN payloads (SMS_CANv1/v2) are a row of CAN records: ident (2 bytes), data length (1 byte),
    /// data bytes from the highest index down.
    /// </summary>
    public class SMSTransportProtocolAdapter
    {
        public const byte StartPattern = 0x7E;
        public const byte CurrentProtocolVersion = 1;
        public const int BaseHeaderLength = 12;
        public const byte FlagMessageCounter = 0x01;
        public const byte FlagSourceID = 0x02;
        public const byte FlagNoPayloadCRC = 0x04;

        /// <summary>
        /// A window of this many bytes tells whether an SMS transport frame starts there.
        /// </summary>
        public const int BytesNeededForSMSTransportProtocolSync = BaseHeaderLength;

        /// <summary>
        /// One received frame.
        /// </summary>
        public class Frame
        {
            public ApplicationProtocolType ApplicationProtocolType { get; set; }
            public List<byte> Payload { get; set; }
            public bool ContainsSourceID { get; set; }
            public ulong SourceID { get; set; }
        }

        /// <summary>
        /// True when the bytes start with an SMS transport header: start pattern, a version, a
        /// header length matching the flags and, if the header lies in the bytes, a valid CRC.
        /// </summary>
        public static bool Sync(List<byte> bytes)
        {
            if (bytes == null || bytes.Count < BytesNeededForSMSTransportProtocolSync)
            {
                return false;
            }
            if (bytes[0] != StartPattern || bytes[1] == 0 || bytes[2] != HeaderLength(bytes[9]))
            {
                return false;
            }
            return bytes[2] > bytes.Count || HeaderCRCValid(bytes, 0, bytes[2]);
        }

        /// <summary>
        /// Reads the frame at offset. Returns its length in bytes, 0 when more bytes are needed,
        /// -1 when no frame starts there and -2 when a frame starts there but a CRC is wrong.
        /// </summary>
        public static int TryReadFrame(List<byte> buffer, int offset, out Frame frame)
        {
            frame = null;
            int available = buffer.Count - offset;
            if (available < BytesNeededForSMSTransportProtocolSync)
            {
                return 0;
            }
            if (!Sync(buffer.GetRange(offset, BytesNeededForSMSTransportProtocolSync)))
            {
                return -1;
            }

            int headerLength = buffer[offset + 2];
            byte flags = buffer[offset + 9];
            if (available < headerLength)
            {
                return 0;
            }
            if (!HeaderCRCValid(buffer, offset, headerLength))
            {
                return -2;
            }

            int payloadLength = (buffer[offset + 3] << 8) | buffer[offset + 4];
            bool payloadCRC = (flags & FlagNoPayloadCRC) == 0;
            int frameLength = headerLength + payloadLength + (payloadCRC ? 2 : 0);
            if (available < frameLength)
            {
                return 0;
            }

            List<byte> payload = buffer.GetRange(offset + headerLength, payloadLength);
            if (payloadCRC)
            {
                int crcOffset = offset + headerLength + payloadLength;
                if (CRC16.FFFF.ComputeChecksum(payload) != ((buffer[crcOffset] << 8) | buffer[crcOffset + 1]))
                {
                    return -2;
                }
            }

            frame = new Frame
            {
                ApplicationProtocolType = (ApplicationProtocolType)buffer[offset + 5],
                Payload = payload,
                ContainsSourceID = (flags & FlagSourceID) != 0
            };
            if (frame.ContainsSourceID)
            {
                int idOffset = offset + 10 + (((flags & FlagMessageCounter) != 0) ? 2 : 0);
                for (int i = 0; i < 8; i++)
                {
                    frame.SourceID = (frame.SourceID << 8) | buffer[idOffset + i];
                }
            }
            return frameLength;
        }

        /// <summary>
        /// Header (without message counter and source ID), payload and payload CRC.
        /// </summary>
        public static List<byte> CreateFrame(ApplicationProtocolType applicationProtocolType, List<byte> payload)
        {
            List<byte> frame = new List<byte>
            {
                StartPattern,
                CurrentProtocolVersion,
                BaseHeaderLength,
                (byte)(payload.Count >> 8),
                (byte)payload.Count,
                (byte)applicationProtocolType,
                0, 0, 0,
                0
            };
            AddCRC(frame, CRC16.FFFF.ComputeChecksum(frame));
            frame.AddRange(payload);
            AddCRC(frame, CRC16.FFFF.ComputeChecksum(payload));
            return frame;
        }

        /// <summary>
        /// The CAN records of a CAN payload; null when a record is cut or longer than 8 bytes.
        /// </summary>
        public static List<CANData> PayloadToCANData(List<byte> payload)
        {
            List<CANData> result = new List<CANData>();
            int index = 0;
            while (index < payload.Count)
            {
                if (index + 3 > payload.Count)
                {
                    return null;
                }
                CANData data = new CANData();
                data.Ident = (uint)((payload[index] << 8) | payload[index + 1]);
                data.DataLength = payload[index + 2];
                index += 3;
                if (data.DataLength > 8 || index + data.DataLength > payload.Count)
                {
                    return null;
                }
                for (int i = data.DataLength - 1; i >= 0; --i)
                {
                    data.Data[i] = payload[index++];
                }
                result.Add(data);
            }
            return result;
        }

        public static List<byte> CANDataToPayload(CANData data)
        {
            List<byte> payload = new List<byte>
            {
                (byte)(data.Ident >> 8),
                (byte)data.Ident,
                (byte)data.DataLength
            };
            for (int i = data.DataLength - 1; i >= 0; --i)
            {
                payload.Add(data.Data[i]);
            }
            return payload;
        }

        private static int HeaderLength(byte flags)
        {
            return BaseHeaderLength + (((flags & FlagMessageCounter) != 0) ? 2 : 0) + (((flags & FlagSourceID) != 0) ? 8 : 0);
        }

        private static bool HeaderCRCValid(List<byte> bytes, int offset, int headerLength)
        {
            ushort crc = CRC16.FFFF.ComputeChecksum(bytes.GetRange(offset, headerLength - 2));
            return crc == ((bytes[offset + headerLength - 2] << 8) | bytes[offset + headerLength - 1]);
        }

        private static void AddCRC(List<byte> bytes, ushort crc)
        {
            bytes.Add((byte)(crc >> 8));
            bytes.Add((byte)crc);
        }
    }
}
