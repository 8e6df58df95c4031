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
            return CreateFrame(applicationProtocolType, payload, null, CurrentProtocolVersion);
        }

        /// <summary>
        /// As CreateFrame above, with the source ID in the header when one is given.
        /// </summary>
        public static List<byte> CreateFrame(ApplicationProtocolType applicationProtocolType, List<byte> payload, ulong? sourceID, byte protocolVersion)
        {
            byte flags = sourceID.HasValue ? FlagSourceID : (byte)0;
            List<byte> frame = new List<byte>
            {
                StartPattern,
                protocolVersion,
                (byte)HeaderLength(flags),
                (byte)(payload.Count >> 8),
                (byte)payload.Count,
                (byte)applicationProtocolType,
                0, 0, 0,
                flags
            };
            for (int shift = 56; sourceID.HasValue && shift >= 0; shift -= 8)
            {
                frame.Add((byte)(sourceID.Value >> shift));
            }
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

        // The adapter of one link (the SMS Ethernet module's UDP devices and alive messages):
        // bytes received go into the RX buffer and their frames to ReceiveFrameworkData, frames
        // to send are queued in the TX buffer and written by SendToHardware.

        /// <summary>
        /// Key of the optional header item that carries the source ID (the sender's client ID).
        /// </summary>
        public const uint OptionalHeaderItemSourceID = 8;

        private readonly RingBuffer<byte> rxBuffer;
        private readonly RingBuffer<byte[]> txBuffer;
        private readonly object startStopGate = new object();
        private System.Threading.Thread consumeThread;
        private System.Threading.Thread sendThread;
        private volatile bool cancel = true;

        public SMSTransportProtocolAdapter(RingBuffer<byte> rxBuffer, RingBuffer<byte[]> txBuffer)
        {
            this.rxBuffer = rxBuffer;
            this.txBuffer = txBuffer;
        }

        public SendDataDelegate<byte[]> SendToHardware { get; set; }

        public ReceiveDataDelegate<SFDataItem> ReceiveFrameworkData { get; set; }

        /// <summary>
        /// Log messages of the device are dropped.
        /// </summary>
        public bool suppressSensorLog { get; set; }

        public int TXBufferCount => txBuffer?.BufferCount ?? 0;

        /// <summary>
        /// Frames the payload (with the source ID an optional header item gives) and queues it.
        /// </summary>
        public void SendData(List<byte> payload, ApplicationProtocolType applicationProtocolType, List<Tuple<uint, object>> optionalHeaderItems, byte protocolVersion = CurrentProtocolVersion)
        {
            ulong? sourceID = null;
            foreach (Tuple<uint, object> item in optionalHeaderItems ?? new List<Tuple<uint, object>>())
            {
                if (item.Item1 == OptionalHeaderItemSourceID)
                {
                    sourceID = Convert.ToUInt64(item.Item2);
                }
            }
            txBuffer?.add(CreateFrame(applicationProtocolType, payload, sourceID, protocolVersion).ToArray());
        }

        public void clearTXBuffer()
        {
            txBuffer?.clear();
        }

        /// <summary>
        /// (Re)starts the receive and the send thread.
        /// </summary>
        public void startOperating()
        {
            lock (startStopGate)
            {
                stopOperating();
                cancel = false;
                consumeThread = new System.Threading.Thread(ConsumeLoop) { Name = "SMS transport receive", IsBackground = true };
                sendThread = new System.Threading.Thread(SendLoop) { Name = "SMS transport send", IsBackground = true };
                consumeThread.Start();
                sendThread.Start();
            }
        }

        public void stopOperating()
        {
            lock (startStopGate)
            {
                cancel = true;
                rxBuffer?.SignalNewData();
                txBuffer?.SignalNewData();
                foreach (System.Threading.Thread thread in new[] { consumeThread, sendThread })
                {
                    if (thread != null && thread != System.Threading.Thread.CurrentThread)
                    {
                        thread.Join(1000);
                    }
                }
                consumeThread = sendThread = null;
            }
        }

        /// <summary>
        /// Stops the threads; the buffers belong to the caller.
        /// </summary>
        public void Dispose()
        {
            stopOperating();
            SendToHardware = null;
            ReceiveFrameworkData = null;
        }

        private void ConsumeLoop()
        {
            List<byte> pending = new List<byte>();
            while (!cancel && rxBuffer != null)
            {
                if (rxBuffer.BufferCount == 0)
                {
                    rxBuffer.WaitForNewData();
                    continue;
                }
                for (int count = rxBuffer.BufferCount; count > 0; count--)
                {
                    pending.Add(rxBuffer.take());
                }
                int position = 0;
                while (position < pending.Count)
                {
                    Frame frame;
                    int length = TryReadFrame(pending, position, out frame);
                    if (length == 0)
                    {
                        break;
                    }
                    if (length > 0)
                    {
                        Deliver(frame);
                    }
                    position += Math.Max(length, 1);
                }
                pending.RemoveRange(0, position);
                if (pending.Count > ushort.MaxValue)
                {
                    // A frame that never completes would hold back all that follows it.
                    pending.Clear();
                }
            }
        }

        /// <summary>
        /// Hands the content of a frame to the framework: CAN messages, log messages, alive items
        /// (after their alive header) and port data; each carries the frame's source ID.
        /// </summary>
        private void Deliver(Frame frame)
        {
            List<SFDataItem> items = new List<SFDataItem>();
            switch (frame.ApplicationProtocolType)
            {
                case ApplicationProtocolType.SMS_CANv1:
                case ApplicationProtocolType.SMS_CANv2:
                    items.AddRange(PayloadToCANData(frame.Payload) ?? new List<CANData>());
                    break;
                case ApplicationProtocolType.LogMessage:
                    if (!suppressSensorLog)
                    {
                        items.Add(LogDataItem.Create(System.Text.Encoding.ASCII.GetString(frame.Payload.ToArray())));
                    }
                    break;
                case ApplicationProtocolType.Alive:
                    Protocol.AliveProtocolHeader header = Protocol.AliveProtocolHeader.Create(frame.Payload);
                    if (header != null)
                    {
                        items.Add(AliveDataItem.Create(frame.Payload.GetRange(header.ExpectedHeaderLength, frame.Payload.Count - header.ExpectedHeaderLength)));
                    }
                    break;
                case ApplicationProtocolType.PortData:
                    items.Add(new PortDataItem(frame.Payload.Count) { Data = frame.Payload.ToArray() });
                    break;
            }
            foreach (SFDataItem item in items)
            {
                if (item == null || cancel)
                {
                    continue;
                }
                if (frame.ContainsSourceID)
                {
                    item.IDClient = (uint)frame.SourceID;
                }
                item.HostTime = System.Diagnostics.Stopwatch.GetTimestamp();
                item.CANTime = (ulong)item.HostTime;
                ReceiveFrameworkData?.Invoke(item);
            }
        }

        private void SendLoop()
        {
            while (!cancel && txBuffer != null)
            {
                byte[] frame = txBuffer.take();
                if (frame == null)
                {
                    txBuffer.WaitForNewData();
                    continue;
                }
                SendToHardware?.Invoke(frame);
            }
        }
    }
}
