using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.MoxaOnCell;
using SmartFrame.Modules.HW.MoxaOnCell.ChangeIDs;
using Xunit;

namespace SmartFrame.Tests.HW_MoxaOnCell
{
    /// <summary>
    /// HW_MoxaOnCell as the module manager creates and opens it, headless, listening on a free port
    /// of 127.0.0.1; the tests play the gateways (TCP clients connecting to it, or TCP servers it
    /// connects to) that frame the sensors' CAN messages in the SMS transport protocol.
    /// </summary>
    [Collection("App")]
    public class HWMoxaOnCellTests : IDisposable
    {
        readonly MoxaOnCellSettings settings = new MoxaOnCellSettings();
        readonly List<IDisposable> peers = new List<IDisposable>();
        readonly BlockingCollection<CANData> output = new BlockingCollection<CANData>();
        readonly TDataSource<SFDataItem> input = new TDataSource<SFDataItem>();
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        Modules.HW.MoxaOnCell.HW_MoxaOnCell module;

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Start(Modes mode = Modes.Normal, params MoxaAsServerSettings[] gatewayServers)
        {
            // The module's background workers must not count as pending operations of xunit's
            // synchronization context: they end only when the module closes.
            SynchronizationContext.SetSynchronizationContext(null);
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            settings.IPAddress = "127.0.0.1";
            settings.Port = (ushort)FreePort();
            settings.Mode = mode;
            settings.MoxaConnectionSettingsList = gatewayServers.ToList();

            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.HW.MoxaOnCell.HW_MoxaOnCell).Assembly.Location));
            module = (Modules.HW.MoxaOnCell.HW_MoxaOnCell)ModuleManager.Instance.CreateModule(settings);
            module.InitModulePrerequisite();
            module.InitModule();
            if (ModuleManager.Instance.State == ModuleManager.AppState.Off)
            {
                ModuleManager.Instance.State = ModuleManager.AppState.ModulesInitialized;
            }
            module.OpenHW();
            ((DataSource)module.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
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
            peers.ForEach(p => p.Dispose());
            module?.CloseHW();
            module?.Dispose();
        }

        List<MoxaClient> Clients(int expected)
        {
            FieldInfo field = typeof(Modules.HW.MoxaOnCell.HW_MoxaOnCell).GetField("clientList", BindingFlags.NonPublic | BindingFlags.Instance);
            List<MoxaClient> clients = null;
            for (int wait = 0; wait < 150; wait++)
            {
                clients = ((List<MoxaClient>)field.GetValue(module)).ToList();
                if (clients.Count(c => c.Connected) >= expected)
                {
                    break;
                }
                Thread.Sleep(20);
            }
            Assert.Equal(expected, clients.Count(c => c.Connected));
            return clients;
        }

        /// <summary>
        /// A gateway that connects to the module's listening port.
        /// </summary>
        TcpClient GatewayClient()
        {
            TcpClient gateway = new TcpClient();
            gateway.Connect(IPAddress.Loopback, settings.Port);
            gateway.ReceiveTimeout = 3000;
            peers.Add(gateway);
            return gateway;
        }

        static void Send(TcpClient gateway, params CANData[] messages)
        {
            List<byte> payload = new List<byte>();
            foreach (CANData message in messages)
            {
                payload.AddRange(SMSTransportProtocolAdapter.CANDataToPayload(message));
            }
            byte[] frame = SMSTransportProtocolAdapter.CreateFrame(ApplicationProtocolType.SMS_CANv2, payload).ToArray();
            gateway.GetStream().Write(frame, 0, frame.Length);
        }

        static CANData Message(uint ident, int bus, params byte[] data)
        {
            CANData message = new CANData(data.Length) { Ident = ident, CAN = bus };
            message.Data = data;
            return message;
        }

        /// <summary>
        /// The CAN messages of the next SMS transport frame the gateway receives.
        /// </summary>
        static List<CANData> Receive(TcpClient gateway)
        {
            List<byte> bytes = new List<byte>();
            byte[] buffer = new byte[1024];
            while (true)
            {
                SMSTransportProtocolAdapter.Frame frame;
                if (bytes.Count > 0 && SMSTransportProtocolAdapter.TryReadFrame(bytes, 0, out frame) > 0)
                {
                    return SMSTransportProtocolAdapter.PayloadToCANData(frame.Payload);
                }
                int n = gateway.GetStream().Read(buffer, 0, buffer.Length);
                Assert.True(n > 0, "the gateway connection closed");
                bytes.AddRange(buffer.Take(n));
            }
        }

        CANData Next()
        {
            CANData message;
            Assert.True(output.TryTake(out message, 3000), "no CAN data came out");
            return message;
        }

        List<object> Command(SFCommandSwitch command, object parameter)
        {
            SFCommand cmd = new SFCommand(command);
            cmd.Parameters.Add(parameter);
            commands.RaiseNewDataEvent(new DataEventArgs(cmd, SyncType.SFCommand));
            return cmd.Results;
        }

        [Fact]
        public void FramesOfAGatewayComeOutOnItsBusAndOnlyMessagesForThatBusGoBackToIt()
        {
            Start();
            TcpClient gateway = GatewayClient();
            Clients(1);

            Send(gateway, Message(0x500, 0, 1, 2, 3, 4, 5, 6, 7, 8), Message(0x3F2, 0, 9, 0, 0, 6));
            CANData first = Next();
            CANData second = Next();
            Assert.Equal(new uint[] { 0x500, 0x3F2 }, new[] { first.Ident, second.Ident });
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, first.Data.Take(first.DataLength));
            Assert.Equal(1, first.CAN);

            input.InsertData(Message(0x7A0, 3, 0xEE));
            input.InsertData(Message(0x7A1, 1, 0x11, 0x22));
            CANData back = Receive(gateway).Single();
            Assert.Equal(0x7A1u, back.Ident);
            Assert.Equal(new byte[] { 0x11, 0x22 }, back.Data.Take(back.DataLength));
        }

        [Fact]
        public void TheModuleConnectsToAGatewayServerAndUsesItsChannelAfterTheBusOffset()
        {
            TcpListener gatewayServer = new TcpListener(IPAddress.Loopback, 0);
            gatewayServer.Start();
            peers.Add(new Disposer(gatewayServer.Stop));
            settings.ChannelNrOffset = 10;
            Start(Modes.Normal, new MoxaAsServerSettings("127.0.0.1", ((IPEndPoint)gatewayServer.LocalEndpoint).Port, false, 0, 2));

            Assert.True(gatewayServer.Server.Poll(5000000, SelectMode.SelectRead), "the module did not connect");
            TcpClient gateway = gatewayServer.AcceptTcpClient();
            gateway.ReceiveTimeout = 3000;
            peers.Add(gateway);
            Assert.Equal(ConnectionModes.MoxaIsTCPServer, Clients(1).Single().ConnectionMode);

            Send(gateway, Message(0x510, 0, 0x11, 0x22, 0x33));
            Assert.Equal(12, Next().CAN);
            input.InsertData(Message(0x3F2, 12, 1, 0, 0, 6));
            Assert.Equal(0x3F2u, Receive(gateway).Single().Ident);
        }

        [Fact]
        public void SerialNumberAndSensorIdComeFromTheSensorFrames()
        {
            Start();
            TcpClient gateway = GatewayClient();
            MoxaClient sensor = Clients(1).Single();
            // Object header of sensor 1 (0x500 + 1 * 0x80), then its serial on UDT 0x401.
            Send(gateway, Message(0x580, 0, 0), Message(0x401, 0, 107, 0, 0x78, 0x56, 0x34, 0x12, 0, 0));
            Next();
            Next();
            Assert.Equal(1, sensor.UMRRID);
            Assert.Equal(0x12345678u, sensor.DetectedSerialID);
        }

        [Fact]
        public void ATMIBAnnouncesItsIdOnItsUDTIdent()
        {
            Start(Modes.TMIBMode);
            TcpClient gateway = GatewayClient();
            TMIBClient tmib = Assert.IsType<TMIBClient>(Clients(1).Single());
            // UDT 0x400 + 48 + 1 carrying 30000 (little endian): the TMIB with ID 49; other values
            // announce nothing.
            Send(gateway, Message(0x431, 0, 0x31, 0x75));
            Next();
            Assert.Equal(-1, tmib.TMIBID);
            Send(gateway, Message(0x431, 0, 0x30, 0x75));
            Next();
            Assert.Equal(49, tmib.TMIBID);
        }

        [Fact]
        public void ReInitAndIsConnectedAreAnsweredAndAPortInUseIsReported()
        {
            Start();
            Assert.Equal(new object[] { true }, Command(SFCommandSwitch.HWMoxaOnCell, SFCommandSwitchHWMoxaOnCell.IsConnected));
            Assert.Equal(new object[] { true }, Command(SFCommandSwitch.HWMoxaOnCell, SFCommandSwitchHWMoxaOnCell.ReInit));
            Assert.Equal(new object[] { false, "Command unknown!" }, Command(SFCommandSwitch.HWMoxaOnCell, SFCommandSwitchHWMoxaOnCell.CreateClient));
            Assert.Empty(Command(SFCommandSwitch.SendSMS, SFCommandSwitchHWMoxaOnCell.ReInit));
            module.CloseHW();

            TcpListener other = new TcpListener(IPAddress.Loopback, settings.Port);
            other.Start();
            peers.Add(new Disposer(other.Stop));
            Assert.Equal(new object[] { true }, Command(SFCommandSwitch.HWMoxaOnCell, SFCommandSwitchHWMoxaOnCell.ReInit));
            List<object> results = Command(SFCommandSwitch.HWMoxaOnCell, SFCommandSwitchHWMoxaOnCell.IsConnected);
            Assert.Equal(false, results[0]);
            Assert.StartsWith("ConnectionState: ", (string)results[1]);
        }

        [Fact]
        public void ChangeIDsSendsTheIdChangeMessageAndFindUniqueIDsRenumbersDuplicates()
        {
            Start();
            TcpClient first = GatewayClient();
            Clients(1);
            TcpClient second = GatewayClient();
            List<MoxaClient> clients = Clients(2);
            // Both gateways have a sensor 0 (object header 0x500).
            Send(first, Message(0x500, 0, 0));
            Send(second, Message(0x500, 0, 0));
            Next();
            Next();
            MoxaClient firstClient = clients.Single(c => c.RemoteEndPoint.Port == ((IPEndPoint)first.Client.LocalEndPoint).Port);

            using (ChangeIDsDlg dialog = new ChangeIDsDlg(clients))
            {
                dialog.Show();
                Application.DoEvents();
                Click(dialog, "btnFindUniqueIDs");
                Assert.Equal(new[] { 0, 1 }, clients.Select(c => c.NewUMRRID).OrderBy(i => i));
                Assert.Equal(1, clients.Count(c => c.DoChangeUMRRID));

                clients.ForEach(c => c.DoChangeUMRRID = c == firstClient);
                firstClient.NewUMRRID = 5;
                Click(dialog, "btnChangeIds");
                CANData change = Receive(first).First();
                Click(dialog, "btnChangeIds");
                Assert.Equal(0x3F2u, change.Ident);
                // Data[0] the current ID, Data[3] 6: change the ID (outside SmartCore).
                Assert.Equal(new byte[] { 0, 0, 0, 6 }, change.Data.Take(4));
                dialog.Close();
            }
        }

        [Fact]
        public void AClosedLinkToAGatewayServerIsNotReportedOpen()
        {
            TcpListener gatewayServer = new TcpListener(IPAddress.Loopback, 0);
            gatewayServer.Start();
            peers.Add(new Disposer(gatewayServer.Stop));
            TCPIPClient client = new TCPIPClient(settings);
            peers.Add(new Disposer(client.Dispose));
            client.Configure(new MoxaAsServerSettings("127.0.0.1", ((IPEndPoint)gatewayServer.LocalEndpoint).Port, false, 0, 2));
            Assert.True(client.Reconnect(null));

            // As after a send the gateway aborted: the socket is closed while data was recent.
            typeof(TCPIPClient).GetMethod("CloseSocket", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, null);
            client.UpdateHWStatus();

            Assert.False(client.DeviceState.State.HasFlag(SmartFrame.App.Forms.Connection.ConnectionState.OPEN));
        }

        static void Click(Form dialog, string button)
        {
            ((Button)dialog.GetType().GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
            Application.DoEvents();
        }

        sealed class Disposer : IDisposable
        {
            readonly Action action;

            public Disposer(Action action)
            {
                this.action = action;
            }

            public void Dispose() => action();
        }
    }
}
