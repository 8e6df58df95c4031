/*
 * Receives UDP datagrams on a local IP address and port, reassembles them into DETECTION_INPUT
 * messages and hands each completed message to the owning HW_UDPDebugData. Callers create an
 * instance with Create, call Connect to reset the reassembly state and bind a non-blocking socket,
 * then call StartAquisition to run a BackgroundWorker loop; StopAquisition, Close and Dispose end
 * it. For each datagram the worker waits on Socket.Select, borrows a buffer from the parent, and
 * calls ReceiveDataState.ReadBytes and then CopyDataTo. CopyDataTo uses the SFDebug, SFDebugV2 or
 * RALBETODebugData reassembly, whichever was auto-detected from the first packet. The
 * ConnectionState property derives timeout flags from the time of the last datagram and raises
 * ConnectionStatesChanged when they change.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using SmartFrame.Generic;
using SmartFrame.App.Forms.Connection;

namespace SmartFrame.Modules.HW.UDPDebugData
{
    using SmartFrame.App.Settings.Module.HW;
    using SmartFrame.Util;
    using SmartFrame.Basic;
    using SmartFrame.App.IO;
    using SmartFrame.Generic.Interfaces;
    using System.ComponentModel;
    using System.Diagnostics;

// Reference to namespace of the used settings implementation
    using SmartFrame.App.Manager;
    using SmartFrame.App.Settings;

    /// <summary>
    /// Owns the UDP socket, the receive worker and one ReceiveDataState. clientLock serialises
    /// socket creation and closing, connection-state updates and the rate calculation.
    /// </summary>
    public class UDPDataClient : IDisposable
    {
        /// <summary>
        /// Value the first byte of a RALBETODebugData datagram must hold; ReadBytes also uses it to
        /// auto-select that protocol.
        /// </summary>
        public const byte SMSTPStartPattern = 0x7e;
        /// <summary>
        /// Value byte 5 of a RALBETODebugData datagram must hold, or ReadBytes throws
        /// InvalidDataException.
        /// </summary>
        public const byte SMSTPDebugDataApp = 0x05;

        // Settings for this instance
        private HWModuleSettings Settings = null;
        /// <summary>
        /// Supplies the IP address, buffer size and timeout settings, and the pool of
        /// DETECTION_INPUT buffers that the worker fills and commits.
        /// </summary>
        private HW_UDPDebugData Parent = null;

        /// <summary>
        /// Reassembly state for one connection. For each datagram the worker calls ReadBytes, which
        /// receives into tmpBuf, parses the packet number and checks continuity, and then
        /// CopyDataTo, which copies the payload into the message. The order matters because
        /// CopyDataTo relies on the currentPacketNumber and incompletePacket values that ReadBytes
        /// sets.
        /// </summary>
        internal class ReceiveDataState
        {
            public int channel;
            public RealTimeIO timingHelper = new RealTimeIO();
            public Stopwatch sw = new Stopwatch();

            /// <summary>
            /// Count of packets judged lost since StartAcquisition; the worker copies it into
            /// DeviceState after every datagram.
            /// </summary>
            public long lostPackets = 0;
            /// <summary>
            /// Receive buffer. Only StartAcquisition with a positive size allocates it, so
            /// readBytes needs such a call first.
            /// </summary>
            public byte[] tmpBuf;

            /// <summary>
            /// Packet number of the previous datagram, -1 before the first one. CopyDataTo updates
            /// it after every datagram, and the continuity checks compare against it.
            /// </summary>
            public int lastPacketNumber = -1;
            public int currentPacketNumber = -1;
            /// <summary>
            /// Packets per SFDebug message, computed from the header of packet 0; -1 until that
            /// header is seen.
            /// </summary>
            public short nrOfUDPPacketsPerMessage = -1;
            public ushort nrOfBytesPerCompletePacket = 0;

            /// <summary>
            /// Byte offset in tmpBuf where the current datagram starts. Only the SFDebug path
            /// advances it, so the packets of one SFDebug message lie one after another in tmpBuf.
            /// </summary>
            public int receiveIndexCounter = 0;
            /// <summary>
            /// Payload bytes already written into the output message's datablock; it is also the
            /// byte offset for the next copy.
            /// </summary>
            public int receiveDataIndexCounter = 0;
            /// <summary>
            /// Set when a loss, a bad packet or an exception makes the current message unusable.
            /// While it is set, CopyDataTo copies nothing and readBytes restarts at offset 0.
            /// </summary>
            public bool incompletePacket = false;
            private uint nrOfBytesPerMessage = 0;
            private long timeStamp = 0;

            /// <summary>
            /// Frame number of the RALBETODebugData frame being collected, -1 when not
            /// synchronised. The SFDebug paths only increment it for each completed message.
            /// </summary>
            public long currentFrameNb = -1;
            /// <summary>
            /// Protocol in use. With Auto, the next ReadBytes picks one from that datagram and
            /// keeps it.
            /// </summary>
            public UDPDebugDataSettings.Protocol Protocol = UDPDebugDataSettings.Protocol.Auto;
            /// <summary>
            /// Holds the payload of a RALBETODebugData packet that began a new frame while the
            /// previous frame was still being collected. StartSMSFrameBytes is its length, or 0
            /// when nothing is stashed.
            /// </summary>
            private byte[] StartSMSFrame;
            private int StartSMSFrameBytes;

            /// <summary>
            /// Resets all reassembly counters and sets the protocol before a run. tmpBuf is only
            /// reallocated when a positive BufferSize exceeds its current length, so a call with 0
            /// keeps the existing buffer.
            /// </summary>
            public void StartAcquisition(int BufferSize = 0, UDPDebugDataSettings.Protocol protocol = UDPDebugDataSettings.Protocol.Auto)
            {
                lostPackets = 0;
                this.lastPacketNumber = -1;
                this.currentPacketNumber = -1;
                this.currentFrameNb = -1;
                this.StartSMSFrameBytes = 0;
                this.nrOfBytesPerCompletePacket = 0;
                this.nrOfUDPPacketsPerMessage = -1;
                receiveIndexCounter = 0;
                receiveDataIndexCounter = 0;
                this.incompletePacket = false;
                this.Protocol = protocol;

                if (BufferSize > 0)
                {
                    if (this.tmpBuf == null || this.tmpBuf.Length < BufferSize)
                    {
                        this.tmpBuf = new byte[BufferSize];
                    }
                }
            }

            /// <summary>
            /// Dispatches the datagram just read to the copier for the current protocol and returns
            /// true when that completed a message. Nothing is copied while incompletePacket is set,
            /// and with Auto no copier runs. lastPacketNumber is updated in every case, so the next
            /// continuity check compares with this datagram.
            /// </summary>
            public bool CopyDataTo(SmartFrame.Modules.DataPro.UMRR.DETECTION_INPUT currentDataMessage, int receivedBytes, UDPDebugDataHWDeviceState state)
            {
                var retVal = false;
                if (!incompletePacket)
                {
                    switch (Protocol)
                    {
                        case UDPDebugDataSettings.Protocol.SFDebug:
                            retVal = CopySFDebugData(currentDataMessage, receivedBytes);
                            break;
                        case UDPDebugDataSettings.Protocol.SFDebugV2:
                            retVal = CopySFDebugV2Data(currentDataMessage, receivedBytes);
                            break;
                        case UDPDebugDataSettings.Protocol.RALBETODebugData:
                            retVal = CopySMSDebugData(currentDataMessage, receivedBytes);
                            break;
                    }
                }
                lastPacketNumber = currentPacketNumber;
                if (retVal)
                {
                    // Records the milliseconds since the previous completed message. The stopwatch
                    // is only started here, so the first value reported is 0.
                    state.TimeBetweenMessages = sw.ElapsedMilliseconds;
                    sw.Reset();
                    sw.Start();
                }
                return retVal;
            }

            /// <summary>
            /// Receives one datagram and validates its header for the current protocol, throwing
            /// InvalidDataException on a mismatch. The worker catches that, logs it and keeps
            /// receiving.
            /// </summary>
            public int ReadBytes(Socket s, UDPDebugDataHWDeviceState state)
            {
                var receivedBytes = readBytes(s);

                // The first 16-bit word of the datagram, read in host byte order by BitConverter,
                // holds a stream ID in its top 4 bits and a 12-bit packet number below them; for
                // example, 0x2005 gives stream 2, packet 5.
                var d = BitConverter.ToInt16(tmpBuf, receiveIndexCounter);
                var streamID = (ushort)(d >> 12);
                currentPacketNumber = d & 0x0FFF;
                // These fixed offsets are only used for RALBETODebugData and are read from offset
                // 0 whatever receiveIndexCounter holds.
                var FirstByte = tmpBuf[0];
                var SMSTPAppByte = tmpBuf[5];
                var SMSTPFlagByte = tmpBuf[9];
                var SMSTPLen = tmpBuf[2];


                // Detection runs once per acquisition. A first byte equal to SMSTPStartPattern
                // selects RALBETODebugData; otherwise stream ID 2 selects SFDebugV2 and any other
                // ID selects SFDebug.
                if (UDPDebugDataSettings.Protocol.Auto == Protocol)
                {
                    if (FirstByte == SMSTPStartPattern)
                    {
                        Protocol = UDPDebugDataSettings.Protocol.RALBETODebugData;
                    }
                    else
                    {
                        Protocol = (2 == streamID) ? UDPDebugDataSettings.Protocol.SFDebugV2 : UDPDebugDataSettings.Protocol.SFDebug;
                    }
                }
                switch (Protocol)
                {
                    case UDPDebugDataSettings.Protocol.RALBETODebugData:
                        // Requires the start pattern, the SMSTPDebugDataApp byte, bit 0 of the
                        // flag byte set and a length byte of at least 14.
                        if (FirstByte != SMSTPStartPattern || SMSTPAppByte != SMSTPDebugDataApp || ((SMSTPFlagByte & 0x01) == 0) || SMSTPLen < 14)
                        {
                            throw new System.IO.InvalidDataException();
                        }

                        // RALBETODebugData carries a big-endian 16-bit packet number in bytes 10
                        // and 11, which replaces the value parsed from the first word; for
                        // example, bytes 0x01 0x02 give 258.
                        currentPacketNumber = tmpBuf[10] * 256 + tmpBuf[11];

                        CheckPacketContinuitySMSDebugData();

                        break;
                    case UDPDebugDataSettings.Protocol.SFDebug:
                        // Once a protocol is chosen, a datagram from the other SF stream is
                        // rejected rather than reinterpreted.
                        if (2 == streamID)
                        {
                            throw new System.IO.InvalidDataException();
                        }
                        CheckPacketContinuitySFDebug();
                        break;
                    case UDPDebugDataSettings.Protocol.SFDebugV2:
                        if (2 != streamID)
                        {
                            throw new System.IO.InvalidDataException();
                        }
                        CheckPacketContinuitySFDebugV2();
                        break;
                    case UDPDebugDataSettings.Protocol.Auto:
                        throw new System.IO.InvalidDataException();
                }

                return receivedBytes;
            }

            /// <summary>
            /// Packet 0 starts a new message and clears incompletePacket. Nothing else clears it
            /// here, so after a loss the rest of that message is discarded until the next packet 0.
            /// For other packets the gap to the previous number is added to lostPackets: a previous
            /// 3 and a current 6 count 2 lost, and a number lower than or equal to the previous one
            /// counts as 1 lost.
            /// </summary>
            private void CheckPacketContinuitySFDebug()
            {
                if (currentPacketNumber == 0)
                {
                    incompletePacket = false;
                }
                else if (lastPacketNumber >= 0)
                {
                    var numLost = this.currentPacketNumber - this.lastPacketNumber - 1;
                    if (numLost < 0) numLost = 1;
                    if (numLost > 0)
                    {
                        lostPackets += numLost;
                        incompletePacket = true;
                    }
                }
            }

            /// <summary>
            /// Packet number 0xFFF is the packet that completes an SFDebugV2 message and has no
            /// sequence position, so it is exempt from the gap check.
            /// </summary>
            private void CheckPacketContinuitySFDebugV2()
            {
                if (currentPacketNumber != 0xFFF)
                {
                    CheckPacketContinuitySFDebug();
                }
            }

            /// <summary>
            /// Counts the gap between 16-bit packet numbers, adding 65535 when the number did not
            /// increase. A previous 10 and a current 13 give 2 lost; a previous 65534 and a current
            /// 0 give 0. A gap resets frame synchronisation, so CopySMSDebugData waits for a fresh
            /// frame; no gap clears incompletePacket.
            /// </summary>
            private void CheckPacketContinuitySMSDebugData()
            {
                if (lastPacketNumber >= 0)
                {
                    var numLost = currentPacketNumber - lastPacketNumber - 1 + ((currentPacketNumber > lastPacketNumber)
                                                                        ? 0
                                                                        : 65535);
                    if (numLost > 0)
                    {
                        lostPackets += numLost;
                        incompletePacket = true;
                        currentFrameNb = -1;
                        StartSMSFrameBytes = 0;
                    }
                    else
                    {
                        incompletePacket = false;
                    }
                }
            }


            /// <summary>
            /// Receives the next datagram into tmpBuf, choosing the offset and size from the
            /// protocol and the reassembly position.
            /// </summary>
            private int readBytes(Socket s)
            {
                // Wraps the write offset to 0 when fewer than 65506 bytes remain after it, so a
                // receive of that size always fits in tmpBuf.
                if (receiveIndexCounter > tmpBuf.Length - 65506)
                {
                    receiveIndexCounter = 0;
                }


                // currentPacketNumber still holds the previous datagram's number here. At an
                // SFDebug message end, before any datagram or after a loss, all offsets and the
                // frame synchronisation are reset and the datagram lands at offset 0. While
                // nrOfUDPPacketsPerMessage is -1, the first test compares against -2 and never
                // matches.
                if (currentPacketNumber == (nrOfUDPPacketsPerMessage - 1)
                    || currentPacketNumber == -1 || this.incompletePacket)
                {
                    receiveDataIndexCounter = 0;
                    receiveIndexCounter = 0;
                    currentFrameNb = -1;
                    StartSMSFrameBytes = 0;
                    return s.Receive(tmpBuf, receiveIndexCounter, 65506, SocketFlags.None);
                }

                // SFDebugV2 and RALBETODebugData always overwrite tmpBuf from offset 0. SFDebug
                // writes at receiveIndexCounter and reads at most nrOfBytesPerCompletePacket
                // bytes.
                switch (Protocol)
                {
                    case UDPDebugDataSettings.Protocol.SFDebugV2:
                        return s.Receive(tmpBuf, 0, 65506, SocketFlags.None);
                    case UDPDebugDataSettings.Protocol.SFDebug:
                        return s.Receive(tmpBuf, receiveIndexCounter, nrOfBytesPerCompletePacket, SocketFlags.None);
                    case UDPDebugDataSettings.Protocol.RALBETODebugData:
                        return s.Receive(tmpBuf, 0, 65506, SocketFlags.None);
                }
                return s.Receive(tmpBuf, 0, 65506, SocketFlags.None);

            }
            /// <summary>
            /// Reassembles an SFDebug message. Packet 0's header gives the packet size at bytes
            /// 12-13 and the message size at bytes 14-17. Payload starts at byte 18 of packet 0,
            /// and after a 2-byte packet-number word in later packets. Returns true only on the
            /// last packet, when the collected byte count equals the message size.
            /// </summary>
            public bool CopySFDebugData(SmartFrame.Modules.DataPro.UMRR.DETECTION_INPUT currentDataMessage, int receivedBytes)
            {
                bool msgIsComplete = false;

                try
                {
                    if (this.currentPacketNumber == 0)
                    {
                        // A packet 0 that arrives before the previous message reached its last
                        // packet counts one loss. The new packet, received at receiveIndexCounter,
                        // is moved to offset 0, where the header reads below expect it.
                        if (this.nrOfUDPPacketsPerMessage > 0 && this.lastPacketNumber != this.nrOfUDPPacketsPerMessage - 1)
                        {
                            this.incompletePacket = true;
                            lostPackets++;
                            // move frame to beginning                             
                            Buffer.BlockCopy(this.tmpBuf, this.receiveIndexCounter, this.tmpBuf, 0, receivedBytes);
                        }
                        timingHelper.GetCurrentHostTimeStamp(ref timeStamp);
                        nrOfBytesPerCompletePacket = BitConverter.ToUInt16(this.tmpBuf, 12);
                        nrOfBytesPerMessage = BitConverter.ToUInt32(this.tmpBuf, 14);
                        // For example, a message size of 2516 and a packet size of 1002 give
                        // ceil(2500 / 1000) = 3 packets.
                        nrOfUDPPacketsPerMessage = Convert.ToInt16(Math.Ceiling(((this.nrOfBytesPerMessage - 16) / (double)(this.nrOfBytesPerCompletePacket - 2))));
                        this.incompletePacket = false;
                    }

                    if (this.currentPacketNumber != (this.nrOfUDPPacketsPerMessage - 1))
                    {
                        if (this.currentPacketNumber == 0)
                        {
                            currentDataMessage.s_datablock_descriptor.blocksize = (uint)nrOfBytesPerMessage;
                            currentDataMessage.s_datablock_descriptor.timestamp_value = timeStamp;
                            currentDataMessage.s_datablock_descriptor.timestamp_frequency = (uint)timingHelper.HostTiming.ClockFrequency;

                            // A datagram larger than the announced packet size marks the message
                            // unusable.
                            if (receivedBytes > nrOfBytesPerCompletePacket)
                            {
                                this.incompletePacket = true;
                            }
                            Buffer.BlockCopy(this.tmpBuf, 18, currentDataMessage.u16_datablock, 0, this.nrOfBytesPerCompletePacket - 18);
                            this.receiveDataIndexCounter += (receivedBytes - 18);
                        }
                        else
                        {
                            // receiveIndexCounter is still 0 only when packet 0 of this message
                            // was not received, so a later packet cannot be placed and the message
                            // is dropped.
                            if (this.receiveIndexCounter == 0)
                            {
                                this.incompletePacket = true;
                            }
                            else
                            {
                                Buffer.BlockCopy(this.tmpBuf, this.receiveIndexCounter + 2, currentDataMessage.u16_datablock, this.receiveDataIndexCounter, this.nrOfBytesPerCompletePacket - 2);
                                this.receiveDataIndexCounter += (receivedBytes - 2);
                            }
                        }

                        // The write offset advances only while the message is intact and not
                        // overrun. Collecting at least the full message size before the last
                        // packet counts as an overrun, and the collected data is discarded.
                        if (!this.incompletePacket &&
                            this.receiveDataIndexCounter <= this.nrOfBytesPerMessage)
                        {
                            this.receiveIndexCounter += receivedBytes;
                        }
                        else if (this.receiveDataIndexCounter >= this.nrOfBytesPerMessage)
                        {
                            this.incompletePacket = true;
                            this.receiveDataIndexCounter = 0;
                        }
                    }
                    else
                    {
                        // With the earlier example (message 2516, packet 1002, 3 packets), packet
                        // 0 contributes 984 bytes and packet 1 contributes 1000. The last packet
                        // contributes 2516 - (2 * 1000 - 16) = 532, for a total of 2516, so the
                        // message completes.
                        UInt16 LastPacketSize = 0;
                        // When packet 0 is also the last packet, the branch above is skipped. The
                        // descriptor is therefore set here, and the whole message size is copied
                        // from byte 18.
                        if (this.nrOfUDPPacketsPerMessage == 1)
                        {
                            currentDataMessage.s_datablock_descriptor.blocksize = (uint)nrOfBytesPerMessage;
                            currentDataMessage.s_datablock_descriptor.timestamp_value = timeStamp;
                            currentDataMessage.s_datablock_descriptor.timestamp_frequency = (uint)timingHelper.HostTiming.ClockFrequency;

                            LastPacketSize = (UInt16)this.nrOfBytesPerMessage;
                            Buffer.BlockCopy(this.tmpBuf, this.receiveIndexCounter + 18, currentDataMessage.u16_datablock, this.receiveDataIndexCounter, LastPacketSize);
                            this.receiveDataIndexCounter += LastPacketSize;
                        }
                        else
                        {
                            LastPacketSize = (UInt16)(this.nrOfBytesPerMessage - ((this.nrOfUDPPacketsPerMessage - 1) * (this.nrOfBytesPerCompletePacket - 2) - 16));
                            Buffer.BlockCopy(this.tmpBuf, this.receiveIndexCounter + 2, currentDataMessage.u16_datablock, this.receiveDataIndexCounter, LastPacketSize);
                            this.receiveDataIndexCounter += LastPacketSize;
                        }

                        // A count mismatch is only reported as a warning. The message is not
                        // completed, and the offsets are reset either way.
                        if (this.receiveDataIndexCounter != this.nrOfBytesPerMessage)
                        {                         
                            SmartFrame.App.Manager.ErrorManager.Instance.HandleError("Number of bytes per packet doesn't match number of received", SmartFrame.App.Manager.SwitchLevel.Warning);
                        }
                        else
                        {
                            currentDataMessage.CurrentMessageReceiveState = SmartFrame.Modules.DataPro.UMRR.DETECTION_INPUT.MessageReceiveState.DataReceived;
                            msgIsComplete = true;
                        }
                        this.receiveIndexCounter = 0;
                        this.receiveDataIndexCounter = 0;
                    }
                }
                catch
                {
                    // Any exception, such as a copy outside the buffers, drops the message, and
                    // the write offset still advances by the received size.
                    this.incompletePacket = true;
                    this.receiveIndexCounter += receivedBytes;
                    msgIsComplete = false;
                }

                // For SFDebug this serves only as a count of completed messages.
                if (msgIsComplete) currentFrameNb += 1;
                return msgIsComplete;
            }
            /// <summary>
            /// Reassembles an SFDebugV2 message. Packet 0 carries an 8-byte timestamp field at
            /// offset 2 and payload from byte 10, and middle packets carry payload after their
            /// 2-byte word. The packet numbered 0xFFF carries the total length and completes the
            /// message, and every earlier packet returns false.
            /// </summary>
            public bool CopySFDebugV2Data(SmartFrame.Modules.DataPro.UMRR.DETECTION_INPUT currentDataMessage, int receivedBytes)
            {
                bool msgIsComplete = false;

                try
                {
                    if (this.currentPacketNumber != 0xFFF)
                    {
                        if (this.currentPacketNumber == 0)
                        {
                            // OpUtil reorders the bytes before BitConverter reads the Int64. The
                            // value is then passed by reference to the timing helper, and whatever
                            // that leaves in timeStamp becomes the message timestamp.
                            OpUtil.Array2ByteReverse(2, tmpBuf, 8);
                            this.timeStamp = BitConverter.ToInt64(this.tmpBuf, 2);
                            timingHelper.GetCurrentHostTimeStamp(ref timeStamp);
                            currentDataMessage.s_datablock_descriptor.timestamp_value = timeStamp;
                            currentDataMessage.s_datablock_descriptor.timestamp_frequency = (uint)timingHelper.HostTiming.ClockFrequency;
                            Buffer.BlockCopy(this.tmpBuf, 10, currentDataMessage.u16_datablock, 0, receivedBytes - 10);
                            this.receiveDataIndexCounter += (receivedBytes - 10);
                        }
                        else if (this.receiveDataIndexCounter == 0)
                        {
                            this.incompletePacket = true;
                        }
                        else
                        {
                            Buffer.BlockCopy(this.tmpBuf, this.receiveIndexCounter + 2, currentDataMessage.u16_datablock, this.receiveDataIndexCounter, receivedBytes - 2);
                            this.receiveDataIndexCounter += (receivedBytes - 2);
                        }
                        return msgIsComplete;
                    }

                    // The final packet's length field is read as an Int32 at offset 2 after
                    // reordering. If it equals the datagram size, the whole message is in this
                    // datagram and is copied from byte 10; otherwise the remaining payload follows
                    // a 6-byte header.
                    OpUtil.Array4ByteReverse(2, tmpBuf, 4);
                    var msglen = BitConverter.ToInt32(this.tmpBuf, 2);
                    currentDataMessage.s_datablock_descriptor.blocksize = (uint)msglen;
                    if (msglen == receivedBytes)
                    {
                        currentDataMessage.s_datablock_descriptor.timestamp_value = timeStamp;
                        currentDataMessage.s_datablock_descriptor.timestamp_frequency = (uint)timingHelper.HostTiming.ClockFrequency;
                        Buffer.BlockCopy(this.tmpBuf, this.receiveIndexCounter + 10, currentDataMessage.u16_datablock, this.receiveDataIndexCounter, msglen);
                        this.receiveDataIndexCounter += msglen;
                    }
                    else
                    {
                        Buffer.BlockCopy(this.tmpBuf, this.receiveIndexCounter + 6, currentDataMessage.u16_datablock, this.receiveDataIndexCounter, receivedBytes - 6);
                        this.receiveDataIndexCounter += (receivedBytes - 6);
                    }
                    // For example, 1000-byte packets numbered 0 and 1 add 990 and 998 bytes, and a
                    // 506-byte final datagram adds 500, so a length field of 2488 completes the
                    // message.
                    if (this.receiveDataIndexCounter != msglen )
                    {
                        SmartFrame.App.Manager.ErrorManager.Instance.HandleError("Number of bytes per packet doesn't match number of received", SmartFrame.App.Manager.SwitchLevel.Warning);
                    }
                    else
                    {
                        currentDataMessage.CurrentMessageReceiveState = SmartFrame.Modules.DataPro.UMRR.DETECTION_INPUT.MessageReceiveState.DataReceived;
                        msgIsComplete = true;
                    }
                    this.receiveIndexCounter = 0;
                    this.receiveDataIndexCounter = 0;
                }
                catch
                {
                    // Unlike the SFDebug path, the write offset is not advanced, because this
                    // protocol always receives at offset 0.
                    this.incompletePacket = true;
                    msgIsComplete = false;
                }

                if (msgIsComplete) currentFrameNb += 1;
                return msgIsComplete;
            }
            /// <summary>
            /// Combines four bytes from offset into a big-endian unsigned counter; for example,
            /// 0x00 0x00 0x01 0x02 gives 258.
            /// </summary>
            static ulong getFrameCounter(byte[] d, int offset)
            {
                return Convert.ToUInt64(d[offset] * (256 * 256 * 256) + d[offset + 1] * (256 * 256) + d[offset + 2] * 256 + d[offset + 3]);
            }
            /// <summary>
            /// Reassembles RALBETODebugData frames. The header is 12 bytes plus 2 when flag bit 0
            /// is set and 8 more when bit 1 is set, followed by a 4-byte frame counter and a flag
            /// byte. Packets of one frame are appended; the first packet of a different frame
            /// closes the collected frame, which is returned while that packet is stashed to start
            /// the next one.
            /// </summary>
            public bool CopySMSDebugData(SmartFrame.Modules.DataPro.UMRR.DETECTION_INPUT currentDataMessage, int receivedBytes)
            {
                var msgIsComplete = false;

                var source = tmpBuf[1];
                var destination = tmpBuf[4];
                var msgLen = tmpBuf[2];
                var Header = 12;
                var flag = tmpBuf[9];
                // When flag bit 2 is clear, the datagram ends in a 2-byte checksum that is left
                // out of the copied data.
                var hasExtChecksum = (flag & 0x04) == 0;

                if (0x01 == (flag & 0x01)) Header += 2;
                if (0x02 == (flag & 0x02)) Header += 8;

                // These header reads lie outside the try block, so an exception here reaches the
                // worker's general handler, which marks the message incomplete.
                var msgFrame = Convert.ToInt64(getFrameCounter(tmpBuf, Header));
                // Bit 1 of the byte after the frame counter marks a frame's last packet. Bit 0
                // lets a packet of the current frame be stored even when nothing has been
                // collected yet.
                var msgIsLastFrame = (0x02 & tmpBuf[Header + 4]) == 0x02;
                var overwritePreviousFrameData = (0x01 & tmpBuf[Header + 4]) == 0x01;
                try
                {
                    // The two bytes just before the end of the header are a big-endian CRC16 over
                    // all bytes before them. With flag 0x01 the header is 14 bytes, so bytes 12-13
                    // must match the checksum of bytes 0-11. A mismatch counts one loss and drops
                    // the message.
                    var baseCRC = tmpBuf[Header - 2] * 256 + tmpBuf[Header - 1];
                    var buf = new byte[(Header - 2)];
                    Buffer.BlockCopy(tmpBuf, 0, buf, 0, (Header - 2));
                    var checkCRC = CRC16.FFFF.ComputeChecksum(buf);
                    if (baseCRC != checkCRC)
                    {
                        lostPackets++;
                        incompletePacket = true;
                        return msgIsComplete;
                    }

                    // After a start or a loss, the first valid packet only fixes the frame number
                    // and its data is discarded. Later packets of that frame are kept only if they
                    // carry bit 0, so collection normally begins at the next frame.
                    if (this.currentFrameNb < 0)
                    {
                        currentFrameNb = msgFrame;
                        receiveDataIndexCounter = 0;
                        return msgIsComplete;
                    }

                    // A packet stashed when the previous frame was closed becomes the start of
                    // this message. Bits 0 and 1 of its flag byte (byte 4 of the stashed data) are
                    // set, the same as for a frame-start packet below.
                    if (this.StartSMSFrame != null)
                    {
                        if (0 < StartSMSFrameBytes)
                        {
                            StartSMSFrame[4] |= 0x03;
                            Buffer.BlockCopy(StartSMSFrame, 0, currentDataMessage.u16_datablock, 0, StartSMSFrameBytes);
                            this.receiveDataIndexCounter = this.StartSMSFrameBytes;
                            this.StartSMSFrameBytes = 0;
                        }
                    }

                    // Continuation packets of the current frame skip 8 more bytes after the
                    // header, while a new frame's first packet keeps them. For example, with a
                    // 14-byte header, a 100-byte continuation packet with a checksum gives 100 -
                    // 22 - 2 = 76 data bytes.
                    int offset = Header + (((currentFrameNb == msgFrame)) ? 8 : 0);
                    int DataBytes = receivedBytes - offset;
                    if (hasExtChecksum)
                        DataBytes -= 2;


                    // Is it the same frame or the next
                    if (currentFrameNb == msgFrame)
                    {
                        if (receiveDataIndexCounter > 0 || overwritePreviousFrameData)
                        {
                            Buffer.BlockCopy(tmpBuf, offset, currentDataMessage.u16_datablock, receiveDataIndexCounter, DataBytes);
                            receiveDataIndexCounter += DataBytes;
                        }
                    }
                    else
                    {
                        timingHelper.GetCurrentHostTimeStamp(ref timeStamp);
                        currentDataMessage.s_datablock_descriptor.timestamp_value = timeStamp;
                        currentDataMessage.s_datablock_descriptor.timestamp_frequency = (uint)timingHelper.HostTiming.ClockFrequency;

                        if (receiveDataIndexCounter == 0) // Frame starts    
                        {
                            // Sets bits 0 and 1 in the new frame's flag byte, tmpBuf[Header + 4],
                            // before copying, so the stored frame header carries them.
                            tmpBuf[4 + offset] |= 0x03;
                            Buffer.BlockCopy(tmpBuf, offset, currentDataMessage.u16_datablock, receiveDataIndexCounter, DataBytes);
                            receiveDataIndexCounter += DataBytes;
                        }
                        else
                        {
                            // Data of an earlier frame is still being collected, so that frame is
                            // treated as finished and returned, and this packet's data is stashed
                            // for the next message.
                            msgIsLastFrame = true;
                            if (this.StartSMSFrame == null)
                                this.StartSMSFrame = new byte[65535];
                            Buffer.BlockCopy(tmpBuf, offset, this.StartSMSFrame, 0, DataBytes);
                            this.StartSMSFrameBytes = DataBytes;
                        }
                        currentFrameNb = msgFrame;
                    }


                    // A message is returned only when a last-frame packet or a frame change
                    // arrives with data collected. Its size becomes the blocksize, and the
                    // counters are reset for the next frame.
                    if (!msgIsLastFrame || receiveDataIndexCounter == 0)
                        return false;

                    currentDataMessage.s_datablock_descriptor.blocksize = Convert.ToUInt32(receiveDataIndexCounter);
                    // The sensorID is fixed to 128 for this protocol.
                    currentDataMessage.s_datablock_descriptor.sensorID = 128;
                    receiveIndexCounter = 0;
                    receiveDataIndexCounter = 0;
                    return true;
                }
                catch
                {
                    // Exceptions, such as copies past a buffer end, count one loss and mark the
                    // message unusable.
                    lostPackets++;
                    incompletePacket = true;
                }

                return false;

            }

        }
         
        /// <summary>
        /// Stop request that the worker loop checks in addition to the BackgroundWorker's
        /// cancellation.
        /// </summary>
        private bool doExit = false;
        /// <summary>
        /// Set while the getter recomputes the state. A ConnectionStatesChanged handler on the same
        /// thread that reads ConnectionState gets past the re-entrant lock, so it returns the
        /// stored value instead of recursing.
        /// </summary>
        private bool updatingState = false;
        private ConnectionState connectionState;
        private BackgroundWorker receiveBGW = null;
        private UdpClient udpClient;
        private ReceiveDataState receiveState = new ReceiveDataState();
        private object clientLock = new object();
        /// <summary>
        /// Environment.TickCount of the last received datagram, -1 until one arrives; it drives the
        /// timeout flags and the rate.
        /// </summary>
        private int lastReceivedDataTimeStamp = -1;
        private int lastTimeStampForRate = -1;
        private EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);

        /// <summary>
        /// Reading recomputes the timeout flags from the age of the last datagram; writing replaces
        /// the whole flag set. Both raise ConnectionStatesChanged only when the value changes.
        /// </summary>
        public ConnectionState ConnectionState
        {
            get
            {
                if (!updatingState)
                {
                    lock (clientLock)
                    {
                        try
                        {
                            updatingState = true;
                            var oldState = this.connectionState;
                            // The getter always sets Offline and OFFLINEPossible before evaluating
                            // the timeouts.
                            this.connectionState |= ConnectionState.Offline | ConnectionState.OFFLINEPossible;
                            if (this.lastReceivedDataTimeStamp > 0)
                            {
                                var timePassed = Environment.TickCount - this.lastReceivedDataTimeStamp;
                                // More than 200 ms without a datagram sets ReceiveTimeout, and a
                                // newer datagram clears it; for example, 350 ms of silence sets
                                // it.
                                if (timePassed > 200)
                                {
                                    this.connectionState |= ConnectionState.ReceiveTimeout;
                                }
                                else
                                {
                                    this.connectionState &= ~ConnectionState.ReceiveTimeout;

                                }

                                // Exceeding the parent's TimeOutToBreak, or 0 ms when the settings
                                // are missing, sets NOMESSAGES. The getter never clears that flag;
                                // only a completed message in the worker or a direct assignment
                                // does.
                                if (timePassed > (Parent?.settings?.TimeOutToBreak ?? 0))
                                {
                                    this.connectionState |= ConnectionState.NOMESSAGES;
                                }

                                // Notification happens only inside this branch, so before the
                                // first datagram the added bits are stored without raising the
                                // event.
                                if (oldState != this.connectionState)
                                {
                                    this.notifyConnectionStateChange();
                                }
                            }
                        }
                        finally
                        {

                            updatingState = false;
                        }
                    }
                }
                return this.connectionState;

            }
            set
            {
                // When, within mask 0x1C, only bit 0x04 is set, the assignment also stamps the
                // current tick count as the time of the last datagram.
                if (0x04 == (((int)value) & 0x1C))
                {
                    this.lastReceivedDataTimeStamp = Environment.TickCount;
                }
                lock (clientLock)
                {
                    var notify = this.connectionState != value;
                    this.connectionState = value;
                    if (notify)
                    {
                        this.notifyConnectionStateChange();
                    }
                }
            }
        }
        /// <summary>
        /// Reports whether the receive worker is still executing.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return receiveBGW.IsBusy;
            }
        }
        public event EventHandler ConnectionStatesChanged;
        public IPAddress IPAddress { get { return DeviceState.IPAddress; } }
        public int Port { get { return DeviceState.Port; } }
        public IPAddress RemoteIPAddress { get { return ((IPEndPoint)remoteEP).Address; } }
        public string Name { get { return DeviceState.ModuleName; } }
        /// <summary>
        /// Reports the protocol chosen by auto-detection. It is Auto until the first datagram is
        /// parsed, and again after Dispose.
        /// </summary>
        public UDPDebugDataSettings.Protocol Protocol { get { return receiveState?.Protocol ?? SmartFrame.App.Settings.Module.HW.UDPDebugDataSettings.Protocol.Auto; } }
        /// <summary>
        /// Bytes received since the last rate calculation; the worker adds to it and UpdateRate
        /// clears it.
        /// </summary>
        private int receivedBytesForRate { get; set; }

        /// <summary>
        /// Creates and initialises the hardware device.
        /// Note: Not thread-safe!
        /// </summary>
        /// <param name="settings">settings used for initialisation</param>
        public static UDPDataClient Create(HW_UDPDebugData parent, HWModuleSettings settings)
        {

            if (parent == null || settings == null)
            {
                return null;
            }
            try
            {
                // Builds the client only when the parent's ValidIPAddress converts to an address.
                // Otherwise, and on any exception, control falls through to the error report and a
                // null result.
                var HostIPAddress = HMIConverter.getIPAddress(parent.settings?.ValidIPAddress, IPAddress.None);
                if (IPAddress.None != HostIPAddress)
                {
                    return new UDPDataClient(parent, settings);
                }
            }
            catch
            {
            }
            ErrorManager.Error("Cannot instantiate module " + settings.ModuleName + " due to invalid IP Address");
            return null;
        }

        /// <summary>
        /// The constructor replaces this with a fresh instance.
        /// </summary>
        public UDPDebugDataHWDeviceState DeviceState { get; protected set; } = new UDPDebugDataHWDeviceState();

        /// <summary>
        /// Reachable only through Create, which checks the IP address first.
        /// </summary>
        private UDPDataClient(HW_UDPDebugData parent, HWModuleSettings settings)
        {
            this.Parent = parent;
            this.Settings = settings;
            if (this.Settings != null)
            {
                this.Settings.PropertyChanged += Settings_PropertyChanged;
            }
            {
                DeviceState = new UDPDebugDataHWDeviceState();
            }

            DeviceState.ModuleName = this.Settings?.ModuleName;
            DeviceState.IPAddress = HMIConverter.getIPAddress(parent.settings.ValidIPAddress);
            DeviceState.Port = Settings.PortNumber;
            // For example, port 50003 gives channel 3.
            receiveState.channel = Port - 50000;
            // Assigning the default state through the setter neither stamps a receive time nor
            // notifies, because the stored value already equals the default.
            this.ConnectionState = default(ConnectionState);

            // Only builds the worker; reception starts with StartAquisition.
            this.initReceiveWorker();
        }

        /// <summary>
        /// Keeps the existing worker unless forceNew is set. A forced rebuild detaches the handler
        /// from the old worker and asks it to cancel before creating a new one.
        /// </summary>
        private void initReceiveWorker(bool forceNew = false)
        {
            if (this.receiveBGW != null)
            {
                if (!forceNew)
                    return;
                this.receiveBGW.DoWork -= receiveBGW_DoWork;
                receiveBGW.CancelAsync();
            }
            this.receiveBGW = new BackgroundWorker();

            receiveBGW.WorkerSupportsCancellation = true;
            receiveBGW.DoWork += receiveBGW_DoWork;
        }

        /// <summary>
        /// Stops the worker and waits with a 100 ms timeout, closes the socket, unsubscribes from
        /// the settings, and drops the parent, the reassembly state and the timing helper.
        /// Afterwards receiveBGW and receiveState are left null.
        /// </summary>
        public void Dispose()
        {
            this.doExit = true;
            lock (clientLock)
            {
                if (receiveBGW != null)
                {
                    this.receiveBGW.DoWork -= receiveBGW_DoWork;
                    StopAquisition(true);
                    this.receiveBGW = null;
                }

                CloseUDPClient();
                if (this.Settings != null) this.Settings.PropertyChanged -= Settings_PropertyChanged;
                this.Settings = null;
                this.Parent = null;
                if (this.receiveState != null)
                {
                    this.receiveState.timingHelper?.Dispose();
                    this.receiveState.timingHelper = null;
                    this.receiveState.sw = null;
                    this.receiveState = null;
                }
            }
        }


        /// <summary>
        /// Binds the socket only when none exists, so repeated calls keep the existing one.
        /// Non-blocking mode suits the worker, which waits in Socket.Select before each receive.
        /// When binding or setting the option fails, it closes the client, reports a warning and
        /// returns false.
        /// </summary>
        private bool CreateUDPClient()
        {
            try
            {
                lock (clientLock)
                {
                    if (udpClient?.Client == null)
                    {
                        var localEndPoint = new IPEndPoint(IPAddress, Port);
                        udpClient = new UdpClient(localEndPoint);
                        udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, Settings.RXBufferSize);
                        udpClient.Client.Blocking = false;
                        ConnectionState = ConnectionState.INITIALIZED | ConnectionState.OFFLINEPossible;
                    }
                }
            }
            catch (Exception e)
            {
                this.Disconnect();
                ErrorManager.Instance.HandleException(e, SwitchLevel.Warning, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears udpClient even when Close throws, and removes the Offline and OFFLINEPossible
        /// bits from the state.
        /// </summary>
        private void CloseUDPClient()
        {
            lock (clientLock)
            {
                try
                {
                    this.udpClient?.Close();
                    this.ConnectionState &= ~(ConnectionState.Offline | ConnectionState.OFFLINEPossible);


                }
                catch
                {
                    // ignore error
                }
                finally
                {
                    udpClient = null;
                }
            }
        }
        /// <summary>
        /// Resets the reassembly state to Auto so the protocol is detected again, keeping the
        /// existing buffer, then binds the socket.
        /// </summary>
        public bool Connect()
        {

            receiveState.StartAcquisition(0, UDPDebugDataSettings.Protocol.Auto);
            return CreateUDPClient();
        }

        public void Disconnect()
        {
            CloseUDPClient();
        }

        /// <summary>
        /// Creates a fresh worker when the current one has a cancellation pending. It then sets the
        /// state to INITIALIZED with OFFLINEPossible, clearing any timeout bits, and starts the
        /// loop if it is not already busy. With waitFor, it waits through HMIUtil.FriendlyWaitFor
        /// with TimeOut for the worker to report busy.
        /// </summary>
        public void StartAquisition(bool waitFor = false, int TimeOut = 100)
        {
            this.doExit = false;
            this.initReceiveWorker(receiveBGW.CancellationPending);
            ConnectionState = ConnectionState.INITIALIZED | ConnectionState.OFFLINEPossible;

            if (!IsRunning)
            {
                receiveBGW.RunWorkerAsync();
            }

            if (waitFor)
            {
                HMIUtil.FriendlyWaitFor(() => { return IsRunning; }, TimeOut);
            }

        }

        /// <summary>
        /// Sets doExit and cancels the worker. The loop only notices after Socket.Select returns,
        /// which can take up to its 2 s timeout. With waitFor, it waits with TimeOut for the worker
        /// to stop.
        /// </summary>
        public void StopAquisition(bool waitFor = false, int TimeOut = 100)
        {
            this.doExit = true;
            if (IsRunning)
            {
                receiveBGW.CancelAsync();
            }

            if (waitFor)
            {
                HMIUtil.FriendlyWaitFor(() => { return !IsRunning; }, TimeOut);
            }
        }

        /// <summary>
        /// Does not wait for the worker to stop before closing the socket.
        /// </summary>
        public void Close()
        {
            StopAquisition();
            Disconnect();
        }


        /// <summary>
        /// Reading ConnectionState here also refreshes the timeout flags.
        /// </summary>
        public virtual void UpdateHWStatus()
        {
            DeviceState.State = this.ConnectionState;
            this.UpdateRate();
        }
        /// <summary>
        /// Computes bytes per second only once at least 1000 ms have passed since the previous
        /// calculation. Time is measured at the last datagram rather than now, so the rate does not
        /// change while nothing arrives; for example, 50000 bytes over 2500 ms give 20000. Returns
        /// whether it updated.
        /// </summary>
        internal bool UpdateRate()
        {
            lock (clientLock)
            {
                var timePassedSinceLastRateUpdate = lastReceivedDataTimeStamp - this.lastTimeStampForRate;
                if (timePassedSinceLastRateUpdate < 1000)
                {
                    return false;
                }

                DeviceState.DataRate = this.receivedBytesForRate / (timePassedSinceLastRateUpdate / 1000.0);
                this.receivedBytesForRate = 0;
                this.lastTimeStampForRate = lastReceivedDataTimeStamp;
            }
            return true;
        }

        /// <summary>
        /// Drains datagrams already queued before the loop starts, stopping once 25 or fewer bytes
        /// are reported available. On an exception it retries with the full buffer length.
        /// </summary>
        private void cleanReceiveBuffer()
        {
            var bytesToRec = udpClient?.Client?.Available ?? 0;
            while (25 < bytesToRec)
            {
                try
                {
                    var bytesReceived = udpClient?.Client?.Receive(receiveState.tmpBuf, Math.Min(receiveState.tmpBuf.Length, bytesToRec), SocketFlags.None);
                    bytesToRec -= bytesReceived ?? bytesToRec;
                }
                catch
                {
                    var curBytesToRec = bytesToRec;
                    var bytesReceived = udpClient?.Client?.Receive(receiveState.tmpBuf, receiveState.tmpBuf.Length, SocketFlags.None);
                    bytesToRec = curBytesToRec - (bytesReceived ?? bytesToRec);

                }
            }
        }

        /// <summary>
        /// Resets the reassembly state with the configured buffer size and Auto protocol, then
        /// drains the socket. For each readable datagram, it reads and copies the data into a
        /// buffer borrowed from the parent and commits the buffer when a message completes. The
        /// loop ends on cancellation, doExit, a missing socket, or 2 s without data.
        /// </summary>
        private void receiveBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            receiveState.StartAcquisition(Parent.settings.DefaultBufferSize);
            DeviceState.StartAcquisition();


            List<Socket> clientList = new List<Socket>();
            var worker = (BackgroundWorker)sender;

            Modules.DataPro.UMRR.DETECTION_INPUT currentDataMessage = null;

            try
            {
                // Without a bound socket the run ends at once with NOMESSAGES set, so Connect must
                // be called first.
                if (udpClient?.Client == null)
                {
                    ConnectionState |= SmartFrame.App.Forms.Connection.ConnectionState.NOMESSAGES;
                    return;
                }

                cleanReceiveBuffer();

                while (!worker.CancellationPending && !doExit)
                {
                    try
                    {
                        if (udpClient?.Client == null)
                        {
                            ConnectionState |= SmartFrame.App.Forms.Connection.ConnectionState.NOMESSAGES;
                            return;
                        }


                        clientList.Clear();
                        clientList.Add(udpClient?.Client);
                        // The Select timeout is given in microseconds. When it expires the list is
                        // emptied, NOMESSAGES is set and the worker ends, so acquisition must be
                        // restarted after 2 s of silence.
                        Socket.Select(clientList, null, null, 2000000); // 2s time out just to be safe
                        if (clientList.Count == 0)
                        {
                            ConnectionState |= SmartFrame.App.Forms.Connection.ConnectionState.NOMESSAGES;
                            return;
                        }

                        if (worker.CancellationPending)
                        {
                            return;
                        }

                        // A buffer is fetched only when none is held, and it is kept across
                        // datagrams until a message completes. When the pool is empty, the
                        // datagram stays queued and the loop retries after 1 ms.
                        if (currentDataMessage == null)
                        {
                            currentDataMessage = Parent.getFreeBuffer();
                        }
                        if (currentDataMessage == null)
                        { // cannot get any buffer, retry shortly
                            System.Threading.Thread.Sleep(1);
                            continue;
                        }

                        var receivedBytes = receiveState.ReadBytes(udpClient.Client, DeviceState);

                        // Written straight to the field, bypassing the property setter, so no
                        // notification is raised per datagram.
                        this.lastReceivedDataTimeStamp = Environment.TickCount;
                        this.receivedBytesForRate += receivedBytes;
                        DeviceState.TotalBytes += receivedBytes;

                        if (receiveState.CopyDataTo(currentDataMessage, receivedBytes, DeviceState))
                        {
                            // The committed buffer now belongs to the parent, so the reference is
                            // dropped and a new buffer is fetched for the next message.
                            Parent.CommitFilledBuffer(currentDataMessage);
                            currentDataMessage = null;
                            DeviceState.Cycles++;
                            ConnectionState &= ~SmartFrame.App.Forms.Connection.ConnectionState.NOMESSAGES;
                        }

                        DeviceState.LostPackets = receiveState.lostPackets;
                    }
                    catch (System.IO.InvalidDataException)
                    {
                        // ignore and continue receiving in that case (vopt, debugdata)
                        SmartFrame.App.Manager.ErrorManager.Instance.HandleError(this.Name + ": Invalid Data Format", SwitchLevel.Error);
                        // The protocol chosen for the rejected datagram stays selected, so later
                        // datagrams are validated against it as well.
                        ConnectionState |= SmartFrame.App.Forms.Connection.ConnectionState.NOMESSAGES;
                    }

                    catch (Exception ex)
                    {
                        SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                        // Any other failure discards the message being collected until that
                        // protocol's next resynchronisation point.
                        receiveState.incompletePacket = true;
                    }
                }
            }
            finally
            {
                // A buffer that was borrowed but not filled is returned to the parent whenever the
                // loop ends.
                if (currentDataMessage != null)
                {
                    Parent.FreeBuffer(currentDataMessage);
                }
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Copies the stored state into DeviceState before raising ConnectionStatesChanged with e,
        /// which may be null.
        /// </summary>
        protected void notifyConnectionStateChange(EventArgs e = null)
        {
            DeviceState.State = this.connectionState;
            ConnectionStatesChanged?.Invoke(this, e);
        }
    }

}
