using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Basic;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Protocol side of one RS485 line: the received bytes are searched for frames of the SMS
    /// transport protocol and of the legacy RS485 protocol, and their content goes to the
    /// framework; data to send is framed in the protocol the sensor was last heard in (SMS
    /// transport until then) and written by a send thread.
    /// </summary>
    public class RS485ProtocolAdapterManager : System.IDisposable
    {
        private const int TXBufferCapacity = 1000;
        private const int MaxRXBufferLength = 65536;

        private readonly List<byte> rxBuffer = new List<byte>();
        private RingBuffer<KeyValuePair<byte[], int>> txBuffer = new RingBuffer<KeyValuePair<byte[], int>>(TXBufferCapacity);
        private readonly object txGate = new object();
        private Thread txThread;
        private volatile bool cancel;

        private bool protocolFound;
        private bool legacyProtocol;
        private RS485ConnectionSettings.RS485DuplexModes lineDuplexMode;
        private uint sourceSerial;

        public RS485ProtocolAdapterManager(SendDataDelegate<byte[]> sendToHardware, ReceiveDataDelegate<SFDataItem> receiveFrameworkData)
        {
            SendToHardware = sendToHardware;
            ReceiveFrameworkData = receiveFrameworkData;
        }

        public SendDataDelegate<byte[]> SendToHardware { get; set; }

        public ReceiveDataDelegate<SFDataItem> ReceiveFrameworkData { get; set; }

        /// <summary>
        /// Legacy protocol: a sent message counts as sent correctly only when the sensor's reply
        /// says so.
        /// </summary>
        public bool CheckForReply { get; set; }

        /// <summary>
        /// Duplex mode of the line. In the half duplex modes a legacy message is repeated for
        /// BlockLength ms, so the sensor catches it between its own transmissions.
        /// </summary>
        public RS485ConnectionSettings.RS485DuplexModes DuplexMode { get; set; }

        public RS485ConnectionSettings.RS485Baudrates Baudrate { get; set; } = RS485ConnectionSettings.RS485Baudrates._115200;

        /// <summary>
        /// Length in ms of a block of repeated legacy messages.
        /// </summary>
        public int BlockLength { get; set; }

        /// <summary>
        /// Legacy frames start with eight 0xFF filler bytes; off, they go out without them.
        /// </summary>
        public bool AddFillerBytes { get; set; } = true;

        /// <summary>
        /// The line runs through a gateway that speaks the SMS transport protocol; off (a TMIB
        /// line), messages go out in the legacy protocol until the sensor has been heard.
        /// </summary>
        public bool IsInMoxa { get; set; } = true;

        /// <summary>
        /// Pause in ms the send thread keeps after a frame, after the frame of a download message
        /// DLCommandSendingPause.
        /// </summary>
        public int CommandSendingPause { get; set; }

        public int DLCommandSendingPause { get; set; }

        public uint RXErrorMessages { get; private set; }
        public uint RXValidMessages { get; private set; }
        public uint TXErrorMessages { get; private set; }
        public uint TXValidMessages { get; private set; }

        public int TXBufferSize => txBuffer?.BufferSize ?? 0;
        public int TXBufferCount => txBuffer?.BufferCount ?? 0;

        /// <summary>
        /// The line was (re)opened with the sensor in the given mode: reception starts afresh, and
        /// messages go out in that mode until the sensor has been heard, then in DuplexMode.
        /// </summary>
        public void HandleDuplexMode(RS485ConnectionSettings.RS485DuplexModes mode)
        {
            lock (rxBuffer)
            {
                rxBuffer.Clear();
                protocolFound = false;
            }
            lineDuplexMode = mode;
        }

        /// <summary>
        /// Serial (source ID) the sensor sent in its SMS transport frames, 0 while none came.
        /// </summary>
        public uint GetSerialFromProtocolAdapter()
        {
            return sourceSerial;
        }

        /// <summary>
        /// Takes bytes read from the line and passes on the content of every complete frame.
        /// </summary>
        public void Receive(byte[] data)
        {
            List<SFDataItem> items = new List<SFDataItem>();
            lock (rxBuffer)
            {
                rxBuffer.AddRange(data);
                int position = 0;
                while (position < rxBuffer.Count)
                {
                    int length = ReadFrame(position, items);
                    if (length == 0)
                    {
                        break;
                    }
                    if (length == -2)
                    {
                        RXErrorMessages++;
                    }
                    position += (length > 0) ? length : 1;
                }
                rxBuffer.RemoveRange(0, position);
                if (rxBuffer.Count > MaxRXBufferLength)
                {
                    rxBuffer.Clear();
                }
            }

            foreach (SFDataItem item in items)
            {
                ReceiveFrameworkData?.Invoke(item);
            }
        }

        /// <summary>
        /// Frames the item (CAN messages, port data) and queues it for sending; other items are
        /// not sent over RS485.
        /// </summary>
        public void SendData(SFDataItem dataItem)
        {
            List<byte> frame = null;
            if (dataItem is CANData && !(dataItem is CANFDData))
            {
                CANData canData = (CANData)dataItem;
                if (legacyProtocol || (!protocolFound && !IsInMoxa))
                {
                    frame = RS485LegacyProtocolAdapter.CreateFrame(canData);
                    if (!AddFillerBytes)
                    {
                        frame.RemoveRange(0, 8);
                    }
                    RS485ConnectionSettings.RS485DuplexModes mode = protocolFound ? DuplexMode : lineDuplexMode;
                    if (mode != RS485ConnectionSettings.RS485DuplexModes.FULL_DUPLEX && (int)canData.CanMessageType <= 0)
                    {
                        frame = RepeatForBlock(frame);
                    }
                }
                else
                {
                    frame = SMSTransportProtocolAdapter.CreateFrame(ApplicationProtocolType.SMS_CANv2, SMSTransportProtocolAdapter.CANDataToPayload(canData));
                }
            }
            else if (dataItem is PortDataItem)
            {
                PortDataItem portData = (PortDataItem)dataItem;
                PortDataProtocolHeader header = PortDataProtocolHeader.Create();
                header.PortID = portData.PortID;
                header.PortIdx = portData.PortIdx;
                header.TotalSize = (uint)(header.ExpectedHeaderLength + portData.DataLength);
                List<byte> payload = header.convertToByteListWithoutCRC();
                for (int i = 0; i < portData.DataLength; i++)
                {
                    payload.Add(portData.Data[i]);
                }
                frame = SMSTransportProtocolAdapter.CreateFrame(ApplicationProtocolType.PortData, payload);
            }
            if (frame == null)
            {
                return;
            }

            lock (txGate)
            {
                if (txBuffer == null)
                {
                    return;
                }
                CANData canMessage = dataItem as CANData;
                int pause = (canMessage != null && canMessage.CanMessageType > CANMessageType.Undefined) ? DLCommandSendingPause : CommandSendingPause;
                txBuffer.add(new KeyValuePair<byte[], int>(frame.ToArray(), pause));
            }
            startOperating();
        }

        /// <summary>
        /// Starts the send thread unless it runs.
        /// </summary>
        public void startOperating()
        {
            lock (txGate)
            {
                if (txBuffer != null && txThread == null)
                {
                    cancel = false;
                    txThread = new Thread(SendLoop) { Name = "RS485 protocol send", IsBackground = true };
                    txThread.Start();
                }
            }
        }

        public void clearTXBuffer()
        {
            txBuffer?.clear();
        }

        /// <summary>
        /// Ends the send thread and drops what is still queued; the next SendData starts it again.
        /// </summary>
        public void stopOperating()
        {
            Thread thread;
            lock (txGate)
            {
                cancel = true;
                thread = txThread;
                txThread = null;
                txBuffer?.clear();
                txBuffer?.SignalNewData();
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(1000);
            }
        }

        public void Dispose()
        {
            stopOperating();
            lock (txGate)
            {
                txBuffer?.Dispose();
                txBuffer = null;
            }
            SendToHardware = null;
            ReceiveFrameworkData = null;
        }

        /// <summary>
        /// Reads the frame at position like the protocol adapters' TryReadFrame and adds its items.
        /// </summary>
        private int ReadFrame(int position, List<SFDataItem> items)
        {
            if (rxBuffer[position] == SMSTransportProtocolAdapter.StartPattern)
            {
                SMSTransportProtocolAdapter.Frame frame;
                int length = SMSTransportProtocolAdapter.TryReadFrame(rxBuffer, position, out frame);
                if (length > 0)
                {
                    if (!AddItems(frame, items))
                    {
                        return -2;
                    }
                    protocolFound = true;
                    legacyProtocol = false;
                    RXValidMessages++;
                }
                return length;
            }

            List<CANData> canData;
            byte? replyStatus;
            int legacyLength = RS485LegacyProtocolAdapter.TryReadFrame(rxBuffer, position, out canData, out replyStatus);
            if (legacyLength > 0)
            {
                protocolFound = true;
                legacyProtocol = true;
                if (canData != null)
                {
                    RXValidMessages++;
                    foreach (CANData data in canData)
                    {
                        Stamp(data);
                        items.Add(data);
                    }
                }
                else if (CheckForReply && replyStatus.HasValue)
                {
                    if (replyStatus == RS485LegacyProtocolAdapter.ReplyOK)
                    {
                        TXValidMessages++;
                    }
                    else
                    {
                        TXErrorMessages++;
                    }
                }
            }
            return legacyLength;
        }

        /// <summary>
        /// Turns the payload of an SMS transport frame into framework items; false when it cannot
        /// be read or its type is not handled here.
        /// </summary>
        private bool AddItems(SMSTransportProtocolAdapter.Frame frame, List<SFDataItem> items)
        {
            if (frame.ContainsSourceID)
            {
                sourceSerial = (uint)frame.SourceID;
            }

            switch (frame.ApplicationProtocolType)
            {
                case ApplicationProtocolType.SMS_CANv1:
                case ApplicationProtocolType.SMS_CANv2:
                    List<CANData> canData = SMSTransportProtocolAdapter.PayloadToCANData(frame.Payload);
                    if (canData == null)
                    {
                        return false;
                    }
                    foreach (CANData data in canData)
                    {
                        Stamp(data);
                        items.Add(data);
                    }
                    return true;
                case ApplicationProtocolType.LogMessage:
                    LogDataItem log = LogDataItem.Create(System.Text.Encoding.ASCII.GetString(frame.Payload.ToArray()));
                    Stamp(log);
                    items.Add(log);
                    return true;
                case ApplicationProtocolType.PortData:
                    PortDataProtocolHeader header = PortDataProtocolHeader.Create(frame.Payload);
                    if (header == null)
                    {
                        return false;
                    }
                    List<byte> body = frame.Payload.GetRange(header.HeaderLength, frame.Payload.Count - header.HeaderLength);
                    PortDataItem portData = new PortDataItem(body.Count);
                    portData.PortID = header.PortID;
                    portData.PortIdx = header.PortIdx;
                    portData.Data = body.ToArray();
                    Stamp(portData);
                    items.Add(portData);
                    return true;
                case ApplicationProtocolType.Alive:
                    AliveDataItem alive = AliveDataItem.Create(frame.Payload);
                    if (alive == null)
                    {
                        return false;
                    }
                    Stamp(alive);
                    items.Add(alive);
                    return true;
                default:
                    return false;
            }
        }

        private static void Stamp(SFDataItem item)
        {
            item.HostTime = Stopwatch.GetTimestamp();
            item.CANTime = (ulong)item.HostTime;
        }

        /// <summary>
        /// The frame repeated as often as fits into BlockLength ms at the baud rate (10 bits per
        /// byte), at least once.
        /// </summary>
        private List<byte> RepeatForBlock(List<byte> frame)
        {
            long bytesInBlock = (long)Baudrate * BlockLength / 1000 / 10;
            long count = (bytesInBlock + frame.Count - 1) / frame.Count;
            List<byte> block = new List<byte>(frame);
            for (long i = 1; i < count; i++)
            {
                block.AddRange(frame);
            }
            return block;
        }

        private void SendLoop()
        {
            while (!cancel)
            {
                RingBuffer<KeyValuePair<byte[], int>> buffer = txBuffer;
                KeyValuePair<byte[], int> entry = buffer?.take() ?? default(KeyValuePair<byte[], int>);
                byte[] frame = entry.Key;
                if (frame == null)
                {
                    buffer?.WaitForNewData();
                    continue;
                }
                if (entry.Value > 0)
                {
                    Thread.Sleep(entry.Value);
                }
                if (!(SendToHardware?.Invoke(frame) ?? false))
                {
                    TXErrorMessages++;
                }
                else if (!(CheckForReply && legacyProtocol))
                {
                    TXValidMessages++;
                }
            }
        }
    }
}
