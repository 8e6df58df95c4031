/*
 * Replays UMRR raw recording files as a data source. It decodes each data block of a measurement
 * cycle into a DETECTION_INPUT and pushes it to a buffered output, while a second output announces
 * the file name, clock frequency and start timestamp. GetFileInfo scans a file once and seeds
 * fileCycles with its first and last cycle. GetNextCycle and GetPrevCycle then insert neighbouring
 * cycles lazily, using each cycle's parsed end position or the back offset stored just before a
 * cycle's start. CycleItem.ReadCycle parses a cycle's block headers once and caches them, so later
 * reads only pass the cached items to a callback. Playback, seeking and the progress percentage
 * all rely on the cycle list and timing values that GetFileInfo sets, and jumps walk cycle by
 * cycle until a timestamp lies within a fiftieth of a second of the target.
 */
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.DataPro.UMRR;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SmartFrame.Modules.File.RawDataSource
{
    /// <summary>
    /// File source module for UMRR recordings that also accepts PlayFilesCommand through
    /// IReceiveCommand; all cursor and cache state lives in the fields below and is shared by the
    /// replay, jump and pause overrides.
    /// </summary>
    public class File_RawDataSource : FileSourceModule, IReceiveCommand
    {
        public const string RawDataFileTypeName = "UMRR-File";
        public override string[] FileExtensions { get; }
            = new string[] { SMSFiles.ENDING_UMRR2 };

        /// <summary>
        /// Location and header of one block inside a cycle, or a synthetic cycle start or end
        /// marker; the payload stays in the file until getData reads it.
        /// </summary>
        private class DetectionInputItem
        {
            public long startPayloadPosition;
            public InputItemType type;
            public byte delay;
            public _DATABLOCK_DESCRIPTOR dscr;

            /// <summary>
            /// The buffer is static and so shared by every item, and this lock keeps concurrent
            /// getData calls from overwriting each other's bytes before they are copied out.
            /// </summary>
            private static object lockBlockBytes = new object();
            private static byte[] dataBlockBytes = new byte[30 * 1024 * 1024];
            public DetectionInputItem() { }

            /// <summary>
            /// Seeks to the payload, reads blocksize bytes into the shared buffer and copies them
            /// into a fresh ushort array; the descriptor is attached as it is, and the message is
            /// marked as a received datagram.
            /// </summary>
            public DETECTION_INPUT getData(BinaryReader r)
            {
                try
                {
                    r.BaseStream.Position = startPayloadPosition;
                    DETECTION_INPUT inputData =
                        new DETECTION_INPUT()
                        {
                            s_datablock_descriptor = dscr,
                            u16_datablock = null,
                            CurrentMessageReceiveState = DETECTION_INPUT.MessageReceiveState.RECEIVED_DATAGRAMM
                        };
                    // Markers and empty blocks have blocksize 0, so they yield a DETECTION_INPUT
                    // that carries only the descriptor and a null data array.
                    if (0 < dscr.blocksize)
                    {
                        // The size is rounded up to whole ushorts: a blocksize of 5 gives (5 + 1)
                        // / 2 = 3 elements, and the sixth byte stays zero after the 5-byte copy.
                        inputData.u16_datablock = new ushort[(dscr.blocksize + 1) / sizeof(short)];
                        lock (lockBlockBytes)
                        {
                            var n = (int)dscr.blocksize;
                            // A short read, such as a block cut off at end of file, yields null
                            // rather than a partly filled block.
                            if (n != r.Read(dataBlockBytes, 0, n))
                            {
                                return null;
                            }
                            Buffer.BlockCopy(dataBlockBytes, 0, inputData.u16_datablock, 0, n);
                        }
                    }
                    return inputData;
                } catch { }
                return null;
            }

            /// <summary>
            /// StartCycle and EndCycle items are made by ReadCycle around the real blocks; Normal
            /// items come from block headers in the file.
            /// </summary>
            public enum InputItemType : int
            {
                Normal = 0,
                StartCycle = 1,
                EndCycle = 2,
            }
        }
        /// <summary>
        /// One cycle's byte range, the flags gathered from its blocks and, once parsed, its cached
        /// block list with start and end markers.
        /// </summary>
        private class CycleItem
        {
            /// <summary>
            /// Stays -1 until the first complete parse copies the frequency of the first real data
            /// block; the end marker is appended only while it is still negative.
            /// </summary>
            public long cycleFrequency = -1;
            /// <summary>
            /// The first nonzero 32-bit word at the cycle start; ReadCycle skips zero words to find
            /// it.
            /// </summary>
            public uint refSelector;
            /// <summary>
            /// Bitwise OR of the selectors of every block parsed in this cycle; hasPTU and
            /// hasDoppler test nibbles of it.
            /// </summary>
            public uint currentSelector;
            public long startPosition;
            /// <summary>
            /// 0 or -1 means the end of the cycle is not yet known; once parsed it holds the next
            /// cycle's start, or the stream length for the final cycle.
            /// </summary>
            public long nextStartPosition;
            public long prevStartPosition;
            /// <summary>
            /// Set once parsing reached the cycle end; from then on ReadCycle replays BlocksOfCycle
            /// without touching headers.
            /// </summary>
            private bool complete;
            public List<DetectionInputItem> BlocksOfCycle = new List<DetectionInputItem>();
            /// <summary>
            /// Cycle time in milliseconds: timestamp 5,000,000 at frequency 1,000,000 gives
            /// 5,000,000 * 1000 / 1,000,000 = 5000; either value at or below 1000 gives 0.
            /// </summary>
            public int TimeStamp
            {
                get
                {
                    if ((1000 >= cycleTimeStamp) || (1000 >= cycleFrequency))
                    {
                        return 0;
                    }
                    return Convert.ToInt32((cycleTimeStamp * 1000) / cycleFrequency);
                }
            }
            /// <summary>
            /// The StartCycle marker copies the first data block's timestamp, so this is that
            /// block's time, or -1 when nothing has been parsed.
            /// </summary>
            public long cycleTimeStamp
            {
                get
                {
                    if (0 >= BlocksOfCycle.Count)
                    {
                        return -1;
                    }
                    return BlocksOfCycle[0].dscr.timestamp_value;
                }
            }
            /// <summary>
            /// True when any block's selector set a bit in bits 12 to 15.
            /// </summary>
            public bool hasPTU
            {
                get
                {
                    return (0 != ((currentSelector >> 12) & 0x0f));
                }
            }
            /// <summary>
            /// True when any block's selector set a bit in bits 16 to 19.
            /// </summary>
            public bool hasDoppler
            {
                get
                {
                    return (0 != ((currentSelector >> 16) & 0x0f));
                }
            }

            /// <summary>
            /// Walks the block headers from startPosition, caching a DetectionInputItem per block
            /// and calling onDataBlock for each, including the synthetic start and end markers; the
            /// stream is left at nextStartPosition. Returns true when parsing ends without an
            /// exception.
            /// </summary>
            public bool ReadCycle(BinaryReader r, Func<BinaryReader, DetectionInputItem, bool> onDataBlock = null)
            {
                Stream stream = (null != r) ? r.BaseStream : null;
                try
                {
                    if (null == stream)
                    { return false;  }
                }
                catch { return false; }

                // Cached path: only here does a false from the callback stop the replay and return
                // false; an exception thrown by the callback is swallowed and still returns true.
                if (complete)
                {
                    try
                    {
                        if (null != onDataBlock)
                        {
                            foreach (var dItem in BlocksOfCycle)
                            {
                                if (!onDataBlock(r, dItem))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    catch { }
                    finally { stream.Position = this.nextStartPosition; }
                    return true;
                }
                try
                {
                    // Fresh parse; each pass first checks the known end, then the end of the
                    // stream, then reads one block header.
                    stream.Position = this.startPosition;
                    // Zero words at the cycle start are skipped until a nonzero selector appears.
                    while (0 == this.refSelector)
                    {
                        this.refSelector = r.ReadUInt32();
                    }
                    while (!this.complete)
                    {
                        // These tests apply only when the end is already known, for example when
                        // GetNextCycle or GetPrevCycle built this item with both bounds.
                        if (this.startPosition < this.nextStartPosition)
                        {
                            // Reaching exactly CycleDescriptor.SizeOf before the next start is the
                            // normal end of the cycle.
                            if (this.nextStartPosition - CycleDescriptor.SizeOf == stream.Position)
                            {
                                this.complete = true;
                                break;
                            }
                            // Position has moved past the last place a block header could start,
                            // so the block layout does not line up with the known end; parsing
                            // stops with a warning.
                            if (this.nextStartPosition - BlockDescriptor.SizeOf < stream.Position)
                            {
                                this.complete = true;
                                ErrorManager.Warning(warn_DubiousCycle + startPosition.ToString());
                                break;
                            }
                        }
                        // The stream is at a block header, so this is where that block's payload
                        // begins.
                        var nextBlockPos = stream.Position + BlockDescriptor.SizeOf;
                        // A header that reaches the file's closing descriptor marks the final
                        // cycle; an exact fit still reads this block, while an overlap stops with
                        // a warning.
                        if (nextBlockPos >= stream.Length - CycleDescriptor.SizeOf)
                        {
                            this.complete = true;
                            this.nextStartPosition = stream.Length;
                            if (nextBlockPos > stream.Length - CycleDescriptor.SizeOf)
                            {
                                ErrorManager.Warning(warn_IncompleteCycle + startPosition.ToString());
                                break;
                            }
                        }
                        // Payload offset is kept so getData can later seek straight to the block
                        // without re-reading headers.
                        var dataBlock = new DetectionInputItem()
                                 {
                                     startPayloadPosition = nextBlockPos,
                                     type = DetectionInputItem.InputItemType.Normal,
                                 };
                        dataBlock.dscr.timestamp_value = r.ReadInt64();
                        // The first block header of a cycle whose next start is still unknown (0 or
                        // -1) may really be the trailing cycle descriptor. Its low 32 bits hold the
                        // cycle length, so a match with the current offset ends the cycle here. The next
                        // cycle starts four bytes back, where that descriptor's trailing offset
                        // field began.
                        if (0 >= this.nextStartPosition && this.startPosition + (dataBlock.dscr.timestamp_value & 0xffffffff) + CycleDescriptor.SizeOf == stream.Position)
                        {
                            this.complete = true;
                            this.nextStartPosition = stream.Position - 4;
                            break;
                        }

                        // Rest of the header: frequency, payload size and sensor ID, read in file
                        // order after the timestamp.
                        dataBlock.dscr.timestamp_frequency = r.ReadInt64();
                        dataBlock.dscr.blocksize = r.ReadUInt32();
                        dataBlock.dscr.sensorID = r.ReadUInt32();
                        // Merges this block's selector into the cycle flags used by hasPTU and
                        // hasDoppler.
                        this.currentSelector |= BlockDescriptor.GetSelector(dataBlock.dscr);
                        // A payload running into the closing descriptor also marks the final
                        // cycle; if it runs past it the block is dropped with a warning.
                        if (nextBlockPos + dataBlock.dscr.blocksize >= stream.Length - CycleDescriptor.SizeOf)
                        {
                            this.complete = true;
                            this.nextStartPosition = stream.Length;
                            if (nextBlockPos + dataBlock.dscr.blocksize > stream.Length - CycleDescriptor.SizeOf)
                            {
                                ErrorManager.Warning(warn_CorruptedDataBlock + (nextBlockPos - BlockDescriptor.SizeOf).ToString());
                                break;
                            }
                        }
                        // Before the first real block, a StartCycle marker is inserted carrying
                        // refSelector as its sensor ID and the block's timestamp, which
                        // cycleTimeStamp later returns.
                        if (0 == this.BlocksOfCycle.Count)
                        {
                            this.BlocksOfCycle.Add(
                                new DetectionInputItem()
                                      {
                                          startPayloadPosition = this.startPosition + CycleDescriptor.SizeOf,
                                          type = DetectionInputItem.InputItemType.StartCycle,
                                          delay = 0,
                                          dscr = new _DATABLOCK_DESCRIPTOR()
                                                     {
                                                         blocksize = 0,
                                                         sensorID = this.refSelector,
                                                         timestamp_frequency = -1,
                                                         timestamp_value = dataBlock.dscr.timestamp_value
                                                     }
                                      });
                            // During a fresh parse the callback's result is ignored here, and also
                            // for each data block and the end marker.
                            if (null != onDataBlock)
                            {
                                onDataBlock(r, BlocksOfCycle[0]);
                            }
                        }
                        BlocksOfCycle.Add(dataBlock);
                        if (null != onDataBlock)
                        {
                            onDataBlock(r, dataBlock);
                        }
                        // The callback may have read the payload and moved the stream, so the
                        // position is set explicitly to the end of this block's payload.
                        stream.Position = dataBlock.startPayloadPosition + dataBlock.dscr.blocksize;
                    }
                    return true;
                }
                catch
                {
                    // A failed parse drops every cached block, so the finally block adds no end
                    // marker and the method returns false.
                    this.BlocksOfCycle.Clear();
                    ErrorManager.Warning(warn_CorruptedFileStructure + startPosition.ToString());
                }
                finally
                {
                    // This runs on both success and failure. The stream ends at nextStartPosition,
                    // which may still be 0 or -1 if the end was never found; -1 is taken as 0, so
                    // a cycle that could not be read returns false.
                    stream.Position = Math.Max(0, this.nextStartPosition);
                    // The EndCycle marker takes the last cached item's timestamp and points
                    // CycleDescriptor.SizeOf before the next start.
                    if (0 != this.BlocksOfCycle.Count)
                    {
                        DetectionInputItem GetEndCyclePosition = new DetectionInputItem()
                        {
                            startPayloadPosition = this.nextStartPosition - CycleDescriptor.SizeOf,
                            type = DetectionInputItem.InputItemType.EndCycle,
                            delay = 0,
                            dscr = new _DATABLOCK_DESCRIPTOR()
                            {
                                blocksize = 0,
                                sensorID = 0,
                                timestamp_frequency = -1,
                                timestamp_value = this.BlocksOfCycle[this.BlocksOfCycle.Count - 1].dscr.timestamp_value
                            }
                        };

                        // Index 1 is the first real data block, since index 0 is the StartCycle
                        // marker.
                        if (1 < this.BlocksOfCycle.Count && 0 > this.cycleFrequency)
                        {
                            cycleFrequency = this.BlocksOfCycle[1].dscr.timestamp_frequency;
                            this.BlocksOfCycle.Add(GetEndCyclePosition);
                        }
                        if (null != onDataBlock)
                        {
                            onDataBlock(r, GetEndCyclePosition);
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Parses the cycle if no timestamp is known yet and returns the timestamp, or 0 when
            /// it still has none.
            /// </summary>
            public long GetValidTS(BinaryReader r) {
                if (this.cycleTimeStamp < 0) { ReadCycle(r); }
                if (0 <= this.cycleTimeStamp) {
                    return this.cycleTimeStamp;
                }
                return 0;
            }
        }
        /// <summary>
        /// Version thresholds for the file header; from MinModulePortSupportedVersion on, a
        /// trailing metadata cycle with module-port sequence entries may end the file.
        /// </summary>
        private static Version MinSupportedFileVersion = new Version(0, 14);
        private static Version MinModulePortSupportedVersion = new Version(2, 0);
        private static Version MaxSupportedFileVersion = new Version(2, 99);
        private const string warn_DubiousCycle = "Dubious cycle @";
        private const string warn_IncompleteCycle = "Incomplete last cycle @";
        private const string warn_CorruptedDataBlock = "Corrupted Data Block on end of last cycle @";
        private const string warn_CorruptedFileStructure = "Corrupted file structure reading cycle @";
        private const string err_InvalidFileStructureFirstCycle = "File [{0}] - invalid file structure reading first cycle";
        private const string err_InvalidFileStructureLastCycle = "File [{0}] - invalid file structure reading last cycle";
        private const string warn_UnknownFileTimeLength = "Calculation of file length failed.";
        private const string warn_CorruptedFileStructurePreviuosCycle = "Corrupted file structure reading previous cycle @";
        private const string warn_FileFrequencyNotConstant = "TimeStampFreqency of starting block ({0}) is not equal to ending block({1}).{2}" +
                                                            "The file is corrupt or the frequency of the recording device has changed during recording. The recording cannot be synchronized.";

        private const string OpenFileBtnText = "Load UMRR-File";
        private const string FileTypeBtnText = "Raw";
        private Version fileVersion = null;
        /// <summary>
        /// Largest MaxFrameDelay over the module-port sequence entries of the last scanned file; 0
        /// when the file has no metadata cycle.
        /// </summary>
        private byte maxFileCycleDelay = 0;

        /// <summary>
        /// Replay reader kept across calls; AssertReader replaces it whenever the stream it wraps
        /// is not the current FileStream.
        /// </summary>
        BinaryReader fileReader = null;
        private RawDataSourceSettings settings;
        /// <summary>
        /// The setter keeps settings only when the value is a RawDataSourceSettings; anything else
        /// leaves it null, and the base receives the same result.
        /// </summary>
        public override object Settings
        {
            get { return settings; }
            set
            {
                settings = value as RawDataSourceSettings;
                base.Settings = settings;
            }
        }

        private TDataSource<DETECTION_INPUT> umrrDataOutput = new TDataSource<DETECTION_INPUT>();
        private TDataSource<SFCommand> commandOutput = new TDataSource<SFCommand>();

        /// <summary>
        /// Known cycles ordered by file position; after a scan it holds the first and last cycle,
        /// and gaps are filled as replay or seeking reaches them.
        /// </summary>
        private List<CycleItem> fileCycles = new List<CycleItem>();
        /// <summary>
        /// Index into fileCycles of the cycle to read next; -1 before the first and Count past the
        /// end.
        /// </summary>
        private int currentCycle = -1;
        /// <summary>
        /// Index of the cycle last played; PlayBackwardCustom steps back until currentCycle is
        /// below it.
        /// </summary>
        private int lastCycle = -1;

        /// <summary>
        /// Marks this module as the timing source for synchronization and listens for module
        /// manager state changes; Dispose removes the handler.
        /// </summary>
        public File_RawDataSource()
            : base()
        {
            timingHelper.IsSynchronizer = SmartFrame.App.IO.RealTimeIO.IsSynchronizerState.Source;
            ModuleManager.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        /// <summary>
        /// Stops the background worker and waits briefly before disposing settings, so the worker
        /// does not run on disposed state.
        /// </summary>
        public override void Dispose()
        {
            ModuleManager.Instance.PropertyChanged -= Instance_PropertyChanged;
            BGWCancelAsync();
            WaitForWorker(10);
            if (null != this.settings)
            {
                this.settings.Dispose();
            }
            this.settings = null;
            base.Dispose();
        }

        /// <summary>
        /// Detection data is buffered up to 1000 items; the command output carries file information
        /// for other modules.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            string moduleName = Generic.DebugHelper.AddModuleExt(GetType().Name, true);
            this.umrrDataOutput.module = moduleName;
            this.dataInterfaces.Add(umrrDataOutput);
            umrrDataOutput.MaxBufferSize = 1000;

            this.commandOutput.module = moduleName;
            this.dataInterfaces.Add(commandOutput);
        }

        /// <summary>
        /// Builds a separator, the recent-files submenu, the open button and a disabled "Raw"
        /// label, each tagged with its menu handling.
        /// </summary>
        protected override void CreateMenuItemList()
        {            
            this.FileHistoryMenu = new RecentFilesContextMenu(ModuleManager.Instance.FileHistory.RecentUMRRFiles, OnOpenRecentFile, "." + SMSFiles.ENDING_UMRR2.ToUpper());
            if (null != FileHistoryMenu?.HistoryManager)
            {
                 FileHistoryMenu.HistoryManager.ClearListMenuItemText = Resources.str_ClearFileList;
            }

            // The recent-files menu and separator are barred for the Advanced user level; the
            // submenu's visibility follows this attribute.
            var fileHistMenuBrowsable =
                         new SFPropertyAccessControlAttribute() { NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.Advanced } };

            this.tsmiList = new List<ToolStripMenuItem>();
            this.tsmiList.Add(new ToolStripMenuItem() { Name = "UMRRSep", Text = "-", Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.DontCare, 0, fileHistMenuBrowsable) });
            if (null != FileHistoryMenu?.MenuItem)
            {
                FileHistoryMenu.MenuItem.Visible = fileHistMenuBrowsable.Browsable;
                this.tsmiList.Add(FileHistoryMenu.MenuItem);
            }
            var openFileItem = new ToolStripMenuItem()
            {
                Name = "OpenFile",
                Text = File_RawDataSource.OpenFileBtnText,
                Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.DontCare, 0),
            };
            openFileItem.Click += new System.EventHandler(this.tsmiOpenFile_Click);
            this.tsmiList.Add(openFileItem);
            this.tsmiList.Add(new ToolStripMenuItem()
            {
                Text = File_RawDataSource.FileTypeBtnText,
                Size = new Size(40, 25),
                Tag = new MenuItemHandling(MenuSwitch.Disabled, MenuSwitch.Unused, 0), 
            });
        }

        public void tsmiOpenFile_Click(object sender, EventArgs e)
        {
            this.ChooseFileToReplay();
        }

        /// <summary>
        /// Multi-selection is offered only when each file gets its own name; after a choice the
        /// file is scanned and the host start time reset.
        /// </summary>
        public override bool ChooseFileToReplay()
        {
            bool allowMultiSelect = true;
            if (this.oneFileNameForAll)
            { allowMultiSelect = false;  }

            bool chosen = base.ChooseFileToReplay(SMSFiles.FILTER_UMRR2, allowMultiSelect);
            if (chosen)
            {
                GetFileInfo(fileName);
                this.timingHelper.SetHostStartToNow();
            }
            return chosen;
        }

        private string CurrentFileName = string.Empty;
        private DateTime LastWriteTime = new DateTime(0);

        /// <summary>
        /// Scans the file's header and its first and last cycles, sets the timing begin stamp,
        /// frequency and length, and announces the file. A rescan is skipped when the same
        /// unmodified file is already indexed.
        /// </summary>
        public override bool GetFileInfo(string newFileName)
        {
            string curFileName = newFileName;
            if (false == System.IO.File.Exists(curFileName))
            {
                return false;
            }

            // More than one known cycle means an earlier scan of this file succeeded; the cursor
            // is rewound and the file announced again without reading it.
            if ((1 < this.fileCycles.Count)
                && string.Equals(CurrentFileName, curFileName)
                && (System.IO.File.GetLastWriteTimeUtc(curFileName) <= LastWriteTime))
            {
                this.currentCycle = -1;
                this.lastCycle = this.currentCycle;
                triggerNewFile(this.fileCycles[0].cycleFrequency);
                return true;
            }

            // The cache keys are cleared before scanning, so a scan that stops early cannot match
            // the cache on the next call.
            CurrentFileName = string.Empty;
            LastWriteTime = new DateTime(0);
            this.fileCycles.Clear();
            this.currentCycle = -1;
            this.lastCycle = this.currentCycle;

            FileStream f = null;
            BinaryReader r = null;
            try
            {
                if (!base.GetFileInfo(curFileName, out f))
                {
                    return false;
                }
                this.AssertReader(f, ref r);
                f.Position = 0L;
                // Header: version, revision and a 64-bit file code that is read only to move past
                // it; the first cycle starts right after.
                int fileVers = r.ReadInt32();
                int fileRev = r.ReadInt32();
                this.fileVersion = new Version(fileVers, fileRev, 0, 0);
                long fileCode = r.ReadInt64();
                // prevStartPosition -1 marks that no cycle precedes the first one.
                CycleItem firstCycle = new CycleItem()
                                        {
                                            startPosition = f.Position,
                                            prevStartPosition = -1
                                        };                

                if (!firstCycle.ReadCycle(r))
                {
                    ErrorManager.Error(string.Format(err_InvalidFileStructureFirstCycle, curFileName));
                    return false;
                }
                this.fileCycles.Add(firstCycle);
                if (null != timingHelper)
                {
                    // The first cycle's timestamp and frequency become the reference from which
                    // every file time in milliseconds is derived.
                    this.sourceTimingBeginStampValue = firstCycle.cycleTimeStamp;
                    this.timingHelper.SourceTimingBeginStampValue = this.sourceTimingBeginStampValue;
                    this.timingHelper.SourceTimingClockFrequency = firstCycle.cycleFrequency;
                    this.timingHelper.CalcFrequencyRelation();
                }

                // The file ends with a cycle descriptor whose value is the last cycle's length: a
                // 1,000,000-byte file holding 4,000 there makes the last cycle start at 996,000.
                f.Position = f.Length - CycleDescriptor.SizeOf;
                uint offs = r.ReadUInt32();
                // This local CycleItem is distinct from the int field lastCycle; nextStartPosition
                // -1 turns on ReadCycle's check for the trailing descriptor.
                CycleItem lastCycle = new CycleItem()
                                           {
                                               startPosition = f.Length - offs,
                                               nextStartPosition = -1
                                           };
                if (!lastCycle.ReadCycle(r))
                {
                    ErrorManager.Error(string.Format(err_InvalidFileStructureLastCycle, curFileName));
                    return false;
                }

                this.maxFileCycleDelay = 0;
                // From version 2.0 a last cycle whose selector is 0x80000000 holds module-port
                // metadata rather than sensor data.
                if (fileVersion >= MinModulePortSupportedVersion && lastCycle.refSelector == 0x80000000)
                {
                    // A metadata cycle needs its start marker, the metadata block and the end
                    // marker, with the block at index 1 carrying sensor ID 0x80000000.
                    if (lastCycle.BlocksOfCycle.Count < 3 || lastCycle.BlocksOfCycle[1].dscr.sensorID != 0x80000000)
                    {
                        ErrorManager.Error(string.Format(err_InvalidFileStructureLastCycle, curFileName));
                        return false;
                    }
                    List<ModulePortSequenceDescriptor> msgOrder = new List<ModulePortSequenceDescriptor>();
                    // Two leading 16-bit words are skipped, then the metadata size and the total
                    // size are read.
                    f.Position = lastCycle.BlocksOfCycle[1].startPayloadPosition;
                    r.ReadUInt16();
                    r.ReadUInt16();

                    ushort metaDataSize = r.ReadUInt16();
                    ushort metaTotalSize = r.ReadUInt16();

                    // Skips the MetaDataDescriptor and the metadata itself, then one 32-bit word,
                    // to reach the sequence entries.
                    f.Position = (lastCycle.BlocksOfCycle[1].startPayloadPosition + MetaDataDescriptor.SizeOf) + metaDataSize;
                    r.ReadUInt32();
                    // Last offset at which a whole ModulePortSequenceDescriptor still fits inside
                    // the metadata area, so the loop never reads a partial entry.
                    long nextAddr = (lastCycle.BlocksOfCycle[1].startPayloadPosition +

                         MetaDataDescriptor.SizeOf +
                         metaDataSize +
                         metaTotalSize)
                        - ModulePortSequenceDescriptor.SizeOf;

                    while (f.Position <= nextAddr)
                    {
                        ModulePortSequenceDescriptor mpSeqD = new ModulePortSequenceDescriptor();
                        mpSeqD.Selector = r.ReadUInt32();
                        mpSeqD.MaxFrameDelay = r.ReadByte();
                        mpSeqD.Res0 = r.ReadByte();
                        mpSeqD.Res1 = r.ReadByte();
                        mpSeqD.Res2 = r.ReadByte();
                        msgOrder.Add(mpSeqD);
                    }
                    foreach (var item in msgOrder)
                    {
                        if (maxFileCycleDelay < item.MaxFrameDelay)
                        { maxFileCycleDelay = item.MaxFrameDelay; }
                    }

                    // The metadata cycle is left out of replay; the back offset stored before its
                    // start locates the real last cycle, which is parsed in its place.
                    f.Position = lastCycle.startPosition - CycleDescriptor.SizeOf;
                    offs = r.ReadUInt32();
                    lastCycle = new CycleItem()
                    {
                        startPosition = lastCycle.startPosition - offs,
                        nextStartPosition = -1
                    };
                    if (!lastCycle.ReadCycle(r))
                    {
                        ErrorManager.Error(string.Format(err_InvalidFileStructureLastCycle, curFileName));
                        return false;
                    }
                }
                this.fileCycles.Add(lastCycle);
                if (null != timingHelper)
                {
                    // A frequency change between first and last cycle is reported, but the scan
                    // goes on using the first cycle's frequency.
                    if (this.timingHelper.SourceTimingClockFrequency != lastCycle.cycleFrequency)
                    {
                        ErrorManager.Error(string.Format(warn_FileFrequencyNotConstant,
                                          timingHelper.SourceTimingClockFrequency,
                                          lastCycle.cycleFrequency,
                                          Environment.NewLine));
                    }
                    try
                    {
                      // File length in ms: begin stamp 1,000,000, last stamp 61,000,000 at
                      // 1,000,000 ticks per second gives 60,000; an overflow or zero frequency
                      // only logs a warning.
                      this.fileLengthTime = Convert.ToInt32(1000 * (lastCycle.cycleTimeStamp - this.timingHelper.SourceTimingBeginStampValue)
                            / this.timingHelper.SourceTimingClockFrequency);
                    }
                    catch { ErrorManager.Warning(warn_UnknownFileTimeLength); }
                    this.timingHelper.FileLengthTime = fileLengthTime;
                }
                triggerNewFile(lastCycle.cycleFrequency);
            }
            catch (Exception exc)
            {
                ErrorManager.Instance.HandleException(exc, SwitchLevel.Verbose);
            }
            finally
            {
                if (null != r)
                {
                    r.Close();
                }
                if (null != f)
                {
                    f.Close();
                }
            }
            // Name and UTC write time form the key that lets the next call skip the scan.
            CurrentFileName = curFileName;
            LastWriteTime = System.IO.File.GetLastWriteTimeUtc(CurrentFileName);
            return true;
        }

        /// <summary>
        /// Sends NewFile to the detection output first, then a FileInfos command with name, clock
        /// frequency and begin stamp.
        /// </summary>
        private void triggerNewFile(long cycleFrequency)
        {
            // 1st Notify new files (Display)
            this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(fileName, SyncType.NewFile));

            // 2nd Notify new file parameters (Recorder)
            var fileParameters = new SFCommand(SFCommandSwitch.Unused);
            fileParameters.Parameters.Add(SyncCommand.FileInfos);
            fileParameters.Parameters.Add(fileName);
            // Without a timing helper the given frequency and this module's own begin stamp are
            // sent.
            fileParameters.Parameters.Add(this.timingHelper?.SourceTimingClockFrequency ?? cycleFrequency);
            fileParameters.Parameters.Add(this.timingHelper?.SourceTimingBeginStampValue ?? sourceTimingBeginStampValue);
            this.commandOutput.RaiseNewDataEvent(new DataEventArgs(fileParameters));
        }

        /// <summary>
        /// Binds the replay reader to the stream and puts the cursor on the first cycle.
        /// </summary>
        protected override int InitReplayCustom(FileStream fs)
        {
            this.AssertReader(fs, ref fileReader);
            this.currentCycle = 0;
            this.lastCycle = this.currentCycle;
            return 0;
        }

        /// <summary>
        /// Plays the current cycle through ProcessPlay, then moves the cursor to the next cycle.
        /// </summary>
        protected override bool PlayForwardCustom(FileStream fs)
        {
            this.AssertReader(fs, ref fileReader);
            if (fileReader == null)
            {
                this.InitReplayCustom(fs);
            }
            CycleItem cycle = GetValidCurrentCycle();
            if (null == cycle)
            {
                return false;
            }
            // Parses or replays the cycle; ProcessPlay pushes each block to the output as it goes.
            bool res = cycle.ReadCycle(this.fileReader, ProcessPlay);
            if (res)
            {
                this.DataPTU = cycle.hasPTU;
                this.DataDoppler = cycle.hasDoppler;
                this.lastCycle = Math.Max(0, this.currentCycle);
            }
            // False also when no next cycle exists, which is how the end of the file is signalled.
            return res && null != GetNextCycle(this.fileReader, int.MinValue);
        }

        /// <summary>
        /// Plays one cycle earlier than the last one played, then moves the cursor one further
        /// back.
        /// </summary>
        protected override bool PlayBackwardCustom(FileStream fs)
        {
            // After the first step this plays forward, but restores lastCycle so the next backward
            // step still measures from the cycle played before.
            if (!this.firstTime)
            {
                int tmpCycle = this.lastCycle;
                bool tmpRes = PlayForwardCustom(fs);
                this.lastCycle = tmpCycle;
                return tmpRes;
            }
            this.AssertReader(fs, ref fileReader);
            if (fileReader == null)
            {
                this.InitReplayCustom(fs);
            }

            CycleItem cycle = GetValidCurrentCycle();
            // Steps back until the cursor is before the last played cycle; GetPrevCycle returns
            // null before the first cycle, ending the loop.
            while (null != cycle && this.currentCycle >= this.lastCycle)
            {
                cycle = GetPrevCycle(this.fileReader);
            }
            if (null == cycle)
            {
                return false;
            }
            bool res = cycle.ReadCycle(this.fileReader, ProcessPlay);
            if (res)
            {
                this.DataPTU = cycle.hasPTU;
                this.DataDoppler = cycle.hasDoppler;
                this.lastCycle = this.currentCycle;
            }
            // False when no earlier cycle remains.
            return res && null != GetPrevCycle(this.fileReader);
        }

        /// <summary>
        /// On pause, waits up to 1000 ms for the timing helper and then jumps to its step end time,
        /// so the display matches the file position.
        /// </summary>
        protected override bool PausedCustom(FileStream fs)
        {
           if (null == timingHelper)
           { return true; }

            this.stepComplete = false;

            // Begin Sync after step. (between Current Sensor Time and FileMenu Time!) Must be here!!!
            this.Sync(fs, 1000);

            if ((null != timingHelper) && timingHelper.Syncronize)
            {
                timingHelper.JumpEnd = true;
            }

            this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(null, SyncType.Stepped));
            return true;
        }

        /// <summary>
        /// Rewinds to the first cycle and past the file header, zeroes the file time and clears the
        /// display.
        /// </summary>
        protected override int ResetFileCustom(FileStream fs)
        {
            this.InitReplayCustom(fs);
            fs.Position = FileDescriptor.SizeOf;
            this.fileCurrentTime = 0;
            this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));
            return 0;
        }

        /// <summary>
        /// Clears the display, rewinds past the header and drops the replay reader, so the next
        /// replay wraps the stream in a new reader.
        /// </summary>
        protected override bool PlayedToFileEndCustom(FileStream fs)
        {
            this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));
            fs.Position = FileDescriptor.SizeOf;
            if (null != fileReader)
            {
                fileReader.Close();
                fileReader.Dispose();
            }
            fileReader = null;
            return true;
        }

        protected override bool StoppedByErrorCustom(FileStream fs)
        {
            this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));
            return true;
        }

        /// <summary>
        /// Same two announcements as triggerNewFile, skipped when there is no timing helper.
        /// </summary>
        protected override bool SendNewFileEventCustom(FileStream fs)
        {
            if (null == this.timingHelper)
            { return true; }
            // 1st Notify new files (Display)
            this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(fileName, SyncType.NewFile));

            // 2nd Notify new file parameters (Recorder)
            var fileParameters = new SFCommand(SFCommandSwitch.Unused);
            fileParameters.Parameters.Add(SyncCommand.FileInfos);
            fileParameters.Parameters.Add(fileName);
            fileParameters.Parameters.Add(timingHelper.SourceTimingClockFrequency);
            fileParameters.Parameters.Add(timingHelper.SourceTimingBeginStampValue);
            this.commandOutput.RaiseNewDataEvent(new DataEventArgs(fileParameters));
            return true;
        }

        public override string FileExtension
        {
            get { return SMSFiles.ENDING_UMRR2; }
        }
        /// <summary>
        /// Progress from the current cycle's byte offset: a cycle at 250,000 in a 1,000,000-byte
        /// file gives 25.
        /// </summary>
        public override int FileCurrentPercent
        {
            get 
            {
                CycleItem cycle = GetValidCurrentCycle();
                if (null == cycle)
                {
                    return base.FileCurrentPercent;
                }
                return Convert.ToInt32((cycle.startPosition * 100) / this.fileSize); 
            }
        }

        protected override bool ExitCustom()
        {
            return true;
        }

        /// <summary>
        /// Seeks by percentage: picks a cycle by byte offset, then, in step mode or when not
        /// synchronizing, walks cycle by cycle until the timestamp is within a fiftieth of a second
        /// of the timing helper's target.
        /// </summary>
        protected override bool JumpToTimeSyncronCustom(FileStream fs, float percentage, bool boStep)
        {
            this.AssertReader(fs, ref this.fileReader);
            if (fileReader == null)
            {
                this.InitReplayCustom(fs);
            }
            // A zero or negative percentage, or no timing helper, rewinds to the first cycle.
            if ((null == this.timingHelper) || 0 >= percentage)
            {
                this.currentCycle = 0;
                this.lastCycle = this.currentCycle;
                fs.Position = FileDescriptor.SizeOf;
                return true;
            }
            CycleItem cycle = null;
            int jumpToTime = 0;
            cycle = this.GetValidCurrentCycle();
            // The current cycle is parsed so its timestamp is known; a missing or zero timestamp
            // aborts the jump.
            cycle.ReadCycle(this.fileReader);
            long ts = cycle.cycleTimeStamp;
            if (ts <= 0)
            {
                return false;
            }
            // Tolerance is one fiftieth of the clock frequency, i.e. 20 ms: at 1,000,000 ticks per
            // second, 20,000 ticks. Within it only the time values are updated.
            if (Math.Abs(ts - this.jumpToTimeStamp) < this.timingHelper.SourceTimingClockFrequency / 50)
            {
                jumpToTime = Convert.ToInt32((ts - this.sourceTimingBeginStampValue) * 1000 / this.timingHelper.SourceTimingClockFrequency);
                fileCurrentTime = jumpToTime;
                this.timingHelper.StepEndTime = jumpToTime;
                this.timingHelper.StepEndTimeStamp = ts;
                return true;
            }
            else if (100.0 <= percentage)
            {
                // At 100 percent the cursor goes to the last cycle and the stream to its end.
                this.currentCycle = this.fileCycles.Count - 1;
                fs.Position = fs.Length;
                return true;
            }
            // Byte offset matching the percentage, used to find the cycle; 40 percent of 1,000,000
            // bytes gives 400,000.
            long newPos = Convert.ToInt64(((float)fs.Length) * percentage / 100f);
            // The search starts from the nearer known end, since cycles are only found by walking
            // from a known neighbour.
            if (percentage < 50.0)
            {
                this.currentCycle = 0;
                cycle = this.GetCycle(this.currentCycle);
                while (null != cycle && cycle.startPosition < newPos)
                {
                    cycle = this.GetNextCycle(this.fileReader);
                }
            }
            else
            {
                // From the last cycle, steps back until a cycle starts at or before the target
                // offset.
                this.currentCycle = this.fileCycles.Count - 1;
                cycle = this.GetCycle(this.currentCycle);
                while (null != cycle && cycle.startPosition > newPos)
                {
                    cycle = this.GetPrevCycle(this.fileReader);
                }
            }
            // Marks the found cycle as last played for PlayBackwardCustom.
            this.lastCycle = this.currentCycle;
            if (null == cycle)
            {
                return false;
            }
            else if (0 < this.currentCycle)
            {
                // Moves the cursor one cycle back from the found cycle, and that earlier cycle's
                // timestamp is used below.
                this.GetPrevCycle(this.fileReader);
            }
            ts = this.GetCycle(this.currentCycle).GetValidTS(this.fileReader);
            if (null == this.timingHelper)
            {
                // Must get timestamps to refresh interpreters!
                return true;
            }
           
            jumpToTime = Convert.ToInt32((ts - this.sourceTimingBeginStampValue) * 1000 / this.timingHelper.SourceTimingClockFrequency);
            // While synchronizing and not stepping, the time found by byte position is accepted as
            // it is.
            if (!boStep && this.timingHelper.Syncronize)
            {
                fileCurrentTime = jumpToTime;
                this.timingHelper.StepEndTime = jumpToTime;
                this.timingHelper.StepEndTimeStamp = ts;
                return true;
            }

            // Asks the timing helper for the target stamp, then steps forward or back until within
            // the 20 ms tolerance.
            this.jumpToTimeStamp = this.timingHelper.SyncAfterStep();
            try
            {
                int count = 0;
                while ((null != this.timingHelper) &&
                      (Math.Abs(ts - this.jumpToTimeStamp) > this.timingHelper.SourceTimingClockFrequency / 50))
                {
                    count++;
                    // At most 1000 cycle steps, and the walk also stops when no cycle lies further
                    // in that direction.
                    if (count > 1000)
                    {
                        break;
                    }
                    cycle = this.jumpToTimeStamp > ts
                                ? this.GetNextCycle(this.fileReader)
                                : this.GetPrevCycle(this.fileReader);
                    if (null == cycle)
                    {
                        break;
                    }
                    ts = cycle.GetValidTS(this.fileReader);
                }
            }
            catch (Exception exc)
            {
                ErrorManager.Instance.HandleException(exc, SwitchLevel.Verbose);
                return false;
            }
            if (null == this.timingHelper)
            {
                // Must get timestamps to refresh interpreters!
                return true;
            }
            int odlFileCurrentTime = fileCurrentTime;
            fileCurrentTime = Convert.ToInt32((ts - this.sourceTimingBeginStampValue) * 1000 / this.timingHelper.SourceTimingClockFrequency);
            this.timingHelper.StepEndTime = jumpToTime;
            this.timingHelper.StepEndTimeStamp = ts;
            // A jump backwards in time raises PlayBackTo so consumers can drop data newer than the
            // new position.
            if (odlFileCurrentTime > fileCurrentTime)
            {
                this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs((base.FileCurrentTime * 1000), SyncType.PlayBackTo));
            }
            return true;
        }

        /// <summary>
        /// Keeps br when it already wraps fs, wraps fs in a new reader otherwise, and sets br to
        /// null for a null stream; exceptions are swallowed.
        /// </summary>
        private void AssertReader(FileStream fs, ref BinaryReader br)
        {
            try
            {
                if (null == fs)
                {
                    br = null;
                }
                // For a null fs both sides are null, so the method returns here with br left null.
                if (Object.Equals(fs, br?.BaseStream))
                {
                    return;
                }
                br = new BinaryReader(fs);
            }
            catch { }
        }

        /// <summary>
        /// Takes the timing helper's step end time as the jump target and, when a valid stamp comes
        /// back, jumps there in paused state.
        /// </summary>
        private void Sync(FileStream fs, int timeout = 0)
        {
            try
            {
                this.jumpToTime = this.timingHelper.StepEndTime;
                this.jumpToTimeStamp = this.timingHelper.SyncAfterStep();
                // 0 and -1 from SyncAfterStep mean there is no target, and nothing is changed.
                if (0 != this.jumpToTimeStamp && -1 != this.jumpToTimeStamp)
                {
                    // With a timeout of 50 or more, sleeps in 50 ms steps until a jump ended,
                    // synchronization is on or the time is used up; 1000 allows 20 waits.
                    if (50 <= timeout)
                    {
                        while ((0 < timeout) && (null != this.timingHelper) && ((false == this.timingHelper.JumpEnd) && (false == this.timingHelper.Syncronize)))
                        {
                            timeout -= 50;
                            Thread.Sleep(50);
                        }
                    }

                    replayState = ReplayStates.Paused;
                    // Target time as a percentage of file length: 15,000 ms in a 60,000 ms file
                    // gives 25.
                    this.JumpToTimeSyncronCustom(fs, ((float)jumpToTime) * 100f / ((float)this.fileLengthTime), true);
                    this.firstTime = false;
                    tempRealTimeReplay = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Cursor values at or below 0 give the first cycle, and values past the end are clamped to
        /// the last index; null only when no cycles are known.
        /// </summary>
        private CycleItem GetValidCurrentCycle()
        {
            if (0 >= this.currentCycle)
            {
                return GetCycle(0);
            }
            if (this.fileCycles.Count <= this.currentCycle)
            {
                this.currentCycle = Math.Max(this.fileCycles.Count - 1, 0);
            }
            if (0 >= this.fileCycles.Count)
            {
                return null;
            }
            return this.fileCycles[this.currentCycle];
        }

        /// <summary>
        /// Bounds-checked access; null for any index outside the list.
        /// </summary>
        private CycleItem GetCycle(int i)
        {
            if (0 > i || this.fileCycles.Count <= i)
            {
                return null;
            }
            return this.fileCycles[i];
        }

        /// <summary>
        /// Advances the cursor from index i, which defaults to the cursor, and returns the cycle
        /// now under it. A gap between known cycles is filled by inserting a new item at the parsed
        /// end of cycle i.
        /// </summary>
        private CycleItem GetNextCycle(BinaryReader r, int i = int.MinValue)
        {
            if (int.MinValue == i)
            { i = this.currentCycle; }

            // A cursor before the start goes to the first cycle without parsing it.
            if (0 > i)
            {
                this.currentCycle = 0;
                if (0 >= this.fileCycles.Count)
                {
                    return null;
                }
                return this.fileCycles[0];
            }
            else if (this.fileCycles.Count - 1 <= i)
            {
                // From the last known cycle the cursor moves one past the end and null reports end
                // of file.
                this.currentCycle = this.fileCycles.Count;
                return null;
            }
            var currCycle = GetCycle(i);
            this.currentCycle = i + 1;
            if (null == currCycle)
            {
                return null;
            }
            // Parsing cycle i sets its nextStartPosition, which locates the following cycle;
            // cached cycles only replay.
            currCycle.ReadCycle(r);
            var nextCycle = this.GetCycle(currentCycle);
            // The list's next entry is reused when it starts where cycle i ends, or when there is
            // none.
            if (null == nextCycle || currCycle.nextStartPosition == nextCycle.startPosition)
            {
                return nextCycle;
            }
            nextCycle = new CycleItem()
                          {
                              startPosition = currCycle.nextStartPosition,
                              prevStartPosition = currCycle.startPosition
                          };
            // Example: list [A at 16, Z at 900,000] where A ends at 1,200 gains B at index 1,
            // giving [A, B, Z], and B is returned.
            this.fileCycles.Insert(this.currentCycle, nextCycle);

            return nextCycle;
        }

        /// <summary>
        /// Moves the cursor back from index i, which defaults to the cursor, and returns the cycle
        /// under it, inserting a new item when the known previous cycle does not end at cycle i's
        /// start.
        /// </summary>
        private CycleItem GetPrevCycle(BinaryReader r, int i = int.MaxValue)
        {
            if (int.MaxValue == i)
            { i = this.currentCycle; }

            // A cursor at or past the end goes to the last known cycle.
            if (i >= this.fileCycles.Count)
            {
                this.currentCycle = this.fileCycles.Count - 1;
                if (0 >= this.fileCycles.Count)
                {
                    return null;
                }
                return this.fileCycles[this.currentCycle];
            }
            else if (0 >= i)
            {
                // Before the first cycle the cursor becomes -1 and null is returned.
                this.currentCycle = -1;
                return null;
            }
            var currCycle = GetCycle(i);
            this.currentCycle = i - 1;
            if (null == currCycle)
            {
                return null;
            }
            var prevCycle = this.GetCycle(this.currentCycle);
            if (null == prevCycle || prevCycle.nextStartPosition == currCycle.startPosition)
            {
                return prevCycle;
            }
            // A previous cycle that was never parsed has end 0; parsing it may show it is the
            // direct neighbour after all.
            if (0 == prevCycle.nextStartPosition)
            { prevCycle.ReadCycle(r); }
            if (prevCycle.nextStartPosition == currCycle.startPosition)
            {
                return prevCycle;
            }
            // The 32-bit value just before a cycle start is taken as the length of the cycle
            // before it: a cycle at 900,000 holding 1,500 there gives 898,500.
            r.BaseStream.Position = currCycle.startPosition - 4;
            long newPos = currCycle.startPosition - r.ReadUInt32();
            // A computed start before the known previous cycle means the offset is inconsistent;
            // the warning is logged and null returned.
            if (newPos < prevCycle.startPosition)
            {
                ErrorManager.Warning(warn_CorruptedFileStructurePreviuosCycle + currCycle.startPosition.ToString());
                return null;
            }
            // The new item goes at index i, pushing cycle i to i + 1, so the cursor points at the
            // inserted cycle.
            this.currentCycle = i;
            prevCycle = new CycleItem()
                          {
                              startPosition = newPos,
                              nextStartPosition = currCycle.startPosition
                          };
            this.fileCycles.Insert(this.currentCycle, prevCycle);

            return prevCycle;
        }

        /// <summary>
        /// Decodes a non-sensor block and inserts it into the detection output without touching
        /// timing; false stops a cached cycle replay.
        /// </summary>
        private bool ProcessAuxData(BinaryReader r, DetectionInputItem dItem)
        {
            var auxData = dItem.getData(r);
            if (null == auxData)
            {
                return false;
            }

            umrrDataOutput.InsertData(auxData);
            return true;
        }

        /// <summary>
        /// Decodes a sensor block or cycle marker, inserts it, updates file time and step end
        /// values and, in real-time play, paces the host against the block's timestamp.
        /// </summary>
        private bool ProcessSensorDataPlay(BinaryReader r, DetectionInputItem dItem)
        {
            try
            {
                // Without a timing helper the block is skipped but reported as handled.
                if (null == this.timingHelper)
                {
                    return true;
                }
                var newData = dItem.getData(r);
                if (null == newData)
                {
                    return false;
                }
                // The first step in step mode clears the display when jumping or paused, so stale
                // detections are not shown with the new ones.
                if (this.stepMode && this.firstTime)
                {
                    if (forJump || replayState == ReplayStates.Paused)
                    {
                        this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs((fileCurrentTime * 1000), SyncType.StepCleandisplay));
                    }
                }
                var curTimeStamp = dItem.dscr.timestamp_value;
                this.timingHelper.LastTimeStamp = curTimeStamp;
                this.fileCurrentTime = Convert.ToInt32((curTimeStamp - this.sourceTimingBeginStampValue) * 1000 / this.timingHelper.SourceTimingClockFrequency);
                // stepComplete stays set once any block of the step was accepted by the output.
                this.stepComplete |= 0 < umrrDataOutput.InsertData(newData);
                // Pacing applies only in real-time replay outside step mode, using the replay
                // speed rate.
                if (this.tempRealTimeReplay && !this.stepMode)
                {
                    this.timingHelper.SyncHostWithSource(curTimeStamp, Controller.Instance.ReplaySpeedRate);
                }
                this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs((this.fileCurrentTime * 1000), SyncType.Data));
                this.timingHelper.StepEndTimeStamp = curTimeStamp;
                this.timingHelper.StepEndTime = this.fileCurrentTime;
                // The first step in step mode also synchronizes with the timing helper, and only
                // once because firstTime is cleared.
                if (this.stepMode && this.firstTime)
                {
                    this.Sync(r.BaseStream as FileStream);
                    this.firstTime = false;
                }

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Jump variant of ProcessSensorDataPlay: clears the display before and after inserting and
        /// does not pace the host.
        /// </summary>
        private bool ProcessSensorDataJump(BinaryReader r, DetectionInputItem dItem)
        {
            try
            {
                if (null == this.timingHelper)
                {
                    return true;
                }
                var newData = dItem.getData(r);
                if (null == newData)
                {
                    return false;
                }
                var curTimeStamp = dItem.dscr.timestamp_value;
                this.timingHelper.LastTimeStamp = curTimeStamp;
                this.fileCurrentTime = Convert.ToInt32((curTimeStamp - this.sourceTimingBeginStampValue) * 1000 / this.timingHelper.SourceTimingClockFrequency);
                this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs((this.fileCurrentTime * 1000), SyncType.StepCleandisplay));
                // Unlike play, stepComplete reflects only this block.
                this.stepComplete = ((0 < umrrDataOutput.InsertData(newData)));
                // The timing helper's begin stamp moves to this block's timestamp.
                this.timingHelper.SourceTimingBeginStampValue = curTimeStamp;
                this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs((this.fileCurrentTime * 1000), SyncType.StepCleandisplay));
                this.timingHelper.StepEndTimeStamp = curTimeStamp;
                this.timingHelper.StepEndTime = this.fileCurrentTime;

                if (this.stepMode && this.firstTime)
                {
                    this.Sync(r.BaseStream as FileStream);
                    this.firstTime = false;
                }

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Routes a block for normal playback; blocks with frequency 0 are skipped, and any block
        /// that is not a cycle marker or sensor block counts as auxiliary data.
        /// </summary>
        private bool ProcessPlay(BinaryReader r, DetectionInputItem dItem)
        {
            if (0 == dItem.dscr.timestamp_frequency)
            {
                return true;
            }
            if (!BlockDescriptor.IsStartCycleBlock(dItem.dscr) && (!BlockDescriptor.IsEndCycleBlock(dItem.dscr)) && !BlockDescriptor.IsSensorBlock(dItem.dscr))
            {
                return this.ProcessAuxData(r, dItem);
            }
            return this.ProcessSensorDataPlay(r, dItem);
        }

        /// <summary>
        /// Same routing as ProcessPlay, but sensor blocks and markers take the jump path.
        /// </summary>
        private bool ProcessJump(BinaryReader r, DetectionInputItem dItem)
        {
            if (0 == dItem.dscr.timestamp_frequency)
            {
                return true;
            }
            if (!BlockDescriptor.IsStartCycleBlock(dItem.dscr) && (!BlockDescriptor.IsEndCycleBlock(dItem.dscr)) && !BlockDescriptor.IsSensorBlock(dItem.dscr))
            {
                return this.ProcessAuxData(r, dItem);
            }
            return this.ProcessSensorDataJump(r, dItem);
        }

        /// <summary>
        /// While the application runs, a State change re-announces the loaded file, unless no file
        /// or only the settings' placeholder name is set.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((null == this.settings) ||  ModuleManager.Instance.State != ModuleManager.AppState.Running)
            {
                return;
            }
            if (e.PropertyName == "State" && !string.IsNullOrEmpty(fileName) && fileName != settings.noFileChoosenString)
            {                
                this.umrrDataOutput.RaiseNewDataEvent(new DataEventArgs(fileName, SyncType.NewFile));
            }
        }

        /// <summary>
        /// Handles only PlayFilesCommand: stores the batch of file names and optionally starts
        /// replay; any other command returns false.
        /// </summary>
        public bool ReceiveCommand(object command)
        {
            if (command is PlayFilesCommand)
            {
                PlayFilesCommand playCmd = (PlayFilesCommand)command;
                this.fileNamesPlayBatch = playCmd.Filenames;
                if (playCmd.StartReplay)
                {
                    StartReplay();
                    // Real-time pacing stays off after a replay started by command.
                    this.tempRealTimeReplay = false;
                }
                return true;
            }
            return false;
        }
    }
}
