/*
 * Runs the SMS Ethernet hardware module as the module manager builds it and checks it end to end
 * over loopback UDP. The constructor creates, initialises and opens the module, then taps its data
 * interfaces: frames from interface 0 go into a blocking queue, test input goes into sink 1 and
 * commands into sink 3. Tests announce devices to the module by calling Notify with alive items.
 * They send transport frames from their sockets to the data port and read the module's answers on
 * the device socket. Private state such as the client list and the HW status is read by
 * reflection, and Dispose closes the test sockets before closing the module.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.SMSEthernet;
using Xunit;

namespace SmartFrame.Tests.HW_SMSEthernet
{
    /// <summary>
    /// HW_SMSEthernet as the module manager creates and opens it, headless, on 127.0.0.1 with free
    /// alive and data ports. The tests play the devices: their alive items reach the module as the
    /// alive server hands them on (Notify), their transport frames come as UDP datagrams.
    /// </summary>
    [Collection("App")]
    public class HWSMSEthernetTests : IDisposable
    {
        /// <summary>
        /// Device IDs are built from this base; the tests expect a device with ID DeviceID + n to
        /// get a client on channel 0x123 + n.
        /// </summary>
        const uint DeviceID = 0x02000123;

        readonly RALBETOEthernetSettings settings = new RALBETOEthernetSettings();
        /// <summary>
        /// The module's data source fills this queue on its own thread and Next drains it with a
        /// timeout, so a blocking collection carries frames between the two.
        /// </summary>
        readonly BlockingCollection<CANData> output = new BlockingCollection<CANData>();
        readonly TDataSource<SFDataItem> input = new TDataSource<SFDataItem>();
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        /// <summary>
        /// Bound to an ephemeral loopback port, this socket plays the first device: it sends that
        /// device's frames and receives what the module sends back.
        /// </summary>
        readonly UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// Extra device sockets created by a test are kept here so Dispose can close them.
        /// </summary>
        readonly List<UdpClient> senders = new List<UdpClient>();
        readonly Modules.HW.SMSEthernet.HW_SMSEthernet module;

        /// <summary>
        /// Binding to port 0 lets the OS pick a free loopback port; the port is read back and the
        /// socket released, so the module can bind the same port a moment later.
        /// </summary>
        static ushort FreeUdpPort()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return (ushort)((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        int DevicePort => ((IPEndPoint)device.Client.LocalEndPoint).Port;

        public HWSMSEthernetTests()
        {
            // The module's background workers must not count as pending operations of xunit's
            // synchronization context: they end only when the module closes.
            SynchronizationContext.SetSynchronizationContext(null);
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // Receive throws after 3 s instead of blocking, so ReceiveAtDevice fails a test rather
            // than hanging it.
            device.Client.ReceiveTimeout = 3000;
            settings.IPAddress = "127.0.0.1";
            settings.AlivePort = FreeUdpPort();
            settings.UDPUATInPort = FreeUdpPort();

            // Order matters: assemblies must be loaded before CreateModule can find the module
            // type for these settings, and both init steps run before OpenHW.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.HW.SMSEthernet.HW_SMSEthernet).Assembly.Location));
            module = (Modules.HW.SMSEthernet.HW_SMSEthernet)ModuleManager.Instance.CreateModule(settings);
            module.InitModulePrerequisite();
            module.InitModule();
            // ModuleManager.Instance is shared by all tests of the App collection, so its state is
            // only raised when it is still Off; otherwise it is left as an earlier test set it.
            if (ModuleManager.Instance.State == ModuleManager.AppState.Off)
            {
                ModuleManager.Instance.State = ModuleManager.AppState.ModulesInitialized;
            }
            module.OpenHW();
            ((DataSource)module.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                // Only CAN frames are queued, each as a clone, so the test holds its own copy of
                // what was emitted; other items on the source are ignored.
                if (e.NewData is CANData frame)
                {
                    output.Add((CANData)frame.Clone());
                }
            };
            input.NewDataEvent += ((DataSink)module.DataInterfaces[1]).OnNewDataEvent;
            commands.NewDataEvent += ((DataSink)module.DataInterfaces[3]).OnNewDataEvent;
        }

        public void Dispose()
        {
            // The test sockets close before CloseHW and Dispose shut down the module.
            device.Close();
            senders.ForEach(s => s.Close());
            module.CloseHW();
            module.Dispose();
        }

        /// <summary>
        /// Builds the item a device's heartbeat would carry: its client ID and the loopback address
        /// and port it can be reached on, the port cast to ushort.
        /// </summary>
        static AliveDataItem Alive(uint clientID, int port)
        {
            AliveDataItem item = AliveDataItem.Create(null);
            item.ClientID = clientID;
            item.ServerIP = IPAddress.Loopback;
            item.ServerPort = (ushort)port;
            return item;
        }

        /// <summary>
        /// Reads the module's private clientList by reflection and copies it with ToList, so
        /// assertions work on a snapshot.
        /// </summary>
        List<UDPClient> Clients()
        {
            return ((List<UDPClient>)typeof(Modules.HW.SMSEthernet.HW_SMSEthernet)
                .GetField("clientList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module)).ToList();
        }

        static CANData Message(uint ident, int bus, params byte[] data)
        {
            CANData message = new CANData(data.Length) { Ident = ident, CAN = bus };
            message.Data = data;
            return message;
        }

        void Send(UdpClient sender, List<byte> frame)
        {
            // Every frame goes to the module's data port on loopback. The device is told apart by
            // the sender's source port, which must match a port given in an alive item.
            sender.Send(frame.ToArray(), frame.Count, new IPEndPoint(IPAddress.Loopback, settings.UDPUATInPort));
        }

        static List<byte> CANFrame(ulong? sourceID, CANData message)
        {
            // A null sourceID builds a frame without a source ID, which the module drops.
            return SMSTransportProtocolAdapter.CreateFrame(ApplicationProtocolType.SMS_CANv2, SMSTransportProtocolAdapter.CANDataToPayload(message), sourceID, 1);
        }

        SMSTransportProtocolAdapter.Frame ReceiveAtDevice()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            List<byte> datagram = device.Receive(ref from).ToList();
            SMSTransportProtocolAdapter.Frame frame;
            // TryReadFrame must consume more than zero bytes from offset 0 for the datagram to
            // count as one transport frame.
            Assert.True(SMSTransportProtocolAdapter.TryReadFrame(datagram, 0, out frame) > 0, "no transport frame");
            return frame;
        }

        CANData Next()
        {
            CANData message;
            // Waits up to 3 s for the next frame from the module's output.
            Assert.True(output.TryTake(out message, 3000), "no CAN data came out");
            return message;
        }

        [Fact]
        public void AliveDevicesGetUdpClientsWhoseFramesComeOutAndGoBackToThem()
        {
            // Each device sends its frames from the one socket it receives on, its source port
            // one of its own: every device is heard.
            for (int n = 0; n < 5; n++)
            {
                // Device 0 reuses the device socket, so the command sent at the end can be
                // received there; devices 1 to 4 get new sockets.
                UdpClient sender = n == 0 ? device : new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                if (sender != device) { senders.Add(sender); }
                int port = ((IPEndPoint)sender.Client.LocalEndPoint).Port;
                Assert.True(module.Notify(Alive(DeviceID + (uint)n, port)));
                Assert.Equal(0x123 + n, Clients().Single(c => c.ConnectionString == "127.0.0.1:" + port).Channel);

                Send(sender, CANFrame(DeviceID + (ulong)n, Message(0x500, 0, 0xA1, (byte)n)));
                CANData received = Next();
                Assert.Equal(0x500u, received.Ident);
                Assert.Equal(new byte[] { 0xA1, (byte)n }, received.Data.Take(received.DataLength));
                // The frame is sent on bus 0 but comes out on the client's channel, here 0x123 +
                // n.
                Assert.Equal(0x123 + n, received.CAN);
            }

            // Dropped: a frame whose header CRC is wrong, and one without a source ID.
            List<byte> broken = CANFrame(DeviceID, Message(0x501, 0, 9));
            // Inverting byte 11 breaks the frame's header check.
            broken[11] ^= 0xFF;
            Send(device, broken);
            Send(device, CANFrame(null, Message(0x502, 0, 9)));
            Send(device, CANFrame(DeviceID, Message(0x503, 0, 9)));
            // 0x503 must be the first frame out, which shows the two frames before it were dropped
            // rather than merely delayed.
            Assert.Equal(0x503u, Next().Ident);
            // A further 300 ms with nothing queued confirms that neither dropped frame arrives
            // late.
            Assert.False(output.TryTake(out CANData more, 300));

            // Bus 0x123 is device 0's channel, so the module sends this message to the device
            // socket in a frame whose source is the module's own alive client ID.
            input.InsertData(Message(0x3F2, 0x123, 1, 0, 0, 6));
            SMSTransportProtocolAdapter.Frame back = ReceiveAtDevice();
            Assert.Equal((ulong)settings.AliveClientID, back.SourceID);
            CANData command = SMSTransportProtocolAdapter.PayloadToCANData(back.Payload).Single();
            Assert.Equal(0x3F2u, command.Ident);
            Assert.Equal(new byte[] { 1, 0, 0, 6 }, command.Data.Take(command.DataLength));
        }

        [Fact]
        public void AnAliveDeviceThatSendsIsOnline()
        {
            Assert.True(module.Notify(Alive(DeviceID, DevicePort)));
            Send(device, CANFrame(DeviceID, Message(0x500, 0, 1)));
            Assert.Equal(0x500u, Next().Ident);
            // After a notified device sends a frame, its client is in the Online state.
            Assert.Equal(Modules.HW.MoxaOnCell.MoxaClientConnectionStates.Online, Clients().Single().ConnectionState);
        }

        [Fact]
        public void OwnHeartbeatOpensTheModuleAndOnlyDevicesGetClientsWhileDuplicateIDsAreReported()
        {
            // An alive item with the module's own ID and its own data port stands for the module's
            // own heartbeat.
            Assert.True(module.Notify(Alive(settings.AliveClientID, settings.UDPUATInPort)));
            // Polls up to 40 times at 50 ms intervals, about 2 s, for the OPEN flag on connection
            // 0.
            for (int wait = 0; wait < 40 && !module.ConnectionStates[0].HasFlag(ConnectionState.OPEN); wait++)
            {
                Thread.Sleep(50);
            }
            Assert.True(module.ConnectionStates[0].HasFlag(ConnectionState.OPEN));

            // Another SmartFrame (own client type), an alive server, and one with our own ID at
            // another address: none gets a client, the last is reported.
            Assert.True(module.Notify(Alive(0x04000077, 61000)));
            Assert.True(module.Notify(Alive(0x01000002, 61001)));
            Assert.True(module.Notify(Alive(settings.AliveClientID, 61002)));
            // Notify accepted all three alive items, yet none of them added a client.
            Assert.Empty(Clients());
            string message = null;
            // The warning appears asynchronously, so the private hwStatusData message is polled by
            // reflection for up to 2 s.
            for (int wait = 0; wait < 40 && string.IsNullOrEmpty(message); wait++)
            {
                Thread.Sleep(50);
                message = ((EthUDPHWStatus.Data)typeof(Modules.HW.SMSEthernet.HW_SMSEthernet)
                    .GetField("hwStatusData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module)).Message;
            }
            // The expected prefix inserts a line break and the own ID, as eight upper-case hex
            // digits in brackets, into the resource text; an ID of 0xABCD would read [0x0000ABCD].
            Assert.StartsWith(string.Format(Modules.HW.SMSEthernet.Properties.Resources.wrnSameID, Environment.NewLine + "[0x" + settings.AliveClientID.ToString("X8") + "] "), message);
        }

        [Fact]
        public void CreateClientMakesAConfiguredClientAndRejectsWrongParameters()
        {
            // The command reopens the module: its workers start again on this thread.
            SynchronizationContext.SetSynchronizationContext(null);
            SFCommand create = new SFCommand(SFCommandSwitch.opRestart);
            // The test expects the third parameter, 7, to be the new client's channel; the client
            // sends to DevicePort on loopback, and the ID is passed as uint.
            create.Parameters.AddRange(new object[] { (int)SFCommandSwitchHWMoxaOnCell.CreateClient, 0, 7, 0x02000456u, 0x456u, "127.0.0.1", DevicePort });
            commands.RaiseNewDataEvent(new DataEventArgs(create, SyncType.SFCommand));
            // Results holds a single true when the client was made.
            Assert.Equal(new object[] { true }, create.Results);
            UDPClient client = Clients().Single();
            Assert.Equal(7, client.Channel);

            // A message on bus 7 is routed to the new client, so it reaches the device socket.
            input.InsertData(Message(0x3F2, 7, 2, 0, 0, 6));
            Assert.Equal(0x3F2u, SMSTransportProtocolAdapter.PayloadToCANData(ReceiveAtDevice().Payload).Single().Ident);

            SFCommand wrong = new SFCommand(SFCommandSwitch.opRestart);
            // This command differs from create only in passing the ID 0x02000456 as int instead of
            // uint; the command answers false with a message.
            wrong.Parameters.AddRange(new object[] { (int)SFCommandSwitchHWMoxaOnCell.CreateClient, 0, 7, 0x02000456, 0x456u, "127.0.0.1", DevicePort });
            commands.RaiseNewDataEvent(new DataEventArgs(wrong, SyncType.SFCommand));
            Assert.Equal(new object[] { false, "Can't create Client" }, wrong.Results);
        }
    }
}
