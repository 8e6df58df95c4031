using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;

namespace SmartFrame.Modules.HW.HiLBox
{
    /// <summary>
    /// Hardware module for the HiLBox. A background worker runs a state machine, and the UI thread
    /// changes currentStatus to steer it. CAN frames and DETECTION_INPUT data go both ways, and
    /// status labels show connection and per-channel traffic.
    /// </summary>
    public class HW_HiLBox : HWModule
    {
        // Interface for connection 
        private HiLBoxHWInterface hwInterface = new HiLBoxHWInterface();

        // Settings of Module = HiLBoxSettings
        private HiLBoxSettings settings;

        // ReceiveData
        private ReceiveDataCounter receiveDataCounter = new ReceiveDataCounter();

        // Input DataInterfaces
        TDataSink<DETECTION_INPUT> umrrDataInput = new TDataSink<DETECTION_INPUT>();
        TDataSource<DETECTION_INPUT> umrrDataOutput = new TDataSource<DETECTION_INPUT>();
        TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();

        // These are the HWStatusLabels on the HWStatus, the HiLBoxHW has for displaying the Icons, and changing the Tooltip
        // Showing general connection status of the device
        private HWStatusLabel deviceStatusIcon;
        // Showing name of the device (eg. 'HiLBox')
        private HWStatusLabel deviceName;

        // Showing & changing name of the CAN on SmartFrame (default is 'CAN')
        private HWStatusLabel can1BusName;
        // Showing baudrate of can1
        private HWStatusLabel can1BusStatusText;
        // Showing hw status with icon can1
        private HWStatusLabel can1BusStatusIcon;
        // Showing & changing name of the CAN on SmartFrame (default is 'CAN')
        private HWStatusLabel can2BusName;
        // Showing baudrate of can2
        private HWStatusLabel can2BusStatusText;
        // Showing hw status with icon can2
        private HWStatusLabel can2BusStatusIcon;

        // Showing & changing name of the SCI on SmartFrame (default is 'SCI')
        private HWStatusLabel sci1BusName;
        // Showing baudrate of  sci1
        private HWStatusLabel sci1BusStatusText;
        // Showing hw status with icon  sci1
        private HWStatusLabel sci1BusStatusIcon;
        // Showing & changing name of the SCI on SmartFrame (default is 'SCI')
        private HWStatusLabel sci2BusName;
        // Showing baudrate of  sci2
        private HWStatusLabel sci2BusStatusText;
        // Showing hw status with icon  sci2
        private HWStatusLabel sci2BusStatusIcon;

        // Button for REINIT-functionality
        private Button reInitButton;
        // Button for properties, opening settings dialog while SF is running
        private Button propsButton;

        /* The current status of the HiLBox hw
         * WAIT means that nothing is done, waiting for other status
         * TryConnecting means trying to connect to the hardware
         * ConnectionOK means successfully connected to the hardware
         * StartDataAquisition means the datatransfer will be started, before monitoring starts
         * GettingData means getting data from the hw
         * StopDataAquisition says to stop getting data
         * Closing means SF is closing and the background worker is stopped and all states as well
         * ReInit means disconnecting and trying to connect again while SF is running
         */
        private enum HilBoxStates { Wait, TryConnecting, ConnectionOK, StartDataAquistion, GettingData, StopDataAquisition, Closing, ReInit };
        // Current and Last Status
        private HilBoxStates currentStatus = HilBoxStates.Wait;
        private HilBoxStates lastStatus = HilBoxStates.Wait;

        // Flag for INIT
        private bool initSuccessfull;

        // Tooltip texts of the HWStatus
        private const string ConnectionFailedTTip = "Connection failed!\n";
        private const string StartAcquisitionFailedTTip = "Start DataAquisition failed\n";
        private const string ConnectedTTip = "Connected";

        #region Settings property

        /// <summary>
        /// Property for the settings
        /// set-function updates can bus numbers, current state is set to 'TryConnecting' and a background worker is started
        /// </summary>
        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // Remove PropertyChanged from old settings
                if (settings != null)
                {
                    // The old settings object is unsubscribed, so changes to it no longer reach
                    // this module and handlers are not doubled.
                    settings.PropertyChanged -= new PropertyChangedEventHandler(settings_PropertyChanged);
                }

                // New settings for module
                settings = (HiLBoxSettings)value;

                // Add PropertyChanged event to new settings
                if (settings != null)
                {
                    settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);
                }

                // Update CAN bus numbers
                UpdateCANBusNumbers();

                // Update current status to TryConnecting (maybe other settings-changes)
                currentStatus = HilBoxStates.TryConnecting;

                // Set settings for hardware interface
                hwInterface.Settings = settings;

                // Run background worker
                RunBGW();
            }
        }
        #endregion Settings property

        /// <summary>
        /// Updates the CAN bus numbers on the HWStatus on the main SF-surface
        /// </summary>
        private void UpdateCANBusNumbers()
        {
            // Clear the current CAN-list
            hwStatus.ClearCANBusList();

            // If HiLBox was initialized successfully, add some now CAN-Busses
            if (initSuccessfull)
            {
                // Add CAN 1 to the bus, for HiLBox its always '1' plus the offset (eg. 2)
                hwStatus.AddCANBus((uint)(1 + settings.ChannelNrOffset), "HiLBox");
                // Add CAN 2 to the bus, for HiLBox its always '2' plus the offset (eg. 3)
                hwStatus.AddCANBus((uint)(2 + settings.ChannelNrOffset), "HiLBox");
            }

            // Can bus numbers were changed
            hwStatus.CANBusNumbersChanged = true;

            // 'CAN'-names on HWStatus
            can1BusName.TextThreadSafe = "CAN";
            can2BusName.TextThreadSafe = "CAN";

            // ChannelIndex equals the first CAN bus number added above, which is offset + 1.
            hwInterface.ChannelIndex = settings.ChannelNrOffset + 1;

            ConnectionManager.UpdateConnection(hwInterface);
        }

        /// <summary>
        /// Updates CAN-Baudrate on HWStatus on main SF-surface
        /// </summary>
        private void UpdateCANBaudrate(bool sendToHilBox)
        {
            can1BusStatusText.TextThreadSafe = settings.CANTimingCH1.ToString().Replace("Baud_", "");
            can2BusStatusText.TextThreadSafe = settings.CANTimingCH2.ToString().Replace("Baud_", "");
            if (sendToHilBox)
            {
                // The interface takes 1-based channel numbers, so hardware channel 0 is passed as
                // 1 and channel 1 as 2.
                hwInterface.SetCANBaudrate((uint)settings.CANTimingCH1, 0 + 1); // CAN 0
                hwInterface.SetCANBaudrate((uint)settings.CANTimingCH2, 1 + 1); // CAN 1
            }
        }

        /// <summary>
        /// Updates SCI-Baudrate on HWStatus on main SF-surface
        /// </summary>
        private void UpdateSCIBaudrate(bool sendToHilBox)
        {
            UpdateBaudrateText();
            if (sendToHilBox)
            {
                hwInterface.SetSCIBaudrate((uint)settings.SCITimingCH1, 0 + 1); // SCI 0
                hwInterface.SetSCIBaudrate((uint)settings.SCITimingCH2, 1 + 1); // SCI 1
            }
        }

        /// <summary>
        /// Updates the SCI-Baudrate texts on HWStatus, only shown for SCI protocols
        /// </summary>
        private void UpdateBaudrateText()
        {
            // The baud rate text shows only for SCI and SCI_M. Other protocols show an empty text.
            if (settings.SerialProtocolCH1 != HiLBoxSettings.SerialProtocols.SCI && settings.SerialProtocolCH1 != HiLBoxSettings.SerialProtocols.SCI_M)
            {
                sci1BusStatusText.TextThreadSafe = string.Empty;
            }
            else
            {
                sci1BusStatusText.TextThreadSafe = settings.SCITimingCH1.ToString().Replace("Baud_", "");
            }

            if (settings.SerialProtocolCH2 != HiLBoxSettings.SerialProtocols.SCI && settings.SerialProtocolCH2 != HiLBoxSettings.SerialProtocols.SCI_M)
            {
                sci2BusStatusText.TextThreadSafe = string.Empty;
            }
            else
            {
                sci2BusStatusText.TextThreadSafe = settings.SCITimingCH2.ToString().Replace("Baud_", "");
            }
        }

        /// <summary>
        /// Updates the serial protocol names on HWStatus and sends the protocols to the HiLBox
        /// </summary>
        private void UpdateSerialProtocol(bool sendToHilBox)
        {
            UpdateBaudrateText();
            sci1BusName.TextThreadSafe = Enum.GetName(settings.SerialProtocolCH1.GetType(), settings.SerialProtocolCH1);
            sci2BusName.TextThreadSafe = Enum.GetName(settings.SerialProtocolCH2.GetType(), settings.SerialProtocolCH2);
            if (sendToHilBox)
            {
                hwInterface.SetSerialProtocol(settings.SerialProtocolCH1, 0 + 1); // SCI 0
                hwInterface.SetSerialProtocol(settings.SerialProtocolCH2, 1 + 1); // SCI 1
            }
        }

        #region Implemented abstract members of HWModule

        /// <summary>
        /// Reaction to changes in the settings
        /// </summary>
        #region "private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)"
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // changed channel nr offset => update CAN bus numbers
            if (e.PropertyName == "ChannelNrOffset")
            {
                UpdateCANBusNumbers();
            }

            // changed CAN baudrate
            if (e.PropertyName == "CAN_Baudrate")
            {
                // Values are only sent to the box while connected. Otherwise only the labels
                // change, and the values are sent on the next connect.
                UpdateCANBaudrate(initSuccessfull);
            }
            // changed SCI baudrate
            if (e.PropertyName == "SCI_Baudrate")
            {
                UpdateSCIBaudrate(initSuccessfull);
            }
            // changed Serial Protocol
            if (e.PropertyName == "SerialProtocol")
            {
                UpdateSerialProtocol(initSuccessfull);
            }
        }
        #endregion

        /// <summary>
        /// Creates data-outputs and inputs
        /// </summary>
        #region public override void CreateDataInterfaces()
        public override void CreateDataInterfaces()
        {
            dataInterfaces.Add(canDataOutput);
            // Buffer limits are 1000 CAN frames and 20 detection blocks.
            canDataOutput.MaxBufferSize = 1000;

            dataInterfaces.Add(dataInput);
            dataInput.GotNewDataEvent += canDataInput_GotNewDataEvent;

            dataInterfaces.Add(umrrDataOutput);
            umrrDataOutput.MaxBufferSize = 20;

            dataInterfaces.Add(umrrDataInput);
            umrrDataInput.GotNewDataEvent += umrrDataInput_GotNewDataEvent;
        }
        #endregion

        /// <summary>
        /// Creates a new tsmiList and assigns it to the module
        /// </summary>
        #region protected override void CreateMenuItemList()
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
        }
        #endregion
        #endregion

        #region "private void umrrDataInput_GotNewDataEvent(object sender, DataEventArgs e)"
        private void umrrDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Only Monitor-sync DETECTION_INPUT items are sent to the box. Everything else is
            // ignored.
            if (e.SyncType != SyncType.NewData ||
                !(e.NewData is DETECTION_INPUT))
                return;

            hwInterface.SendUMRRData((DETECTION_INPUT)e.NewData);
        }
        #endregion

        #region "private void canDataInput_GotNewDataEvent(object sender, DataEventArgs e)"
        private void canDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // CANFDData derives from CANData, so it has to be excluded explicitly.
            if (e.SyncType != SyncType.NewData ||
                !(e.NewData is CANData) ||
                e.NewData is CANFDData) //No support for CAN FD on HiLBox
                return;

            // A negative FileTime marks a live frame, which is always forwarded. Frames with
            // FileTime >= 0 come from playback and go out only when EnablePlayback is set.
            if (((CANData)e.NewData).FileTime < 0 || (settings.EnablePlayback && ((CANData)e.NewData).FileTime >= 0))
            {
                // The frame is cloned so that subtracting the offset does not change the instance
                // other sinks of the same event still hold.
                CANData newCANData = ((CANData)e.NewData).Clone() as CANData;
                // decrement CAN number again (so it doesn't get greater after multiple usages)
                newCANData.CAN = newCANData.CAN - settings.ChannelNrOffset;
                hwInterface.SendCANData(newCANData);
            }
        }
        #endregion

        #region Implemented abstract members of HWModule
        #region protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        /// <summary>
        /// Represents the different states of the HiLBoxHW during programm-execution
        /// Start with 'TryConnecting', rcv-counters are in default stage (for defiance of CAN1/2
        /// and SCI1/2), CAN- and SCI-Baudrates will be updated (settings), connection to HiLBox
        /// will be tried, while not connected, and while close-status is unset
        /// </summary>
        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // About 1500 loop units form one window for the traffic icons, where sleeps count
            // their milliseconds.
            receiveDataCounter.CheckLoopInterval = 1500;

            UpdateCANBaudrate(false);
            UpdateSCIBaudrate(false);
            UpdateSerialProtocol(false);

            // The worker starts uninitialized, so the CAN buses are removed from the list until a
            // connection succeeds.
            initSuccessfull = false;
            UpdateCANBusNumbers();

            while (!IsBGWCancelled)
            {
                try
                {
                    switch (currentStatus)
                    {
                        case HilBoxStates.TryConnecting:
                            TryConnecting();
                            break;
                        case HilBoxStates.StopDataAquisition:
                            hwInterface.StopDataAquisition();
                            // Stopping returns to ConnectionOK only while the connection is
                            // initialized. Otherwise it parks in Wait.
                            currentStatus = (initSuccessfull ? HilBoxStates.ConnectionOK : HilBoxStates.Wait);
                            break;
                        case HilBoxStates.StartDataAquistion:
                            // Because of short-circuit evaluation, StartDataAquisition is not
                            // called while uninitialized. A failed start parks in Wait, which the
                            // status shows as an acquisition failure.
                            currentStatus = (initSuccessfull && hwInterface.StartDataAquisition() ? HilBoxStates.GettingData : HilBoxStates.Wait);
                            break;
                        case HilBoxStates.GettingData:
                            GettingData();
                            break;
                        case HilBoxStates.ReInit:
                            // Acquisition is stopped, the link closed and the connection
                            // deregistered before reconnecting, so TryConnecting starts from a
                            // clean state.
                            hwInterface.StopDataAquisition();
                            hwInterface.Disconnect();
                            ConnectionManager.DeregisterConnection(hwInterface);
                            currentStatus = HilBoxStates.TryConnecting;
                            break;
                        case HilBoxStates.Closing:
                            hwInterface.StopDataAquisition();
                            hwInterface.Disconnect();
                            ConnectionManager.DeregisterConnection(hwInterface);
                            // Returning ends the worker. This is the only exit apart from
                            // cancellation.
                            return;
                        default:
                            // Wait and ConnectionOK both land here. They poll the connection every
                            // 100 ms, and a lost link switches to ReInit.
                            CheckConnection();
                            Thread.Sleep(100);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are only logged, so one failing step does not end the worker. The
                    // state stays as it was and is retried on the next pass.
                    ErrorManager.Exception(ex, SwitchLevel.Warning);
                }
            }
        }
        #endregion

        #region private void TryConnecting()
        private void TryConnecting()
        {
            // The connection is deregistered first, so repeated attempts never register the same
            // interface twice.
            ConnectionManager.DeregisterConnection(hwInterface);
            if (hwInterface.Connect(settings.IPAddress, settings.Port))
            {
                ConnectionManager.RegisterConnection(hwInterface);
                currentStatus = HilBoxStates.ConnectionOK;
                if (!initSuccessfull)
                {
                    initSuccessfull = true;
                    UpdateCANBusNumbers();
                }
                // If monitoring is already running, for example after a reconnect, acquisition
                // resumes at once instead of waiting for StartMonitoring.
                if (SmartFrame.App.Forms.Controller.Controller.Instance.Monitoring)
                {
                    currentStatus = HilBoxStates.StartDataAquistion;
                }
                // Bus speeds and protocols are pushed to the box on every successful connect,
                // because a new connection does not keep earlier settings.
                UpdateCANBaudrate(true);
                UpdateSCIBaudrate(true);
                UpdateSerialProtocol(true);
                UpdateCANBusNumbers();
            }
            else
            {
                // The counter is advanced by the sleep time in ms, so the check interval roughly
                // tracks elapsed time even when no frames arrive.
                Thread.Sleep(50);
                hwInterface.Disconnect();
                receiveDataCounter.BGWLoops += 50;
                // A Closing request set by another thread during the attempt must not be
                // overwritten by another retry.
                if (currentStatus != HilBoxStates.Closing)
                {
                    currentStatus = HilBoxStates.TryConnecting;
                }
                // When the connection is lost, the CAN buses are removed from the bus list only
                // once, not on every failed retry.
                if (initSuccessfull)
                {
                    initSuccessfull = false;
                    UpdateCANBusNumbers();
                }
            }
        }
        #endregion

        #region private void GettingData()
        private void GettingData()
        {
            bool gotData = false;
            // A fresh object per frame ensures later reads never write into an instance already
            // handed to canDataOutput.
            CANData receiveBufferCANData = new CANData();
            // The loop drains all pending frames, but it checks the state on every frame, so a
            // state change from the UI thread stops draining at once.
            while (currentStatus == HilBoxStates.GettingData && 
                    hwInterface.ReadCANMessage(ref receiveBufferCANData))
            {
                if (receiveBufferCANData.CAN == 0)
                {
                    receiveDataCounter.CAN1++;
                }
                else if (receiveBufferCANData.CAN == 1)
                {
                    receiveDataCounter.CAN2++;
                }
                // CAN data received, shift CAN number by the offset
                receiveBufferCANData.CAN = receiveBufferCANData.CAN + (settings.ChannelNrOffset + 1);

                // Pass the frame to the Output Data Source
                canDataOutput.InsertData(receiveBufferCANData);

                // Create new data container
                receiveBufferCANData = new CANData();

                gotData = true;
                receiveDataCounter.BGWLoops++;
            }

            DETECTION_INPUT DetectInput = new DETECTION_INPUT();
            while (currentStatus == HilBoxStates.GettingData && 
                    hwInterface.GetRawData(ref DetectInput))
            {
                // Only sensorID 0 and 1 are counted, as SCI1 and SCI2. Other IDs are still
                // forwarded but light no channel icon.
                if (DetectInput.s_datablock_descriptor.sensorID == 0)
                {
                    receiveDataCounter.SCI1++;
                }else if(DetectInput.s_datablock_descriptor.sensorID == 1)
                {
                    receiveDataCounter.SCI2++;
                }

                umrrDataOutput.InsertData(DetectInput);
                DetectInput = new DETECTION_INPUT();
                gotData = true;
                receiveDataCounter.BGWLoops++;
            }

            // Only when both queues were empty is the connection checked and 5 ms slept. Busy
            // periods are never throttled.
            if (!gotData)
            {
                CheckConnection();
                receiveDataCounter.BGWLoops += 5;
                Thread.Sleep(5);
            }
        }
        #endregion

        #region private void CheckConnection()
        private void CheckConnection()
        {
            if (!hwInterface.GetConnectionState())
            {
                // Acquisition is stopped before the state switches, and ReInit then disconnects
                // and reconnects.
                hwInterface.StopDataAquisition();
                currentStatus = HilBoxStates.ReInit;
            }
        }
        #endregion
        #region public override void InitHWStatus()
        public override void InitHWStatus()
        {
            hwStatus.HWStatusLines.Clear();
            // Line 0 holds the device icon, name and buttons. Line 1 holds the CAN channels, and
            // line 2 the SCI channels.
            hwStatus.HWStatusLines.Add(new List<System.Windows.Forms.Control>());

            // Icon for Device / HW connection state
            deviceStatusIcon = new HWStatusLabel(System.Drawing.Color.Orange);
            hwStatus.HWStatusLines[0].Add(deviceStatusIcon);
            // Name for the device
            deviceName = new HWStatusLabel(70, " HiLBox");
            deviceName.Bold = true;
            hwStatus.HWStatusLines[0].Add(deviceName);

            // Button for properties
            propsButton = new HWStatusButton(50, Resources.disp_Settings, propsButton_Click);
            hwStatus.HWStatusLines[0].Add(propsButton);

            // Button for reinitialization
            reInitButton = new HWStatusButton(50, Resources.disp_Reinit, reInitButton_Click);
            hwStatus.HWStatusLines[0].Add(reInitButton);

            hwStatus.HWStatusLines.Add(new List<System.Windows.Forms.Control>());

            // Next line for CAN 1
            can1BusStatusIcon = new HWStatusLabel(System.Drawing.Color.Red);
            can1BusStatusIcon.TextThreadSafe = "1";
            hwStatus.HWStatusLines[1].Add(can1BusStatusIcon);
            can1BusName = new HWStatusLabel("CAN", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[1].Add(can1BusName);
            can1BusStatusText = new HWStatusLabel("500k", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[1].Add(can1BusStatusText);
            // Next line for CAN 2
            can2BusStatusIcon = new HWStatusLabel(System.Drawing.Color.Red);
            hwStatus.HWStatusLines[1].Add(can2BusStatusIcon);
            can2BusStatusIcon.TextThreadSafe = "2";
            can2BusName = new HWStatusLabel("CAN", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[1].Add(can2BusName);
            can2BusStatusText = new HWStatusLabel("500k", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[1].Add(can2BusStatusText);


            hwStatus.HWStatusLines.Add(new List<System.Windows.Forms.Control>());
            // Next line for SCI1
            sci1BusStatusIcon = new HWStatusLabel(System.Drawing.Color.Red);
            sci1BusStatusIcon.TextThreadSafe = "1";
            hwStatus.HWStatusLines[2].Add(sci1BusStatusIcon);
            sci1BusName = new HWStatusLabel("SCI", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[2].Add(sci1BusName);
            sci1BusStatusText = new HWStatusLabel("4687K", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[2].Add(sci1BusStatusText);
            // Next line for SCI2
            sci2BusStatusIcon = new HWStatusLabel(System.Drawing.Color.Red);
            hwStatus.HWStatusLines[2].Add(sci2BusStatusIcon);
            sci2BusStatusIcon.TextThreadSafe = "2";
            sci2BusName = new HWStatusLabel("SCI", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[2].Add(sci2BusName);
            sci2BusStatusText = new HWStatusLabel("4687K", true, System.Drawing.Color.White);
            hwStatus.HWStatusLines[2].Add(sci2BusStatusText);
        }
        #endregion

        #region HW-Status detail button click-events
        // Button click on Properties
        private void propsButton_Click(object sender, System.EventArgs e)
        {
            SmartFrame.App.Manager.ModuleManager.Instance.ShowPropertyGridDialog(this);
        }

        // Button click on Reinit
        private void reInitButton_Click(object sender, System.EventArgs e)
        {
            ReInitHW();
        }
        #endregion
        #region public override void UpdateHWStatus()
        public override void UpdateHWStatus()
        {
            // Update icons of HW status dependent on success in receiving of data
            can1BusStatusIcon.BackColorThreadSafe = receiveDataCounter.GotDataCAN1 ? System.Drawing.Color.YellowGreen : System.Drawing.Color.Orange;
            can2BusStatusIcon.BackColorThreadSafe = receiveDataCounter.GotDataCAN2 ? System.Drawing.Color.YellowGreen : System.Drawing.Color.Orange;
            sci1BusStatusIcon.BackColorThreadSafe = receiveDataCounter.GotDataSCI1 ? System.Drawing.Color.YellowGreen : System.Drawing.Color.Orange;
            sci2BusStatusIcon.BackColorThreadSafe = receiveDataCounter.GotDataSCI2 ? System.Drawing.Color.YellowGreen : System.Drawing.Color.Orange;

            // If try connecting, rcv error or no data, show red icon
            if (currentStatus == HilBoxStates.TryConnecting ||
                currentStatus == HilBoxStates.ReInit ||
                currentStatus == HilBoxStates.Closing)
            {
                deviceStatusIcon.BackColorThreadSafe = System.Drawing.Color.Red;

                string lastErr = hwInterface.LastErrorString;
                deviceStatusIcon.ToolTipTextThreadSafe = ConnectionFailedTTip + lastErr;
                deviceName.ToolTipTextThreadSafe = ConnectionFailedTTip + lastErr;
            }
            else if (currentStatus == HilBoxStates.Wait)
            {
                deviceStatusIcon.BackColorThreadSafe = System.Drawing.Color.Orange;
                string lastErr = hwInterface.LastErrorString;
                deviceStatusIcon.ToolTipTextThreadSafe = StartAcquisitionFailedTTip + lastErr;
                deviceName.ToolTipTextThreadSafe = StartAcquisitionFailedTTip + lastErr;
            }
            // Connection successful and data received => Green
            else if (currentStatus == HilBoxStates.GettingData || currentStatus == HilBoxStates.ConnectionOK)
            {
                deviceStatusIcon.BackColorThreadSafe = System.Drawing.Color.YellowGreen;
                deviceStatusIcon.ToolTipTextThreadSafe = ConnectedTTip;
                deviceName.ToolTipTextThreadSafe = ConnectedTTip;
            }

            // lastStatus is written here, but nothing shown reads it.
            lastStatus = currentStatus;
        }
        #endregion
        #endregion

        #region Module Class Implementation
        /// <summary>
        /// Open the HW by calling ReInitHW
        /// </summary>
        public override void OpenHW()
        {
            ReInitHW();
        }

        /// <summary>
        /// StartMonitoring, raises an newDataEvent on the dataInterfaces, sets the current state to 
        /// 'StartDataAquistion' and runs the BGW
        /// </summary>
        public override void StartMonitoring()
        {
            // Sinks get an Init event before any new data, so they can reset before the first
            // frame of this run.
            canDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.StartMonitoring));
            umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.StartMonitoring));
            currentStatus = HilBoxStates.StartDataAquistion;
            RunBGW();
        }

        /// <summary>
        /// StopMonitoring, sets the current state to 'StopDataAquisition' and runs the BGW
        /// </summary>
        public override void StopMonitoring()
        {
            currentStatus = HilBoxStates.StopDataAquisition;
            RunBGW();
        }

        /// <summary>
        /// CloseHW, sets the current state to 'Closing', runs the BGW and waits until it has finished
        /// </summary>
        public override void CloseHW()
        {
            // Close HW
            currentStatus = HilBoxStates.Closing;
            RunBGW();

            // Closing is set again on every pass because the worker may overwrite currentStatus
            // meanwhile. DoEvents keeps the UI message loop running while this thread waits.
            while (IsBGWBusy)
            {
                currentStatus = HilBoxStates.Closing;
                Application.DoEvents();
            }
        }

        /// <summary>
        /// ReInitHW, sets the current state to 'ReInit' and runs the BGW
        /// </summary>
        public override void ReInitHW()
        {
            currentStatus = HilBoxStates.ReInit;
            RunBGW();
        }

        /// <summary>
        /// Dispose function of HW interface, deregisters modul-connection, removes property-changed event
        /// from settings, stops BGW, HW-interface gets disposed and from the UMRR/CAN data inputs
        /// the data-receive-event is removed
        /// </summary>
        public override void Dispose()
        {
            // to remove the HW_HiLBox for connection list
            ConnectionManager.DeregisterConnection(hwInterface);

            if (settings != null)
            {
                settings.PropertyChanged -= settings_PropertyChanged;
            }

            // Stopp deamon-thread for receiving and writing data
            while (IsBGWBusy)
            {
                // Forcing Closing on each pass makes the worker reach its return path, so
                // hwInterface is not disposed while still in use.
                currentStatus = HilBoxStates.Closing;
                Application.DoEvents();
                Thread.Sleep(10);
            }

            // This runs only after the worker has stopped.
            hwInterface.Dispose();

            if (umrrDataInput != null)
            {
                umrrDataInput.GotNewDataEvent -= umrrDataInput_GotNewDataEvent;
            }
            if (dataInput != null)
            {
                dataInput.GotNewDataEvent -= canDataInput_GotNewDataEvent;
            }

            base.Dispose();
        }
        #endregion
    }

    #region "Helper-Class for last frames and to determine if something goes wrong (no CAN/SCI received)"
    ///<summary>
    /// Class to help "TryConnecting" and related to that set the status of device states, based on
    /// currently get data (decision of counting CAN1, CAN2, SCI1, SCI2 data)
    /// </summary>
    #region "internal class ReceiveDataCounter"
    internal class ReceiveDataCounter
    {
        /// <summary>
        /// Number of BGW loops after which the counters are evaluated (default 10000)
        /// </summary>
        private uint checkLoopInterval = 10000;

        /// <summary>
        /// checkLoopInterval-property, set it and get no value back
        /// </summary>
        public uint CheckLoopInterval
        {
            // This is write-only. It takes effect at the next Update check, and the current
            // BGWLoops is not reset.
            set
            {
                checkLoopInterval = value;
            }
        }

        /// <summary>
        /// Frames counter for CAN1 and CAN2 and SCI1 and SCI2 and BGW loop
        /// </summary>
        public uint CAN1 = 0, CAN2 = 0, SCI1 = 0, SCI2 = 0, BGWLoops = 0;

        /// <summary>
        /// Counter assignment flags with default false for CAN1 and CAN2 and SCI1 and SCI2
        /// </summary>
        private bool gotDataCAN1 = false, gotDataCAN2 = false, gotDataSCI1 = false, gotDataSCI2 = false;

        /// <summary>
        /// Set CAN1, CAN2, SCI1 and SCI (received) counters to 0
        /// </summary>
        public void ResetCounters()
        {
            CAN1 = 0;
            CAN2 = 0;
            SCI1 = 0;
            SCI2 = 0;
        }

        /// <summary>
        /// Update order, if counter and flags are assigned, counters storage is executed (set to 0)
        /// </summary>
        private void Update()
        {
            // The flags change only when a window ends. Between windows they keep the previous
            // result, so an icon lags by up to one interval.
            if (BGWLoops > checkLoopInterval)
            {
                gotDataCAN1 = (CAN1 != 0);
                gotDataCAN2 = (CAN2 != 0);
                gotDataSCI1 = (SCI1 != 0);
                gotDataSCI2 = (SCI2 != 0);
                // The per-channel counts reset together, so reading any one flag ends the window
                // for all four.
                ResetCounters();
                BGWLoops = 0;
            }
        }

        /// <summary>
        /// Get property for received data from CAN1 device flags
        /// if condition is fulfilled, set flags
        /// </summary>
        public bool GotDataCAN1
        {
            get
            {
                Update();
                return gotDataCAN1;
            }
        }

        /// <summary>
        /// Get property for received data from CAN2 device flags
        /// if condition is fulfilled, set flags
        /// </summary>
        public bool GotDataCAN2
        {
            get
            {
                Update();
                return gotDataCAN2;
            }
        }

        /// <summary>
        /// Get property for received data from SCI1 device flags
        /// if condition is fulfilled, set flags
        /// </summary>
        public bool GotDataSCI1
        {
            get
            {
                Update();
                return gotDataSCI1;
            }
        }

        /// <summary>
        /// Get property for received data from SCI2 device flags
        /// if condition is fulfilled, set flags
        /// </summary>
        public bool GotDataSCI2
        {
            get
            {
                Update();
                return gotDataSCI2;
            }
        }
    }
    #endregion

    #region CAN Frame Struct to store last received data
    /// <summary>
    /// Sequential layout keeps the field order for marshalling. Data is always a fixed 8-byte
    /// array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HilBoxCANFrame
    {
        public uint TimeStampHigh;
        public uint TimeStampLow;
        public int CANNr;
        public uint TimeStamp;
        public uint Identifier;
        public int Length;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data;
    }
    #endregion
    #endregion
}
