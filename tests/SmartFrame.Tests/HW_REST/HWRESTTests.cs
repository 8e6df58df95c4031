using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.HttpClient.Interfaces;
using SmartFrame.Basic.REST;
using SmartFrame.Modules.HW.REST;
using Xunit;

namespace SmartFrame.Tests.HW_REST
{
    /// <summary>
    /// HW_REST as the module manager creates and opens it, headless, with one REST device
    /// configured at 127.0.0.1 (which answers pings).
    /// </summary>
    [Collection("App")]
    public class HWRESTTests : IDisposable
    {
        // TEST-NET-2: no device answers there.
        const string Silent = "198.51.100.7";

        readonly RESTSettings settings = new RESTSettings();
        readonly TDataSource<SFCommand> commandSource = new TDataSource<SFCommand>();
        readonly BlockingCollection<ConnectionManager.AliveConnectionStatusEventArgs> aliveNotices = new BlockingCollection<ConnectionManager.AliveConnectionStatusEventArgs>();
        readonly Modules.HW.REST.HW_REST module;

        static HMIRESTServerSettings Device(string address, int channel) =>
            new HMIRESTServerSettings { NetworkAddress = address, Channel = channel, Path = "api", UserName = "user", Password = "pw" };

        public HWRESTTests()
        {
            // The program runs its modules on the UI thread, whose context CloseHW pumps while it
            // waits for the workers; xunit's context would hold their completions back.
            SynchronizationContext.SetSynchronizationContext(null);
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            ConnectionManager.Instance.AliveConnectionStatus += OnAlive;
            settings.ClientConnectionSettingsList = new List<HMIRESTServerSettings> { Device("127.0.0.1", 1) };

            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.HW.REST.HW_REST).Assembly.Location));
            module = (Modules.HW.REST.HW_REST)ModuleManager.Instance.CreateModule(settings);
            module.InitModulePrerequisite();
            module.InitModule();
            module.OpenHW();
            commandSource.NewDataEvent += ((DataSink)module.DataInterfaces[3]).OnNewDataEvent;
        }

        public void Dispose()
        {
            ConnectionManager.Instance.AliveConnectionStatus -= OnAlive;
            module.CloseHW();
            module.Dispose();
        }

        void OnAlive(object sender, ConnectionManager.AliveConnectionStatusEventArgs e) => aliveNotices.Add(e);

        static RESTClient Client(string address) =>
            ConnectionManager.GetAllConnections<IRESTClientConnection>().OfType<RESTClient>()
                .FirstOrDefault(c => c.NetworkAddress.ToString() == address);

        string StatusMessage => ((RESTHWStatus.Data)typeof(Modules.HW.REST.HW_REST)
            .GetField("hwStatusData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module)).Message;

        List<object> Command(SFCommandSwitch command, params object[] parameters)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var cmd = new SFCommand(command);
            cmd.Parameters.AddRange(parameters);
            commandSource.RaiseNewDataEvent(new DataEventArgs(cmd, SyncType.SFCommand));
            return cmd.Results;
        }

        bool IsAlive() => module.ConnectionStates[0].HasFlag(ConnectionState.OPEN | ConnectionState.INITIALIZED);

        [Fact]
        public void AConfiguredDeviceThatAnswersPingsShowsAlive()
        {
            var client = Client("127.0.0.1");
            Assert.NotNull(client);
            Assert.Equal(1, client.Channel);
            Assert.True(SpinWait.SpinUntil(IsAlive, 5000), "the module did not see the device alive");
            Assert.True(client.ConnectionStates[0].HasFlag(ConnectionState.INITIALIZED | ConnectionState.EXPECT_DATA));
            Assert.Contains(aliveNotices, n => n.ClientID == RESTClient.GetKey(IPAddress.Loopback) && n.Status.HasFlag(ConnectionState.INITIALIZED));
        }

        [Fact]
        public void ADeviceThatDoesNotAnswerStaysOffline()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            settings.ClientConnectionSettingsList = new List<HMIRESTServerSettings> { Device(Silent, 2) };
            var silent = Client(Silent);
            Assert.NotNull(silent);
            Thread.Sleep(2500);
            module.UpdateHWStatus();
            Assert.True(silent.ConnectionStates[0].HasFlag(ConnectionState.Offline));
            Assert.False(silent.ConnectionStates[0].HasFlag(ConnectionState.INITIALIZED));
        }

        [Fact]
        public void ConfiguringDevicesAddsClientsAndDroppedOnesAreRemovedAfterTheirTimeout()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            settings.TimeoutToRemoveClients = 1000;
            settings.ClientConnectionSettingsList = new List<HMIRESTServerSettings> { Device("127.0.0.1", 1), Device(Silent, 5) };
            Assert.Equal(5, Client(Silent).Channel);
            Assert.Equal(new[] { "127.0.0.1", Silent }, ((RESTConnectionSettingsClientList)module.GetConnectionSettings()).Clients.Select(c => c.NetworkAddress));

            // The silent device is no longer configured: the connection monitor drops it once it
            // has not been alive for TimeoutToRemoveClients; the configured one stays.
            settings.ClientConnectionSettingsList = new List<HMIRESTServerSettings> { Device("127.0.0.1", 1) };
            Assert.True(SpinWait.SpinUntil(() => Client(Silent) == null, 5000), "the dropped device was not removed");
            Assert.NotNull(Client("127.0.0.1"));
        }

        [Fact]
        public void AlivesOfTwoIDsFromOneEndpointAreWarnedAbout()
        {
            foreach (uint id in new uint[] { 0x12345678, 0x12345679 })
            {
                var alive = AliveDataItem.Create();
                alive.ClientID = id;
                alive.ServerIP = IPAddress.Parse("127.0.0.2");
                alive.ServerPort = 80;
                module.Notify(alive);
            }
            Assert.True(SpinWait.SpinUntil(() => StatusMessage.StartsWith("Devices with the same address:"), 3000), StatusMessage);
            Assert.EndsWith("127.0.0.2:80 0x12345678, 0x12345679", StatusMessage);
        }

        [Fact]
        public void RestartAndMappingCommandsAreAnswered()
        {
            Assert.Equal(new object[] { true }, Command(SFCommandSwitch.opRestart, SFCommandSwitchHWMoxaOnCell.ReInit));
            Assert.True(SpinWait.SpinUntil(IsAlive, 5000));
            // Init restarts only a module that is not initialized; this one is, so it answers at once.
            Assert.Equal(new object[] { true }, Command(SFCommandSwitch.opRestart, SFCommandSwitchHWMoxaOnCell.IsConnected));
            Assert.Equal(new object[] { false, "Command unknown!" }, Command(SFCommandSwitch.opRestart, SFCommandSwitchHWMoxaOnCell.CreateClient));
            Assert.Empty(Command(SFCommandSwitch.HW_CAN, SFCommandSwitchHWMoxaOnCell.ReInit));

            var mapping = new NORVOLINFileMapping();
            Assert.Empty(Command(SFCommandSwitch.SetCANSpecIDMapping, null, mapping));
            Assert.Same(mapping, settings.CANSpecIDMapping);
        }

        /// <summary>
        /// Takes the answers the connection server feeds back for one client key.
        /// </summary>
        class Answers : IUDTReceiver
        {
            public readonly BlockingCollection<byte[]> Received = new BlockingCollection<byte[]>();
            public void UDTDataReceived(byte[] data) => Received.Add(data);
            public void NotifyActivation(bool isRunning) { }
            public bool Notify(AliveDataItem aliveDevice) => false;
        }

        static byte[] Message(RequestType type, string section, string json)
        {
            var header = RESTProtocolHeader.Create();
            header.Type = type;
            header.Section = section;
            var body = RESTProtocolBody.Create(json);
            header.PayloadLength = (ushort)body.Payload.Count;
            return RESTProtocolAdapter.RESTProtocolMessage.Create(header, body).convertToByteList(false, false).ToArray();
        }

        [Fact]
        public void ProtocolMessagesBecomeHTTPRequestsWithBasicAuthAndTheAnswersComeBack()
        {
            var requests = new BlockingCollection<string>();
            using (var device = new HttpListener())
            {
                // The REST device: the requests go to port 80 of the configured address.
                device.Prefixes.Add("http://127.0.0.1:80/");
                device.Start();
                new Thread(() =>
                {
                    while (device.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = device.GetContext(); } catch { return; }
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        requests.Add($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {context.Request.Headers["Authorization"]} {body}");
                        bool known = context.Request.Url.AbsolutePath == "/api/info";
                        byte[] answer = Encoding.UTF8.GetBytes(known ? "{\"serial\":\"42\"}" : "");
                        context.Response.StatusCode = known ? 200 : 404;
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();

                var server = ConnectionServer.Create();
                var alive = SmartFrame.Basic.REST.AliveServer.Create();
                try
                {
                    var rss = Device("127.0.0.1", 1);
                    var client = RESTClient.Create(rss.ClientID, settings, server, new UDTClientManager(), alive, rss);
                    var answers = new Answers();
                    server.Register(answers, client.Key);

                    byte[] request = Message(RequestType.POST_ASYNC, "info", "{\"a\":1}");
                    Assert.Equal(0, server.SendDataRequest(request, request.Length, client));
                    server.Start();
                    Assert.Equal(request.Length, server.SendDataRequest(request, request.Length, client));
                    Assert.True(requests.TryTake(out string seen, 5000), "no request reached the device");
                    Assert.Equal("POST /api/info Basic dXNlcjpwdw== {\"a\":1}", seen);

                    Assert.True(answers.Received.TryTake(out byte[] back, 5000), "no answer came back");
                    var header = RESTProtocolHeader.Create(back);
                    Assert.Equal(new object[] { (ushort)200, RequestType.POST_ASYNC, "api/info" }, new object[] { header.Result, header.Type, header.Section });
                    Assert.Equal("{\"serial\":\"42\"}", ((RESTProtocolBody)RESTProtocolBody.Create(back.Skip(header.HeaderLength))).Content);

                    request = Message(RequestType.GET_ASYNC, "nothing", "");
                    server.SendDataRequest(request, request.Length, client);
                    Assert.True(answers.Received.TryTake(out back, 5000));
                    Assert.Equal((ushort)404, RESTProtocolHeader.Create(back).Result);
                    Assert.StartsWith("GET /api/nothing", requests.Take());

                    Assert.Equal(0, server.SendDataRequest(request, request.Length, new object()));
                    client.Dispose();
                }
                finally
                {
                    server.Dispose();
                    alive.Dispose();
                }
            }
        }
    }
}
