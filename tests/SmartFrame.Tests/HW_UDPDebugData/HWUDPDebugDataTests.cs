/*
 * Exercises the private nested ReceiveDataState of UDPDataClient through reflection, feeding it
 * datagrams sent between two loopback sockets. Each test instance starts acquisition with
 * automatic protocol detection. Receive then calls ReadBytes and CopyDataTo for each packet,
 * collects every block that CopyDataTo reports complete, and copies the state's lost-packet count
 * onto the device state. Helpers build SFDebug packets and SMS transport packets of the debug data
 * application. The tests compare the assembled blocks byte by byte and check the lost counts and
 * the detected protocol.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Modules.HW.UDPDebugData;
using Xunit;

namespace SmartFrame.Tests.HW_UDPDebugData
{
    /// <summary>
    /// The receiving side of UDPDataClient (its ReceiveDataState) reading debug data that a local
    /// UdpClient sends to a port on 127.0.0.1, in the loop the client's receive worker runs. The
    /// module itself cannot be created under Mono: its HW status panel is WPF.
    /// </summary>
    public class HWUDPDebugDataTests : IDisposable
    {
        /// <summary>
        /// The type is looked up once by name among the non-public nested types; every call then
        /// goes through reflection.
        /// </summary>
        static readonly Type stateType = typeof(UDPDataClient).GetNestedType("ReceiveDataState", BindingFlags.NonPublic);
        /// <summary>
        /// xunit makes a new class instance for each test, so each test starts with a fresh receive
        /// state.
        /// </summary>
        readonly object state = Activator.CreateInstance(stateType);
        readonly UDPDebugDataHWDeviceState device = new UDPDebugDataHWDeviceState();
        readonly UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        readonly UdpClient sensor = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public HWUDPDebugDataTests()
        {
            ErrorManager.IsHeadless = true;
            listener.Client.ReceiveTimeout = 1000;
            // Auto leaves it to the state to detect the protocol from the first packets; 262144 is
            // 2 × 131072, the byte size of the ushort block buffers that Receive allocates.
            Call("StartAcquisition", 262144, UDPDebugDataSettings.Protocol.Auto);
        }

        public void Dispose()
        {
            listener.Close();
            sensor.Close();
        }

        object Call(string method, params object[] args)
        {
            try
            {
                // GetMethod without binding flags finds only public instance methods of the nested
                // type.
                return stateType.GetMethod(method).Invoke(state, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its original stack trace, so Assert.Throws and
                // Receive's catch see InvalidDataException rather than TargetInvocationException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        void Send(params byte[][] packets)
        {
            foreach (byte[] packet in packets)
            {
                // Each packet goes from the sensor socket to the listener's bound loopback port as
                // one datagram.
                sensor.Send(packet, packet.Length, (IPEndPoint)listener.Client.LocalEndPoint);
            }
        }

        /// <summary>
        /// Reads the given number of packets as the receive worker does and returns the completed
        /// blocks; packets of a wrong format are skipped like the worker skips them.
        /// </summary>
        List<DETECTION_INPUT> Receive(int packets)
        {
            List<DETECTION_INPUT> blocks = new List<DETECTION_INPUT>();
            // Each block gets a fresh buffer of 131072 ushorts, so a completed block kept in the
            // list is never written to again.
            DETECTION_INPUT current = new DETECTION_INPUT { u16_datablock = new ushort[131072] };
            for (int p = 0; p < packets; p++)
            {
                try
                {
                    // The byte count of the packet just read is added to TotalBytes before the
                    // packet is copied.
                    int received = (int)Call("ReadBytes", listener.Client, device);
                    device.TotalBytes += received;
                    // True means this packet finished a block: its buffer goes into the result and
                    // a new buffer takes its place.
                    if ((bool)Call("CopyDataTo", current, received, device))
                    {
                        blocks.Add(current);
                        current = new DETECTION_INPUT { u16_datablock = new ushort[131072] };
                    }
                }
                catch (InvalidDataException)
                {
                }
                // LostPackets is refreshed after every packet, including a rejected one, so the
                // final count also covers a gap found on the last packet.
                device.LostPackets = (long)stateType.GetField("lostPackets").GetValue(state);
            }
            return blocks;
        }

        /// <summary>
        /// Gives distinct test data per seed: byte i is i × 7 + seed truncated to a byte, so seed 2
        /// gives 2, 9, 16 and so on.
        /// </summary>
        static byte[] Bytes(int count, int seed) => Enumerable.Range(0, count).Select(i => (byte)(i * 7 + seed)).ToArray();

        /// <summary>
        /// Unpacks blocksize bytes from the ushort buffer, low byte first; byte 3, for example, is
        /// the high byte of element 1.
        /// </summary>
        static byte[] BlockBytes(DETECTION_INPUT block) =>
            Enumerable.Range(0, (int)block.s_datablock_descriptor.blocksize).Select(i => (byte)(block.u16_datablock[i / 2] >> (8 * (i % 2)))).ToArray();

        /// <summary>
        /// SFDebug packet: stream and 12-bit packet number; packet 0 holds the packet size (bytes
        /// 12..13) and the message size (bytes 14..17) before its data at byte 18.
        /// </summary>
        static byte[] SFDebugPacket(int number, byte[] data, int packetSize = 0, int messageSize = 0, int stream = 0)
        {
            // Packet 0 has an 18-byte header; later packets carry only the 2-byte number.
            int header = number == 0 ? 18 : 2;
            byte[] packet = new byte[header + data.Length];
            // The packet number takes the low 12 bits and the stream the bits above them; number 1
            // in stream 2 gives 0x2001, written in machine byte order.
            BitConverter.GetBytes((ushort)(number | stream << 12)).CopyTo(packet, 0);
            if (number == 0)
            {
                BitConverter.GetBytes((ushort)packetSize).CopyTo(packet, 12);
                BitConverter.GetBytes(messageSize).CopyTo(packet, 14);
            }
            data.CopyTo(packet, header);
            return packet;
        }

        /// <summary>
        /// SMS transport packet of the debug data application: 14-byte header (start pattern, length,
        /// application 5, flags 0x05, packet number, header CRC), then the debug port header (frame
        /// counter, flags: 2 last packet of the frame) and the data.
        /// </summary>
        static byte[] SMSPacket(int number, uint frame, bool last, byte[] data, bool badCRC = false)
        {
            byte[] packet = new byte[22 + data.Length];
            packet[0] = 0x7E;
            packet[2] = 14;
            packet[5] = 0x05;
            packet[9] = 0x05;
            packet[10] = (byte)(number >> 8);
            packet[11] = (byte)number;
            // The CRC covers the first 12 header bytes and is stored big-endian at bytes 12..13;
            // badCRC flips its lowest bit.
            ushort crc = (ushort)(CRC16.FFFF.ComputeChecksum(packet.Take(12).ToArray()) ^ (badCRC ? 1 : 0));
            packet[12] = (byte)(crc >> 8);
            packet[13] = (byte)crc;
            // The frame counter goes big-endian into bytes 14..17; bytes 20..21 stay zero.
            BitConverter.GetBytes(frame).Reverse().ToArray().CopyTo(packet, 14);
            packet[18] = (byte)(last ? 0x02 : 0x00);
            packet[19] = 0x33;
            data.CopyTo(packet, 22);
            return packet;
        }

        /// <summary>
        /// Each assembled SMS block is expected to begin with this header: the block keeps the
        /// debug port header, with flags 0x03 in place of the packets' own flags.
        /// </summary>
        static byte[] FrameStart(uint frame) => BitConverter.GetBytes(frame).Reverse().Concat(new byte[] { 0x03, 0x33, 0, 0 }).ToArray();

        [Fact]
        public void SFDebugMessagesAreAssembledAndAMessageWithAGapIsDroppedAndCounted()
        {
            // Messages of 2500 bytes in packets of 1000: 982 + 998 + 520 data bytes.
            for (int message = 0; message < 3; message++)
            {
                byte[] data = Bytes(2500, message);
                Send(SFDebugPacket(0, data.Take(982).ToArray(), 1000, 2500));
                // Message 1 skips packet 1, so its packet 2 follows packet 0 across a gap; 3 + 2 +
                // 3 = 8 packets are sent in all, matching Receive(8).
                if (message != 1)
                {
                    Send(SFDebugPacket(1, data.Skip(982).Take(998).ToArray()));
                }
                Send(SFDebugPacket(2, data.Skip(1980).ToArray()));
            }

            List<DETECTION_INPUT> blocks = Receive(8);

            // Only messages 0 and 2 come out; the gapped message adds one to LostPackets.
            Assert.Equal(2, blocks.Count);
            Assert.Equal(Bytes(2500, 0), BlockBytes(blocks[0]));
            Assert.Equal(Bytes(2500, 2), BlockBytes(blocks[1]));
            Assert.Equal(DETECTION_INPUT.MessageReceiveState.DataReceived, blocks[1].CurrentMessageReceiveState);
            Assert.Equal(1, device.LostPackets);
            // Auto detection has settled on SFDebug after these packets.
            Assert.Equal(UDPDebugDataSettings.Protocol.SFDebug, (UDPDebugDataSettings.Protocol)stateType.GetField("Protocol").GetValue(state));
        }

        [Fact]
        public void APacketOfAnotherStreamIsRejectedAndItsMessageCountedLost()
        {
            byte[] first = Bytes(100, 1), second = Bytes(100, 2);
            // Each 100-byte message fits in two packets: 18 + 50 = 68 bytes for packet 0, then 2 +
            // 50; the second packet of the first message is marked as stream 2.
            Send(SFDebugPacket(0, first.Take(50).ToArray(), 68, 100),
                SFDebugPacket(1, first.Skip(50).ToArray(), stream: 2),
                SFDebugPacket(0, second.Take(50).ToArray(), 68, 100),
                SFDebugPacket(1, second.Skip(50).ToArray()));

            // The first ReadBytes and CopyDataTo consume the first message's packet 0, with 68 as
            // its full length.
            Call("ReadBytes", listener.Client, device);
            Call("CopyDataTo", new DETECTION_INPUT { u16_datablock = new ushort[131072] }, 68, device);
            // The stream-2 packet is rejected with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Call("ReadBytes", listener.Client, device));
            // The next two packets make up the second message, which assembles into the only
            // block.
            List<DETECTION_INPUT> blocks = Receive(2);

            Assert.Equal(second, BlockBytes(blocks.Single()));
            // The first message, left without its second packet, counts as one loss.
            Assert.Equal(1, device.LostPackets);
        }

        [Fact]
        public void SMSDebugDataFramesAreAssembledAfterSyncAndGapsAndBadHeadersAreCounted()
        {
            byte[] a = Bytes(300, 1), b = Bytes(200, 2), c = Bytes(50, 3), d = Bytes(40, 4);
            // Frame 11 spans packets 1 and 2; frame 13 loses its start with packet 4, and frame 15
            // comes with a bad header CRC.
            Send(SMSPacket(0, 10, true, Bytes(10, 9)),  // first packet only synchronises
                SMSPacket(1, 11, false, a),
                SMSPacket(2, 11, true, b),
                SMSPacket(3, 12, true, c),
                SMSPacket(5, 13, false, c),             // packet 4 lost: frame 13 is dropped
                SMSPacket(6, 13, true, c),
                SMSPacket(7, 14, true, d),
                SMSPacket(8, 15, true, d, badCRC: true));

            List<DETECTION_INPUT> blocks = Receive(8);

            // Only frames 11, 12 and 14 come out; frames 10, 13 and 15 do not.
            Assert.Equal(new ulong[] { 11, 12, 14 }, blocks.Select(BlockDescriptor.getFrameCounter).ToArray());
            // Frame 11 holds its header followed by a and b, joined in packet order.
            Assert.Equal(FrameStart(11).Concat(a).Concat(b).ToArray(), BlockBytes(blocks[0]));
            Assert.Equal(FrameStart(14).Concat(d).ToArray(), BlockBytes(blocks[2]));
            // The sensor ID of every block must pass IsModulePortSelector.
            Assert.All(blocks, block => Assert.True(BlockDescriptor.IsModulePortSelector(block.s_datablock_descriptor.sensorID)));
            // The two losses match the gap before packet 5 and the packet with the bad CRC.
            Assert.Equal(2, device.LostPackets);
        }
    }
}
