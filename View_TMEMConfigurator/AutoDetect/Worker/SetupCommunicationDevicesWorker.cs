/*
 * Runs a background loop that keeps probing for RS485, SMS Ethernet and CAN connections for the
 * configurator until it is cancelled. Each pass in DoWorkAsync depends on the mode. When idle or
 * when automatic detection is off, it probes the COM ports queued in the helper's testing list,
 * or, if none are queued and the worker is not idle, the known ports that no detected RS485 sensor
 * already uses. With automatic detection on, it runs the Ethernet, COM port and CAN searches
 * together. Every search reads and writes the shared ComHelper and reinitialises the matching
 * device when it finds something. CheckDevicesProgress is a read-only record pairing a detected
 * device with its error state and a flag.
 */
using SmartFrame.App.Forms.Connection;
using static SmartFrame.App.Forms.Connection.RS485ConnectionSettings;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Worker
{
    /// <summary>
    /// All three properties are set once in the constructor and cannot be changed afterwards.
    /// </summary>
    public class CheckDevicesProgress
    {
        public DetectedDevice DetectedDevice {get;private set;}
        public DeviceErrorStates ErrorState { get; private set; }
        public bool SetState {
            get;
            private set;
        }

        public CheckDevicesProgress(DetectedDevice detectedDevice,DeviceErrorStates errorState, bool setState)
        {
            this.DetectedDevice = detectedDevice;
            this.ErrorState = errorState;
            this.SetState = setState;
        }
    }

    public class SetupCommunicationDevicesWorker : EasyModeTaskWorker
    {

        /// <summary>
        /// The searches read this to skip COM ports already tied to a detected RS485 sensor. The
        /// auto-detect searches run only while both this and DetectedTMIBs are non-null, and
        /// Dispose sets both to null.
        /// </summary>
        public ObservableDictionary<uint, DetectedSensor> DetectedSensors { get; set; }

        public ObservableDictionary<uint, DetectedTMIB> DetectedTMIBs { get; set; }

        public SetupCommunicationDevicesWorker(View_TMEMConfigurator master) : base(master)
        {
        }

        /// <summary>
        /// Loops until IsCancelled is set. Manual passes repeat roughly every second, and
        /// auto-detect passes wait ten seconds after each round of searches.
        /// </summary>
        protected override async Task<bool> DoWorkAsync()
        {
            while (!IsCancelled)
            {
                try {
                    // Taken when the worker is idle or automatic detection is off or unknown;
                    // otherwise the full auto-detect searches below run.
                    if (IsIdle || ComHelper?.AutoDetectConnections != true) {

                        if (ComHelper?.COMPortTestingList != null && ComHelper?.COMPortTestingList.Count > 0) {
                            // Awaiting WhenAny on a single task waits for the probe to finish but
                            // does not rethrow its exception. Passing IsIdle means unanswered
                            // ports are removed from COMPorts only while idle.
                            await Task.WhenAny(new Task[] { FindCOMPortBaudRateAsync(ComHelper.COMPortTestingList, IsIdle) });
                            // Replacing the list empties the queue, so the same ports are not
                            // probed again on the next pass.
                            ComHelper.COMPortTestingList = new ObservableList<string>();

                        } else {

                            //Test changed sensor port
                            if (!IsIdle && ComHelper?.AutoDetectConnections != true) {
                                // Works on a copy so that removing entries never changes
                                // ComHelper.COMPorts itself.
                                var port_testing = new ObservableList<string>();
                                foreach (var port in ComHelper.COMPorts) {
                                    port_testing.Add(port);
                                }

                                // Drops ports already used by detected RS485 sensors. For example,
                                // COMPorts {COM3, COM4} with a sensor on COM3 leaves only COM4 to
                                // probe.
                                foreach (var sensor in DetectedSensors) {
                                    if (sensor.Value.DetectedDeviceType == CommunicationHelper.DeviceType.RS485) {
                                        var port = ComHelper.GetRS485ConnectionAsString(sensor.Value.DeviceSerial);
                                        if (!string.IsNullOrEmpty(port) && port_testing.Contains(port)) {
                                            port_testing.Remove(port);
                                        }
                                    }
                                }
                                if (port_testing != null && port_testing.Count>0) {
                                    await Task.WhenAny(new Task[] { FindCOMPortBaudRateAsync(port_testing, false) });
                                    await Task.Delay(2000);
                                }

                            }
                        }
                        // This short wait sets the polling rate of the manual branch; continue
                        // then skips the auto-detect searches.
                        await Task.Delay(1000);
                        continue;
                    }

                    if (DetectedSensors != null && DetectedTMIBs != null) {
                        //clear Waiting List wenn detected devices exists
                        ComHelper.COMPortTestingList.Clear();

                        // The three searches run concurrently, and WhenAll waits for all of them
                        // before the status returns to waiting.
                        await Task.WhenAll(new Task[] { FindTargetAddressAsync(),FindCOMPortAsync(),FindCANBaudrateAsync() });
                    }
                    
                    ComHelper.AutoDetectStatus = Resources.str_AutoDetectStatus_Waiting;
                    await Task.Delay(10000);
                } catch {; }
            }
            // Reached only after cancellation. An exception inside a pass is swallowed by the
            // empty catch, so it never ends the loop, but that pass skips its ten-second wait.
            return true;
        }


        /// <summary>
        /// Looks for an SMS Ethernet server on the other local network addresses and moves the
        /// target address to the first one that answers on the target port.
        /// </summary>
        private async Task FindTargetAddressAsync()
        {
            var helper = ComHelper;
            if (helper?.UseEthernet == true)
            {
                // Nothing is probed or reinitialised while any Moxa connection is active.
                if (CommunicationHelper.HasAnyActiveMoxaConnections()) return;

                ComHelper.AutoDetectStatus = Resources.str_AutoDetectStatus_CheckingSMSEthernet;

                var availableAddresses = NetworkUtil.GetAvailableHostNetworkAdresses(true);
                // The current target is removed so that only alternative addresses get probed.
                availableAddresses.Remove(helper.TargetAddress);

                var tasks = new List<Task<NetworkAddress>>();

                foreach (var address in availableAddresses)
                {
                    tasks.Add(Task.Run(() => ProtocolUtils.TestServerAsync(address, (ushort)helper.TargetPort)));
                }

                NetworkAddress foundAddress = null;

                // Takes results in completion order, so the first non-null answer wins. The wait
                // also ends when IsOperating turns false, and any probes still running are left
                // unawaited.
                while (tasks.Count > 0 && IsOperating)
                {
                    var task = await Task.WhenAny(tasks);
                    tasks.Remove(task);

                    // Faulted probes and null results are skipped, and the loop moves on to the
                    // next finished task.
                    if ((!task.IsFaulted) && task.Result != null)
                    {
                        foundAddress = task.Result;
                        break;
                    }
                }

                if (foundAddress != null && !helper.TargetAddress.Equals(foundAddress))
                {
                    helper.TargetAddress = foundAddress;
                }
                // The Ethernet device is reinitialised whether or not the address changed,
                // whenever the method gets past the Moxa check.
                helper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
            }
        }

        /// <summary>
        /// Probes COM ports that no detected RS485 sensor already uses. It first finds how high the
        /// port accepts baud rates, then tries the sensor protocol at each rate up to that limit.
        /// </summary>
        private async Task FindCOMPortAsync()
        {
            var portBaudrateDict = new Dictionary<string, RS485ComPortHelper>();
            var helper = ComHelper;
            if (helper?.UseRS485 == true)
            {
                if (ModuleManager.Instance.isRS485ModuleAvailable()) ComHelper.AutoDetectStatus = Resources.str_AutoDetectStatus_RS485Check;

                bool resetHWModule = false;
                var previousPorts = new List<string>();

                // Only sensors with a non-zero serial and a known RS485 connection contribute
                // their port to previousPorts.
                foreach (var sensor in DetectedSensors.Values)
                {
                    if (sensor.DetectedDeviceType == CommunicationHelper.DeviceType.RS485 && sensor.DeviceSerial != 0)
                    {
                        var connection = CommunicationHelper.GetRS485Connection(sensor.DeviceSerial);
                        if (connection != null)
                        {
                            previousPorts.Add(connection.COMPort);
                        }
                    }
                }

                var newPorts = helper.AvailableCOMPorts.Where(p => !previousPorts.Contains(p));
                // Returning here also skips the COMPorts rebuild and the RS485 reinitialisation.
                if (newPorts.Count() == 0) return;

                var baudrate_testing = CommunicationHelper.AvailableRS485Baudrates_Sensor.ToList();
                var results = new List<string>();

                foreach (var COMPort in newPorts)
                {
                    if (ModuleManager.Instance.isRS485ModuleAvailable()) ComHelper.AutoDetectStatus = Resources.str_AutoDetectStatus_Checking + COMPort;

                    // The port is closed so the probes can open it. It is reopened afterwards only
                    // when this call returned something other than -1.
                    int port_closed = ComHelper.CloseCOMPort(COMPort);

                    int index = 0;
                    int baudrateCount = CommunicationHelper.AvailableRS485Baudrates_Sensor.Count();
                    var baudrate = CommunicationHelper.AvailableRS485Baudrates_Sensor[index];
                    RS485Baudrates maxBaudrate = default(RS485Baudrates);
                    bool testing = true;

                    // Steps through the sensor baud rates in list order and stops at the first one
                    // the port rejects. If the first two pass and the third fails, maxBaudrate is
                    // the second rate. If the first fails, maxBaudrate keeps its default value.
                    while (testing && index < baudrateCount)
                    {
                        baudrate = CommunicationHelper.AvailableRS485Baudrates_Sensor[index];
                        if (ProtocolUtils.TestCOMPortBaudrate(COMPort, (int)baudrate) != 0)
                        {
                            maxBaudrate = baudrate;
                            if (portBaudrateDict.ContainsKey(COMPort))
                            {
                                portBaudrateDict[COMPort] = new RS485ComPortHelper(COMPort, maxBaudrate, true);
                            }
                            else
                            {
                                portBaudrateDict.Add(COMPort, new RS485ComPortHelper(COMPort, maxBaudrate, true));
                            }
                            index++;
                        }
                        else
                        {
                            testing = false;
                        }
                    }

                    string result = "";
                    // Tries the protocol at each rate in order until one gives an answer, stopping
                    // at the first rate whose numeric value exceeds maxBaudrate.
                    for (int i = 0; i < baudrate_testing.Count && result == "" && (int)baudrate_testing[i] <= (int)maxBaudrate; i++)
                    {
                        result = await Task.Run(() => ProtocolUtils.TestCOMPortAsync(COMPort, (int)baudrate_testing[i]));

                        // An "_aktiv" reply is treated like no reply, so the next rate is tried.
                        if (result == "_aktiv")
                        {
                            result = "";
                        }

                        if (result != "")
                        {
                            // Records the working rate per port in the helper, overwriting any
                            // earlier entry, and marks the RS485 module for reinitialisation.
                            if (helper.rs485ComPortBaudrates.ContainsKey(COMPort))
                            {
                                helper.rs485ComPortBaudrates[COMPort] = new RS485ComPortHelper(COMPort, baudrate_testing[i], true);
                            }
                            else
                            {
                                helper.rs485ComPortBaudrates.Add(COMPort, new RS485ComPortHelper(COMPort, baudrate_testing[i], true));
                            }

                            resetHWModule = true;
                        }
                    }

                    if (port_closed != -1)
                    {
                        ComHelper.ReOpenCOMPort(COMPort);
                    }

                    // Ports that gave no answer add an empty string, which is filtered out when
                    // COMPorts is rebuilt.
                    results.Add(result);
                }

                if (results.Count() > 0)
                {
                    // COMPorts becomes the answering new ports plus the previous sensor ports,
                    // sorted. For example, previous {COM5}, with COM3 answering and COM4 silent,
                    // gives {COM3, COM5}.
                    helper.COMPorts = results.Where(p => !string.IsNullOrEmpty(p)).Concat(previousPorts).OrderBy(p => p).ToList();
                }

                if (resetHWModule)
                {
                    helper.reinitDevice(CommunicationHelper.DeviceType.RS485);
                }
            }
        }


        /// <summary>
        /// Probes each listed port at every sensor baud rate in order until one gives a usable
        /// answer. It records that rate in the helper and reinitialises RS485 if any port answered.
        /// </summary>
        private async Task FindCOMPortBaudRateAsync(ObservableList<string> COMPorts,bool removeInactiveCOMPort)
        {
            var helper = ComHelper;
            if (helper?.UseRS485 == true)
            {
                bool resetHWModule = false;
                string result = "";
                
                foreach (var COMPort in COMPorts)
                {

                    int port_closed = ComHelper.CloseCOMPort(COMPort);
                    
                    bool activeCOMPortfound = false;
                    result = "";


                    var baudrate_testing = CommunicationHelper.AvailableRS485Baudrates_Sensor.ToList();
                    for (int i = 0; i < baudrate_testing.Count && result=="";i++) {
                        result = await Task.Run(() => ProtocolUtils.TestCOMPortAsync(COMPort, (int)baudrate_testing[i]));

                        if (result == "_aktiv")
                        {
                            result = "";
                        }

                        if (result != "")
                        {

                            if (helper.rs485ComPortBaudrates.ContainsKey(COMPort))
                            {
                                helper.rs485ComPortBaudrates[COMPort] = new RS485ComPortHelper(COMPort, baudrate_testing[i], true);
                            }
                            else
                            {
                                helper.rs485ComPortBaudrates.Add(COMPort, new RS485ComPortHelper(COMPort, baudrate_testing[i], true));
                            }

                            resetHWModule = true;
                            activeCOMPortfound = true;
                        }
                    }


                    if (port_closed != -1)
                    {
                        ComHelper.ReOpenCOMPort(COMPort);
                    }

                    // A port with no answer is removed from COMPorts only when
                    // removeInactiveCOMPort is set, and it is closed in either case.
                    if (!activeCOMPortfound)
                    {
                        if (removeInactiveCOMPort && ComHelper.COMPorts.Contains(COMPort)) ComHelper.COMPorts.Remove(COMPort);
                        ComHelper.CloseCOMPort(COMPort);
                    }
                }

                if (resetHWModule)
                {
                    helper.reinitDevice(CommunicationHelper.DeviceType.RS485);
                }
            }

        }

        /// <summary>
        /// Restarts the CAN connection when its state is NONE or carries the ERROR flag. The method
        /// completes synchronously, and the final await only keeps the async signature.
        /// </summary>
        private async Task FindCANBaudrateAsync()
        {
            var helper = ComHelper;
            if (helper?.UseCAN == true)
            {
                if (ModuleManager.Instance.isCANModuleAvailable()) ComHelper.AutoDetectStatus = Resources.str_AutoDetectStatus_CANCheck;
                var connectionState = helper.getConnectionStateOfDevice(CommunicationHelper.DeviceType.CAN);
                if (connectionState == ConnectionState.NONE || connectionState.HasFlag(ConnectionState.ERROR) || connectionState.HasFlag(ConnectionState.ERROR))
                {
                    helper.CycleCAN();
                }
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// There is no extra work when the worker finishes.
        /// </summary>
        protected override async Task WorkFinishedAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Drops the references to the detected device dictionaries before the base class disposes
        /// the rest.
        /// </summary>
        protected override void Dispose(bool dispoing)
        {
            DetectedSensors = null;
            DetectedTMIBs = null;
            base.Dispose(dispoing);

        }
    }
}
