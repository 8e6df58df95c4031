/*
 * A background worker that repeatedly auto-detects communication settings for a shared
 * CommunicationHelper. While the worker is not idle and auto-detection is on, each round runs
 * three probes in parallel: an Ethernet target address, an RS485 COM port and a CAN restart. The
 * Ethernet and serial probes open every candidate at once, read for about one second each, and
 * keep the first candidate whose bytes sync with either the legacy RS485 or the SMS transport
 * protocol in SyncBuffer. Results are written back to the helper's TargetAddress or COMPort.
 * Rounds run only while both detected-device dictionaries are set, and Dispose clears them.
 */
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public class SetupCommunicationDevicesWorker : EasyModeTaskWorker
    {
        /// <summary>
        /// These dictionaries are only checked for null here; both must be assigned before any
        /// probing happens.
        /// </summary>
        public ObservableDictionary<uint, SensorTestProtocolWrapper> DetectedSensors { get; set; }
        public ObservableDictionary<uint, TMIBTestProtocolWrapper> DetectedTMIBs { get; set; }

        public SetupCommunicationDevicesWorker(View_TMEMConfigurator master) : base(master) { }

        protected override async Task<bool> DoWorkAsync()
        {
            while (!IsCancelled)
            {
                // The worker polls once a second while it is idle, has no helper, or has
                // auto-detection switched off.
                if (IsIdle || !(ComHelper?.AutoDetectConnections ?? false))
                {
                    await Delay(1000);
                    continue;
                }

                if (DetectedSensors != null && DetectedTMIBs != null)
                    await Task.WhenAll(FindTargetAddressAsync(),
                                       FindCOMPortAsync(),
                                       FindCANBaudrateAsync());
                
                // Waits ten seconds after every round, whether or not anything was found.
                await Delay(10000);
            }
           
            return true;
        }

        /// <summary>
        /// Code heavily inspired by  https://codereview.stackexchange.com/questions/136502/pinging-all-devices-in-network
        /// </summary>
        private async Task FindTargetAddressAsync()
        {
            // Reads ComHelper once into a local so every check and assignment below uses the same
            // instance.
            CommunicationHelper helper = ComHelper;
            if (!(helper?.UseEthernet ?? false))
                return;

            if (CommunicationHelper.HasAnyActiveMoxaConnections())
                return;

            System.Collections.Generic.List<NetworkAddress> network = NetworkUtil.GetAvailableHostNetworkAdresses(true);
            // The current target address is excluded, so only other hosts are probed.
            network.Remove(helper.TargetAddress); //Remove local

            System.Collections.Generic.List<Task<NetworkAddress>> tasks = new System.Collections.Generic.List<Task<NetworkAddress>>();
            foreach (NetworkAddress address in network)
            {
                // Starts one probe per address, and all of them run concurrently.
                tasks.Add(Task.Run(() => TestServerAsync(address, (ushort)helper.TargetPort)));
            }

            NetworkAddress foundAddress = null;
            // Takes results in the order they finish. Faulted or null results are skipped and the
            // first non-null address wins. Any remaining probes are not awaited once a match is
            // found or the worker stops operating.
            while(tasks.Count > 0 && IsOperating)
            {
                Task<NetworkAddress> task = await Task.WhenAny(tasks);
                tasks.Remove(task);

                if (!task.IsFaulted && task.Result != null)
                {
                    foundAddress = task.Result;
                    break;
                }
            }

            if (foundAddress != null)
            {
                if (helper.TargetAddress.Equals(foundAddress) == false)   // TargetAddress has to be reassigned in order to fire PropertyChangedEventHandler
                    helper.TargetAddress = foundAddress;
            }

            // Reinitialises the Ethernet device even when no new address was found.
            helper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
        }
        
        private async Task<NetworkAddress> TestServerAsync(NetworkAddress address, ushort port)
        {
            TcpClient tcpClient = null;
            TcpListener tcpListener = null;
            try
            {               
                tcpListener = new TcpListener(address.AsIPAddress, port);
                tcpListener.Start();

                // A null client is treated as no connection within the one-second wait.
                tcpClient = await ThreadUtils.WithTimeout(tcpListener.AcceptTcpClientAsync(), 1000);

                if (tcpClient == null)
                    return null;
                
                System.Net.Sockets.NetworkStream tcpStream = tcpClient.GetStream();

                Byte[] received = new Byte[1024];
                int readBytes = 0;
                // Reading is bounded twice: each Read times out after 1000 ms, and the tick-count
                // check ends the loop after one second. A Read that returns 0 also ends it.
                tcpStream.ReadTimeout = 1000;
                int tickCount = Environment.TickCount;

                while (!ThreadUtils.TimeoutOccured(tickCount, 1000) && (readBytes = tcpStream.Read(received, 0, received.Length)) != 0)
                {
                    if (!IsOperating)
                        break;

                    // Snychronize and Check
                    int syncOffset = 0;
                    if(SyncBuffer(received, readBytes, ref syncOffset))
                    {
                        return address;
                    }
                }
            }
            catch (System.IO.IOException)
            {
                return null;
            }
            finally
            {
                tcpClient?.Close();
                tcpListener?.Stop();
            }

            return null;
        }

        private async Task FindCOMPortAsync()
        {
            CommunicationHelper helper = ComHelper;
            if (!(helper?.UseRS485 ?? false))
                return;

            SmartFrame.App.Forms.Connection.ConnectionState compState = helper.getConnectionStateOfDevice(CommunicationHelper.DeviceType.RS485);
            // Searching for another port happens only when RS485 is disconnected or flagged with
            // an error or a missing sensor.
            if (compState == App.Forms.Connection.ConnectionState.DISCONNECTED || 
                compState.HasFlag(App.Forms.Connection.ConnectionState.ERROR)    ||
                    compState.HasFlag(App.Forms.Connection.ConnectionState.NO_SENSOR_DETECTED))
            {
                // Candidates are all available ports except the one already configured.
                System.Collections.Generic.IEnumerable<string> ports = helper.AvailableCOMPorts.Where(a => a != helper.COMPort);

                System.Collections.Generic.List<Task<string>> tasks = new System.Collections.Generic.List<Task<string>>();
                foreach (string port in ports)
                {
                    tasks.Add(Task.Run(() => TestCOMPortAsync(port)));
                }

                string foundPort = string.Empty;
                while (tasks.Count > 0 && IsOperating)
                {
                    Task<string> task = await Task.WhenAny(tasks);
                    tasks.Remove(task);

                    if (!task.IsFaulted && !string.IsNullOrEmpty(task.Result))
                    {
                        foundPort = task.Result;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(foundPort))
                {
                    // COMPort changes only on a match and keeps its old value otherwise.
                    helper.COMPort = foundPort;
                }
            }
        }

        private async Task<string> TestCOMPortAsync(string comPort)
        {
            CommunicationHelper helper = ComHelper;
            if (!(helper?.UseRS485 == true))    // Shouldn't happen, here just to be safe
                return string.Empty;

            SerialPort serialPort = null;

            try
            {
                // Each candidate is opened at the configured RS485 baudrate with RTS enabled.
                serialPort = new SerialPort(comPort, (int)helper.RS485Baudrate);
                serialPort.RtsEnable = true;

                serialPort.Open();

                return await Task.Run(() =>
                {
                    int tickCount = Environment.TickCount;
                    int readOffset = 0;    // Where in the buffer do we store incoming data
                    // Persists across reads, so each SyncBuffer call resumes where the previous
                    // scan stopped instead of rescanning old bytes.
                    int syncOffset = 0;
                    byte[] buffer = new byte[serialPort.ReadBufferSize];

                    while (!ThreadUtils.TimeoutOccured(tickCount, 1000) && IsOperating)
                    {
                        int bytesToRead = serialPort.BytesToRead;

                        // Reads only once at least one sync window of bytes is pending; otherwise
                        // it sleeps 100 ms and checks again.
                        if (bytesToRead >= SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync)
                        {
                            if (readOffset + bytesToRead > buffer.Length) // Should never happen with 64KB buffer and limited timeout
                                return string.Empty;

                            // New bytes are appended after earlier ones, so a frame split across
                            // reads can still be matched.
                            serialPort.Read(buffer, readOffset, bytesToRead);
                            readOffset += bytesToRead;

                            if(SyncBuffer(buffer, readOffset, ref syncOffset))
                            {
                                return comPort;
                            }
                        }
                        else
                        {
                            // This blocking wait runs inside Task.Run, so it only blocks a pool
                            // thread.
                            Task.Delay(100).Wait();
                        }
                    }
                    
                    return string.Empty;
                });
            }
            finally
            {
                // Closes the port on every exit, including an exception from Open.
                serialPort?.Close();
            }
        }

        /// <summary>
        /// Slides a window of BytesNeededForSMSTransportProtocolSync bytes forward from syncOffset
        /// over buffer[0..readOffset) and returns true at the first offset where a protocol syncs.
        /// On a match syncOffset is left at that offset. For example, with a 4-byte window and
        /// readOffset 10, windows start at 0 through 5, and if none match, syncOffset ends at 6 for
        /// the next call.
        /// </summary>
        private bool SyncBuffer(byte[] buffer, int readOffset, ref int syncOffset)
        {
            while (syncOffset + SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync < readOffset && IsOperating)
            {
                byte[] plsCopyThisBufferFFS = new byte[SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync];
                System.Buffer.BlockCopy(buffer, syncOffset, plsCopyThisBufferFFS, 0, SMSTransportProtocolAdapter.BytesNeededForSMSTransportProtocolSync);
                plsCopyThisBufferFFS.ToList();

                bool syncRS485Legacy = RS485LegacyProtocolAdapter.Sync(plsCopyThisBufferFFS.ToList());
                bool syncRS485SMS = false;

                if (!syncRS485Legacy)
                    syncRS485SMS = SMSTransportProtocolAdapter.Sync(plsCopyThisBufferFFS.ToList());

                if (syncRS485Legacy || syncRS485SMS)
                {
                    return true;
                }

                syncOffset++;
            }

            return false;
        }

        private async Task FindCANBaudrateAsync()
        {
            CommunicationHelper helper = ComHelper;
            if (!(helper?.UseCAN ?? false))
                return;

            SmartFrame.App.Forms.Connection.ConnectionState compState = helper.getConnectionStateOfDevice(CommunicationHelper.DeviceType.CAN);
            if (compState == App.Forms.Connection.ConnectionState.DISCONNECTED ||
                compState.HasFlag(App.Forms.Connection.ConnectionState.ERROR) ||
                    compState.HasFlag(App.Forms.Connection.ConnectionState.NO_SENSOR_DETECTED))
            {
                // No baudrate is searched here; the helper's CycleCAN is asked to restart CAN
                // whenever its state is bad.
                helper.CycleCAN();
            }

            // Keeps the method awaitable even though all its work is synchronous.
            await Task.CompletedTask;
        }

        protected override async Task WorkFinishedAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Clears the dictionaries so a running loop stops starting new probe rounds, then defers
        /// to the base disposal.
        /// </summary>
        protected override void Dispose(bool dispoing)
        {
            DetectedSensors = null;
            DetectedTMIBs = null;
            base.Dispose(dispoing);
        }
    }
}
