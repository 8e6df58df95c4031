/*
 * Records a stream of UMRR detection blocks into a binary file. The file starts with a 16-byte
 * header and continues as cycles, each framed by a leading 32-bit selector and a trailing 32-bit
 * size, with a metadata cycle summarizing the sensors written last. The prebuffer overrides keep
 * recent input in PreBuffer before recording; when a record starts, the header is written and
 * those items are replayed through HandleData, and each record loop iteration then passes the
 * newest input item the same way. HandleData classifies each block and either writes it into the
 * open cycle, buffers it in an open or queued cycle, or releases it, while per-sensor SensorData
 * tracks frame counters and the cycles each sensor still has open. currentCycle, CyclesToWrite,
 * SensorsOfFile, mpsdh and the timestamp fields are shared state that HandleData changes under
 * writeLock. Configured device commands can be raised on the command output at record start and
 * stop, and repeatedly from a timer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using SmartFrame.App.Forms.Controller;
using SmartFrame.App.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Modules.File.RawDataSink.Properties;
using SmartFrame.App.Settings.Module.File;

namespace SmartFrame.Modules.File.RawDataSink
{
    public class File_RawDataSink : FileSinkModulePreBuffer
    {
        /// <summary>
        /// Major and minor are written as the first two 32-bit integers of every file by
        /// WriteFileDescriptor.
        /// </summary>
        private const int CurrentMajorVersion = 2;
        private const int CurrentMinorVersion = 0;
        private static Version CurrentFileVersion = new Version(CurrentMajorVersion, CurrentMinorVersion);

        /*! Don't change signature order. Due to backwards compatibility, type can be read before the source is known */
        private DetectionInputSink umrrDataInput = new DetectionInputSink();
        /// <summary>
        /// Output on which SendSMSCommand raises the configured device commands.
        /// </summary>
        private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();
        /// <summary>
        /// Most recent item fetched by GetNewData; AddNewDataToPreBuffer and OnRecordLoop hand it
        /// on, and once it is in PreBuffer or passed to HandleData, releasing it is up to them.
        /// </summary>
        private DETECTION_INPUT umrrInputData;
        /*! Collection of DETECTION_INPUT containing data received in the prebuffer time interval right before the record was started */ 
        private List<DETECTION_INPUT> PreBuffer;
        /*! First timestamp of meta data descriptor */
        private long firstTimeStamp;
        /// <summary>
        /// Largest block timestamp written so far; CheckGapTimeout measures gaps against it and the
        /// metadata cycle is stamped with it.
        /// </summary>
        private long lastTimeStamp;
        /*! First timestampfrequency of meta data descriptor */
        private long firstTimeStampFreq;
        /*! BinaryWriter to write all UMRR data into file */
        private BinaryWriter fileWriter;
        /// <summary>
        /// Serializes HandleData so the cycle state and the file position are changed by one caller
        /// at a time.
        /// </summary>
        private object writeLock;
        /// <summary>
        /// Per-sensor framing state keyed by the block selector; its count also sizes the metadata
        /// payload.
        /// </summary>
        private Dictionary<uint, SensorData> SensorsOfFile;
        /// <summary>
        /// Cycles whose blocks arrived while another cycle was still open; UpdateCycleQueue starts
        /// them in FIFO order once currentCycle is closed.
        /// </summary>
        private Queue<CycleItem> CyclesToWrite;
        /// <summary>
        /// Cycle whose leading selector is already in the file and whose size trailer is not yet
        /// written; null between cycles.
        /// </summary>
        private CycleItem currentCycle;
        /// <summary>
        /// Its CycleSelector collects the OR of the selectors of every cycle closed with a size
        /// trailer and is written into the metadata cycle.
        /// </summary>
        private ModulePortSequenceDescriptorHeader mpsdh;

        /// <summary>
        /// Only the collections, the command objects and the timer are created here; the settings
        /// object arrives later through Settings.
        /// </summary>
        public File_RawDataSink() : base()
        {
            PreBuffer = new List<DETECTION_INPUT>();
            writeLock = new object();
            SensorsOfFile = new Dictionary<uint, SensorData>();
            CyclesToWrite = new Queue<CycleItem>();

            FileExtensions = new string[] { SMSFiles.ENDING_UMRR2 };

            sfCommandToSend = new SFCommand(SFCommandSwitch.CMD_SET);
            commandToSendEventArgs = new DataEventArgs(null);
            cycSendCommandTimer = new Timer();
            timingHelper = new RealTimeIO(false);
            FileNameChanged += File_FileNameChanged;
        }

        /// <summary>
        /// Type name cached on first use and given to both data interfaces as their module name.
        /// </summary>
        private string module
        {
            get
            {
                if (_module == null)
                {
                    _module = GetType().Name;
                }
                return _module;
            }
        }
        private string _module;
        private RawDataSinkSettings settings;
        /// <summary>
        /// Moves the PropertyChanged handler from the old settings object to the new one; a value
        /// that is not RawDataSinkSettings leaves settings null, and a non-null one also seeds
        /// fileName from NextRecordFileName.
        /// </summary>
        public override object Settings { get => settings; set
            {
                if (settings != null)
                {
                    settings.PropertyChanged -= settings_PropertyChanged;
                }
                settings = value as RawDataSinkSettings;
                base.Settings = settings;
                if (settings != null)
                {
                    fileName = settings?.NextRecordFileName;
                    settings.PropertyChanged += settings_PropertyChanged;
                }
            } 
        }

        public long RecordTimerFreq { get; set; }

        public long RecordTimerStart { get; set; }

        public override void CreateDataInterfaces()
        {
            umrrDataInput.module = module;
            dataInterfaces.Add(umrrDataInput);

            // The input keeps a buffer size of 0 outside recording; OnPreRecordBegin raises it to
            // 200 and StoppedCustom sets it back to 0.
            umrrDataInput.MaxBufferSize = 0;

            commandOutput.module = module;
            dataInterfaces.Add(commandOutput);
        }

        /// <summary>
        /// Closes the writer first, then detaches and disposes the settings, and finally calls the
        /// base Dispose.
        /// </summary>
        public override void Dispose()
        {
            DisposeWriter();
            if (settings != null)
            {
                settings.PropertyChanged -= settings_PropertyChanged;

                settings.disposeSettings();
                settings = null;
            }
            base.Dispose();

        }

        /// <summary>
        /// Flushes, closes and nulls the writer, so a second call does nothing; StoppedCustom tests
        /// fileWriter for null to see whether a file is still being written.
        /// </summary>
        private void DisposeWriter()
        {
            if (fileWriter != null)
            {
                fileWriter.Flush();
                fileWriter.Close();
                fileWriter.Dispose();
                fileWriter = null;
            }
        }

        /// <summary>
        /// Builds a single menu entry labelled Raw whose tag carries its MenuItemHandling.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            tsmiList = new List<System.Windows.Forms.ToolStripMenuItem>();
            var tsmi = new System.Windows.Forms.ToolStripMenuItem
            {
                Text = "Raw",
                Size = new System.Drawing.Size(40, 25),
                Tag = new MenuItemHandling(MenuSwitch.HIDE, MenuSwitch.NONE, 0)
            };

            tsmiList.Add(tsmi);
        }

        public override string FileExtension => SMSFiles.ENDING_UMRR2;

        public override string[] FileExtensions { get; }

        public override bool ChooseFileToSave()
        {
            return ChooseFileToSave(SMSFiles.FILTER_UMRR2);
        }

        /// <summary>
        /// Framing state of one sensor: the selector it was first seen with, its last frame
        /// counter, whether its blocks carry module port descriptors, and the cycles holding its
        /// blocks that are not closed yet, oldest first.
        /// </summary>
        class SensorData
        {
            public uint SensorID;
            public uint refSelector;
            public UInt64 currentFrame;
            public List<CycleItem> openCycles = new List<CycleItem>();
            public bool isMultiBlock;
            public ModulePortSequenceDescriptor mpsd;

            public static SensorData Create(DETECTION_INPUT di)
            {
                // A sensor block shorter than 4 words yields null; the caller then drops the
                // block and stores no sensor for it.
                if (!BlockDescriptor.IsSensorBlock(di.s_datablock_descriptor) || 4 > di.u16_datablock.Length)
                    return null;

                SensorData res = new SensorData();

                res.SensorID = BlockDescriptor.GetSensorID(di.s_datablock_descriptor);
                res.refSelector = BlockDescriptor.GetSelector(di.s_datablock_descriptor);
                res.isMultiBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);

                // Only module port blocks supply a frame counter and frame delay from their
                // payload; other sensors keep the default values.
                if (res.isMultiBlock)
                {
                    res.currentFrame = BlockDescriptor.getFrameCounter(di.u16_datablock);
                    res.mpsd.MaxFrameDelay = BlockDescriptor.getFrameDelay(di.u16_datablock);
                }

                return res;
            }

            /// <summary>
            /// Called only when openCycles is not empty, and it works on the newest open cycle. On
            /// a multi-block sensor, a module port block with the same frame counter extends that
            /// cycle and returns null. Any other block marks that cycle complete and starts a new
            /// cycle for itself, which is appended to openCycles and returned for the caller to
            /// queue. Example: frames 7, 7, 8 give one cycle holding both frame-7 blocks and a new
            /// cycle for frame 8.
            /// </summary>
            public CycleItem AddDataBlock(DETECTION_INPUT di)
            {
                CycleItem res = openCycles[openCycles.Count - 1];

                bool newMpBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
                // A block without a module port descriptor has no counter, so it counts as the
                // next frame.
                UInt64 newFrameCtr = newMpBlock ? BlockDescriptor.getFrameCounter(di.u16_datablock) : currentFrame + 1;
                res.complete = !isMultiBlock || !newMpBlock || newFrameCtr != currentFrame;

                currentFrame = newFrameCtr;

                if (!res.complete)
                {
                    res.BlocksToWrite.Add(di);
                    return null;
                }
                // A block that cannot start a cycle is released and null is returned, leaving the
                // previous cycle marked complete.
                res = CycleItem.Create(di.s_datablock_descriptor);
                if (res == null)
                {
                    di.Unlock();
                    return null;
                }
                res.BlocksToWrite.Add(di);
                openCycles.Add(res);
                return res;
            }
        }
        /// <summary>
        /// One file cycle. It holds the selector written at its head, the OR of the selectors
        /// actually written, the timestamp of the block that opened it, its byte count since the
        /// head, and blocks buffered until it is written.
        /// </summary>
        class CycleItem
        {
            public uint refSelector = 0;
            public uint currentSelector = 0;

            public long cycleTimeStamp = -1;
            public long cycleTFrequency = -1;

            /// <summary>
            /// Bytes of this cycle already in the file, counting the 4-byte head selector but not
            /// the trailer.
            /// </summary>
            public long dataSize = 0;

            public long startPosition;
            public List<DETECTION_INPUT> BlocksToWrite = new List<DETECTION_INPUT>();
            public bool complete = false;

            /// <summary>
            /// Releases every buffered block; the cycle object itself stays usable but empty.
            /// </summary>
            public void Free()
            {
                foreach (var item in BlocksToWrite)
                {
                    if (item != null)
                        item.Unlock();
                }
                BlocksToWrite.Clear();
            }
            /// <summary>
            /// Returns null for end-cycle and invalid descriptors, which callers treat as a block
            /// that cannot open a cycle. A start-cycle descriptor uses its raw sensorID as the head
            /// selector and starts with an empty written selector, so EndCycle rewrites the head
            /// when the written selectors differ. For other blocks both begin at the block's
            /// selector.
            /// </summary>
            public static CycleItem Create(_DATABLOCK_DESCRIPTOR descriptor)
            {

                if (BlockDescriptor.IsEndCycleBlock(descriptor) || !BlockDescriptor.IsValidBlockDescriptor(descriptor))
                    return null;

                CycleItem item = new CycleItem();

                if (BlockDescriptor.IsStartCycleBlock(descriptor))
                {
                    item.refSelector = descriptor.sensorID;
                    item.currentSelector = 0;
                } else
                {
                    item.refSelector= BlockDescriptor.GetSelector(descriptor);
                    item.currentSelector = item.refSelector;
                }

                item.cycleTimeStamp = descriptor.timestamp_value;
                item.cycleTFrequency = descriptor.timestamp_frequency;

                return item;
            }
        }

        /// <summary>
        /// Releases every prebuffered item before emptying the list; the reset override does the
        /// same.
        /// </summary>
        protected override bool OnPreBufferInit()
        {
            foreach(var item in PreBuffer)
            {
                if (item != null)
                    item.Unlock();
            }
            PreBuffer.Clear();
            return true;
        }

        protected override bool OnPreBufferReset()
        {
            return OnPreBufferInit();
        }

        protected override int GetPreBufferCount()
        {
            return PreBuffer.Count;
        }

        /// <summary>
        /// Drops and releases the oldest prebuffered item; an empty list is left as is.
        /// </summary>
        protected override void RemoveFirstPreBufferElement()
        {
            if (PreBuffer.Count == 0)
            {
                return;
            }
            
            if (PreBuffer[0] != null)
                PreBuffer[0].Unlock();

            PreBuffer.RemoveAt(0);
        }

        /// <summary>
        /// With the prebuffer disabled, the freshly fetched item is released at once and false is
        /// returned; otherwise it is appended to PreBuffer, which then holds it.
        /// </summary>
        protected override bool AddNewDataToPreBuffer()
        {
            if (settings.EnablePreBuffer == false)
            {
                umrrInputData?.Unlock();

                umrrInputData = null;
                return false;
            }

            // NOTE: It is expected that the current buffer is not empty
            if (umrrInputData != null)
                PreBuffer.Add(umrrInputData);
            return true;
        }

        /// <summary>
        /// Indexes PreBuffer[0], so it needs a non-empty list; a null entry reads as timestamp 0.
        /// </summary>
        protected override long GetTimeStampFirstPreBufferElement()
        {
            var newData = PreBuffer[0];
            return (newData != null) ? newData.s_datablock_descriptor.timestamp_value : 0;
        }

        protected override long GetTimeStampNewData()
        {
            var newData = umrrInputData;
            return (newData != null) ? newData.s_datablock_descriptor.timestamp_value : 0;
        }

        /// <summary>
        /// Stores the fetched item in umrrInputData, where the prebuffer and record loop overrides
        /// pick it up.
        /// </summary>
        protected override bool GetNewData()
        {
            return umrrDataInput.ProvideData(ref umrrInputData, false);
        }

        /// <summary>
        /// Resets per-recording state before a file is opened. Timestamps go back to 0, which
        /// WriteBlock treats as unset; stale input is discarded, the input buffer is enlarged to
        /// 200 items, leftover cycles are released, sensors are forgotten and the summary selector
        /// is cleared.
        /// </summary>
        protected override bool OnPreRecordBegin(ref FileStream fs)
        {
            lastTimeStamp = 0;
            firstTimeStamp = 0;
            firstTimeStampFreq = 0;

            umrrDataInput.ClearBuffer();
            umrrDataInput.MaxBufferSize = 200;

            CleanCycles();
            CleanSensorData();

            mpsdh.CycleSelector = 0;

            return base.OnPreRecordBegin(ref fs);
        }

        /// <summary>
        /// Discards whatever the input has buffered up to this point.
        /// </summary>
        protected override bool OnPreRecordDone()
        {
            umrrDataInput.ClearBuffer();
            return true;
        }

        /// <summary>
        /// Start commands are sent only after the file is open and the header and prebuffer have
        /// been written.
        /// </summary>
        protected override bool OnRecordBegin(ref FileStream fs)
        {
            var ret = OnRecordBeginInternal(ref fs);
            if (ret == false)
                return ret;

            SendCommands(true);

            return true;
        }

        /// <summary>
        /// Also used by UpdateCycleQueue to open the next file of a continuous recording, so it
        /// sends no commands. After the base opens the stream, a new writer is attached and the
        /// 16-byte header written. Prebuffered items are then replayed through HandleData in
        /// arrival order, and the timing start stamp comes from the first of them, or from the
        /// current input item if there are none.
        /// </summary>
        bool OnRecordBeginInternal(ref FileStream fs)
        {
            var ret = base.OnRecordBegin(ref fs);
            if (ret == false)
                return ret;

            lastTimeStamp = 0;
            firstTimeStamp = 0;
            firstTimeStampFreq = 0;

            fileWriter = new BinaryWriter(fs);
            WriteFileDescriptor(fileWriter);

            if (settings.EnablePreBuffer == true && PreBuffer.Any())
            {
                timingHelper.HostTiming.BeginStampValue = GetTimeStampFirstPreBufferElement();
                foreach(var item in PreBuffer)
                    HandleData(ref fs, item);

                // The list is cleared without releasing its items, since each was handed to
                // HandleData.
                PreBuffer.Clear();
            } else
            {
                timingHelper.HostTiming.BeginStampValue = GetTimeStampNewData();
            }

            return ret;
        }

        /// <summary>
        /// With an open stream, the base is called with a null stream and the actual switch is
        /// deferred. SwitchFileOnNextCycle makes UpdateCycleQueue close this file and open the next
        /// one only when no cycle is open, so no cycle is split across two files.
        /// </summary>
        protected override bool OnContinuousRecordNextFile(ref System.IO.FileStream fs)
        {
            if (fs == null)
                return base.OnContinuousRecordNextFile(ref fs);

            {
                FileStream nullFs = null;
                base.OnContinuousRecordNextFile(ref nullFs);

                SwitchFileOnNextCycle = true;
            }

            return true;
        }

        /// <summary>
        /// Feeds the item last fetched by GetNewData into the cycle logic.
        /// </summary>
        protected override bool OnRecordLoop(ref FileStream fs)
        {
            HandleData(ref fs, umrrInputData);

            return true;
        }

        /// <summary>
        /// A null stream means no file is open, so only the writer is closed.
        /// </summary>
        protected override bool StoppedCustom(FileStream fs)
        {
            if (fs == null)
            {
                DisposeWriter();
                return true;
            }

            // The open cycle is written and closed and the queue discarded before the summary
            // block is written, so the summary always comes last in the file.
            if (currentCycle != null)
                currentCycle.complete = true;
            WritePendingData(fs);
            EndCycle(fs);
            CleanCycles();

            if (fileWriter != null)
            {
                // Written only while a writer exists, and before CleanSensorData, because its
                // payload lists every entry of SensorsOfFile.
                WriteMetaDataDescriptor(fs, MetaDataTypes.ModulePortSequenceDescriptorType);
                CleanSensorData();

                DisposeWriter();
            }

            // EndCycle and the write helpers can move the position back over discarded bytes, so
            // the file is cut at the current position to drop anything written past it.
            try
            {
                if (fs.CanWrite)
                    fs.SetLength(fs.Position);
            }catch { }

            // The cyclic command timer stops with the recording, and after-record commands are
            // sent only while the controller is monitoring.
            cycSendCommandTimer.Stop();
            if (Controller.Instance.Monitoring)
            {
                SendCommands(false);
            }
            umrrDataInput.MaxBufferSize = 0;
            return true;
        }

        /*!
         * Clean all cycle buffers
        */
        void CleanCycles()
        {
            // Releases the blocks of the current cycle and of every queued cycle and empties each
            // sensor's open-cycle list; the finally block empties the queue even if releasing
            // throws.
            if (currentCycle != null)
            {
                currentCycle.Free();
                currentCycle = null;
            }
            try
            {
                foreach (CycleItem item in CyclesToWrite)
                {
                    item.Free();
                }
                foreach (SensorData item in SensorsOfFile.Values)
                {
                    item.openCycles.Clear();
                }
            } finally {
                CyclesToWrite.Clear();
            }
        }
        /*!
         * Clean SensorData storage
        */
        void CleanSensorData()
        {
            // Sensors are created again by HandleSensorData from the next incoming blocks.
            SensorsOfFile.Clear();
        }
        /*!
         * Helper function to start a new cycle.
         * It gets possibly closed if there was another cycle before.
         * The new one will be stored as actual one
         */
        void StartCycle(FileStream fs, CycleItem cycle) 
        {
            // Any previous cycle is closed first, so at most one cycle is open in the file. The
            // head selector is written at the current position and counted as the cycle's first 4
            // bytes; blocks buffered in the cycle are not written here.
            EndCycle(fs);

            cycle.startPosition = fs.Position;
            fileWriter?.Write(Convert.ToUInt32(cycle.refSelector));

            cycle.dataSize = 4;
            currentCycle = cycle;
        }

        /*!
         * Helper function start writing cycles, which were in queue but not handled yet.
        */
        void WritePendingData(FileStream fs)
        {
            if (currentCycle == null)
                return;

            // More than five queued cycles force the current cycle closed, so the queue cannot
            // keep growing behind an unfinished cycle.
            currentCycle.complete |= CyclesToWrite.Count > 5;

            // Buffered blocks are written oldest first, each write releases its block, and the
            // cycle is then closed with its size trailer.
            if (currentCycle.complete) {
                while (currentCycle.BlocksToWrite.Any())
                {
                    WriteBlock(fs, currentCycle.BlocksToWrite[0]);
                    currentCycle.BlocksToWrite.RemoveAt(0);
                }
                EndCycle(fs);
            }
        }
        /*!
        * Helper function write output data
        */
        void WriteBlock(FileStream fs, DETECTION_INPUT di)
        {
            // Without an open cycle, the block is released unwritten, but the writer is still
            // flushed and fileSize updated.
            if (currentCycle == null)
            {
                if (di != null)
                    di.Unlock();
            }
            else
            {
                if (lastTimeStamp < di.s_datablock_descriptor.timestamp_value)
                    lastTimeStamp = di.s_datablock_descriptor.timestamp_value;

                int written = Write(fs, fileWriter, di);

                if (0 < written)
                {
                    // firstTimeStamp and firstTimeStampFreq are reset to 0 per file, so the first
                    // successfully written block sets them; any value below 1000 counts as unset.
                    if (1000 > firstTimeStamp)
                        firstTimeStamp = di.s_datablock_descriptor.timestamp_value;
                    if (1000 > firstTimeStampFreq)
                        firstTimeStampFreq = di.s_datablock_descriptor.timestamp_frequency;
                    // Recorded length in milliseconds. Example: firstTimeStamp 1,000,000,
                    // frequency 1,000,000 and a block stamped 3,500,000 give 2,500,000 × 1000 /
                    // 1,000,000 = 2500.
                    fileLengthTime = Convert.ToInt32((di.s_datablock_descriptor.timestamp_value - firstTimeStamp) * 1000 / firstTimeStampFreq);

                    // Only blocks that reached the file add their selector bits and bytes to the
                    // cycle.
                    currentCycle.currentSelector |= BlockDescriptor.GetSelector(di.s_datablock_descriptor);
                    currentCycle.dataSize += written;
                }
            }
            fileWriter.Flush();

            fileSize = fs.Position;
        }
        /*!
         * Helper function finish the current cycle, writing the selector to cycle size at front and cycle size to end of current cycle
        */
        private void EndCycle(FileStream fs)
        {
            // The trailer holds the cycle length including itself, dataSize + 4. Example: a cycle
            // opened at position 16 with one block of 24 descriptor bytes and 10 data bytes ends
            // at 54 with dataSize 38. It passes the check 54 − 38 = 16 and gets the trailer 42.
            if (currentCycle == null)
            {
                return;
            }
            try
            {
                // Only the 4-byte head was written, so the head is dropped by moving back to it;
                // later bytes are overwritten, or cut off by SetLength at stop.
                if (currentCycle.dataSize < 5)
                {
                    fs.Position = currentCycle.startPosition;
                    return;
                }

                long oldPos = fs.Position;
                // The bytes since the head must match dataSize exactly; otherwise the cycle is
                // abandoned by rewinding to its head.
                if (fs.Position - currentCycle.dataSize == currentCycle.startPosition)
                {
                    try
                    {
                        // When the written blocks carry selector bits other than the head's, the
                        // head is rewritten with the collected selector before the trailer is
                        // appended at the old end.
                        if (currentCycle.currentSelector != currentCycle.refSelector)
                        {
                            fs.Position = currentCycle.startPosition;
                            fileWriter.Write(currentCycle.currentSelector);

                            fs.Position = oldPos;
                        }

                        fileWriter.Write(Convert.ToUInt32(currentCycle.dataSize + 4));

                        // Only cycles closed with a trailer contribute to the summary selector.
                        mpsdh.CycleSelector |= currentCycle.currentSelector;

                    }
                    catch
                    {
                        ErrorManager.Warning("InvalidCycle");
                        fs.Position = currentCycle.startPosition;
                    }
                }
                else
                {
                    ErrorManager.Error("Corrupted File Structure");
                    fs.Position = currentCycle.startPosition;
                }
            }
            finally
            {
                // In every outcome, the closed cycle is removed from the front of the open-cycle
                // list of any sensor it heads, and currentCycle is cleared.
                foreach (SensorData item in SensorsOfFile.Values)
                {
                    if (item.openCycles.Any() && currentCycle == item.openCycles[0])
                    {
                        item.openCycles.RemoveAt(0);
                    }
                }
                currentCycle = null;
            }
        }

        /*!
         * Helper function to update the queue of cycles to write or get up to date with it.
         * It starts new file, when necessary and enabled.
         * Writes all new data blocks into file
        */
        private void UpdateCycleQueue(ref FileStream fs)
        {
            // Runs before each block is dispatched, and from HandleSensorData after a sensor block
            // joins an open cycle. It first tries to finish the current cycle, then performs a
            // pending file switch only while no cycle is open. It then starts queued cycles one by
            // one until one stays open.
            WritePendingData(fs);
            if (currentCycle == null && SwitchFileOnNextCycle)
            {
                // The metadata cycle closes the old file so each file of a continuous recording
                // ends with a summary, and the new file gets a fresh header through
                // OnRecordBeginInternal.
                WriteMetaDataDescriptor(fs, MetaDataTypes.ModulePortSequenceDescriptorType);
                DisposeWriter();
                base.CloseFile(ref fs);
                SwitchFileOnNextCycle = false;

                OnRecordBeginInternal(ref fs);
            }

            while (currentCycle == null && CyclesToWrite.Any())
            {
                // If the dequeued cycle heads a sensor's open-cycle list and is already complete,
                // it is taken off that list once started.
                CycleItem futureCycle = CyclesToWrite.Dequeue();
                SensorData changedFramingData = null;
                foreach (SensorData dd in SensorsOfFile.Values)
                {
                    if (changedFramingData != null)
                        break;
                    if (dd.openCycles.Any() && futureCycle == dd.openCycles[0])
                        changedFramingData = dd;
                }

                StartCycle(fs, futureCycle );

                if (changedFramingData != null && futureCycle.complete)
                    changedFramingData.openCycles.RemoveAt(0);

                WritePendingData(fs);
            }
        }

        private bool HandleStartCycle(FileStream fs, DETECTION_INPUT di)
        {
            //not used right now, doesn't contain much useful information
            di.Unlock();
            return false;
        }
        private bool HandleEndCycle(FileStream fs, DETECTION_INPUT di)
        {
            //not used right now, because all closed cycles are closed also sent on their own,
            //then the file structure is kept, as a start cycle block may overwrite the currentSelector of the previous cycle
            di.Unlock();
            return false;
        }
        /// <summary>
        /// Places a non-sensor block. With no open cycle, it opens one and writes the block at
        /// once. If none of the block's sensorID bits are set in the open cycle's written selector,
        /// the block is written straight to the file, ahead of any blocks that cycle still buffers.
        /// Otherwise it goes into a new queued cycle when the queue is empty, or into the first
        /// queued cycle when that cycle shares no bits with it. Any other case releases it and
        /// returns false.
        /// </summary>
        private bool HandleAuxData(FileStream fs, DETECTION_INPUT di)
        {
            if (currentCycle == null)
            {
                CycleItem ci = CycleItem.Create(di.s_datablock_descriptor);
                if (ci == null)
                {
                    di.Unlock();
                    return false;
                }

                StartCycle(fs, ci);
                WriteBlock(fs, di);
                return true;
            }

            BlockDescriptor.GetSelector(di.s_datablock_descriptor);
            if ((currentCycle.currentSelector & di.s_datablock_descriptor.sensorID) == 0)
            {
                WriteBlock(fs, di);
                return true;
            }

            if (!CyclesToWrite.Any())
            {
                CycleItem ci = CycleItem.Create(di.s_datablock_descriptor);
                if (ci == null)
                {
                    di.Unlock();
                    return false;
                }

                ci.BlocksToWrite.Add(di);
                CyclesToWrite.Enqueue(ci);
                return true;
            }

            if ((CyclesToWrite.First().currentSelector & di.s_datablock_descriptor.sensorID) == 0)
            {
                CyclesToWrite.First().BlocksToWrite.Add(di);
                return true;
            }

            di.Unlock();
            return false;
        }

        /// <summary>
        /// Places a sensor block. Blocks with a frame counter older than the sensor's last one are
        /// released but reported as handled. Otherwise the branches below decide whether the block
        /// extends a cycle the sensor already has open, opens a new cycle, joins the current one,
        /// or waits in a new queued cycle.
        /// </summary>
        private bool HandleSensorData(ref FileStream fs, DETECTION_INPUT di)
        {
            UInt32 sid = BlockDescriptor.GetSelector(di.s_datablock_descriptor);

            if (!SensorsOfFile.ContainsKey(sid))
            {
                SensorData created = SensorData.Create(di);
                if (created == null)
                {
                    di.Unlock();
                    return false;
                }
                SensorsOfFile[sid] = created;
            }

            SensorData sd = SensorsOfFile[sid];
            // Only module port selectors carry a frame counter; for others the expected value
            // equals the current frame, so the stale check below never drops them.
            UInt64 expectedCtr = 
                BlockDescriptor.IsModulePortSelector(di.s_datablock_descriptor.sensorID) ?
                    BlockDescriptor.getFrameCounter(di)  :
                        sd.currentFrame;

            if (expectedCtr < sd.currentFrame)
            {
                di.Unlock();
                return true;
            }

            if (sd.openCycles.Any())
            { //At least there is another block with same id, which is collected already

                // A completed frame yields a new cycle that is queued, and the queue is then
                // advanced so a cycle completed here can be written at once.
                CycleItem futureCycle = sd.AddDataBlock(di);
                if (futureCycle != null)
                {
                    CyclesToWrite.Enqueue(futureCycle);
                }

                UpdateCycleQueue(ref fs);
                return true;
            }
            else if (currentCycle == null) //long expected external cycle
            {

                // With no cycle open, a new one is started and the block is buffered in it as the
                // sensor's open cycle, so it is written only when that cycle completes.
                CycleItem ci = CycleItem.Create(di.s_datablock_descriptor);
                if (ci == null)
                {
                    di.Unlock();
                    return false;
                }

                StartCycle(fs, ci);
                return WriteSensorBlock(fs, sd, ci, di);
                
            } else if ((currentCycle.currentSelector & 0xFF) == 0 &&
                        (currentCycle.currentSelector & 0xFFFFFF00) != 0)
            {
                // An open cycle whose written selector has bits only above the low byte takes the
                // block as one of this sensor's open cycles.
                return WriteSensorBlock(fs, sd, currentCycle, di);
            } else if ((currentCycle.currentSelector & sid) != 0)
            {
                // This sensor already wrote into the open cycle, so the block starts a later cycle
                // in the queue.
                return CreateAddCycleForFutureUse(fs, sd, di);
            } else if (BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor) == false)
            {
                // Simple case to aggregate a corresponding Sensor block (<30ms)
                return WriteSensorBlock(fs, sd, di);
            } else  // A different Sensor block was started
            {
                // A module port block of another sensor can join the open cycle only if the sensor
                // heading that cycle is single-block, which then gives the cycle up; otherwise the
                // block waits in a new queued cycle.
                SensorData changedMpSensorData = null;
                foreach (SensorData dd in SensorsOfFile.Values)
                {
                    if (dd.openCycles.Any() && currentCycle == dd.openCycles[0])
                    {
                        changedMpSensorData = dd;
                        break;
                    }
                }
                if (changedMpSensorData != null && changedMpSensorData.isMultiBlock == false)
                {
                    changedMpSensorData.openCycles.RemoveAt(0);
                    return WriteSensorBlock(fs, sd, currentCycle, di);

                } else
                {
                    return CreateAddCycleForFutureUse(fs, sd, di);
                }
            }
        }

        /// <summary>
        /// Entry point for every block, from the prebuffer replay and from the record loop; a null
        /// block returns false. Under writeLock, the gap check runs first, so UpdateCycleQueue
        /// closes a timed-out cycle before the new block is placed. Invalid, start-cycle and
        /// end-cycle blocks are released; other blocks go to the aux or sensor handler. Any
        /// exception returns false, and the writer is flushed in every case.
        /// </summary>
        private bool HandleData(ref FileStream fs, DETECTION_INPUT di)
        {
            if (di == null)
            {
                return false;
            }

            try
            {
                lock (writeLock)
                {   

                    CheckGapTimeout(di.s_datablock_descriptor);

                    UpdateCycleQueue(ref fs);

                    if (!BlockDescriptor.IsValidBlockDescriptor(di.s_datablock_descriptor))
                    {
                        //this should not happen
                        di.Unlock();
                        return false;
                    }

                    if (BlockDescriptor.IsEndCycleBlock(di.s_datablock_descriptor))
                    {
                        return HandleEndCycle(fs, di);
                    } else if (BlockDescriptor.IsStartCycleBlock(di.s_datablock_descriptor))
                    {
                        return HandleStartCycle(fs, di);
                    }
                    else if(!BlockDescriptor.IsSensorBlock(di.s_datablock_descriptor))
                    {
                        return HandleAuxData(fs, di);
                    }

                    return HandleSensorData(ref fs, di);
                }
            }
            catch
            {
                // internal error (maybe file locked by external application)
                return false;
            } finally
            {
                fileWriter.Flush();
            }
        }

        #region writeHelpers
        /// <summary>
        /// Buffers the block in the given cycle and records that cycle as one of the sensor's open
        /// cycles; nothing is written here, and the sensor's multi-block flag follows the latest
        /// block.
        /// </summary>
        private bool WriteSensorBlock(FileStream fs, SensorData sd, CycleItem ci, DETECTION_INPUT di)
        {
            sd.openCycles.Add(ci);
            ci.BlocksToWrite.Add(di);

            sd.isMultiBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
            return true;
        }
        /// <summary>
        /// Buffers the block in the current cycle without recording an open cycle for the sensor,
        /// so currentCycle must be set.
        /// </summary>
        private bool WriteSensorBlock(FileStream fs, SensorData sd, DETECTION_INPUT di)
        {
            currentCycle.BlocksToWrite.Add(di);

            sd.isMultiBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
            return true;
        }

        /// <summary>
        /// Queues a new cycle holding the block and records it as the sensor's newest open cycle.
        /// The frame counter is taken from a module port block or else advanced by one, so a later
        /// block of the same frame can extend this cycle.
        /// </summary>
        private bool CreateAddCycleForFutureUse(FileStream fs, SensorData sd, DETECTION_INPUT di)
        {
            CycleItem ci = CycleItem.Create(di.s_datablock_descriptor);
            if (ci == null)
            {
                di.Unlock();
                return false;
            }

            CyclesToWrite.Enqueue(ci);
            ci.BlocksToWrite.Add(di);
            sd.openCycles.Add(ci);

            sd.isMultiBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
            UInt64 newFrameCtr = sd.isMultiBlock ? 
                    BlockDescriptor.getFrameCounter(   di.u16_datablock)
                :   sd.currentFrame + 1;
            sd.currentFrame = newFrameCtr;
            return true;
        }

        /*!
         * Write MetaDataDescriptor as its own cycle to file
         * \param[in] fs    Filestream to extract postion in file
         * \param[in] Type  EnMetaDataTypes type of the MetaDataDescriptor
         */
        private int WriteMetaDataDescriptor(FileStream fs, MetaDataTypes Type)
        {
            // Writes the summary as its own cycle, closing any open cycle first. The cycle holds
            // the head selector, a 24-byte block descriptor with sensorID 0x80000000, the metadata
            // header and the collected cycle selector. Each sensor then adds its selector, its
            // maximum frame delay and three zero padding bytes, and the size trailer follows.
            // EndCycle accepts the cycle only if the bytes written equal 24 plus blocksize, so
            // blocksize must match the fields written.
            long oldPos = -1;
            try
            {
                oldPos = fs.Position;
                MetaDataDescriptor mdd = new MetaDataDescriptor()
                {
                    Type = Convert.ToUInt16(MetaDataTypes.ModulePortSequenceDescriptorType),
                    Version = 1,
                    PayloadOffset = 0,
                    PayloadSize = Convert.ToUInt16(ModulePortSequenceDescriptorHeader.SizeOf + ModulePortSequenceDescriptor.SizeOf * SensorsOfFile.Count),
                };

                _DATABLOCK_DESCRIPTOR dBlockDescriptor = new _DATABLOCK_DESCRIPTOR()
                {
                    timestamp_value = lastTimeStamp,
                    timestamp_frequency = firstTimeStampFreq,
                    blocksize = Convert.ToUInt32(MetaDataDescriptor.SizeOf + mdd.PayloadOffset + mdd.PayloadSize),
                    sensorID = 0x80000000u
                };

                CycleItem ci = CycleItem.Create(dBlockDescriptor);
                if (ci == null)
                {
                    return 0;
                }
                StartCycle(fs, ci);
                ci.dataSize += WriteBlockDescriptor(fileWriter, ref dBlockDescriptor);
                fileWriter.Write(mdd.Type);
                fileWriter.Write(mdd.Version);
                fileWriter.Write(mdd.PayloadOffset);
                fileWriter.Write(mdd.PayloadSize);
                fileWriter.Write(mpsdh.CycleSelector);
                foreach (SensorData item in SensorsOfFile.Values)
                {
                    fileWriter.Write(item.refSelector);
                    fileWriter.Write(item.mpsd.MaxFrameDelay);
                    // padding
                    fileWriter.Write((byte)0);
                    fileWriter.Write((byte)0);
                    fileWriter.Write((byte)0);
                }
                // The payload was written field by field rather than through WriteBlock, so the
                // cycle size is raised by hand for EndCycle's check.
                ci.dataSize += dBlockDescriptor.blocksize ;
                EndCycle(fs);
            }
            catch
            {
                // On failure, the position returns to where the call began and the cycle is
                // dropped; the result is the number of bytes the position advanced.
                if (oldPos > 0)
                    fs.Position = oldPos;
                currentCycle = null;
            }
            finally
            {
                fileWriter?.Flush();
            }

            return Convert.ToInt32(fs.Position - oldPos);
        }
        /// <summary>
        /// Marks the open cycle complete when the new block arrives more than the configured
        /// timeout after the latest written timestamp. Example: frequency 1,000,000 and a
        /// difference of 50,000 ticks give a 50 ms gap. A cycle whose written selector has no bits
        /// above the low byte uses the aux timeout, any other the sensor timeout. Nothing happens
        /// before a written block has set the frequency.
        /// </summary>
        private void CheckGapTimeout(_DATABLOCK_DESCRIPTOR descriptor)
        {
            if (currentCycle == null)
                return;
            if (firstTimeStampFreq <= 0)
            {
                return;
            }
            double gap = 1000.0 * (descriptor.timestamp_value - lastTimeStamp) / firstTimeStampFreq;

            double timeout = (currentCycle.currentSelector & 0xFFFFFF00) == 0 ?
                settings.TimeOutForAuxCycle :
                settings.TimeOutForSensorCycle;

            currentCycle.complete |= gap > timeout;
        }
        /*!
         * Write BlockDescriptor to file
         * \param w     BinaryWriter to write the data
         * \param dBlockDescriptor     Required to obtain the size of the block.
         */
        private static int WriteBlockDescriptor(BinaryWriter w, ref _DATABLOCK_DESCRIPTOR dBlockDescriptor)
        {
            // Fixed layout of 8 + 8 + 4 + 4 = 24 bytes, matching the returned size.
            w.Write( Convert.ToInt64(dBlockDescriptor.timestamp_value));
            w.Write( Convert.ToInt64(dBlockDescriptor.timestamp_frequency));
            w.Write( Convert.ToUInt32(dBlockDescriptor.blocksize));
            w.Write(Convert.ToUInt32(dBlockDescriptor.sensorID));
            return 24;
        }
        /*!
         * Write file descriptor (file version and creation time) to file
         * \param w     BinaryWriter to write the data
         */
        private static int WriteFileDescriptor(BinaryWriter w)
        {
            // Header layout: major and minor as 32-bit integers, then the local creation time from
            // DateTime.ToBinary, 16 bytes in all.
            Version version = CurrentFileVersion;
            w.Write(version.Major);
            w.Write(version.Minor);

            DateTime currentTime = DateTime.Now;
            w.Write(currentTime.ToBinary());

            return 16;
        }
        /*!
         * Helper function to write UMRR data to file
         * \param w - The binary writer
         * \param data - Data to write to file
         */
        private static int Write(FileStream fs, BinaryWriter w, DETECTION_INPUT d)
        {
            // Writes the descriptor and the payload rounded up to whole 16-bit words; a blocksize
            // of 7 bytes writes 4 words and returns 24 + 8 = 32. On an exception, the position
            // moves back and 0 is returned. The block is released in every case, so the caller
            // must not use it afterwards.
            long oldPos = fs.Position;
            try
            {
                // Write data block descriptor
                int sizeOfDescriptor = WriteBlockDescriptor(w, ref d.s_datablock_descriptor);

                // Write actual data
                int numWords = ((int)d.s_datablock_descriptor.blocksize + 1) / 2; // round number of bytes up
                for (int i = 0; i < numWords; i++)
                {
                    w.Write(d.u16_datablock[i]);
                }

                return sizeOfDescriptor + numWords * 2 ;
            }
            catch
            {
                fs.Position = oldPos;
                return 0;
            }
            finally
            {
                if (d != null)
                    d.Unlock();
            }
        }
        #endregion

        #region CommandHandling

        /// <summary>
        /// Set by OnContinuousRecordNextFile and consumed by UpdateCycleQueue, which switches files
        /// between cycles.
        /// </summary>
        private bool SwitchFileOnNextCycle = false;
        private SFCommand sfCommandToSend;
        private DataEventArgs commandToSendEventArgs;
        Timer cycSendCommandTimer;
        /// <summary>
        /// Cyclic commands are sent only while the recording state is PAUSE_TRIGGERED.
        /// </summary>
        void cycSendCommandTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (RecordState == RecordStates.PAUSE_TRIGGERED)
            {
                SendCommandCyclic();
            }
        }

        /// <summary>
        /// Looks up the scenario named by SendRecordCommands; a missing one reports an error and
        /// sends nothing. At start it sends the before-record list and at stop the after-record
        /// list. At start, a cyclic scenario also sends its cyclic list once and restarts the
        /// timer.
        /// </summary>
        void SendCommands(bool boStart)
        {
            if (settings.SendRecordCommands == "SendNoCommands")
                return;

            try
            {
                SMSScenarios selectedCommandScenario = null;
                try
                {
                    selectedCommandScenario = settings.ScenariosToSendByRecord.Where(t => t.ScenariosName == settings.SendRecordCommands).ToList()[0];
                }
                catch
                {
                    ErrorManager.Instance.HandleError(Resources.error_chooseValidScenario, SwitchLevel.Off);
                    return;
                }
                if (boStart == true && selectedCommandScenario.SendBeforeRecord == true)
                {
                    SendCommands(selectedCommandScenario.CommandValuesBeforeRecord);
                }
                else if (boStart == false && selectedCommandScenario.SendAfterRecord == true)
                {
                    SendCommands(selectedCommandScenario.CommandValuesAfterRecord);
                }

                if (boStart == true && selectedCommandScenario.SendCyclic == true)
                {
                    SendCommandCyclic();
                    cycSendCommandTimer.Stop();
                    // CyclicTime is multiplied by 1000 for the timer; a CyclicTime of 5 gives an
                    // interval of 5000 ms.
                    cycSendCommandTimer.Interval = selectedCommandScenario.CyclicTime * 1000;
                    //make sure there is only one event added, not multiple
                    cycSendCommandTimer.Elapsed -= cycSendCommandTimer_Elapsed;
                    cycSendCommandTimer.Elapsed += cycSendCommandTimer_Elapsed;
                    cycSendCommandTimer.Start();

                }
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Off);
            }
        }

        /// <summary>
        /// Repeats the scenario lookup on every call, so a renamed or removed scenario reports the
        /// error on the next tick.
        /// </summary>
        void SendCommandCyclic()
        {
            SMSScenarios selectedCommandScenario = null;
            try
            {
                selectedCommandScenario = settings.ScenariosToSendByRecord.Where(t => t.ScenariosName == settings.SendRecordCommands).ToList()[0];
            }
            catch
            {
                ErrorManager.Instance.HandleError(Resources.error_chooseValidScenario, SwitchLevel.Off);
                return;
            }
            SendCommands(selectedCommandScenario.CommandToSendCyclic);
        }

        /// <summary>
        /// Indices parsed before an invalid entry stay in the list and are sent.
        /// </summary>
        void SendCommands(string Cmds)
        {

            if (commandOutput == null || string.IsNullOrWhiteSpace(Cmds))
            {
                return;
            }
            List<uint> commands = new List<uint>();
            ParseCommands(Cmds, ref commands);
            foreach (uint command in commands)
            {
                int c = (int)command;
                SendSMSCommand(c);
            }
        }

        /* iParameter indicates an array index */
        void SendSMSCommand(int nr)
        {
            // nr is an index into CommandsToSendByRecord; indices past the end and null entries
            // are ignored. The same command object and event arguments are refilled for every
            // send, with the seven parameters in the fixed order below.
            if (commandOutput == null)
            {
                return;
            }
            if (settings.CommandsToSendByRecord.Count <= nr)
            {
                return;
            }
            var item = settings.CommandsToSendByRecord[nr];

            if (item == null)
            {
                return;
            }

            sfCommandToSend.Parameters.Clear();
            sfCommandToSend.Parameters.Add(item.ParValue);
            sfCommandToSend.Parameters.Add(item.ParNumber);
            sfCommandToSend.Parameters.Add(item.DeviceNumber);
            sfCommandToSend.Parameters.Add(item.ParAction);
            sfCommandToSend.Parameters.Add(item.CANNumber);
            sfCommandToSend.Parameters.Add(item.Format);
            sfCommandToSend.Parameters.Add(item.ParReadWrite);

            commandToSendEventArgs.NewData = sfCommandToSend;
            commandOutput.RaiseNewDataEvent(commandToSendEventArgs);
        }
        /// <summary>
        /// Accepts semicolon-separated entries that are either a single number or an inclusive
        /// range written [from-to]; for example, 1;[3-5];7 yields 1, 3, 4, 5, 7. An entry mixing
        /// the two forms, or any exception, returns false and leaves the indices collected before
        /// it in the list.
        /// </summary>
        bool ParseCommands(string stringCommands, ref List<uint> commands)
        {
            try
            {
                char[] SemiColon = { ';' };
                string[] strSingleCommands = stringCommands.Split(SemiColon, StringSplitOptions.RemoveEmptyEntries);
                commands.Clear();
                foreach (string singleCommand in strSingleCommands)
                {
                    if (singleCommand.StartsWith("[") && singleCommand.EndsWith("]") && singleCommand.Contains("-"))
                    {
                        string strFromValue = singleCommand.Substring(1, singleCommand.IndexOf('-') - 1);
                        string strToValue = singleCommand.Substring(singleCommand.IndexOf('-') + 1, singleCommand.Length - singleCommand.IndexOf('-') - 2);
                        int fromValue = HelperMethods.Instance.ParseToInt(strFromValue);
                        int toValue = HelperMethods.Instance.ParseToInt(strToValue);
                        // A negative upper bound gives an empty range.
                        for (uint i = (uint)fromValue; i <= toValue; i++)
                        {
                            commands.Add(i);
                        }
                    }
                    else if (!singleCommand.StartsWith("[") && !singleCommand.EndsWith("]") && !singleCommand.Contains("-"))
                    {
                        uint value = (uint)HelperMethods.Instance.ParseToInt(singleCommand);
                        commands.Add(value);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
    }
}
