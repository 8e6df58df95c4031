/*
 * Bridges the module framework's CAN message streams to a serial RS485 link driven through
 * CANRS232API. Outgoing CANData arrives through sendBuffer's event; it is filtered to this
 * module's channel, cloned and queued in sendCANDataBuffer. The background worker loop reads
 * incoming message sequences into recvBuffer and takes one queued message at a time to send. For
 * ordinary messages it waits for a reply, with repeats and a timeout. Changes to settings either
 * renumber the channel or reopen the port. InitHWStatus must run before settings are assigned or
 * the port is opened, because those paths write to the status labels it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.IO;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.App.Forms.Connection;
using System.Drawing;
using System.Diagnostics;

namespace SmartFrame.Modules.HW.CANRS232
{
    /// <summary>
    /// A single-channel hardware module. The bus number is always ChannelNrOffset + 1, so an offset
    /// of 2 gives bus 3, shown as "CH3".
    /// </summary>
    public class HW_CANRS232 : HWCANModule
    {
        #region Datamembers

        /// <summary>
        /// Serial interface object. It is deregistered from ConnectionManager before each reopen
        /// and registered again afterwards, and its ChannelIndex mirrors the bus number.
        /// </summary>
        CANRS232API hwInterface = new CANRS232API();
        /// <summary>
        /// Received messages are inserted here by the worker thread, after they are stamped with
        /// the bus number.
        /// </summary>
        TDataSource<SFDataItem> recvBuffer;
        /// <summary>
        /// Its GotNewDataEvent delivers outgoing messages and buffer maintenance signals to
        /// sendBuffer_GotNewDataEvent.
        /// </summary>
        TDataSink<SFDataItem> sendBuffer;
        /// <summary>
        /// Receives SFCommand objects that query or change the baudrate.
        /// </summary>
        TDataSink<SFCommand> SFdataInput = new TDataSink<SFCommand>();
        
        RealTimeIO timingHelper;        
        /// <summary>
        /// Becomes true only when OpenCANInterface succeeds. While it is false, sending is ignored,
        /// the worker loop idles and the status display shows red.
        /// </summary>
        bool initSuccessfull = false;

        CANRS232Settings settings;

        HWStatusLabel deviceStatusIcon;
        HWStatusLabel deviceName;
        HWStatusLabel deviceRXIcon;
        HWStatusLabel deviceTXIcon;
        HWStatusLabel deviceBufferCountIcon;
        HWStatusLabel can1BusName;
        HWStatusLabel can1BusStatusText;
        HWStatusLabel can1BusStatusIcon;
        HWStatusButton reInitButton;
        HWStatusButton propsButton;

        /// <summary>
        /// Counts read attempts that failed for a reason other than "no data". It is shown on the
        /// RX label and reset by OpenHW.
        /// </summary>
        int rxErrorLevel = 0;
        /// <summary>
        /// Counts messages whose repeats were used up without a reply. It is shown on the TX label
        /// and reset by OpenHW.
        /// </summary>
        int txErrorLevel = 0;

        /// <summary>
        /// 0 means data was read successfully, 1 is set on every 20th empty read, and 2 is set on
        /// every 20th read error. UpdateHWStatus maps these to green, orange and red.
        /// </summary>
        int rxTxState = 0;

        /// <summary>
        /// Set after an ordinary send outside repeater mode. While it is true, the worker sends
        /// nothing new until a reply arrives or the deadline passes.
        /// </summary>
        bool waitingForReply = false;
        /// <summary>
        /// Outcome of the last completed exchange. It decides whether the TX label turns green or
        /// red.
        /// </summary>
        CANRS232Errors lastReplyState = CANRS232Errors.ReplyOK;
        /// <summary>
        /// Sends of tmpData still left. While it is above zero, the worker resends tmpData instead
        /// of taking the next queued message.
        /// </summary>
        int nofTxTries = 0;
        /// <summary>
        /// Set when a message with ident 0x3f4 is taken from the queue. Sends in this mode use
        /// block length 1 and do not wait for a reply.
        /// </summary>
        bool bDownloadActive = false;
        /// <summary>
        /// Exception text from the last failed OpenHW. SetDirectBaudrate returns it to the caller.
        /// </summary>
        string strBaudrateSetError = string.Empty;
        
        /// <summary>
        /// FIFO of messages waiting to be sent, filled by the send event and drained by the worker.
        /// Its size against OutputBuffersize drives backpressure on the sender.
        /// </summary>
        List<CANData> sendCANDataBuffer = new List<CANData>();
        /// <summary>
        /// Passed by ref to ReadMessageSequence, which updates it. When it reads ReplyOK, the
        /// worker ends the wait and sets it back to NoReplyFound.
        /// </summary>
        CANRS232Errors replyState = CANRS232Errors.NoReplyFound;
        /// <summary>
        /// Message currently being sent. It persists across loop iterations so that a repeat
        /// resends the same object.
        /// </summary>
        CANData tmpData = new CANData();

        /// <summary>
        /// Reused on every read and cleared before each ReadMessageSequence call.
        /// </summary>
        List<CANData> newCANDataList = new List<CANData>();               
        #endregion

        #region Properties
        /// <summary>
        /// Moves the PropertyChanged subscription from the old settings object to the new one, so
        /// only the current object can trigger a reinit. It then refreshes the bus numbering, which
        /// needs the labels from InitHWStatus.
        /// </summary>
        public override object Settings
        {
            get { return settings; }
            set
            {
                if (settings != null) { settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(settings_PropertyChanged); }

                settings = (CANRS232Settings)value;
                if (settings != null)
                { settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged); }

                UpdateCANBusNumbers();
            }
        }

        /// <summary>
        /// A change of offset only renumbers the bus. Baudrate, COM port and RTS are parameters for
        /// opening the port, so a change to any of them reopens the hardware.
        /// </summary>
        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ChannelNrOffset":
                    UpdateCANBusNumbers();
                    break;
                case "Baudrate":
                    ReInitHW();
                    break;
                case "COMPort":
                    ReInitHW();
                    break;
                case "RTSEnabled":
                    ReInitHW();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The bus is listed in hwStatus only after a successful open. Setting CANBusNumbersChanged
        /// tells consumers to read the list again, and the new channel index is pushed to
        /// ConnectionManager.
        /// </summary>
        private void UpdateCANBusNumbers()
        {
            hwStatus.ClearCANBusList();
            if (initSuccessfull)
            {
                hwStatus.AddCANBus((uint)(1 + settings.ChannelNrOffset), "RS485 " + settings.ComPorts);
            }
            hwStatus.CANBusNumbersChanged = true;

            can1BusName.TextThreadSafe = " CH" + (1 + settings.ChannelNrOffset).ToString();

            hwInterface.ChannelIndex = settings.ChannelNrOffset + 1;
            ConnectionManager.Instance.updateConnectionChannels(hwInterface);
        }
        #endregion

        #region HW Methods
        /// <summary>
        /// The base constructor runs first; only the timing helper is created here.
        /// </summary>
        public HW_CANRS232()
            : base()
        {
            timingHelper = new RealTimeIO();
        }

        /// <summary>
        /// Teardown order: first release the status buttons, then unsubscribe from settings so no
        /// reinit can start during disposal. Next deregister and dispose the interface, unhook the
        /// data events and finally dispose the base.
        /// </summary>
        public override void Dispose()
        {
            DeinitHWStatus();
            if (settings != null) { settings.PropertyChanged -= settings_PropertyChanged; }
            if (hwInterface != null)
            {
                ConnectionManager.Instance.deregisterConnection(hwInterface);
                hwInterface.Dispose();
            }
            if (timingHelper != null) { timingHelper.Dispose(); }
            timingHelper = null;
            if (sendBuffer != null) { sendBuffer.GotNewDataEvent -= new NewDataEventHandler(sendBuffer_GotNewDataEvent); }
            if (SFdataInput != null) { SFdataInput.GotNewDataEvent -= sfCommandInput_GotNewDataEvent; }
            base.Dispose();
        }


        /// <summary>
        /// Creates the receive source with a cap of 10000 items, then the send sink, whose event
        /// feeds the output queue. The command input is appended after both.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            recvBuffer = new TDataSource<SFDataItem>();
            dataInterfaces.Insert(0, recvBuffer); // Put in front so recv is called first!
            recvBuffer.MaxBufferSize = 10000;

            sendBuffer = new TDataSink<SFDataItem>();
            sendBuffer.MaxBufferSize = 0;
            dataInterfaces.Insert(1, sendBuffer); // Put in second so send is called second!
            sendBuffer.GotNewDataEvent += new NewDataEventHandler(sendBuffer_GotNewDataEvent);

            dataInterfaces.Add(SFdataInput);
            SFdataInput.GotNewDataEvent += new NewDataEventHandler(sfCommandInput_GotNewDataEvent);
        }

        /// <summary>
        /// Only SFCommand sync events that carry an SFCommand payload are handled; anything else is
        /// ignored.
        /// </summary>
        void sfCommandInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.SyncType == SyncType.SFCommand &&
                e.NewData is SFCommand)
            {
                ProcessSFCommand(e.NewData as SFCommand);
            }
        }

        /// <summary>
        /// Parameters[0] selects the sub-action. For this module's command the Results list is
        /// cleared first, so an unknown sub-action returns an empty result. Commands meant for
        /// other modules leave Results untouched.
        /// </summary>
        private void ProcessSFCommand(SFCommand sfCommand)
        {
            switch (sfCommand.Command)
            {
                case SFCommandSwitch.HWCANRS232:
                    if (sfCommand.Parameters.Count > 0 &&  sfCommand.Parameters[0] is SFCommandSwitchHWCANRS232 )
                    {
                        SFCommandSwitchHWCANRS232 keytocheck = (SFCommandSwitchHWCANRS232)sfCommand.Parameters[0];
                        sfCommand.Results.Clear();
                            
                        switch (keytocheck)
                        {

                            case SFCommandSwitchHWCANRS232.GetCurrentBaudrate:
                                GetCurrentBaudrates(sfCommand);
                                break;
                            case SFCommandSwitchHWCANRS232.SetBaudrate_directly:
                                SetDirectBaudrate(sfCommand);
                            break;
                            
                            default:
                                break;
                        }
                    }
                    break;
            default:
                    break;
            }
        }

        /// <summary>
        /// Expects the parameters [key, channel offset as int, RS232Timing]. The int is compared
        /// with ChannelNrOffset, not with the bus number, so for bus 1 the caller passes 0. Results
        /// are [true], or [false, error text, interface error] if reopening fails, or [false,
        /// message] for wrong parameters.
        /// </summary>
        private void SetDirectBaudrate(SFCommand sfCommand)
        {
            sfCommand.Results.Clear();

            if (sfCommand.Parameters.Count >=3 && 
                sfCommand.Parameters[1] is int && 
                sfCommand.Parameters[2] is CANRS232Settings.RS232Timing)
            {
                if (settings.ChannelNrOffset != (int)sfCommand.Parameters[1])
                {
                    sfCommand.Results.Add(false);
                    sfCommand.Results.Add("HW_CANRS232- SetDirectBaudrate(): ChannelOffset of HW is " + settings.ChannelNrOffset.ToString()
                        + "received sfcommand vor channel " + ((int)sfCommand.Parameters[1]).ToString());
                    return;
                }

                // ReInitHW reopens the port synchronously, so initSuccessfull reflects the new
                // baudrate when it is checked below.
                settings.Baudrate = (CANRS232Settings.RS232Timing)sfCommand.Parameters[2];
                ReInitHW();
                if (initSuccessfull)
                {
                    sfCommand.Results.Add(true);
                }
                else
                {
                    sfCommand.Results.Add(false);
                    sfCommand.Results.Add(strBaudrateSetError);
                    sfCommand.Results.Add(hwInterface.LastErrorString);
                }
            }
            else
            {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("Command parameters are not correct");
            }
      
        }

        /// <summary>
        /// Turns the baudrate enum name into a number by removing the "Baud_" prefix; for example,
        /// a member named Baud_9600 becomes 9600. A success gives the results [true, 1 channel,
        /// offset, baud]. A failure gives [false, message].
        /// </summary>
        private void GetCurrentBaudrates(SFCommand sfCommand)
        {
            
           
            string baudrate = settings.Baudrate.ToString().Replace("Baud_", null);

            sfCommand.Results.Clear();
            if (settings != null)
            {
                try
                {
                    // Convert.ToUInt32 throws if the remaining text is not a plain decimal number.
                    // The catch turns that into a false result.
                    UInt32 baud_uint = Convert.ToUInt32(baudrate);
                    sfCommand.Results.Add(true);
                    sfCommand.Results.Add(1); // only one can otuput for RS485
                    sfCommand.Results.Add(settings.ChannelNrOffset);
                    sfCommand.Results.Add(baud_uint);
                }
                catch
                {
                    sfCommand.Results.Add(false);
                    sfCommand.Results.Add("Could not Convert Baudrate " + baudrate + " to UInt32");
                }

            }
            else
            {
                sfCommand.Results.Add(false);
                sfCommand.Results.Add("settings is null");

            }
        }

        /// <summary>
        /// An empty list, so this module adds no menu items.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<ToolStripMenuItem>();
        }

        public override void InitHWStatus()
        {
            DeinitHWStatus();
            hwStatus.Clear();
            hwStatus.HWStatusLines.Add(new List<Control>());

            deviceStatusIcon = new HWStatusLabel(Color.Orange);
            hwStatus.HWStatusLines[0].Add(deviceStatusIcon);

            deviceName = new HWStatusLabel(92, " " + Properties.Resources.string_HWRS485);
            deviceName.Bold = true;
            hwStatus.HWStatusLines[0].Add(deviceName);

            propsButton = new HWStatusButton(42, SmartFrame.App.Properties.Resources.disp_Settings, new EventHandler(propsButton_Click));
            hwStatus.HWStatusLines[0].Add(propsButton);

            reInitButton = new HWStatusButton(35, SmartFrame.App.Properties.Resources.disp_Reinit, new EventHandler(reInitButton_Click));
            hwStatus.HWStatusLines[0].Add(reInitButton);


            hwStatus.HWStatusLines.Add(new List<Control>());

            can1BusStatusIcon = new HWStatusLabel(Color.Red);
            hwStatus.HWStatusLines[1].Add(can1BusStatusIcon);

            can1BusName = new HWStatusLabel(" CH1", true, Color.White);
            hwStatus.HWStatusLines[1].Add(can1BusName);

            can1BusStatusText = new HWStatusLabel("baud?", true, Color.White);
            hwStatus.HWStatusLines[1].Add(can1BusStatusText);

            deviceRXIcon = new HWStatusLabel("RX:0", true, Color.YellowGreen);
            hwStatus.HWStatusLines[1].Add(deviceRXIcon);

            deviceTXIcon = new HWStatusLabel("TX:0", true, Color.YellowGreen);
            hwStatus.HWStatusLines[1].Add(deviceTXIcon);

            deviceBufferCountIcon = new HWStatusLabel("B:0", true, Color.LemonChiffon);
            hwStatus.HWStatusLines[1].Add(deviceBufferCountIcon);

            deviceRXIcon.ToolTipTextThreadSafe = Properties.Resources.string_NoOfInvalidReceivedMessages;
            deviceTXIcon.ToolTipTextThreadSafe = Properties.Resources.string_NoOfInvalidSentMessages;
            deviceBufferCountIcon.ToolTipTextThreadSafe = Properties.Resources.string_NoOfCommandsInBuffer;

        }

        /// <summary>
        /// Each button is disposed together with its click handler so that the handler is detached.
        /// The labels are not released here.
        /// </summary>
        public void DeinitHWStatus()
        {
            if (propsButton != null) { propsButton.Dispose(new EventHandler(propsButton_Click)); }
            propsButton = null;
            if (reInitButton != null) { reInitButton.Dispose(new EventHandler(reInitButton_Click)); }
            reInitButton = null;
        }

        void propsButton_Click(object sender, EventArgs e)
        {
            ModuleManager.Instance.ShowPropertyGridDialog(this, Properties.Resources.string_HWRS485);
        }

        void reInitButton_Click(object sender, EventArgs e)
        {
            ReInitHW();
        }

        /// <summary>
        /// Maps rxTxState to the colour of the bus icon. The TX label is orange while a reply is
        /// awaited, green if the last exchange ended with ReplyOK, and red otherwise. State 2
        /// changes only the colour and leaves the previous tooltips in place.
        /// </summary>
        public override void UpdateHWStatus()
        {
            if (initSuccessfull)
            {
                if (rxTxState == 0)
                {
                    can1BusStatusIcon.BackColorThreadSafe = Color.YellowGreen;
                    can1BusStatusIcon.ToolTipTextThreadSafe = Properties.Resources.string_GettingDataOK;
                    can1BusName.ToolTipTextThreadSafe = Properties.Resources.string_GettingDataOK;
                }

                if (rxTxState == 1)
                {
                    can1BusStatusIcon.BackColorThreadSafe = Color.Orange;
                    can1BusStatusIcon.ToolTipTextThreadSafe = Properties.Resources.string_noValidData;
                    can1BusName.ToolTipTextThreadSafe = Properties.Resources.string_noValidData;
                }

                if (rxTxState == 2)
                {
                    can1BusStatusIcon.BackColorThreadSafe = Color.Red;
                }

                // The error counters drive both the fill indicator and the text of the RX and TX
                // labels.
                deviceRXIcon.FillingStateThreadSafe = (uint)rxErrorLevel;
                deviceTXIcon.FillingStateThreadSafe = (uint)txErrorLevel;

                deviceRXIcon.TextThreadSafe = rxErrorLevel.ToString();
                deviceTXIcon.TextThreadSafe = txErrorLevel.ToString();

                deviceBufferCountIcon.TextThreadSafe = sendCANDataBuffer.Count.ToString();

                deviceTXIcon.ToolTipTextThreadSafe = (txErrorLevel.ToString() + " " + Properties.Resources.string_unsuccessfull);

                deviceBufferCountIcon.ToolTipTextThreadSafe = (Properties.Resources.string_NoOfCommandsInBuffer + " " + sendCANDataBuffer.Count.ToString());

                if (waitingForReply)
                {
                    deviceTXIcon.BackColorThreadSafe = Color.Orange;
                }
                else
                {
                    if (lastReplyState == CANRS232Errors.ReplyOK)
                    {
                        deviceTXIcon.BackColorThreadSafe = Color.YellowGreen;
                    }
                    else
                    {
                        deviceTXIcon.BackColorThreadSafe = Color.Red;
                    }
                }
            }
            else
            {
                can1BusStatusIcon.BackColorThreadSafe = Color.Red;
            }
        }

        public override void ReInitHW()
        {
            OpenHW();
        }

        /// <summary>
        /// Reopening resets all counters, clears the output queue and the reply state, and discards
        /// pending messages. An exception while opening is caught and recorded in
        /// strBaudrateSetError. The interface is registered with ConnectionManager again whether or
        /// not the open succeeded.
        /// </summary>
        public override void OpenHW()
        {
            ConnectionManager.Instance.deregisterConnection(hwInterface);

            rxErrorLevel = 0;
            txErrorLevel = 0;
            nofTxTries = 0;
            bDownloadActive = false;
            sendCANDataBuffer.Clear();
            lastReplyState = CANRS232Errors.ReplyOK;

            initSuccessfull = false;
            waitingForReply = false;

            strBaudrateSetError = string.Empty;

            try
            {
                // The baud text is set before the open attempt, so the label shows the attempted
                // rate even when opening fails.
                can1BusStatusText.TextThreadSafe = settings.Baudrate.ToString().Replace("Baud_", null);
                // The enum's underlying integer value is passed as the baudrate argument.
                initSuccessfull = hwInterface.OpenCANInterface(settings.ComPorts, (int)settings.Baudrate, settings.RTSEnabled);
                if (initSuccessfull)
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.YellowGreen;
                    deviceStatusIcon.ToolTipTextThreadSafe = Properties.Resources.string_initOK;
                    deviceName.ToolTipTextThreadSafe = Properties.Resources.string_initOK;
                }
                else
                {
                    deviceStatusIcon.BackColorThreadSafe = Color.Red;
                }
            }
            catch (Exception e)
            {
                deviceStatusIcon.BackColorThreadSafe = Color.Red;
                strBaudrateSetError = "Error opening serial port.\n" + e.Message;
                deviceStatusIcon.ToolTipTextThreadSafe = Properties.Resources.string_initFailed + "\n" + e.Message;
                deviceName.ToolTipTextThreadSafe = Properties.Resources.string_initFailed + "\n" + e.Message;
            }

            hwInterface.ChannelIndex = settings.ChannelNrOffset + 1;
            ConnectionManager.Instance.registerConnection(hwInterface);

            UpdateCANBusNumbers();
        }

        /// <summary>
        /// Starts the background worker that runs backgroundWorker1_DoWork.
        /// </summary>
        public override void StartMonitoring()
        {
            RunBGW();
        }

        /// <summary>
        /// Requests cancellation. The worker loop checks IsBGWCancelled at the start of each
        /// iteration.
        /// </summary>
        public override void StopMonitoring()
        {
            BGWCancelAsync();
        }

        /// <summary>
        /// initSuccessfull is cleared before the interface closes, so the worker loop and the send
        /// handler stop using it.
        /// </summary>
        public override void CloseHW()
        {
            initSuccessfull = false;
            hwInterface.Close();
            ConnectionManager.Instance.deregisterConnection(hwInterface);
        }

        internal void ClearOutputBuffer()
        {
            lock (sendCANDataBuffer) { sendCANDataBuffer.Clear(); }
        }

        /// <summary>
        /// Becomes true once the queue holds more than OutputBuffersize entries. With a size of
        /// 100, it is filled at 101 queued messages.
        /// </summary>
        public bool BufferIsFilled
        {
            get
            {
                return sendCANDataBuffer.Count > settings.OutputBuffersize;
            }
        }

        internal void AddCANMessageToSendBuffer(CANData candata)
        {
            lock (sendCANDataBuffer) { sendCANDataBuffer.Add(candata); }
        }

        /// <summary>
        /// Keeps the first occurrence of each message in its original order. Equality comes from
        /// List.Contains and therefore from CANData.Equals, and the field is replaced by a new list
        /// instance.
        /// </summary>
        internal void RemoveSendBufferDuplicates()
        {
            lock (sendCANDataBuffer)
            {
                List<CANData> uniquedata = new List<CANData>();
                foreach (CANData candata in sendCANDataBuffer)
                {
                    if (uniquedata.Contains(candata) == false)
                        uniquedata.Add(candata);
                }
                sendCANDataBuffer = uniquedata;
            }
        }

        /// <summary>
        /// The StatisticsRecalc and ClearingStatisticsData signals are handled even when the port
        /// is not open. After that, anything that is not CANData, is CAN-FD, or belongs to another
        /// bus is dropped.
        /// </summary>
        private void sendBuffer_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (e.SyncType == SyncType.StatisticsRecalc)
            {
                RemoveSendBufferDuplicates();
            }
            else if (e.SyncType == SyncType.ClearingStatisticsData)
            {
                ClearOutputBuffer();
            }

            if (initSuccessfull == false) return;

            CANData tmpCandata = e.NewData as CANData;

            if (tmpCandata == null) { return; }
            if (e.NewData is CANFDData) { return; } // CAN-FD not supported
            if (tmpCandata.CAN != (settings.ChannelNrOffset + 1)) { return; }
            // A SetToDownload message empties the queue first, so a download does not start behind
            // older pending messages.
            if (tmpCandata.CanMessageType == CANMessageType.SetToDownload)
            {
                ClearOutputBuffer();
            }

            // A clone is queued, so later changes to the caller's object do not affect what gets
            // sent.
            AddCANMessageToSendBuffer(tmpCandata.Clone() as CANData);

            // For message types above zero, the caller's thread is blocked, polling every 1 ms,
            // until the queue falls back to OutputBuffersize or 25 s pass. For example, a
            // TickCount of 1000 gives a deadline of 26000. Type 0 never waits.
            if ((int)tmpCandata.CanMessageType > 0)
            {
                int waitTimeout = Environment.TickCount + 25000;
                while (BufferIsFilled && !ThreadUtils.TimeoutReached(waitTimeout))
                {
                    Thread.Sleep(1);
                }
            }
        }

        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {

            // ProcessorAffinity is a bitmask that applies to the whole process. The value 6
            // (binary 110) selects processors 1 and 2, and 2 selects processor 1, so processor 0
            // is left out. Failures are only logged.
            if (1 < Environment.ProcessorCount)
            {
                try
                {
                    if (2 < Environment.ProcessorCount)
                    {
                        Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)6;
                    }
                    else
                    {
                        Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)2;
                    }
                }
                catch (Exception err)
                {
                    LogFileManager.Log("HW_CANRS232 - SetProcessorAffinity: " + err.Message, SwitchLevel.Info);
                }
            }

            // Counters for the orange and red bus states, each reset when it reaches 20.
            int nofinvalidReads = 0;
            int invalidSyncCount = 0;
            CANRS232Errors readState;
            // Reply deadline in TickCount milliseconds, set at each ordinary send.
            int timeout = Environment.TickCount;
            while (IsBGWCancelled == false)
            {
                try
                {
                    // While the port is closed or the connection is suspended, the loop idles for
                    // 50 ms and skips reading and sending.
                    if (initSuccessfull == false || hwInterface.IsConnectionSuspended == true)
                    {
                        Thread.Sleep(50);
                        continue;
                    }

                    newCANDataList.Clear();
                    // In repeater mode nothing is read, and readState acts as an empty read so
                    // that the send path can apply its 1 ms idle sleep.
                    if (settings.RepeaterMode == false)
                    {
                        readState = hwInterface.ReadMessageSequence(ref newCANDataList, ref replyState,
                            settings.WriteRecvBytesToLogFile, settings.ReceiveSentMessages);
                        if (readState == CANRS232Errors.NoError)
                        {
                            foreach (CANData candata in newCANDataList)
                            {
                                candata.CAN = 1 + settings.ChannelNrOffset;
                                recvBuffer.InsertData(candata);
                            }
                            if (rxTxState != 0)
                            {
                                rxTxState = 0;
                            }
                        }
                        else if (readState == CANRS232Errors.NoValidDataRead)
                        {
                            // Counts every empty read, not only consecutive ones. Every 20th sets
                            // state 1 and adds a 5 ms pause.
                            nofinvalidReads++;
                            if (nofinvalidReads == 20)
                            {
                                if (rxTxState != 1)
                                {
                                    rxTxState = 1;
                                }
                                nofinvalidReads = 0;
                                Thread.Sleep(5);
                            }
                        }
                        else
                        {
                            // Any other read result counts as a read error. It raises
                            // rxErrorLevel, and every 20th error sets state 2.
                            Thread.Sleep(1);
                            invalidSyncCount++;
                            rxErrorLevel++;
                            if (invalidSyncCount == 20)
                            {
                                if (rxTxState != 2)
                                {
                                    rxTxState = 2;
                                }
                                invalidSyncCount = 0;
                            }
                        }
                    }
                    else
                    {
                        readState = CANRS232Errors.NoValidDataRead;
                    }

                    // New sends happen in repeater mode, or when no reply is outstanding.
                    if (settings.RepeaterMode == true || waitingForReply == false)
                    {
                        bool doSend = false;
                        if (nofTxTries > 0)
                        {
                            // Repeat if failed to send
                            doSend = true;
                        }
                        else
                        {
                            // Queued messages for other buses are discarded, and the first message
                            // for this bus is taken.
                            while (sendCANDataBuffer.Count > 0)
                            {
                                lock (sendCANDataBuffer)
                                {
                                    tmpData = sendCANDataBuffer[0];
                                    sendCANDataBuffer.RemoveAt(0);
                                }

                                if (tmpData.CAN == (settings.ChannelNrOffset + 1))
                                {
                                    // Flashing? Differentiate send types
                                    if (tmpData.Ident == 0x3f4) { bDownloadActive = true; }
                                    // With NrOfRepetition 3, a message that never gets a reply is
                                    // sent 3 times, because each timeout lowers the count 3→2→1→0
                                    // and the error is logged at 0. A value of 0 gives exactly one
                                    // send.
                                    if (bDownloadActive || settings.RepeaterMode)
                                    {
                                        nofTxTries = 0;
                                    }
                                    else
                                    {
                                        nofTxTries = settings.NrOfRepetition;
                                    }

                                    doSend = true;
                                    break;
                                }
                            }
                        }

                        // Send
                        if (doSend)
                        {
                            if (tmpData.CAN == (settings.ChannelNrOffset + 1))
                            {
                                // Download sends use block length 1 and need no reply, so the next
                                // message can go out on the next iteration.
                                if (bDownloadActive)
                                {
                                    hwInterface.SendMessage(tmpData, false, 1, settings.RepeaterMode);
                                    waitingForReply = false;
                                }
                                else
                                {
                                    // An ordinary send asks for a reply and uses the configured
                                    // block length. The reply deadline is now plus
                                    // TimeOutBetweenRepetitions.
                                    hwInterface.SendMessage(
                                        tmpData, true,
                                        settings.BlockLength,
                                        settings.RepeaterMode);
                                    timeout = Environment.TickCount + settings.TimeOutBetweenRepetitions;
                                    waitingForReply = settings.RepeaterMode == false;
                                }
                            }
                            else
                            {
                                // If a pending repeat no longer matches the current bus, it is
                                // dropped and the retry state is cleared.
                                doSend = false;
                                waitingForReply = false;
                                nofTxTries = 0;
                            }
                        }

                        // Flashing? Differentiate send types
                        if (tmpData.Ident != 0x3f4) { bDownloadActive = false; }

                        // When nothing was read and nothing was sent, a 1 ms sleep keeps the loop
                        // from spinning.
                        if (readState == CANRS232Errors.NoValidDataRead && doSend == false)
                        {
                            Thread.Sleep(1);
                        }
                    }

                    // Check for reply
                    if (waitingForReply && timeout < Environment.TickCount)
                    {
                        // After the deadline, a missing ReplyOK uses up one repeat. When none are
                        // left, the failure is counted, reported and recorded as lastReplyState.
                        if (replyState != CANRS232Errors.ReplyOK)
                        {
                            if (nofTxTries > 0) { nofTxTries--; }
                            if (nofTxTries == 0)
                            {
                                txErrorLevel++;
                                ErrorManager.Error(
                                    Properties.Resources.error_NoReply + ": " + Enum.GetName(typeof(CANRS232Errors), replyState),
                                    SwitchLevel.Info);

                                lastReplyState = replyState;
                                Thread.Sleep(10);
                            }
                        }
                        waitingForReply = false;
                    }
                    // ReplyOK can arrive through any read, even before the deadline. It ends the
                    // wait early and cancels the remaining repeats.
                    if (replyState == CANRS232Errors.ReplyOK)
                    {
                        waitingForReply = false;
                        replyState = CANRS232Errors.NoReplyFound;
                        lastReplyState = CANRS232Errors.ReplyOK;
                        nofTxTries = 0;
                    }
                }
                catch (Exception err)
                {
                    // Exceptions are logged and the loop continues, so a single failing iteration
                    // does not stop the worker.
                    ErrorManager.Exception(err, SwitchLevel.Info);
                }
            }
        }

        /// <summary>
        /// Returns false for any channel without accessing the hardware.
        /// </summary>
        protected override bool SetChipParameter(int channel)
        {
            return false;
        }

        /// <summary>
        /// Returns false for any channel without accessing the hardware.
        /// </summary>
        protected override bool GetChipParameter(int channel)
        {
            return false;
        }

        #endregion
    }
}
