/*
 * Each test creates and starts a real HW_LAN module with the settings below on a free loopback
 * port. Sensor clients then connect from chosen 127.0.0.x addresses. Incoming 20-byte frames come
 * out of the module's first data interface; a handler copies them into a blocking queue that Next
 * drains. Outgoing frames are inserted into frameSource, which feeds the module's second
 * interface, and the bytes are read back from the client sockets. The settings object stays shared
 * with the running module, so tests change numbering, offset and pacing mid-test. The last test
 * drives a single client interface by reflection without a module. Dispose closes the clients
 * before the module.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using Xunit;

namespace SmartFrame.Tests.HW_LAN
{
    /// <summary>
    /// HW_LAN as the module manager creates and starts it, headless, with sensor clients on
    /// 127.0.0.x connecting to its TCP server on a free port.
    /// </summary>
    [Collection("App")]
    public class HWLANTests : IDisposable
    {
        /// <summary>
        /// This is the object handed to CreateModule; the tests change its fields while the module
        /// runs and expect the new values to take effect.
        /// </summary>
        readonly LANSettings settings = new LANSettings();
        readonly List<TcpClient> clients = new List<TcpClient>();
        /// <summary>
        /// A clone is queued, so each entry keeps the values the frame had when the event fired.
        /// </summary>
        readonly BlockingCollection<CANData> received = new BlockingCollection<CANData>();
        readonly TDataSource<SFDataItem> frameSource = new TDataSource<SFDataItem>();
        Modules.HW.LAN.HW_LAN module;

        void Start(LANSettings.CANChannelNumberings numbering, byte offset = 0)
        {
            // The module's workers run until CloseHW; under xunit's context the test would wait for them.
            SynchronizationContext.SetSynchronizationContext(null);
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            // The listener only finds a free port; it is stopped so that the module can bind that
            // port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            settings.Port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            settings.CANChannelNumbering = numbering;
            settings.ChannelNrOffset = offset;

            // Loads the assemblies from the directory holding HW_LAN, so that the manager can
            // create the module that matches LANSettings.
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.HW.LAN.HW_LAN).Assembly.Location));
            module = (Modules.HW.LAN.HW_LAN)ModuleManager.Instance.CreateModule(settings);
            // The module is brought up in this order: prerequisites, init, HW status, open and
            // monitoring. Only then are the data events wired.
            module.InitModulePrerequisite();
            module.InitModule();
            module.InitHWStatus();
            module.OpenHW();
            module.StartMonitoring();
            ((DataSource)module.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                if (e.NewData is CANData frame)
                {
                    received.Add((CANData)frame.Clone());
                }
            };
            // Items inserted into frameSource reach the module's sink, which sends them on to the
            // clients.
            frameSource.NewDataEvent += ((DataSink)module.DataInterfaces[1]).OnNewDataEvent;
        }

        public void Dispose()
        {
            // The clients are closed first, then the module is shut down and disposed; the null
            // checks cover a test that failed before Start finished.
            clients.ForEach(c => c.Close());
            module?.CloseHW();
            module?.Dispose();
        }

        /// <summary>
        /// A sensor module connecting from the given loopback address; returns once the module
        /// holds it as a client.
        /// </summary>
        TcpClient Connect(string address, int expectedClients)
        {
            // Binding the local end to the given address makes the module see that source address,
            // which the address-based numbering and the status lines use.
            TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0));
            client.Connect(IPAddress.Loopback, settings.Port);
            client.ReceiveTimeout = 2000;
            clients.Add(client);
            // Polls up to 100 × 20 ms = 2 s for the module to count the new client.
            for (int wait = 0; module.NumberOfChannels < expectedClients && wait < 100; wait++)
            {
                Thread.Sleep(20);
            }
            Assert.Equal(expectedClients, module.NumberOfChannels);
            Thread.Sleep(200);
            return client;
        }

        /// <summary>
        /// 20-byte layout: byte 2 holds the data length, bytes 4–7 the ident, bytes 8–15 the data,
        /// bytes 16–19 the time; all other bytes are zero. The tests show that a time of 1000
        /// becomes CANTime 100000.
        /// </summary>
        static byte[] Frame(uint ident, uint time, params byte[] data)
        {
            byte[] frame = new byte[20];
            frame[2] = (byte)data.Length;
            BitConverter.GetBytes(ident).CopyTo(frame, 4);
            data.CopyTo(frame, 8);
            BitConverter.GetBytes(time).CopyTo(frame, 16);
            return frame;
        }

        CANData Next()
        {
            CANData frame;
            // Fails the test when no frame arrives within 3 s.
            Assert.True(received.TryTake(out frame, 3000), "no CAN data came out");
            return frame;
        }

        void Send(int bus, uint ident, params byte[] data)
        {
            CANData frame = new CANData(data.Length) { CAN = bus, Ident = ident };
            frame.Data = data;
            frameSource.InsertData(frame);
        }

        /// <summary>
        /// Returns only the bytes that arrived. It stops at end of stream or when ReceiveTimeout
        /// raises an IOException, so an empty result means nothing came within the timeout.
        /// </summary>
        static byte[] Read(TcpClient client, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            try
            {
                while (read < count)
                {
                    int n = client.GetStream().Read(buffer, read, count - read);
                    if (n == 0) break;
                    read += n;
                }
            }
            catch (IOException)
            {
            }
            return buffer.Take(read).ToArray();
        }

        [Fact]
        public void FramesOfTwoClientsBecomeCANDataOnTheirChannelsAndGoBackToTheMatchingClient()
        {
            // With Numbering, the first client gets channel 1 and the second gets channel 2.
            Start(LANSettings.CANChannelNumberings.Numbering);
            TcpClient first = Connect("127.0.0.1", 1);
            TcpClient second = Connect("127.0.0.2", 2);

            first.GetStream().Write(Frame(0x500, 1000, 1, 2, 3), 0, 20);
            CANData fromFirst = Next();
            second.GetStream().Write(Frame(0x7FF, 2000, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 0x11, 0x22), 0, 20);
            CANData fromSecond = Next();

            // Time 1000 × 100 = CANTime 100000; ReadReturnValue is 1 for a good frame.
            Assert.Equal(new object[] { 1, 0x500u, 3, 100000UL, 1 }, new object[] { fromFirst.CAN, fromFirst.Ident, fromFirst.DataLength, fromFirst.CANTime, fromFirst.ReadReturnValue });
            Assert.Equal(new byte[] { 1, 2, 3 }, fromFirst.Data.Take(3).ToArray());
            Assert.Equal(new object[] { 2, 0x7FFu, 8, 200000UL }, new object[] { fromSecond.CAN, fromSecond.Ident, fromSecond.DataLength, fromSecond.CANTime });

            // A frame for channel 2 goes to the second client only, in the 20-byte layout.
            Send(2, 0x123, 9, 8, 7);
            // The outgoing frame carries time 0.
            Assert.Equal(Frame(0x123, 0, 9, 8, 7), Read(second, 20));
            // A shorter timeout keeps the empty read brief.
            first.ReceiveTimeout = 300;
            Assert.Empty(Read(first, 20));
        }

        [Fact]
        public void ACorruptFrameEndsTheBufferAndLaterFramesAreRead()
        {
            Start(LANSettings.CANChannelNumberings.Numbering);
            TcpClient client = Connect("127.0.0.1", 1);

            // A data length of 9 is more than the eight data bytes the layout holds.
            byte[] tooLong = Frame(0x100, 0);
            tooLong[2] = 9;
            // Ident 0x1000 is above 0x7FF, the largest ident used elsewhere. The final Empty check
            // shows that neither this frame nor the 0x102 frame after it in the same buffer comes
            // out.
            byte[] buffer = Frame(0x101, 0, 1).Concat(Frame(0x1000, 0, 2)).Concat(Frame(0x102, 0, 3)).ToArray();
            client.GetStream().Write(buffer, 0, buffer.Length);
            Assert.Equal(0x101u, Next().Ident);
            // The pauses keep each write apart, so the bad-length frame arrives alone and 0x103
            // arrives afterwards.
            Thread.Sleep(300);
            client.GetStream().Write(tooLong, 0, 20);
            Thread.Sleep(300);
            client.GetStream().Write(Frame(0x103, 0, 4), 0, 20);
            Assert.Equal(0x103u, Next().Ident);
            Assert.Empty(received);
        }

        [Fact]
        public void AFrameSplitOverTwoWritesIsReadWhole()
        {
            Start(LANSettings.CANChannelNumberings.Numbering);
            TcpClient client = Connect("127.0.0.1", 1);

            byte[] buffer = Frame(0x301, 1000, 1, 2, 3).Concat(Frame(0x302, 2000, 4, 5)).ToArray();
            // The cut at byte 7 falls inside the first frame's ident, so the module must hold the
            // partial frame until the rest arrives.
            client.GetStream().Write(buffer, 0, 7);
            Thread.Sleep(300);
            client.GetStream().Write(buffer, 7, buffer.Length - 7);
            CANData first = Next();
            CANData second = Next();

            Assert.Equal(new object[] { 0x301u, 3, 100000UL }, new object[] { first.Ident, first.DataLength, first.CANTime });
            Assert.Equal(new byte[] { 1, 2, 3 }, first.Data.Take(3).ToArray());
            Assert.Equal(new object[] { 0x302u, 2, 200000UL }, new object[] { second.Ident, second.DataLength, second.CANTime });
            Assert.Empty(received);
        }

        [Fact]
        public void ChannelsFollowTheLastAddressByteOrAllShareOneBus()
        {
            Start(LANSettings.CANChannelNumberings.UseIP);
            TcpClient seven = Connect("127.0.0.7", 1);
            TcpClient three = Connect("127.0.0.3", 2);
            seven.GetStream().Write(Frame(0x200, 0), 0, 20);
            Assert.Equal(7, Next().CAN);
            Send(3, 0x201, 1);
            Assert.Equal(0x201u, BitConverter.ToUInt32(Read(three, 20), 4));

            // Changed while running: AllOnOne with offset 4 puts every client on channel 1 + 4 =
            // 5. The Send to 6 reaches no one, and the Send to 5 reaches both clients, so each
            // one's first frame is 0x204.
            settings.CANChannelNumbering = LANSettings.CANChannelNumberings.AllOnOne;
            settings.ChannelNrOffset = 4;
            three.GetStream().Write(Frame(0x202, 0), 0, 20);
            Assert.Equal(5, Next().CAN);
            Send(6, 0x203, 1);
            Send(5, 0x204, 2);
            Assert.Equal(0x204u, BitConverter.ToUInt32(Read(seven, 20), 4));
            Assert.Equal(0x204u, BitConverter.ToUInt32(Read(three, 20), 4));
        }

        [Fact]
        public void ChangedDownloadTimingPacesTheFramesToConnectedClients()
        {
            Start(LANSettings.CANChannelNumberings.Numbering);
            TcpClient client = Connect("127.0.0.1", 1);
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            for (uint ident = 0; ident < 4; ident++)
            {
                Send(1, ident, 1);
            }
            long unpaced = watch.ElapsedMilliseconds;

            // Four messages with a wait after every second one need at least two 150 ms waits, 300
            // ms in all; the unpaced round must stay under 250 ms.
            settings.WaitEveryXMessages = 2;
            settings.WaitingPeriod = 150;
            watch.Restart();
            for (uint ident = 4; ident < 8; ident++)
            {
                Send(1, ident, 1);
            }

            Assert.InRange(unpaced, 0, 250);
            Assert.InRange(watch.ElapsedMilliseconds, 300, 2000);
            // All eight frames arrive: 8 × 20 = 160 bytes.
            Assert.Equal(160, Read(client, 160).Length);
        }

        [Fact]
        public void AClientsConnectionIsLoggedWithItsAddress()
        {
            List<string> log = new List<string>();
            EventHandler<ILogEntry> onLog = (s, e) => log.Add(e.Message);
            // The handler is added before Start and removed in finally, so it never outlives the
            // test.
            LogManager.Instance.NewLogEntry += onLog;
            try
            {
                Start(LANSettings.CANChannelNumberings.Numbering);
                Connect("127.0.0.5", 1);
            }
            finally
            {
                LogManager.Instance.NewLogEntry -= onLog;
            }
            Assert.Contains(log, line => line.Contains("127.0.0.5"));
        }

        [Fact]
        public void ASensorThatClosesItsConnectionWhileMonitoringIsReportedLostAndConnectsAgain()
        {
            Start(LANSettings.CANChannelNumberings.Numbering);
            Connect("127.0.0.1", 1).Close();
            Func<Color> led = () =>
            {
                module.UpdateHWStatus();
                return module.HWStatus.HWStatusLines[1][0].BackColor;
            };
            // Polls up to 50 × 100 ms = 5 s for the lost client to show red; after the reconnect,
            // one refresh must show YellowGreen.
            for (int wait = 0; wait < 50 && led() != Color.Red; wait++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(Color.Red, led());

            Connect("127.0.0.1", 1);
            Assert.Equal(Color.YellowGreen, led());
        }

        [Fact]
        public void ASensorThatClosesItsConnectionOutsideMonitoringIsReportedLostAtOnce()
        {
            Start(LANSettings.CANChannelNumberings.Numbering);
            TcpClient client = Connect("127.0.0.1", 1);
            module.StopMonitoring();
            client.Close();
            // With monitoring stopped, a single refresh after the pause must already show red,
            // without polling.
            Thread.Sleep(800);

            module.UpdateHWStatus();
            Assert.Equal(Color.Red, module.HWStatus.HWStatusLines[1][0].BackColor);
        }

        [Fact]
        public void TheHWStatusListsTheClientsOrderedByAddressWithTheirChannels()
        {
            // Offset 2 with Numbering gives channels 3 and 4.
            Start(LANSettings.CANChannelNumberings.Numbering, 2);
            Connect("127.0.0.9", 1);
            Connect("127.0.0.4", 2);
            module.UpdateHWStatus();

            Assert.Equal(3, module.HWStatus.HWStatusLines.Count);
            Assert.Equal(new[] { " CH3", "127.0.0.4", " CH4", "127.0.0.9" },
                module.HWStatus.HWStatusLines.Skip(1).SelectMany(line => line.Skip(1).Select(control => control.Text)).ToArray());
            Assert.Equal(new uint[] { 3, 4 }, module.HWStatus.CANBusNumberList.ToArray());
        }

        [Fact]
        public void ASocketGivenRightAfterCloseIsRead()
        {
            // a client's interface gets its next socket at once after Close, while the worker that
            // Close cancelled still sleeps in its loop
            SynchronizationContext.SetSynchronizationContext(null);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Connects a client, keeps it for Dispose and returns the server-side socket.
            Func<Socket> accept = () =>
            {
                TcpClient client = new TcpClient();
                client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                clients.Add(client);
                return listener.AcceptSocket();
            };
            Type type = typeof(Modules.HW.LAN.HW_LAN).Assembly.GetType("SmartFrame.Modules.HW.LAN.SingleLANInterface");
            object lan = Activator.CreateInstance(type);
            // The worker gets the first socket and runs for 200 ms before the second socket is
            // accepted.
            type.GetProperty("ClientSocket").SetValue(lan, accept());
            type.GetMethod("StartMonitoring").Invoke(lan, null);
            Thread.Sleep(200);
            Socket next = accept();
            listener.Stop();

            // The next socket is set straight after Close, and the frame is written by the last
            // client, the peer of that socket.
            type.GetMethod("Close").Invoke(lan, new object[] { true });
            type.GetProperty("ClientSocket").SetValue(lan, next);
            clients.Last().GetStream().Write(Frame(0x500, 1000, 7), 0, 20);
            object[] frame = new object[1];
            // GetCANData's out value lands in frame[0]; the loop polls for up to 100 × 20 ms = 2
            // s.
            for (int wait = 0; wait < 100 && !(bool)type.GetMethod("GetCANData").Invoke(lan, frame); wait++)
            {
                Thread.Sleep(20);
            }
            // Closes again so the worker ends before the assertion.
            type.GetMethod("Close").Invoke(lan, new object[] { true });
            Assert.Equal(0x500u, Assert.IsType<CANData>(frame[0]).Ident);
        }
    }
}
