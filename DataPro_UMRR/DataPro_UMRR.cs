/*
 * Feeds sensor data into a processing library loaded at run time through DataBlockAPI, then
 * republishes its detection results and the CAN messages it produces. There are two trigger paths.
 * In the raw-block path, umrrDataInput passes blocks to HandleUMRRData, which queues them per
 * frame, and CheckAndProcessQueue and HandlePendingData hand a finished frame to the background
 * worker, which runs ProcessUMRRData. In the CAN path, canDataInput_GotNewDataEvent buffers
 * messages until CheckCANTrigger matches one, and the worker then runs ProcessCANDataList. The
 * worker runs one job at a time: areProccessBlocking is taken before each start and released in
 * RunWorkerCompleted, and mreCANDataToProcessList holds new CAN input back while the worker reads
 * canDataToProcessList. Sync events other than NewData clear all queues. Settings must be assigned
 * before InitModule runs.
 */
using SmartFrame.App.Module;
using SmartFrame.App.Module.DataPro;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Forms.Controller;
using SmartFrame.Generic.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.App.Forms;
using System.Threading;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public class DataPro_UMRR : IOModule, IDataProcessor, IReceiveCommand
    {
        #region fields

        //constants
        private const UInt64 UndefinedFrame = 0x0100000000;

        //data interfaces
        private TDataSource<PLL_OUTPUT> pllDataOutput;
        /// <summary>
        /// Registered as an output interface, but this class never raises data on it.
        /// </summary>
        private TDataSource<TRACKING_OUTPUT> trackingDataOutput;
        private TDataSource<SFCommand> commandOutput;

        private DataBlockAPI dataBlock;
        /// <summary>
        /// Built once in the constructor around dataBlock and raised unchanged for every result, so
        /// receivers read the current output from dataBlock itself.
        /// </summary>
        private DataEventArgs dataEventArgs;

        private UMRRSettings settings;

        #endregion

        #region common
        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // The handlers are detached from the previous settings object first, so replacing
                // settings never leaves two subscriptions that both react to property changes.
                if (settings != null)
                {
                    settings.DLLChosenEvent -= DLLChosenEventHandler;
                    settings.PropertyChanged -= settings_PropertyChanged;
                }
                settings = (UMRRSettings)value;
                if (settings != null)
                {
                    settings.DLLChosenEvent += DLLChosenEventHandler;
                    settings.PropertyChanged += settings_PropertyChanged;
                    // Stores the configured path unresolved; LoadDLL later turns a relative path
                    // into an absolute one when RelativeDLLPath is set.
                    dataBlock.DLLPath = settings.DataBlockDLL;
                    settings.ResetCommandString = settings.ResetCommandString; //forced because report is needed
                    dataBlock.Settings = settings;
                }
            }
        }

        /// <summary>
        /// Raw-block input; up to five sources may feed it, and every block goes through
        /// umrrDataInput_GotNewDataEvent.
        /// </summary>
        DetectionInputSink umrrDataInput = new DetectionInputSink();
        TDataSource<DETECTION_OUTPUT> umrrDataOutput = new TDataSource<DETECTION_OUTPUT>();
        /// <summary>
        /// CAN input; it buffers up to 1000 items, which are either handled per event in CAN
        /// trigger mode or drained in bulk by ProcessInputCANData before each raw-data run.
        /// </summary>
        TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        TDataSource<SFDataItem> canDataOutput = new TDataSource<SFDataItem>();
        /// <summary>
        /// Receives the messages returned by GetSFData_debug, kept apart from the regular CAN
        /// output.
        /// </summary>
        TDataSource<SFDataItem> canDataOutput_debug = new TDataSource<SFDataItem>();

        /// <summary>
        /// CreateDataInterfaces
        /// </summary>
        public override void CreateDataInterfaces()
        {
            string module = this.GetType().Name;

            // Each interface is added to dataInterfaces and tagged with this module's type name so
            // the framework can connect it; the event handlers are attached here rather than in
            // the constructor.
            dataInterfaces.Add(umrrDataInput);
            umrrDataInput.module = module;
            umrrDataInput.MaxBufferSize = 0;
            umrrDataInput.MaxNrDataSources = 5;
            umrrDataInput.GotNewDataEvent += umrrDataInput_GotNewDataEvent;

            dataInterfaces.Add(umrrDataOutput);
            umrrDataOutput.module = module;
            umrrDataOutput.MaxBufferSize = 1;

            dataInterfaces.Add(dataInput);
            dataInput.module = module;
            dataInput.MaxNrDataSources = 5;
            dataInput.MaxBufferSize = 1000;
            dataInput.GotNewDataEvent += canDataInput_GotNewDataEvent;

            dataInterfaces.Add(canDataOutput);
            canDataOutput.module = module;
            canDataOutput.MaxBufferSize = 1500;

            // PLL results are raised only when the processed cycle reports mode value 6; see
            // ProcessUMRRData.
            pllDataOutput = new TDataSource<PLL_OUTPUT>();
            pllDataOutput.module = module;
            dataInterfaces.Add(pllDataOutput);

            trackingDataOutput = new TDataSource<TRACKING_OUTPUT>();
            trackingDataOutput.module = module;
            dataInterfaces.Add(trackingDataOutput);

            commandOutput = new TDataSource<SFCommand>();
            commandOutput.module = module;
            dataInterfaces.Add(commandOutput);

            dataInterfaces.Add(canDataOutput_debug);
            canDataOutput_debug.MaxBufferSize = 1500;
        }

        protected override void CreateMenuItemList()
        {
            // This module contributes no menu entries, so an empty list is created.
            tsmiList = new List<ToolStripMenuItem>();
        }

        public override bool InitModule()
        {
            // Dereferences settings, so the Settings property must be set before this call;
            // announcing the sensor ID with a StartMonitoring sync tells downstream modules which
            // sensor the coming data belongs to.
            base.InitModule();
            // send initial SensorID-Message
            umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(settings.SensorID, SyncType.StartMonitoring));

            return true;
        }

        /// <summary>
        /// Both flags start true so that the first worker run performs a setup call; they are
        /// cleared inside backgroundWorker_DoWork.
        /// </summary>
        private bool networkIDChanged = true;
        private bool heatMapTypeChanged = true;

        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change notification without a property name carries no information here and is
            // ignored.
            if (string.IsNullOrWhiteSpace(e.PropertyName))
                return;

            switch (e.PropertyName)
            {
                case "SensorID":
                    // A new sensor ID is announced at once, because HandleUMRRData and
                    // ProcessUMRRData filter blocks by this ID from the next block onwards.
                    umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(settings.SensorID, SyncType.StartMonitoring));
                    break;

                case "NetworkID":
                    // Only sets a flag; the library is reconfigured on the worker thread at the
                    // start of the next processing run, not on the thread that changed the
                    // setting.
                    networkIDChanged = true;
                    break;

                case "HeatmapType":
                    heatMapTypeChanged = true;
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// common_GotNewDataEvent
        /// </summary>
        /// <param name="e"></param>
        private void common_GotNewDataEvent(DataEventArgs e)
        {
            // A new file, start of monitoring or knock-out also reinitialises the library and
            // forwards the sync to the outputs, while StartFrame and PlayBackTo only drop buffered
            // data, so stale frames are not mixed with data after the jump.
            switch (e.SyncType)
            {
                case SyncType.NewFile:
                case SyncType.StartMonitoring:
                case SyncType.KnockOut:
                    // Waits up to 10 seconds for any running worker job to finish, so the library
                    // is not reset in the middle of processing; after a timeout it carries on
                    // anyway.
                    HMIUtil.BlockingWaitFor(() => { return boReady; }, 10000);
                    dataBlock.NewReplayFileInit(true);
                    umrrDataOutput.RaiseNewDataEvent(e);
                    canDataOutput.RaiseNewDataEvent(e);
                    commandOutput.RaiseNewDataEvent(e);
                    // Forced back to ready even if the wait timed out, so a stuck flag cannot
                    // block every later reset.
                    boReady = true;

                    canDataToProcessList.Clear();
                    commandsToProcessList.Clear();

                    // With no frame selected, the next qualifying block in HandleUMRRData starts a
                    // new frame.
                    currentFrameForProcessing = UndefinedFrame;
                    rawDataForFrameProcessing.Clear();
                    rawDataProcessingQueue.Clear();
                    dataBlock.ResetLastTimeStamp();
                    break;

                case SyncType.StartFrame:
                case SyncType.PlayBackTo:
                    canDataToProcessList.Clear();
                    commandsToProcessList.Clear();

                    currentFrameForProcessing = UndefinedFrame;
                    rawDataForFrameProcessing.Clear();
                    rawDataProcessingQueue.Clear();
                    dataBlock.ResetLastTimeStamp();
                    break;

                default:
                    break;
            }
        }

        #endregion common

        #region branch UMRR

        /// <summary>
        /// Cleared by HandlePendingData when a raw-data job starts and set again when the worker
        /// completes; common_GotNewDataEvent waits on it.
        /// </summary>
        private bool boReady = true;
        /// <summary>
        /// Starts signalled; every worker start first takes it, and RunWorkerCompleted releases it,
        /// so at most one job is outstanding at any moment.
        /// </summary>
        AutoResetEvent areProccessBlocking = new AutoResetEvent(true);
        //implementation for processing raw data 

        DETECTION_INPUT detection_input = new DETECTION_INPUT();
        /// <summary>
        /// These output structures are passed by ref to DoDataProcessing and reused on every cycle
        /// instead of being reallocated.
        /// </summary>
        DETECTION_OUTPUT detection_output = new DETECTION_OUTPUT();

        PLL_OUTPUT pll_output = new PLL_OUTPUT();
        TRACKING_OUTPUT tracking_output = new TRACKING_OUTPUT();

        DEBUG_PLOTLINES_DATA2 debug_plotlines = new DEBUG_PLOTLINES_DATA2();

        /// <summary>
        /// Sync message that is written to the CAN output before each run when
        /// SendSyncBeforeProcessing is set; a message with ident 0x2FF returned by the library
        /// replaces it.
        /// </summary>
        private SFDataItem lastSync;
        /// <summary>
        /// Serialises raw-block handling, so the queue fields are not changed by two sources at
        /// once.
        /// </summary>
        object bgwLock = new object();
        BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// DataPro_UMRR
        /// </summary>
        public DataPro_UMRR()
        {
            dataBlock = new DataBlockAPI();
            dataEventArgs = new DataEventArgs(dataBlock);
            // The completed handler must be attached, because it is the only place that releases
            // areProccessBlocking.
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            canDataOutput_debug.Name = "Raw->CANData";
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // Setting this flag makes any worker job that has not yet started return at once; the
            // loop then pumps window messages so the worker's completion can be delivered, and the
            // library is disposed only after the worker is idle.
            dataBlock.DLLLoadFailed = true;
            while (backgroundWorker.IsBusy)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            dataBlock.Dispose();
            base.Dispose();
        }


        /// <summary>
        /// DLLChosenEventHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DLLChosenEventHandler(object sender, EventArgs e)
        {
            LoadDLL();
        }

        /// <summary>
        /// LoadDLL
        /// </summary>
        /// <returns></returns>
        private bool LoadDLL()
        {
            // Without RelativeDLLPath the configured path is used as it is.
            dataBlock.DLLPath = settings.DataBlockDLL;

            if (settings.RelativeDLLPath)
            {
                // A bare file name is placed next to the entry assembly; for example, with the
                // application in C:\App, "x.dll" becomes C:\App\x.dll.
                if (settings.DataBlockDLL.LastIndexOf(@"\") < 0)
                {
                    dataBlock.DLLPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), settings.DataBlockDLL);
                }
                else
                {
                    // With a directory part, only the directory is resolved against the
                    // application folder and normalised, then the file name is appended; for
                    // example, "..\lib\x.dll" from C:\App gives C:\lib plus "\x.dll", which is
                    // C:\lib\x.dll.
                    string pathToDLL = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), settings.DataBlockDLL.Substring(0, settings.DataBlockDLL.LastIndexOf(@"\"))));
                    dataBlock.DLLPath = pathToDLL + settings.DataBlockDLL.Substring(settings.DataBlockDLL.LastIndexOf(@"\"));
                }
            }

            // Buffered CAN messages are dropped so the newly loaded library does not receive input
            // collected for the previous one.
            canDataToProcessList.Clear();
            return dataBlock.LoadDll();
        }

        /// <summary>
        /// umrrDataInput_GotNewDataEvent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void umrrDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {

            // Raw blocks are ignored while recording if so configured, and also when processing is
            // driven by the update timer.
            if (Controller.Instance.Recording && settings.DoNotProcessWhileRecording)
                return; //while recording there is no need for realtime dataprocessing...
            if (settings.DataProcessingTrigger == UpdateViewBy.UpdateTimer)
                return;
            if (e.SyncType == SyncType.NewData)
            {
                // The NewFrame answer is given only when HandleUMRRData handed a frame to
                // processing.
                lock (bgwLock)
                {
                    if (HandleUMRRData(e.NewData as DETECTION_INPUT))
                        e.SyncAwnser = SyncAwnserType.NewFrame;
                }
            }
            else
            {
                common_GotNewDataEvent(e);
            }
        }

        /// <summary>
        /// canDataInput_GotNewDataEvent
        /// </summary>
        private void canDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {

            // Sync events first reset the buffers, then flow into the same checks; only events
            // whose NewData is an SFDataItem continue, and only in CAN trigger mode.
            if (e.SyncType != SyncType.NewData)
            {
                common_GotNewDataEvent(e);
            }
            var canInput = e.NewData as SFDataItem;
            if (canInput == null || settings.ProcessTriggerMode != UMRRSettings.ProcessTriggerModes.CANData)
                return;

            // Blocks while a worker job is copying and sending canDataToProcessList (reset below,
            // set again in ProcessCANDataList), so no message is added to the list while it is
            // being read.
            mreCANDataToProcessList.WaitOne();
            // Messages with ident 1010 go to the command list, the same list that ReceiveCommand
            // fills, and are sent after the regular CAN data.
            if (canInput.Ident == 1010)
            {
                lock (commandsToProcessList)
                    commandsToProcessList.Add(canInput);
            }
            else if (CheckCANTrigger(canInput))
            {

                // A trigger message waits for any previous job to finish, then closes the CAN gate
                // and starts the worker with the trigger message as its argument.
                areProccessBlocking.WaitOne();

                mreCANDataToProcessList.Reset();
                HelperMethods.Instance.CheckForInvokationAndRunBGW(backgroundWorker, canInput);
                e.SyncAwnser = SyncAwnserType.NewFrame;
            }
            else
            {
                // A message that is not a trigger is buffered and sent to the library on the next
                // triggered run.
                canDataToProcessList.Add(canInput);
            }
        }

        /// <summary>
        /// CheckCANTrigger
        /// </summary>
        /// <param name="sfDataItem"></param>
        /// <returns></returns>
        private bool CheckCANTrigger(SFDataItem sfDataItem)
        {
            // A channel setting of -1 accepts any channel; otherwise both the channel and the
            // identifier must match.
            if (settings.SelectedCANTriggerSettings.CANChannelNr != -1 && settings.SelectedCANTriggerSettings.CANChannelNr != (int)sfDataItem.CAN)
                return false;
            if ((UInt32)sfDataItem.Ident != settings.SelectedCANTriggerSettings.IdentifierUInt)
                return false;
            // Without a mode-signal check, a matching identifier is enough to trigger.
            if (!settings.SelectedCANTriggerSettings.CheckModeSignal)
                return true;
            // The signal must lie within the received bytes and within the eight bytes read below.
            if (sfDataItem.DataLength < (settings.SelectedCANTriggerSettings.EndByte + 1) || settings.SelectedCANTriggerSettings.EndByte > 7)
                return false;

            // On a little-endian host data byte 0 is the lowest byte of this value, so bit
            // positions count up from byte 0.
            Int64 data = BitConverter.ToInt64(sfDataItem.Data, 0);

            int startbit = settings.SelectedCANTriggerSettings.StartByte * 8 + settings.SelectedCANTriggerSettings.StartBit;
            int endbit = settings.SelectedCANTriggerSettings.EndByte * 8 + settings.SelectedCANTriggerSettings.EndBit;

            // Extracts the bit field from startbit to endbit and compares it with ModeSignalValue.
            // For example, StartByte 1, StartBit 2, EndByte 1, EndBit 5 gives startbit 10 and
            // endbit 13, so four bits are taken with mask 2^4 - 1 = 15 from (data >> 10).
            return (int)((data >> startbit) & (HelperMethods.Instance.Power(2, endbit - startbit + 1) - 1L)) == settings.SelectedCANTriggerSettings.ModeSignalValue;
        }

        /// <summary>
        /// HandleUMRRData
        /// </summary>
        /// <param name="newData"></param>
        /// <returns></returns>
        private bool HandleUMRRData(DETECTION_INPUT newData)
        {
            // Returns true only when queue processing handed a frame to the worker.
            if (newData == null)
                return false;

            // Cycle start and end blocks, and sensor blocks for another sensor ID, are released at
            // once and never queued.
            if (BlockDescriptor.IsStartCycleBlock(newData.s_datablock_descriptor) ||
                BlockDescriptor.IsEndCycleBlock(newData.s_datablock_descriptor) ||
                (BlockDescriptor.IsSensorBlock(newData.s_datablock_descriptor) && settings.SensorID != BlockDescriptor.GetSensorID(newData.s_datablock_descriptor)))
            {
                newData.Unlock();
                return false;
            }

            DETECTION_INPUT currentRawData = null;

            try
            {
                // The block is cloned before Unlock, so the queued copy stays valid after the
                // source releases its buffer.
                currentRawData = (DETECTION_INPUT)newData.Clone();
                newData.Unlock();

                // Blocks that are not sensor blocks return here, but the finally clause still
                // queues them; CheckAndProcessQueue later uses them as aux frames.
                if (!BlockDescriptor.IsSensorBlock(currentRawData.s_datablock_descriptor))
                    return false;

                // A sensor block that is not a module port descriptor starts queue processing;
                // because a return value is computed before finally runs, the block itself is
                // queued only after this pass.
                if (!BlockDescriptor.IsModulePortDescriptor(currentRawData.s_datablock_descriptor))
                    return CheckAndProcessQueue();

                byte frameDelay = BlockDescriptor.getFrameDelay(currentRawData);
                // Blocks below the minimum frame delay are dropped; clearing currentRawData keeps
                // them out of the queue in the finally clause.
                if (frameDelay < settings.MinFrameDelay)
                {
                    //die Field of Vision wird erst bei einem höheren Frame delay verwendet
                    currentRawData = null;
                    return false;
                }

                UInt64 frameCounter = BlockDescriptor.getRefFrameCounter(currentRawData);
                // With no frame selected, only a block whose delay equals MinFrameDelay exactly
                // may start a new frame; blocks with a larger delay are dropped until that
                // happens.
                if (UndefinedFrame == currentFrameForProcessing)
                {
                    if (frameDelay > settings.MinFrameDelay)
                    {
                        //auch wenn kein Frame verarbeitet wird soll ab frame delay verarbeitet werden
                        currentRawData = null;
                        return false;
                    }

                    currentFrameForProcessing = frameCounter;
                }

                // CompareFrameCounter is negative for a block older than the current frame, and
                // such blocks are dropped.
                int frameCounterDifference = BlockDescriptor.CompareFrameCounter(frameCounter, currentFrameForProcessing);
                if (0 > frameCounterDifference)
                {
                    currentRawData = null;
                    return false;   //wegschmeißen
                }

                // For example, with the current frame at 100, a block at 103 and MaxFrameDelay 2,
                // the difference 3 forces the current frame to be processed even if it is
                // incomplete.
                if (frameCounterDifference > this.settings.MaxFrameDelay)
                    return CheckAndProcessQueue(true);

                return false;
            }
            catch
            { }
            finally
            {
                if (currentRawData != null)
                    rawDataProcessingQueue.Add(currentRawData); //es wird immer auf die Queue angewendet
            }

            return false;
        }

        #region raw data processing queue
        //klasse für Verabeitung der Rohdaten
        List<DETECTION_INPUT> rawDataProcessingQueue = new List<DETECTION_INPUT>();
        /// <summary>
        /// Blocks collected for the frame that the next worker job will process; HandlePendingData
        /// passes a copy to the worker and then clears this list.
        /// </summary>
        List<DETECTION_INPUT> rawDataForFrameProcessing = new List<DETECTION_INPUT>();
        /// <summary>
        /// Counter of the frame being collected, or UndefinedFrame when none is selected.
        /// </summary>
        UInt64 currentFrameForProcessing = UndefinedFrame;      //frame welcher im Moment verarbeitet wird
        /// <summary>
        /// Command messages for the library; locked because ReceiveCommand and the CAN handler add
        /// to it from other threads than the worker that sends it.
        /// </summary>
        List<SFDataItem> commandsToProcessList = new List<SFDataItem>();
        List<SFDataItem> canDataToProcessList = new List<SFDataItem>();
        /// <summary>
        /// Starts signalled; it is closed while a CAN-triggered job reads canDataToProcessList.
        /// </summary>
        ManualResetEvent mreCANDataToProcessList = new ManualResetEvent(true);

        /// <summary>
        /// CheckAndProcessQueue
        /// </summary>
        /// <returns></returns>
        private bool CheckAndProcessQueue(bool forceProcessing = false)
        {
            // Moves the blocks of the current frame from rawDataProcessingQueue into
            // rawDataForFrameProcessing, trims the queue, and starts processing when a block was
            // taken or forceProcessing is set; it then selects the next frame.
            bool canProcess = false;
            //passende frames herausgreifen

            bool processSelectedFrames = settings.MaxFrameDelay == 0 || 0 > rawDataForFrameProcessing.FindIndex((DETECTION_INPUT d) => { return BlockDescriptor.IsSensorBlock(d.s_datablock_descriptor) && (!BlockDescriptor.IsModulePortSelector(d.s_datablock_descriptor.sensorID) || settings.MinFrameDelay < BlockDescriptor.getFrameDelay(d)); }); //wenn bereits ein Frame im Processing Stream ist wird nichts herausgegriffen

            for (int i = 0; i < rawDataProcessingQueue.Count; i++)
            {
                _DATABLOCK_DESCRIPTOR curDesc = (_DATABLOCK_DESCRIPTOR)rawDataProcessingQueue[i].s_datablock_descriptor;
                // An end-of-cycle block closes a group: the aux frames queued before it are taken.
                if (BlockDescriptor.IsEndCycleBlock(curDesc) && processSelectedFrames)
                {
                    TakeAuxFramesForProcessing(i);
                    processSelectedFrames = false;
                }
                else if (BlockDescriptor.IsSensorBlock(curDesc) && !BlockDescriptor.IsStartCycleBlock(curDesc))
                {
                    // Sensor blocks that are not port selectors belong to the frame directly;
                    // after RemoveAt, i-- keeps the loop from skipping the next element.
                    if (!BlockDescriptor.IsModulePortSelector(curDesc.sensorID))
                    {
                        rawDataForFrameProcessing.Add(rawDataProcessingQueue[i]);
                        rawDataProcessingQueue.RemoveAt(i);
                        i--;

                        canProcess = true;
                    }
                    else
                    {
                        // A newer frame ends collection for the current one; the aux frames before
                        // it are taken, and it stays queued for a later pass.
                        int diff = BlockDescriptor.CompareFrameCounter(BlockDescriptor.getRefFrameCounter(rawDataProcessingQueue[i]), currentFrameForProcessing);
                        if (0 < diff)
                        {
                            if (processSelectedFrames)
                                TakeAuxFramesForProcessing(i);
                            processSelectedFrames = false;

                            // Processing starts only once the newest frame is more than
                            // MaxFrameDelay ahead; otherwise the scan skips over it.
                            if (diff > this.settings.MaxFrameDelay)
                            {
                                canProcess = true;
                                break;
                            }

                            continue;
                        }
                        else if (0 >= diff)
                        {
                            //current or older frame found -> take it on
                            if (diff == 0)
                                rawDataForFrameProcessing.Add(rawDataProcessingQueue[i]);

                            rawDataProcessingQueue.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }

            //take over non framesensorblocks of processed frame beginning from the back and remove staleblocks
            cleanQueue();

            // If no boundary was found during the scan, aux frames are taken from the whole queue.
            if (processSelectedFrames) //es wird evtl. vorausgegriffen
                TakeAuxFramesForProcessing(rawDataProcessingQueue.Count);

            canProcess |= forceProcessing;

            if (!canProcess)
                return false;

            //enterProcessing wenn irgendein data da ist verarbeiten
            HandlePendingData();
            // The next frame is the first remaining port-selector sensor block; if there is none,
            // UndefinedFrame lets HandleUMRRData select a new one.
            DETECTION_INPUT nextItem = rawDataProcessingQueue.Find((DETECTION_INPUT d) => { return !BlockDescriptor.IsEndCycleBlock(d.s_datablock_descriptor) && !BlockDescriptor.IsStartCycleBlock(d.s_datablock_descriptor) && BlockDescriptor.IsSensorBlock(d.s_datablock_descriptor) && BlockDescriptor.IsModulePortSelector(d.s_datablock_descriptor.sensorID); });
            currentFrameForProcessing = (null == nextItem) ? UndefinedFrame : BlockDescriptor.getRefFrameCounter(nextItem); //nächster Frame

            return canProcess;
        }

        /// <summary>
        /// TakeAuxFramesForProcessing
        /// </summary>
        /// <param name="upToQueueIndex"></param>
        private void TakeAuxFramesForProcessing(int upToQueueIndex)
        {
            // Scans backwards from just below upToQueueIndex, so the newest aux block of each
            // sensor ID wins. The blocks are copied without being removed from the queue, and
            // cleanQueue trims older duplicates later.
            List<UInt32> sensorIDs = new List<UInt32>();   //nur einen AuxFrame von jedem

            for (int i = upToQueueIndex - 1; 0 <= i; i--)
            {
                _DATABLOCK_DESCRIPTOR curDesc = (_DATABLOCK_DESCRIPTOR)rawDataProcessingQueue[i].s_datablock_descriptor;
                if (!BlockDescriptor.IsEndCycleBlock(curDesc) && !BlockDescriptor.IsStartCycleBlock(curDesc) && !BlockDescriptor.IsSensorBlock(curDesc) && !sensorIDs.Contains(curDesc.sensorID))
                {
                    rawDataForFrameProcessing.Add(rawDataProcessingQueue[i]);
                    sensorIDs.Add(curDesc.sensorID);
                }
            }
        }

        /// <summary>
        /// cleanQueue
        /// </summary>
        private void cleanQueue()
        {
            // Only the part of the queue in front of the first real sensor block is trimmed; if
            // there is no such block, the whole queue is trimmed.
            int closerIndex = rawDataProcessingQueue.FindIndex((DETECTION_INPUT d) => { return !BlockDescriptor.IsEndCycleBlock(d.s_datablock_descriptor) && !BlockDescriptor.IsStartCycleBlock(d.s_datablock_descriptor) && BlockDescriptor.IsSensorBlock(d.s_datablock_descriptor); });
            if (0 > closerIndex)
                closerIndex = rawDataProcessingQueue.Count;
            List<UInt32> sensorIDs = new List<UInt32>(); //nur einen AuxFrame von jedem

            // Going backwards, cycle blocks and older duplicates are removed, keeping only the
            // newest block per sensor ID; for example, [aux id 5 old, aux id 5 new, sensor]
            // becomes [aux id 5 new, sensor].
            for (int i = closerIndex - 1; 0 <= i; i--)
            {
                _DATABLOCK_DESCRIPTOR curDesc = (_DATABLOCK_DESCRIPTOR)rawDataProcessingQueue[i].s_datablock_descriptor;
                
                if (BlockDescriptor.IsEndCycleBlock(curDesc) || BlockDescriptor.IsStartCycleBlock(curDesc) || sensorIDs.Contains(curDesc.sensorID))
                    rawDataProcessingQueue.RemoveAt(i);
                else
                    sensorIDs.Add(curDesc.sensorID);
            }
        }

        /// <summary>
        /// HandlePendingData
        /// </summary>
        private void HandlePendingData()
        {
            // Nothing is started when no block was collected.
            if (0 < rawDataForFrameProcessing.Count)
            {
                areProccessBlocking.WaitOne();
                boReady = false;

                //set UMRR in blocking mode because of memory leaks
                HelperMethods.Instance.CheckForInvokationAndRunBGW(backgroundWorker, rawDataForFrameProcessing.ToList());
                rawDataForFrameProcessing.Clear();
            }
        }
        #endregion

        /// <summary>
        /// backgroundWorker_RunWorkerCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Also runs after a job that returned early or hit an exception, so the gate is always
            // released when a job ends.
            areProccessBlocking.Set();
            boReady = true;
        }

        /// <summary>
        /// backgroundWorker_DoWork
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A failed load, or Dispose, makes every job return before it touches the library.
            if (dataBlock.DLLLoadFailed)
                return;
            try
            {
                // Only one setup call is made per run; if both flags are set, the heatmap setup
                // follows on the next run.
                if (networkIDChanged)
                {
                    dataBlock.SetupProcessing(SETUP_PROCESSING_TRIGGER.SETUP_PROCESSING_TRIGGER_NETWORKID_CHANGED);
                    networkIDChanged = false;
                }
                else if (heatMapTypeChanged)
                {
                    dataBlock.SetupProcessing(SETUP_PROCESSING_TRIGGER.SETUP_PROCESSING_TRIGGER_HEATMAPTYPE_CHANGED);
                    heatMapTypeChanged = false;
                }

                // The argument type chooses the path: one block, a frame list from
                // HandlePendingData, or a CAN trigger message from the CAN handler.
                DETECTION_INPUT detection_input = e.Argument as DETECTION_INPUT;
                List<DETECTION_INPUT> detection_input_list = e.Argument as List<DETECTION_INPUT>;
                SFDataItem sfDataItem = e.Argument as SFDataItem;

                // The sync message is stamped with the timestamp of the incoming data, using the
                // first block for a list, and written ahead of the outputs of this run.
                if (settings.SendSyncBeforeProcessing)
                {
                    if (lastSync == null)
                        lastSync = new CANData { Ident = 0x2FF };

                    if (detection_input != null)
                        lastSync.HostTime = detection_input.s_datablock_descriptor.timestamp_value;
                    else if (sfDataItem != null)
                        lastSync.HostTime = sfDataItem.HostTime;
                    else if (detection_input_list != null && detection_input_list.Count > 0)
                        lastSync.HostTime = detection_input_list[0].s_datablock_descriptor.timestamp_value;
                    canDataOutput.InsertData(lastSync);
                }

                if (detection_input != null)
                {
                    // Pending CAN input is sent to the library before the raw blocks, so it is
                    // part of the same processing step.
                    ProcessInputCANData();
                    ProcessUMRRData(detection_input);
                }
                else if (detection_input_list != null)
                {
                    ProcessInputCANData();
                    ProcessUMRRData(detection_input_list);
                }
                else if (sfDataItem != null)
                {
                    ProcessCANDataList(sfDataItem);
                }
            }
            catch { }
        }

        /// <summary>
        /// ProcessInputCANData
        /// </summary>
        private void ProcessInputCANData()
        {
            // Sends items from the CAN input buffer to the library until the buffer is empty or
            // the library returns an error; exceptions end the loop silently.
            try
            {
                SFDataItem sfDataItem = null;
                while (dataInput.ProvideData(ref sfDataItem))
                {
                    if (dataBlock.SendSFData(sfDataItem) != (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// ProcessCANDataList
        /// </summary>
        /// <param name="sfDataItem"></param>
        private void ProcessCANDataList(SFDataItem sfDataItem)
        {
            Int64 referenceHostTime = 0;
            Int64 referenceHostTimeFreq = 0;
            // Evaluate reference time:
            // Use first time from canDataToProcessList if available, otherwise the next arriving timestamp from the CAN thread 
            if (canDataToProcessList.Count == 0 && referenceHostTime == 0)
            {
                referenceHostTime = sfDataItem.HostTime;
                referenceHostTimeFreq = sfDataItem.HostTimeFreq;
            }

            //Send data to aecDataBlock
            //and calculate additional camera output messages
            foreach (var item in canDataToProcessList)
            {
                // Use first time from canDataToProcessList as reference
                if (referenceHostTime == 0)
                {
                    referenceHostTime = item.HostTime;
                    referenceHostTimeFreq = item.HostTimeFreq;
                }

                // Update current time
                dataBlock.CurrentHostTimeStamp = item.HostTime;
                // Converts the counter to 100-nanosecond ticks; for example, HostTime 3,000,000 at
                // frequency 1,000,000 is 3 s, which is 30,000,000 ticks.
                dataBlock.CurrentHostTimeTicks = (Int64)((double)dataBlock.CurrentHostTimeStamp / (double)item.HostTimeFreq * 10000000.0f);

                if (dataBlock.SendSFData(item) != (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
                    break;
            }
            // Buffered messages are discarded even if sending stopped early on an error.
            canDataToProcessList.Clear();

            // Commands are sent after the CAN data, under the same lock that ReceiveCommand and
            // the input handler use.
            lock (commandsToProcessList)
            {
                foreach (var item in commandsToProcessList)
                {
                    if (dataBlock.SendSFData(item) != (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
                        break;
                }
                commandsToProcessList.Clear();
            }

            // add last CAN item to next time
            int messageCount = sfDataItem.FileTime;
            // The trigger message stays buffered, so it is sent at the start of the next run and
            // becomes that run's reference time.
            canDataToProcessList.Add(sfDataItem);

            // Reopens the gate that canDataInput_GotNewDataEvent waits on, now that the buffer
            // holds only the trigger message.
            mreCANDataToProcessList.Set();

            // Detection and command outputs are raised only when the library reports that a
            // processing cycle took place.
            if (dataBlock.DoDataProcessingCANDataOnly(referenceHostTime, referenceHostTimeFreq, sfDataItem.HostTime))
            {
                detection_output.s_cycle_info = (OUTPUT_CYLCE_INFO)dataBlock.GetFieldData(UMRROutputDataTypes.DetectionData, "s_cycle_info");
                umrrDataOutput.RaiseNewDataEvent(dataEventArgs);
                commandOutput.RaiseNewDataEvent(dataEventArgs);
            }

            SFDataItem outputSFData = null;
            // Each returned message is stamped with the trigger's host time and the reference
            // frequency; a message with the sync ident is kept as lastSync instead of being
            // output.
            while (dataBlock.GetSFData(ref outputSFData) == (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
            {
                outputSFData.FileTime = messageCount;
                outputSFData.HostTimeFreq = referenceHostTimeFreq;
                outputSFData.HostTime = sfDataItem.HostTime;
                if (settings.SendSyncBeforeProcessing && outputSFData.Ident == 0x2FF)
                    lastSync = outputSFData.Clone() as SFDataItem;
                else
                {
                    canDataOutput.InsertData(outputSFData);
                    outputSFData = null;
                }
            }
            while (dataBlock.GetSFData_debug(ref outputSFData) == (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
            {
                outputSFData.FileTime = messageCount;
                outputSFData.HostTimeFreq = referenceHostTimeFreq;
                if (settings.SendSyncBeforeProcessing && outputSFData.Ident == 0x2FF)
                    lastSync = outputSFData.Clone() as CANData;
                else
                {
                    canDataOutput_debug.InsertData(outputSFData);
                    outputSFData = null;
                }
            }
        }

        /// <summary>
        /// ProcessUMRRData
        /// </summary>
        /// <param name="detection_input"></param>
        void ProcessUMRRData(DETECTION_INPUT detection_input)
        {
            // Wraps a single block in a list so both worker paths share one processing routine.
            List<DETECTION_INPUT> detection_input_list = new List<DETECTION_INPUT>();
            detection_input_list.Add(detection_input);
            ProcessUMRRData(detection_input_list);
        }

        //lastCycleNr aktualisieren, wenn ZielObjektlistenblock bearbeitet wird
        uint lastCycleNr = 0;
        /// <summary>
        /// Serialises processing runs, so the shared output structures and lastCycleNr are not
        /// changed by two runs at once.
        /// </summary>
        object lockObject = new object();
        /// <summary>
        /// ProcessUMRRData
        /// </summary>
        void ProcessUMRRData(List<DETECTION_INPUT> detection_input_list)
        {
            if (detection_input_list == null)
                return;
            lock (lockObject)
            {
                // Sensor blocks of other sensor IDs are removed; if nothing remains, no processing
                // call is made.
                detection_input_list.RemoveAll((DETECTION_INPUT di) => { return BlockDescriptor.IsSensorBlock(di.s_datablock_descriptor) && !(settings.SensorID == BlockDescriptor.GetSensorID(di.s_datablock_descriptor)); });
                if (detection_input_list.Count == 0)
                    return;

                // The tick frequency of the first block is stamped on every CAN message produced
                // in this run.
                Int64 hostTimeFreq = (Int64)detection_input_list[0].s_datablock_descriptor.timestamp_frequency;

                int status = dataBlock.DoDataProcessing(detection_input_list, ref detection_output, ref pll_output, ref tracking_output, ref debug_plotlines);

                // Status -2 ends the run before any output is raised or read back from the
                // library.
                if (status == -2)
                    return;
                if (status >= (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
                {
                    detection_output.s_cycle_info = (OUTPUT_CYLCE_INFO)dataBlock.GetFieldData(UMRROutputDataTypes.DetectionData, "s_cycle_info");

                    // Detection and command outputs are raised once per cycle count; PLL output is
                    // raised whenever the mode is 6, even for a repeated cycle.
                    if (CheckDoubleData(dataEventArgs))
                    {
                        umrrDataOutput.RaiseNewDataEvent(dataEventArgs);
                        commandOutput.RaiseNewDataEvent(dataEventArgs);
                    }
                    if (detection_output.s_cycle_info.u16_Mode == 6)
                    {
                        pllDataOutput.RaiseNewDataEvent(dataEventArgs);
                    }
                }

                SFDataItem outputSFData = null;
                // Drains the library's output until it stops returning success; messages with the
                // sync ident replace lastSync instead of being output.
                while (dataBlock.GetSFData(ref outputSFData) == (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
                {
                    if (settings.SendSyncBeforeProcessing && outputSFData.Ident == 0x2FF)
                        lastSync = outputSFData.Clone() as SFDataItem;
                    else
                    {
                        outputSFData.HostTimeFreq = hostTimeFreq;
                        canDataOutput.InsertData(outputSFData);
                        outputSFData = null;
                    }
                }
                while (dataBlock.GetSFData_debug(ref outputSFData) == (int)BlockConstants.BLOCK_ERROR.BLOCK_ERR_NONE)
                {
                    if (settings.SendSyncBeforeProcessing && outputSFData.Ident == 0x2FF)
                        lastSync = outputSFData.Clone() as CANData;
                    else
                    {
                        outputSFData.HostTimeFreq = hostTimeFreq;
                        canDataOutput_debug.InsertData(outputSFData);
                        outputSFData = null;
                    }
                }
            }
        }

        /// <summary>
        /// CheckDoubleData
        /// </summary>
        /// <param name="dataEventArgs"></param>
        /// <returns></returns>
        private bool CheckDoubleData(DataEventArgs dataEventArgs)
        {
            // Reports a cycle as new only when its count differs from the previous one. Because
            // lastCycleNr starts at 0, a first cycle whose count is 0 counts as a repeat.
            if (lastCycleNr == detection_output.s_cycle_info.u32_Cycle_Count)
                return false;
            lastCycleNr = detection_output.s_cycle_info.u32_Cycle_Count;
            return true;
        }

        #endregion branch UMRR


        #region implementation for tracking input


        /// <summary>
        /// ReceiveCommand
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public bool ReceiveCommand(object command)
        {
            // Only a TrackingCommand with a value is accepted; anything else returns false without
            // logging.
            TrackingCommand tc = command as TrackingCommand;
            if (tc == null || tc.Value == null)
                return false;

            string paramMessage = tc.Number.ToString() + " with Action " + tc.Action.ToString() + " to value " + tc.Value.ToString();

            try
            {
                int signvalue = 0;
                CANData cd = new CANData();
                // Data[2] marks how the value is encoded; a value of any other type leaves
                // signvalue at 0.
                if (tc.Value is System.Int32)
                {
                    signvalue = Convert.ToInt32(tc.Value);
                    cd.Data[2] = 0; //is Int32
                }
                else if (tc.Value is System.Single)
                {
                    signvalue = CalcUtil.Float2FloatSMS(Convert.ToSingle(tc.Value));
                    cd.Data[2] = 1; //is Float16SMS
                }
                cd.Ident = 1010; //AEC/CAN sensor input
                cd.CAN = CommunicationUtils.VirtualChannel; //CAN network channel in aecDataBlock
                cd.DataLength = 8;
                cd.Data[0] = 0; //push
                cd.Data[1] = (byte)tc.Number;
                cd.Data[3] = (byte)tc.Action;

                // The 32-bit value is written low byte first into bytes 4 to 7; for example,
                // 0x01020304 gives 04 03 02 01.
                cd.Data[4] = (byte)(0x00FF & signvalue);
                signvalue = signvalue >> 8;
                cd.Data[5] = (byte)(0x00FF & signvalue);
                signvalue = signvalue >> 8;
                cd.Data[6] = (byte)(0x00FF & signvalue);
                signvalue = signvalue >> 8;
                cd.Data[7] = (byte)(0x00FF & signvalue);

                // The command is queued rather than sent; ProcessCANDataList passes it to the
                // library on the next CAN-triggered run.
                lock (commandsToProcessList)
                    commandsToProcessList.Add(cd);

                string message = "Tracking_Par_OK: " + settings.Name + ": Parameter received: " + paramMessage;
                LogFileManager.Instance.WriteToLogFile(message, SwitchLevel.Info);
            }
            catch (Exception ex)
            {
                // Errors are reported to the error manager and logged, and false is returned, so
                // the caller learns the command was not queued.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning);
                string message = "Tracking_Par_F: " + settings.Name + ": Error receiving Parameter: " + paramMessage;
                LogFileManager.Instance.WriteToLogFile(message, SwitchLevel.Info);
                return false;
            }
            return true;
        }
        #endregion

    }
}
