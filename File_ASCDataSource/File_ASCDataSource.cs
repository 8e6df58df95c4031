/*
 * Replays CAN and CAN FD frames from text log files through one data interface, parsing each line
 * into a frame object and pacing delivery against host time. GetFileInfo runs first on a chosen
 * file: it takes the start stamp and clock rate from the first frame and the length from the last
 * frame, which it reads backward from the end. In files with relative timestamps it also walks the
 * whole file once to build a table that maps positions to times. InitReplayCustom or
 * ResetFileCustom then build the shared line reader, PlayForwardCustom delivers one frame per
 * call, and JumpToTimeSyncronCustom and PlayBackwardCustom move that same reader. All of these
 * share the header flags, the running time sum and one frame object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;

namespace SmartFrame.Modules.File.ASCDataSource
{
    /// <summary>
    /// Implementation class of the File_ASCDataSource module
    /// </summary>
    public class File_ASCDataSource : FileSourceModule, IReceiveCommand
    {
        /// <summary>
        /// Set once the first line starting with "base" has been seen, so only that line is read as
        /// the header; GetFileInfo clears it for each new file.
        /// </summary>
        bool headerParsed = false;
        /// <summary>
        /// True when that header line contains "timestamps relative"; each frame's time is then a
        /// delta to the previous frame and is turned into an absolute time by a running sum.
        /// </summary>
        bool relativeTimestamps = false;
        /// <summary>
        /// Set after GetFileInfo has walked the whole relative file; from then on forward reads
        /// stop adding table rows and jumps are allowed.
        /// </summary>
        bool relativeLookupReady = false;
        /// <summary>
        /// Running sum of relative deltas, equal to the absolute time of the frame last read
        /// forward; forward reads add a frame's delta, backward reads subtract it, and jumps reload
        /// it from the table.
        /// </summary>
        long relativeHostTimeShift = 0;
        /// <summary>
        /// Together with the write time below, lets GetFileInfo skip parsing a file whose path and
        /// write time are unchanged.
        /// </summary>
        string lastFileName = null;
        DateTime lastFileWriteTime;
        private ASCDataSourceSettings settings;
        /// <summary>
        /// The one line reader used for both directions; GetFileInfo, InitReplayCustom and
        /// ResetFileCustom each rebuild it over the stream they are given.
        /// </summary>
        private ExStringReader sr;

        /// <summary>
        /// Settings (module base)
        /// </summary>
        public override object Settings
        {
            get
            {
                return settings;
            }

            set
            {
                // The cast throws if a settings object of another type is assigned.
                settings = (ASCDataSourceSettings)value;

                // The base gets the same object, so both read one settings list.
                base.Settings = settings;

                settings.PropertyChanged += settings_PropertyChanged;
            }
        }

        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// can data source
        /// </summary>
        private TDataSource<SFDataItem> canDataSource = new TDataSource<SFDataItem>();

        /// <summary>
        /// Matches the " Rx   d " marker of a classic CAN line; ParseDataLine replaces it with a
        /// space so the remaining fields line up as time, channel, identifier, length and data
        /// bytes.
        /// </summary>
        readonly Regex DATA_LINE_REGEX = new Regex(@"\sRx\s+d\s");
        /// <summary>
        /// Matches a CAN FD receive line: the word CANFD, a one-digit channel and Rx; these lines
        /// are split unchanged and read at fixed field positions.
        /// </summary>
        readonly Regex DATA_FD_LINE_REGEX = new Regex(@"\sCANFD\s+\d\sRx\s+");


        /// <summary>
        /// One row of the relative-time table: the stream position after a frame's line and the
        /// running time sum including that frame.
        /// </summary>
        private struct RelativeLookupRecord
        {
            public readonly long streamPosition;
            public readonly long hostTimeShift;

            public RelativeLookupRecord(long streamPosition, long hostTimeShift)
            {
                this.streamPosition = streamPosition;
                this.hostTimeShift = hostTimeShift;
            }
        }

        /// <summary>
        /// Filled in file order by the first full forward walk, so positions rise with the index;
        /// JumpToTimeSyncronCustom scans it from the start, and GetFileInfo clears it for each new
        /// file.
        /// </summary>
        private List<RelativeLookupRecord> relativeLookupTable = new List<RelativeLookupRecord>();


        /// <summary>
        /// Constructor
        /// </summary>
        public File_ASCDataSource()
        {
            timingHelper.IsSynchronizer = SmartFrame.App.IO.RealTimeIO.IsSynchronizerState.Soft;
        }

        /// <summary>
        /// create data interfaces
        /// </summary>
        public override void CreateDataInterfaces()
        {
            /**
             * the field "dataInterfaces" from FileSourceModule contains all data interfaces
             *     which will be connected to other modules. Simply create all and add them to "dataInterfaces"
             */
            dataInterfaces.Add(canDataSource);

            /**
             * further settings for the data interface
             */
            canDataSource.MaxBufferSize = 10000;
        }

        /// <summary>
        /// Holds the frame last parsed, either CANData or CANFDData; every read passes it by ref
        /// and ParseDataLine replaces it only on success, so after a failed read it still holds the
        /// previous frame.
        /// </summary>
        object newCANData = new object();

        /// <summary>
        /// Create the list of submenu items
        /// </summary>
        protected override void CreateMenuItemList()
        {
            this.tsmiList = new List<ToolStripMenuItem>();

            ToolStripMenuItem miOpenFile = new ToolStripMenuItem();
            miOpenFile.Name = "OpenASCFile";
            miOpenFile.Text = /* SWITCH_LEVEL: 3*/ "Open .asc File";
            miOpenFile.Click += new EventHandler(this.tsmiOpenFile_Click);
            SFPropertyAccessControlAttribute acAttrOpenFile = new SFPropertyAccessControlAttribute();
            // The open-file item is barred for the testing user level.
            acAttrOpenFile.NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.TestingUser };
            miOpenFile.Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.DontCare, 0, acAttrOpenFile);
            this.tsmiList.Add(miOpenFile);

            ToolStripMenuItem miSeparator2 = new ToolStripMenuItem();
            miSeparator2.Text = /* SWITCH_LEVEL: 3*/ "ASC";
            miSeparator2.Size = new System.Drawing.Size(40, 25);
            miSeparator2.Tag = new MenuItemHandling(MenuSwitch.Disabled, MenuSwitch.Unused, 0);
            this.tsmiList.Add(miSeparator2);
        }

        /// <summary>
        /// event handler menu item for open file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void tsmiOpenFile_Click(object sender, EventArgs e)
        {
            ChooseFileToReplay();
        }

        /// <summary>
        /// read the file
        /// </summary>
        public void ReadFile()
        {
        }

        /// <summary>
        /// Choose a file to read
        /// </summary>
        public override bool ChooseFileToReplay()
        {
            bool boMultiSelect = true;
            // When oneFileNameForAll is set the dialog allows only a single file.
            if (this.oneFileNameForAll)
            {
                boMultiSelect = false;
            }

            // The filter limits the dialog to files ending in .ASC.
            bool boResult = base.ChooseFileToReplay("Elralio Files (*.ASC) |*.ASC;", boMultiSelect);
            if (boResult)
            {
                // Host start is reset to now only after a file was actually chosen.
                timingHelper.SetHostStartToNow();
            }

            return boResult;
        }

        /// <summary>
        /// what to do when the replay mode changes from stopped/reset
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected override int InitReplayCustom(FileStream fs)
        {
            // The first pending step end is the file's start stamp from GetFileInfo, so the first
            // step is measured from the file start.
            timingHelper.NextStepEndTimeStamp = this.sourceTimingBeginStampValue;

            // The running relative sum restarts at zero for the new reader and is rebuilt by the
            // forward reads.
            relativeHostTimeShift = 0;
            sr = new ExStringReader(fs);
            return (int)StandardReturnValues.Ok;
        }

        /// <summary>
        /// what to do when the replay mode is bevor play on given file
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected override bool PlayForwardCustom(FileStream fs)
        {
            // At the end of the stream, or with no further frame lines, nothing is delivered and
            // false is returned.
            if (!GetNextCANData(false, ref newCANData))
                return false;

            // Both frame types carry their own HostTime, so it is read by type; any other object
            // leaves it 0.
            long newCANData_HostTime = 0;
            if (newCANData is CANData)
                newCANData_HostTime = ((CANData)newCANData).HostTime;
            else if (newCANData is CANFDData)
                newCANData_HostTime = ((CANFDData)newCANData).HostTime;

            if (tempRealTimeReplay && !stepMode)
            {
                // Only real-time replay outside step mode waits to match host time to the frame
                // time scaled by the replay speed.
                timingHelper.SyncHostWithSource(newCANData_HostTime, Controller.Instance.ReplaySpeedRate);
            }

            // File time in ms from the start: frame 2,500,000, start 500,000, clock 1,000,000
            // gives 2,000,000 * 1000 / 1,000,000 = 2000 ms. Convert.ToInt32 throws
            // OverflowException if the result leaves int range.
            fileCurrentTime = Convert.ToInt32((newCANData_HostTime - this.sourceTimingBeginStampValue) * 1000 / timingHelper.SourceTimingClockFrequency);

            timingHelper.LastTimeStamp = newCANData_HostTime;

            // The frame is stamped with its file time and clock rate before it is handed on.
            if (newCANData is CANData)
            {
                ((CANData)newCANData).FileTime = fileCurrentTime;
                ((CANData)newCANData).HostTimeFreq = timingHelper.SourceTimingClockFrequency;
            }
            else if (newCANData is CANFDData)
            {
                ((CANFDData)newCANData).FileTime = fileCurrentTime;
                ((CANFDData)newCANData).HostTimeFreq = timingHelper.SourceTimingClockFrequency;
            }

            // When insertion returns 1 the step ends: the pending next step end becomes the
            // current one and this frame becomes the next one.
            if (canDataSource.InsertData(newCANData as SFDataItem) == 1)
            {
                stepComplete = true;
                timingHelper.StepEndTimeStamp = timingHelper.NextStepEndTimeStamp;
                timingHelper.StepEndTime = timingHelper.NextStepEndTime;
                timingHelper.NextStepEndTimeStamp = newCANData_HostTime;
                timingHelper.NextStepEndTime = fileCurrentTime;
            }

            // The event time is the file time times 1000, so microseconds for a millisecond file
            // time.
            canDataSource.RaiseNewDataEvent(new DataEventArgs(fileCurrentTime * 1000, SyncType.Data));

            // After the event the step end points at this frame, whatever the insert returned.
            timingHelper.StepEndTimeStamp = newCANData_HostTime;
            timingHelper.StepEndTime = fileCurrentTime;

            // Only on the first pass of step mode is the step end recorded as the jump target; a
            // completed step also clears forJump.
            if (stepMode && firstTime)
            {
                jumpToTimeStamp = timingHelper.SyncAfterStep();
                jumpToTime = timingHelper.StepEndTime;

                if (stepComplete)
                {
                    forJump = false;
                }
            }

            return true;
        }

        /// <summary>
        /// action of rewind
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected override bool PlayBackwardCustom(FileStream fs)
        {
            // Each call reads back over two frames; if either read reaches the stream start, false
            // is returned.
            if (!GetNextCANData(true, ref newCANData))
                return false;

            if (!GetNextCANData(true, ref newCANData))
                return false;

            // Backward play leaves step mode and marks the step as done.
            this.stepMode = false;

            stepComplete = true;

            return true;
        }

        protected override bool PausedCustom(FileStream fs)
        {
            return true;
        }

        protected override bool JumpToTimeSyncronCustom(FileStream fs, float percentage, bool boStep)
        {
            // In relative files a byte offset alone gives no frame time, so the running sum must
            // come from the table; before the table is built the jump is refused.
            if (relativeTimestamps)
            {
                if (!relativeLookupReady)
                    return false;

                // Offset from the percentage: a 1,000,000-byte file at 25 % gives position
                // 250,000.
                long targetPosition = (long)(fs.Length * percentage / 100.0f);
                relativeHostTimeShift = 0;
                // Picks the last recorded position at or before the target, so the running sum
                // matches the frame found by the backward read below (a line the target cuts
                // does not parse; the frame before it does).
                for (int i = 0; i < relativeLookupTable.Count; i++)
                {
                    RelativeLookupRecord record = relativeLookupTable[i];
                    if (record.streamPosition > targetPosition)
                    {
                        break;
                    }
                    relativeHostTimeShift = record.hostTimeShift;
                }
                sr.BaseStream.Position = targetPosition;

                // The backward read lines the reader up on a whole line and a full frame, since
                // the computed offset may fall in the middle of a line. Before the first frame it
                // finds none and leaves the reader at the start, where the replay goes on.
                GetNextCANData(true, ref newCANData);
            }
            else
            {
                // Absolute timestamps need no running sum, so moving the offset and aligning with
                // one backward read is enough.
                sr.BaseStream.Position = (long)(fs.Length * percentage / 100.0f);

                GetNextCANData(true, ref newCANData);
            }

            // Returns true even when the backward read finds no frame; only an unbuilt table gives
            // false.
            return true;
        }

        /// <summary>
        /// action of reset
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected override int ResetFileCustom(FileStream fs)
        {
            // Reading restarts 16 bytes into the stream; GetFileInfo rejects files shorter than 16
            // bytes.
            fs.Position = 0 + 16;
            // The reader follows the stream the worker reopened, as in InitReplayCustom.
            sr = new ExStringReader(fs);
            fileCurrentTime = 0;

            // A Cleandisplay event at time 0 tells consumers to clear what they show.
            canDataSource.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));
            return (int)StandardReturnValues.Ok;
        }

        /// <summary>
        /// action of reach file end
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected override bool PlayedToFileEndCustom(FileStream fs)
        {
            // Reaching the file end clears consumers the same way a reset does.
            canDataSource.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));
            return true;
        }

        /// <summary>
        /// action of stop by error
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected override bool StoppedByErrorCustom(FileStream fs)
        {
            // An error stop also clears consumers.
            canDataSource.RaiseNewDataEvent(new DataEventArgs(0, SyncType.Cleandisplay));
            return true;
        }

        /// <summary>
        /// Get information of the selected file
        /// </summary>
        /// <param name="newFileName"></param>
        /// <returns></returns>
        public override bool GetFileInfo(string newFileName)
        {
            FileStream fs = null;

            // The base call opens the stream; if it fails nothing here runs.
            if (!base.GetFileInfo(newFileName, out fs))
                return false;

            DateTime lastWriteTime = System.IO.File.GetLastWriteTime(newFileName);
            // An unchanged file keeps all state from its earlier parse; only the new stream is
            // closed.
            if (newFileName == lastFileName &&
                lastWriteTime == lastFileWriteTime)
            {
                // File has already been parsed
                fs.Close();
                return true;
            }

            try
            {
                // Files under 16 bytes are rejected; like every throw below, this lands in the
                // catch, which logs and returns false.
                if (this.fileSize < 16)
                    throw new Exception(/* SWITCH_LEVEL: 3*/ "No data in ASC-File!");

                // All header and relative state is cleared first so the new file's header decides
                // the mode.
                headerParsed = false;
                relativeTimestamps = false;
                relativeLookupReady = false;
                relativeHostTimeShift = 0;
                relativeLookupTable.Clear();

                sr = new ExStringReader(fs);

                // If the header line comes before the first frame, this read sees it and sets
                // relativeTimestamps before the frame's time is summed.
                if (!GetNextCANData(false, ref newCANData))
                    throw new Exception(/* SWITCH_LEVEL: 3*/ "First TimeStamp not found!");

                long newCANData_HostTime = 0;
                if (newCANData is CANData)
                    newCANData_HostTime = ((CANData)newCANData).HostTime;
                else if (newCANData is CANFDData)
                    newCANData_HostTime = ((CANFDData)newCANData).HostTime;

                // In a relative file this is the first delta, which is also the running sum after
                // one frame.
                this.sourceTimingBeginStampValue = newCANData_HostTime;
                fileCurrentTime = 0;

                long newCANData_HostTimeFreq = 0;
                if (newCANData is CANData)
                    newCANData_HostTimeFreq = ((CANData)newCANData).HostTimeFreq;
                else if (newCANData is CANFDData)
                    newCANData_HostTimeFreq = ((CANFDData)newCANData).HostTimeFreq;

                // The clock rate comes from the first frame, which ParseDataLine always sets to
                // 1,000,000.
                timingHelper.SourceTimingClockFrequency = newCANData_HostTimeFreq;
                timingHelper.SourceTimingBeginStampValue = this.sourceTimingBeginStampValue;
                timingHelper.CalcFrequencyRelation();

                // Walking to the end fills the table and leaves relativeHostTimeShift at the last
                // frame's absolute time, which the backward read below needs.
                if (relativeTimestamps)
                {
                    // pre-calculate the relativeLookupTable
                    while (GetNextCANData(false, ref newCANData))
                    {
                    }
                    relativeLookupReady = true;
                }

                // The last frame is found by reading back from the end, skipping trailing lines
                // that are not frames.
                sr.PointToEnd();

                if (!GetNextCANData(true, ref newCANData))
                    throw new Exception(/* SWITCH_LEVEL: 3*/ "Last TimeStamp not found!");

                // Starts at the first stamp and is replaced by the last frame's time; in a
                // relative file the backward read supplies the running sum, the absolute last
                // time.
                long sourceTimingEndStampValue = newCANData_HostTime;
                if (newCANData is CANData)
                    sourceTimingEndStampValue = ((CANData)newCANData).HostTime;
                else if (newCANData is CANFDData)
                    sourceTimingEndStampValue = ((CANFDData)newCANData).HostTime;
                // The NewFile event carries the file name and goes out before the length is
                // computed.
                canDataSource.RaiseNewDataEvent(new DataEventArgs(this.fileName, SyncType.NewFile));

                // Length in ms: end 12,500,000, start 500,000, rate 1,000,000 gives 12,000 ms.
                this.fileLengthTime = (int)((sourceTimingEndStampValue - this.sourceTimingBeginStampValue) * 1000 / newCANData_HostTimeFreq);

                timingHelper.FileLengthTime = this.fileLengthTime;

                fs.Close();
            }
            catch (Exception ex)
            {
                // Any failure above is reported and logged with the module name; the cache fields
                // stay unchanged, so the file is parsed again on the next call.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                LogFileManager.Instance.WriteToLogFile(settings.Name + ": Could not load " + newFileName, SwitchLevel.Info);

                return false;
            }

            // The cache is updated only after a successful parse.
            lastFileName = newFileName;
            lastFileWriteTime = lastWriteTime;
            LogFileManager.Instance.WriteToLogFile(settings.Name + ": Loaded " + newFileName, SwitchLevel.Info);

            return true;
        }

        /// <summary>
        /// Reads lines in one direction until one parses as a frame and returns true, or returns
        /// false at the stream start or end. In relative files it also turns the frame's delta into
        /// an absolute time and keeps the running sum in step with the reader.
        /// </summary>
        private bool GetNextCANData(bool backward, ref object data)
        {
            string dataLine = string.Empty;

            if (backward)
            {
                while (!sr.StartOfStream)
                {
                    dataLine = sr.ReadPreviousLine(true);
                    if (ParseDataLine(dataLine, ref data))
                    {
                        // Backward reads meet frames in reverse, so the running sum is still this
                        // frame's absolute time: the frame takes it, then its delta is removed.
                        // Deltas 100, 250, 50 give a sum of 400; reading the last frame back
                        // yields 400 and leaves 350 for the frame before.
                        if (relativeTimestamps)
                        {
                            long newCANDataHostTime = 0;
                            if (data is CANData)
                            {
                                newCANDataHostTime = ((CANData)data).HostTime;
                                ((CANData)data).HostTime = relativeHostTimeShift;
                            }
                            else if (data is CANFDData)
                            {
                                newCANDataHostTime = ((CANFDData)data).HostTime;
                                ((CANFDData)data).HostTime = relativeHostTimeShift;
                            }
                            relativeHostTimeShift -= newCANDataHostTime;
                        }
                        return true;
                    }
                }
            }
            else
            {
                while (!sr.EndOfStream)
                {
                    dataLine = sr.ReadLine();
                    if (ParseDataLine(dataLine, ref data))
                    {
                        if (relativeTimestamps)
                        {
                            // Forward: a sum of 350 plus a delta of 50 gives 400, the frame's
                            // absolute time.
                            if (data is CANData)
                            {
                                relativeHostTimeShift += ((CANData)data).HostTime;
                                ((CANData)data).HostTime = relativeHostTimeShift;
                            }
                            else if (data is CANFDData)
                            {
                                relativeHostTimeShift += ((CANFDData)data).HostTime;
                                ((CANFDData)data).HostTime = relativeHostTimeShift;
                            }

                            // Rows are added only while the table is being built, so later replay
                            // reads add no duplicates.
                            if (!relativeLookupReady)
                            {
                                relativeLookupTable.Add(new RelativeLookupRecord(sr.BaseStream.Position, relativeHostTimeShift));
                            }
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only for a line that fully parses as a classic or FD frame, and only then
        /// replaces canData; header, comment and malformed lines return false and leave it as it
        /// was.
        /// </summary>
        private bool ParseDataLine(string line, ref object canData)
        {
            // The header check runs on every line in either direction until the first "base" line
            // is met.
            if (!headerParsed &&
                line.StartsWith("base"))
            {
                if (line.Contains(@"timestamps relative"))
                {
                    relativeTimestamps = true;
                }
                headerParsed = true;
            }

            if (DATA_LINE_REGEX.IsMatch(line))
            {
                CANData newCANData = new CANData();

                // "0.010000 1  1A0  Rx   d 2 0A FF" becomes fields "0.010000", "1", "1A0", "2",
                // "0A", "FF": time 10000, channel 1, identifier 0x1A0, two bytes 0x0A and 0xFF.
                line = DATA_LINE_REGEX.Replace(line, " ");
                line = line.Trim();

                char[] seperators = { ' ' };
                string[] arr = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);

                if (arr.Length < 4)
                {
                    return false;
                }

                long hostTime;
                // The dot is dropped, so "0.010000" reads as 10000, which at 1,000,000 per second
                // is 10 ms; the rate fits times written with six decimals.
                if (!Int64.TryParse(arr[0].Replace(@".", null), out hostTime))
                    return false;
                newCANData.HostTime = hostTime;
                newCANData.HostTimeFreq = 1000000;

                int intValue;
                if (!Int32.TryParse(arr[1], out intValue))
                    return false;
                newCANData.CAN = intValue;

                uint ident;
                // Identifier and data bytes are read as hex; any field that fails to parse makes
                // the line count as no frame.
                if (!UInt32.TryParse(arr[2], System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ident))
                    return false;
                newCANData.Ident = ident;

                if (!Int32.TryParse(arr[3], out intValue))
                    return false;
                newCANData.DataLength = intValue;

                // Fewer byte fields than the stated length rejects the line.
                if (arr.Length < (4 + newCANData.DataLength))
                {
                    return false;
                }

                for (int i = 0; i < newCANData.DataLength; ++i)
                {
                    byte dataByte;
                    if (!Byte.TryParse(arr[4 + i], System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out dataByte))
                        return false;
                    newCANData.Data[i] = dataByte;
                }

                newCANData.ReadReturnValue = 1;

                canData = newCANData;
            }
            else if (DATA_FD_LINE_REGEX.IsMatch(line))
            {
                CANFDData newCANData = new CANFDData();

                char[] seperators = { ' ' };
                // FD lines keep the CANFD and Rx words, so fields are read at fixed positions:
                // time at 0, channel at 2, identifier at 4, length at 8 and bytes from 9;
                // positions 1, 3 and 5 to 7 are not read.
                string[] arr = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);

                // Index 8 is read below, so at least 9 fields are needed; the length
                // check that follows covers the data bytes.
                if (arr.Length < 9)
                {
                    return false;
                }

                long hostTime;
                if (!Int64.TryParse(arr[0].Replace(@".", null), out hostTime))
                    return false;
                newCANData.HostTime = hostTime;
                newCANData.HostTimeFreq = 1000000;

                int intValue;
                if (!Int32.TryParse(arr[2], out intValue))
                    return false;
                newCANData.CAN = intValue;

                uint ident;
                if (!UInt32.TryParse(arr[4], System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out ident))
                    return false;
                newCANData.Ident = ident;

                if (!Int32.TryParse(arr[8], out intValue))
                    return false;
                newCANData.DataLength = intValue;

                if (arr.Length < (9 + newCANData.DataLength))
                {
                    return false;
                }

                for (int i = 0; i < newCANData.DataLength; ++i)
                {
                    byte dataByte;
                    if (!Byte.TryParse(arr[9 + i], System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out dataByte))
                        return false;
                    newCANData.Data[i] = dataByte;
                }

                newCANData.ReadReturnValue = 1;

                canData = newCANData;
            }
            else
            {
                return false;
            }

            return true;
        }

        public bool ReceiveCommand(object command)
        {
            // Any other command returns false so the caller knows it was not handled.
            if (!(command is PlayFilesCommand))
                return false;

            PlayFilesCommand playCommand = (PlayFilesCommand)command;
            // The batch list is replaced even when replay is not started.
            this.fileNamesPlayBatch = playCommand.Filenames;
            if (playCommand.StartReplay)
                StartReplay();

            return true;
        }

        public override string FileExtension
        {
            get
            {
                // The extension is given without a dot.
                return "ASC";
            }
        }

        protected override bool ExitCustom()
        {
            return true;
        }

    } // class File_ASCDataSource

} // namespace SmartFrame.Modules.File.ASCDataSource
