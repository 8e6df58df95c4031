using System.Collections.Generic;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Adapter of the legacy RS485 protocol. The other protocol adapters take their error
    /// statistics from it.
    /// </summary>
    public static class RS485LegacyProtocolAdapter
    {
        /// <summary>
        /// Share of erroneous messages in percent, e.g. 1 error and 3 valid give 25; 0 without
        /// messages.
        /// </summary>
        public static uint calcErrorRatio(uint errorMessages, uint validMessages)
        {
            ulong total = (ulong)errorMessages + validMessages;
            return total == 0 ? 0 : (uint)(errorMessages * 100UL / total);
        }

        // Frames of the legacy protocol (the CAN over RS232 framing):
        //   sensor data:  CA CB CC CD | records | XOR of the records | EA EB EC ED
        //   reply:        BA BB BC BD | 03 F0 xx status ...         | FA FB FC FD
        //   to sensor:    FF x 8 | AA AB AC AD | record | XOR | DA DB DC DD
        // A record is ident (2 bytes), data length (1 byte), data from the highest index down.
        private static readonly byte[] DataStart = { 0xCA, 0xCB, 0xCC, 0xCD };
        private static readonly byte[] DataEnd = { 0xEA, 0xEB, 0xEC, 0xED };
        private static readonly byte[] ReplyStart = { 0xBA, 0xBB, 0xBC, 0xBD };
        private static readonly byte[] ReplyEnd = { 0xFA, 0xFB, 0xFC, 0xFD };
        private static readonly byte[] SendStart = { 0xAA, 0xAB, 0xAC, 0xAD };
        private static readonly byte[] SendEnd = { 0xDA, 0xDB, 0xDC, 0xDD };

        /// <summary>
        /// A frame whose end is not found within this many bytes is dropped.
        /// </summary>
        public const int MaxFrameLength = 1024;

        /// <summary>
        /// Status byte of a reply that reports the message as received correctly.
        /// </summary>
        public const byte ReplyOK = 0x00;

        /// <summary>
        /// True when the bytes start with the start pattern of sensor data.
        /// </summary>
        public static bool Sync(List<byte> bytes)
        {
            return bytes != null && StartsWith(bytes, 0, DataStart);
        }

        /// <summary>
        /// Reads the data or reply frame at offset. Returns its length, 0 when more bytes are
        /// needed, -1 when no frame starts there and -2 for a frame with a wrong checksum, a record
        /// longer than 8 bytes or no end. replyStatus is the status byte of a reply, else null.
        /// </summary>
        public static int TryReadFrame(List<byte> buffer, int offset, out List<CANData> canData, out byte? replyStatus)
        {
            canData = null;
            replyStatus = null;
            if (buffer.Count - offset < DataStart.Length)
            {
                return 0;
            }
            bool isData = StartsWith(buffer, offset, DataStart);
            if (!isData && !StartsWith(buffer, offset, ReplyStart))
            {
                return -1;
            }

            byte[] end = isData ? DataEnd : ReplyEnd;
            int endIndex = offset + DataStart.Length;
            while (endIndex + end.Length <= buffer.Count && !StartsWith(buffer, endIndex, end))
            {
                endIndex++;
            }
            if (endIndex + end.Length > buffer.Count)
            {
                return (buffer.Count - offset > MaxFrameLength) ? -2 : 0;
            }
            int frameLength = endIndex + end.Length - offset;
            List<byte> content = buffer.GetRange(offset + DataStart.Length, endIndex - offset - DataStart.Length);

            if (!isData)
            {
                if (content.Count >= 5 && content[0] == 0x03 && content[1] == 0xF0)
                {
                    replyStatus = content[3];
                }
                return frameLength;
            }

            if (content.Count < 1)
            {
                return -2;
            }
            byte xor = 0;
            for (int i = 0; i < content.Count - 1; i++)
            {
                xor ^= content[i];
            }
            if (xor != content[content.Count - 1])
            {
                return -2;
            }

            canData = new List<CANData>();
            int index = 0;
            while (index + 3 < content.Count)
            {
                CANData data = new CANData();
                data.Ident = (uint)((content[index] << 8) | content[index + 1]);
                data.DataLength = content[index + 2];
                index += 3;
                if (content[index - 1] > 8)
                {
                    return -2;
                }
                if (index + data.DataLength > content.Count - 1)
                {
                    break;
                }
                for (int i = data.DataLength - 1; i >= 0; --i)
                {
                    data.Data[i] = content[index++];
                }
                canData.Add(data);
            }
            return frameLength;
        }

        /// <summary>
        /// The frame that sends one CAN message to the sensor.
        /// </summary>
        public static List<byte> CreateFrame(CANData data)
        {
            List<byte> frame = new List<byte> { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            frame.AddRange(SendStart);
            frame.Add((byte)(data.Ident >> 8));
            frame.Add((byte)data.Ident);
            frame.Add((byte)data.DataLength);
            for (int i = data.DataLength - 1; i >= 0; --i)
            {
                frame.Add(data.Data[i]);
            }
            byte xor = 0;
            for (int i = 4; i < frame.Count; i++)
            {
                xor ^= frame[i];
            }
            frame.Add(xor);
            frame.AddRange(SendEnd);
            return frame;
        }

        private static bool StartsWith(List<byte> bytes, int offset, byte[] pattern)
        {
            if (bytes.Count - offset < pattern.Length)
            {
                return false;
            }
            for (int i = 0; i < pattern.Length; i++)
            {
                if (bytes[offset + i] != pattern[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
