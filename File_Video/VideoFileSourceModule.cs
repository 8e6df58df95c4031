/*
 * Replays an AVI through a DxPlay player, guided by a sync file (.vidx, .vid, or one built from a
 * .drx or from the AVI) that holds a 16-byte header and then 16-byte records of frame number and
 * host clock stamp. InitReplayCustom resolves that file, sets up the player on the form's UI
 * thread and parks it on frame 0. openSync opens the reader, and updateSyncTime loads one record
 * into frames and hostTime, which updateFileSyncTime turns into fileCurrentTime. The play, pause
 * and jump overrides move the reader, then rewind or seek the player to the record's frame.
 */
using AForge.Video;
using DirectShowLib;
using SmartFrame.App;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.File.Video.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using SF_S = SmartFrame.Modules.File.Video.Properties.Resources;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Overrides the FileSourceModule hooks (InitReplayCustom, PlayForwardCustom,
    /// PlayBackwardCustom, PausedCustom, JumpToTimeSyncronCustom, ResetFileCustom). It keeps a
    /// sync-file reader (f, r) and the current record (frames, hostTime), and keeps the DxPlay
    /// frame aligned to them.
    /// </summary>
    public class VideoFileSourceModule : FileSourceModule
    {
        /// <summary>
        /// Video player for the AVI. StoppedByErrorCustom and ExitCustom set it to null, and
        /// InitReplayCustom creates a new one when needed.
        /// </summary>
        internal DxPlay dxPlay = null;
        private long currentHostTime;
        /// <summary>
        /// Host clock stamp of the current sync record. It is already shifted by the header
        /// difference and scaled by AdjustFramesAndHostTime.
        /// </summary>
        private long hostTime;
        /// <summary>
        /// Frame number of the current sync record, possibly scaled by GetReplayRate(true). The
        /// player is rewound to this value.
        /// </summary>
        private long frames;
        /// <summary>
        /// Sync file stream and its reader. openSync leaves the position at 16, the first record;
        /// resetSync closes both and sets them to null.
        /// </summary>
        private FileStream f;
        private BinaryReader r;
        /// <summary>
        /// Guards the stop and dispose of dxPlay in StoppedByErrorCustom.
        /// </summary>
        private object dxVideoLock = new object();
        /// <summary>
        /// Stays true until a forward step has reloaded the sync data. resetSync sets it back so
        /// PlayForwardCustom reloads again.
        /// </summary>
        private bool firstFrame = true;
        private string VidFileName;
        /// <summary>
        /// First Int64 of the sync file header. Its difference from sourceTimingBeginStampValue
        /// (the first record's stamp) is subtracted from every record's stamp and is what
        /// GetVidOffset reports in ms.
        /// </summary>
        private long sourceTimingBeginStampValueVid;
        private VideoFileSourceSettings settings;
        private VideoForm _parentForm;

        private object _insideInitLock = new object();
        /// <summary>
        /// Set by InitEnter, so a second concurrent init skips player setup instead of waiting.
        /// </summary>
        private bool _insideInit = false;
        /// <summary>
        /// Becomes true when DxPlay.InitDxPlay succeeds on the UI thread; Wait4InitReady polls it.
        /// </summary>
        private bool initReady = false;
        /// <summary>
        /// Set after SeekFirstSample parks the player on frame 0. ResetFileCustom returns early
        /// while it is true, and any play step clears it.
        /// </summary>
        private bool isOnFirstFrame = false;
        private bool _videoOverlayEnabled = true;
        /// <summary>
        /// Counts forward steps since the last frame check. At 10 the player frame is compared with
        /// frames.
        /// </summary>
        private int setFrame = 0;

        /// <summary>
        /// -1 means not yet known. GetReplayRate ignores a ratio unless both counts or both lengths
        /// are positive, and ReadVidInitData reads only while fileLengthTimeVID is -1.
        /// </summary>
        private long nrFramesInVID = -1;
        private long nrFramesInAVI = -1;
        private int fileLengthTimeVID = -1;
        private int fileLengthTimeAVI = -1;

        /// <summary>
        /// null means the sync file must be resolved again. InitReplayCustom fills it in before the
        /// paths that read .Value.
        /// </summary>
        private bool? VidFileExists;

        public override object Settings
        {
            get { return settings; }
            set
            {
                settings = (VideoFileSourceSettings)value;
                base.Settings = settings;
                fileName = settings.FileName;
                // Only the plain .vid name is derived here. InitReplayCustom and SetVidOffset
                // replace it with the result of GetValidVidFile.
                VidFileName = Path.ChangeExtension(fileName, ".vid");
            }
        }

        public VideoForm Form
        {
            get { return _parentForm; }
            set
            {
                _parentForm = value;
                // The as cast yields null when the form's settings are not VideoSettings.
                UiSettings = _parentForm.Settings as VideoSettings;
            }
        }
        private VideoSettings UiSettings { get; set; }

        /// <summary>
        /// The dialog extensions include vid and vidx, while IsValidExtension accepts only avi.
        /// </summary>
        public override string[] FileExtensions { get; } = new[] { "avi", "vid", "vidx" };

        private readonly object insideExitLock = new object();
        /// <summary>
        /// Non-null while PlayForwardCustom or ExitCustom holds the exit lock; only whether it is
        /// null matters.
        /// </summary>
        private object exitLock = null;

        public VideoFileSourceModule(bool enableVideoOverlay)
            : base()
        {
            _videoOverlayEnabled = enableVideoOverlay;

            // Created at construction with the overlay flag. InitReplayCustom recreates it with
            // the current flag if it was disposed.
            dxPlay = new DxPlay(enableVideoOverlay);

            timingHelper.IsSynchronizer = 0;
        }

        // called just before source is opened or after last call to either OnChooseFileToReply or ApplyFileName (if this was used)
        // - when CloseSource was called and then  OpenSource is called
        // -AND when ExitCustom was called before (e.g by ExitSource)
        public override bool ChooseFileToReplay()
        {
            // With one file name for all sources, only a single file may be picked.
            bool boAllowMultiSelect = !oneFileNameForAll;

            if (!ChooseFileToReplay(SF_S.stringAVIFileFilter, boAllowMultiSelect))
            {
                return false;
            }

            if (!System.IO.File.Exists(fileName))
            {
                return false;
            }

            // A missing sync file is only logged as a warning here; InitReplayCustom later builds
            // one or rejects the file.
            if (!System.IO.File.Exists(VidFileName))
            {
                LogFileManager.Instance.WriteToLogFile(String.Format(SF_S.stringVIDFileMissing, fileName), SwitchLevel.Warning);
            }

            return true;
        }

        // called after Backup of FileName to newFileName
        // OR if one file name is used for all files before play replay was pressed
        // OR if nothing for the frist file was configured but FileName of RecordAndReplay is used
        public override bool GetFileInfo(string newFileName)
        {
            // "undefined" marks that no file is configured: the module's current fileName is
            // written back into the settings and no file info is read.
            if (newFileName == "undefined")
            {
                settings.FileName = fileName;
                return false;
            }

            // This is a case-sensitive substring test on the whole path, not an extension check.
            if (!newFileName.Contains("." + "avi")) // extension not correct, no file found or ...
            {
                return false;
            }

            // The base overload opens the file. On success its stream is closed and replay is set
            // up again with a null stream, which forces the sync file to be resolved anew.
            bool boRet = GetFileInfo(newFileName, out FileStream fs);
            if (!boRet)
            {
                return false;
            }

            settings.FileName = fileName;

            fs.Close();

            InitReplayCustom(null);

            return true;
        }

        /// <summary>
        /// Loads the sync file length once and passes the file length in ms to the timing helper,
        /// preferring the length from the sync records over the AVI duration. With restart it also
        /// restarts host timing from now.
        /// </summary>
        private void InitTimerHelper(bool restart)
        {
            if (restart)
            {
                tempRealTimeReplay = true;
                jump = false;
                timingHelper.SetHostStartToNow();
            }

            ReadVidInitData();

            // Duration is in seconds; for example, 61.5 s gives 61500 ms.
            fileLengthTimeAVI = Convert.ToInt32(dxPlay.Duration * 1000);
            fileLengthTime = (fileLengthTimeVID == -1) ? fileLengthTimeAVI : fileLengthTimeVID;
            timingHelper.FileLengthTime = fileLengthTime;
        }

        /// <summary>
        /// Non-blocking try-enter: returns false at once if another thread is already initialising,
        /// so the caller skips rather than waits. Every true result must be paired with InitLeave.
        /// </summary>
        private bool InitEnter()
        {
            lock (_insideInitLock)
            {
                if (_insideInit)
                {
                    return false;
                }

                _insideInit = true;
            }

            return true;
        }

        private void InitLeave()
        {
            lock (_insideInitLock)
            {
                _insideInit = false;
            }
        }

        /// <summary>
        /// Writes a playback offset in ms into a .vidx copy of the resolved sync file, or with
        /// offset 0 deletes the .vidx so the plain .vid is used again. The reader is closed first
        /// so the files are not held open. The finally block re-resolves the sync file and reopens
        /// the reader whatever happened; errors in between are swallowed.
        /// </summary>
        public void SetVidOffset(long offset)
        {
            try
            {
                String sourcVIDx = this.GetValidVidFile(fileName);
                // Example: a resolved run.vid or run.vidx both map to run.vidx here.
                String noneNativVIDx = Path.ChangeExtension(sourcVIDx, ".vidx");

                resetSync();

                if (offset == 0 && System.IO.File.Exists(noneNativVIDx))
                {
                    System.IO.File.Delete(noneNativVIDx);

                    String log4 = "Video - reset playback offset. .vid-File=" + noneNativVIDx;
                    LogFileManager.Instance.WriteToLogFile(log4, SwitchLevel.Info);
                }
                else
                {
                    // The .vidx starts as a copy of the .vid, so the offset is applied to the same
                    // records.
                    if (!System.IO.File.Exists(noneNativVIDx) && System.IO.File.Exists(sourcVIDx))
                    {
                        System.IO.File.Copy(sourcVIDx, noneNativVIDx);
                    }

                    // The format prints a sign on non-zero values, for example +250, -250 or 0.
                    String log4 = string.Format("Video - set playback offset={0:+#;-#;0}ms. .vid-File={1}", offset, noneNativVIDx);
                    LogFileManager.Instance.WriteToLogFile(log4, SwitchLevel.Info);

                    VidFileHelper.SetOffset(noneNativVIDx, offset);
                }
            }
            catch { }
            finally
            {
                VidFileName = GetValidVidFile(fileName);
                VidFileExists = VidFile.IsValid(VidFileName);
                openSync();
            }
        }

        /// <summary>
        /// Returns the header difference in ms. For example, begin stamps 1,250,000 and 1,000,000
        /// at frequency 1,000,000 give 250; the product is truncated to long before the integer
        /// division.
        /// </summary>
        public long GetVidOffset()
        {
            if (this.timingHelper == null || timingHelper.SourceTimingClockFrequency == 0)
                return 0;
            return (long)((sourceTimingBeginStampValue - sourceTimingBeginStampValueVid) * 1000.0) / this.timingHelper.SourceTimingClockFrequency;
        }


        /// <summary>
        /// Prepares replay of fileName: it resolves and validates the sync file, creates and
        /// initialises the player when needed, parks it on the first frame and reloads the timing
        /// data. Returns -1 when the AVI or a valid sync file is missing, else 0.
        /// </summary>
        protected override int InitReplayCustom(FileStream fs)
        {
            // no replay exists yet -> this call is from another place e.g. ChooseFile...
            if (null == fs)
            {
                // A null stream means the call did not come from the base open, so the cached sync
                // file result is dropped and resolved again below.
                VidFileExists = null;
            }
            ResetInternals();

            if (!System.IO.File.Exists(fileName))
            {
                return -1;
            }

            if (!VidFileExists.HasValue)
            {
                VidFileName = GetValidVidFile(fileName);
                VidFileExists = VidFile.IsValid(VidFileName);
            }

            // Without a valid sync file the player is disposed through StoppedByErrorCustom and
            // replay cannot start.
            if (!VidFileExists.Value)
            {
                LogFileManager.Instance.WriteToLogFile(String.Format(SF_S.stringVIDFileMissing, VidFileName), SwitchLevel.Error);
                StoppedByErrorCustom(fs);
                return -1;
            }

            // If another thread is initialising, player setup is skipped but the timing data is
            // still reloaded below.
            if (InitEnter())
            {
                // The player is rebuilt when it was never initialised, was disposed, or holds
                // another file. Otherwise only the seek to frame 0 runs.
                bool restart = !initReady || dxPlay == null || dxPlay.FileName != fileName;
                if (restart)
                {
                    initReady = false;
                    isOnFirstFrame = false;

                    if (dxPlay == null)
                    {
                        dxPlay = new DxPlay(_videoOverlayEnabled);
                    }

                    dxPlay.FileName = fileName;
                    // SetOwner may post itself to the UI thread and return at once, so
                    // Wait4InitReady blocks until initReady is set there.
                    SetOwner();
                    Wait4InitReady();
                }

                SeekFirstSample(restart);
                InitLeave();
            }

            InitTimerHelper(true);

            return 0;
        }

        /// <summary>
        /// Sets all frame counts and lengths back to the -1 marker so ReadVidInitData and
        /// GetReplayRate start fresh, and closes the reader.
        /// </summary>
        private void ResetInternals()
        {
            this.nrFramesInVID = -1;
            this.nrFramesInAVI = -1;
            this.fileLengthTimeVID = -1;
            this.fileLengthTimeAVI = -1;

            this.resetSync();
        }

        ///<summary>
        ///return path to the vid-File that fits to aviFilename
        ///vidx is preferred if exists to vid
        ///</summary>
        private String GetValidVidFile(string aviFilename)
        {
            // Resolution order with separate file names and an existing .drx reported by the
            // player: name.drxname.vidx, then name.drxname.vid, then a .vid built from the .drx.
            // Otherwise: name.vidx, then name.vid (built from the AVI if missing), then a .vidx
            // built from AVI info. Paths come from the fileName field, not the aviFilename
            // argument.
            String ret = Path.ChangeExtension(fileName, ".vidx");

            if (!ControllerCore.Instance.Settings.OneFileNameForAll)
            {
                //Check if an associated 4us telegramm recod "drx" is available to get the specific "mindst2"-Sync
                String drxFullname = GetDrxFilenameFromPlayer();
                if( IsValid4us(drxFullname) )
                {
                    String drxName = Path.GetFileNameWithoutExtension(drxFullname);
                    String vidFilename = null;


                    // ChangeExtension replaces the .vidx of ret, so run.vidx becomes run.trip.vidx
                    // for trip.drx.
                    vidFilename = Path.ChangeExtension(ret, drxName + ".vidx");
                    if (!string.IsNullOrEmpty(vidFilename))
                    {
                        if (System.IO.File.Exists(vidFilename))
                        {
                            //return int the path to existing vidx that fits to the the 4us telegram (but is not the "natve" vidx)
                            return vidFilename;
                        }
                        else
                        {
                            vidFilename = Path.ChangeExtension(vidFilename, ".vid");
                            if (System.IO.File.Exists(vidFilename))
                            {
                                //return int the path to existing vid that fits to the the 4us telegram (but is not the "natve" vid, but the vid exist)
                                return vidFilename;
                            }
                            else
                            {
                                //check create from drx alongside to the video-File
                                if(DrxVidFileHelper.CreateVidFromDrxAvi(drxFullname, aviFilename, vidFilename))
                                {
                                    return vidFilename;   
                                }

                            }
                        }
                    }
                }                
            }

            if (!System.IO.File.Exists(ret))
            {
                ret = Path.ChangeExtension(fileName, ".vid");

                if (!System.IO.File.Exists(ret))
                {
                    VidFileHelper.CreateVidFromAvi(aviFilename, ret);
                }

                //if vid file creation fails, use the native vidx file or reconstruct it, to make aviFile availlable in sync
                long clockGlobal = 0;
                // Used when no .vid could be created: the current host clock and frequency become
                // the start stamp of a generated .vidx.
                long gclockFrequency = this.timingHelper.HostTiming.ClockFrequency;

                if (!System.IO.File.Exists(ret))
                {
                    this.timingHelper.GetCurrentHostTimeStamp(ref clockGlobal);
                    ret = CreateValidVidFileFromAVI(aviFilename, ".vidx", clockGlobal, gclockFrequency);
                }
                else
                {
                    FileInfo fi = new FileInfo(ret);
                    // A 32-byte .vid holds only the 16-byte header and one record, so its header
                    // clock and frequency are reused for a generated .vidx. If they cannot be
                    // read, the small .vid itself is returned.
                    if (fi.Length == 32 && VidFileHelper.ReadClockAndFrequency(ret, out clockGlobal, out gclockFrequency))
                    {
                        ret = CreateValidVidFileFromAVI(aviFilename, ".vidx", clockGlobal, gclockFrequency);
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Asks the file player for the CAN data source file name. Returns null if the request
        /// fails or the value is not a string.
        /// </summary>
        private string GetDrxFilenameFromPlayer()
        {
            object drxFilename = null;
            if(!ControllerCore.Instance.FilePlayerGetParam("FileCANDataSouece.Filename", ref drxFilename, true))
            {
                return null;
            }
            return drxFilename as string;
        }       

        /// <summary>
        /// True only for a non-blank name that ends in .drx in any case and exists on disk.
        /// </summary>
        private bool IsValid4us(string drxFilename)
        {
            if(string.IsNullOrWhiteSpace(drxFilename)
                || !drxFilename.EndsWith(".drx", true, System.Globalization.CultureInfo.InvariantCulture)
                || !System.IO.File.Exists(drxFilename))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a sync file next to the AVI with the given extension, but only if none exists and
        /// the AVI frame size can be read. The path is returned either way, so validity is checked
        /// by the caller through VidFile.IsValid.
        /// </summary>
        private string CreateValidVidFileFromAVI(string aviFilename, string ext, long startClock = 0, long clockFrequency = 0)
        {
            string ret = Path.ChangeExtension(aviFilename, ext);

            if (!System.IO.File.Exists(ret))
            {
                long w, h;
                if (DXHelper.GetAVIInfo(aviFilename, out w, out h))
                {
                    VidFileHelper.CreateValidVidFile(ret, startClock, clockFrequency, w, h);
                }
            }

            return ret;
        }

        /// <summary>
        /// Polls initReady through HMIUtil.FriendlyWaitFor with a limit of 10000. The outcome is
        /// not checked, so a failed init leaves initReady false for the next restart test.
        /// </summary>
        private void Wait4InitReady()
        {
            HMIUtil.FriendlyWaitFor(() => { return this.initReady; }, 10000);
        }

        /// <summary>
        /// Parks the player paused on frame 0. After a restart the graph is briefly played and then
        /// stopped. isOnFirstFrame lets ResetFileCustom skip the same work.
        /// </summary>
        private void SeekFirstSample(bool restart)
        {
            if (restart)
            {
                dxPlay.Pause();
                dxPlay.Play();
            }

            dxPlay.Rewind(0);
            dxPlay.Pause();

            if (restart)
            {
                dxPlay.Stop();
            }

            isOnFirstFrame = true;
        }

        public bool VideoOverlayEnabled
        {
            set
            {
                _videoOverlayEnabled = value;
                if (dxPlay != null)
                {
                    dxPlay.VideoOverlayEnabled = _videoOverlayEnabled;
                }
            }
        }

        /// <summary>
        /// Runs on the form's UI thread: when called from another thread it posts itself with
        /// BeginInvoke and returns before the work is done. It attaches the player to the overlay
        /// panel, initialises it and restores the saved form bounds, with
        /// StoreLocationAndSizeChanges off while the owner and bounds change.
        /// </summary>
        private void SetOwner()
        {
            if (Form.InvokeRequired)
            {
                Form.BeginInvoke(new MethodInvoker(SetOwner));
                return;
            }

            Form.StoreLocationAndSizeChanges = false;
            dxPlay.Owner = Form.PanelVideoOverlay;
            
            initReady = dxPlay.InitDxPlay();

            Form.Location = UiSettings.Location;
            Form.Size = UiSettings.Size;
            UiSettings.Show = true;
            Form.StoreLocationAndSizeChanges = true;
        }

        /// <summary>
        /// Applies GetReplayRate to a record: frames is scaled directly, and hostTime is scaled
        /// relative to the begin stamp. Example with only PlayNTSCasPAL, begin 1,000,000 and
        /// hostTime 1,500,000: hostTime becomes 1,000,000 + 599,400 = 1,599,400.
        /// </summary>
        private void AdjustFramesAndHostTime(ref long frames, ref long hostTime)
        {
            if (!settings.PlayNTSCasPAL && !settings.FixLostFrames)
            {
                return;
            }

            frames = (long)(frames * GetReplayRate(true));

            hostTime = sourceTimingBeginStampValue +
                            (long)((hostTime - sourceTimingBeginStampValue) * GetReplayRate(false));
        }

        /// <summary>
        /// Multiplies three factors: the fixed NTSC factor; for frames, the AVI-to-sync frame count
        /// ratio; and the AVI-to-sync length ratio. Each applies only when its setting is on and
        /// both values are known. Example with FixLostFrames, 1000 AVI and 990 sync frames, and
        /// lengths of 40000 and 39600 ms: the time rate is 1.0101 and the frame rate about 1.0203.
        /// </summary>
        private float GetReplayRate(bool forFrames)
        {
            float avgRate = 1;

            if (settings.PlayNTSCasPAL)
            {
                avgRate *= 1.1988F;
            }

            if (forFrames && settings.FixLostFrames && nrFramesInAVI > 0 && nrFramesInVID > 0)
            {
                avgRate *= (float)nrFramesInAVI / nrFramesInVID;
            }

            if (settings.FixLostFrames && fileLengthTimeAVI > 0 && fileLengthTimeVID > 0)
            {
                avgRate *= ((float)fileLengthTimeAVI / fileLengthTimeVID);
            }

            return avgRate;
        }

        /// <summary>
        /// Jumps the replay to the stamp returned by timingHelper.SyncAfterStep when it lies at
        /// least 10 ms after the current record; returns false for 0, -1, or a smaller or negative
        /// gap. The gap in ms is added to fileCurrentTime and turned into a percentage of the AVI
        /// duration, for example 30000 ms of a 120 s video gives 25. With wait, it first polls up
        /// to 20 times at 50 ms while neither JumpEnd nor Syncronize is set.
        /// </summary>
        private bool syncPos(FileStream fs, bool wait)
        {
            jumpToTimeStamp = timingHelper.SyncAfterStep();
            jumpToTime = timingHelper.StepEndTime;
            // An overflowing gap becomes 0 and is therefore rejected below.
            Int32 jumpToTimeDif = SaveConvertToInt32((jumpToTimeStamp - hostTime) * 1000 / timingHelper.SourceTimingClockFrequency);

            if ((jumpToTimeStamp == 0) || (jumpToTimeStamp == -1) || jumpToTimeDif < 10)
            {
                return false;
            }

            if (wait)
            {
                for (int i = 20; ((!timingHelper.JumpEnd) && (!timingHelper.Syncronize)) && (0 < (i--)); System.Threading.Thread.Sleep(50)) { }
            }

            // jump is forced to true during the jump and restored afterwards, so the caller's mode
            // is unchanged.
            bool jumpNow = jump;
            ReplayState = ReplayStates.JumpToTime;
            jumpToTime = fileCurrentTime + jumpToTimeDif;
            jump = true;
            float percentage = jumpToTime * 100 / (float)(dxPlay.Duration * 1000);

            JumpToTimeSyncronCustom(fs, percentage, true);

            jump = jumpNow;
            firstTime = false;
            tempRealTimeReplay = true;

            return true;
        }

        /// <summary>
        /// Returns defVal instead of throwing when the value does not fit an Int32.
        /// </summary>
        private int SaveConvertToInt32(long lVal, int defVal = 0)
        {
            try
            {
                return Convert.ToInt32(lVal);
            }
            catch (OverflowException)
            {
                return defVal;
            }
        }

        /// <summary>
        /// Milliseconds by which the timing helper's begin stamp lies after this module's
        /// first-record stamp. PlayForwardCustom adds it to the shared sync time to get video time.
        /// </summary>
        public Int32 StartSyncTime { get { return Convert.ToInt32((timingHelper.SourceTimingBeginStampValue - sourceTimingBeginStampValue) * 1000.0 / timingHelper.SourceTimingClockFrequency); } }

        /// <summary>
        /// Advances one step forward while holding the exit lock, so ExitCustom cannot dispose the
        /// player meanwhile. Returns false when the lock is taken, the file has no valid sync data,
        /// the end is reached or an exception is handled. Each call reads the next record and then
        /// lets the player run, holds it back, or rewinds it so its frame follows frames.
        /// </summary>
        protected override bool PlayForwardCustom(FileStream fs)
        {
            if (GetExitLock())
            {
                try
                {
                    if (dxPlay == null)
                    {
                        return false;
                    }

                    isOnFirstFrame = false;

                    // Player speed is the user replay speed times the time correction. It is only
                    // set when it differs by more than 0.1%, so 1.0 against 1.0005 is left alone.
                    float speedRate = Controller.Instance.ReplaySpeedRate;
                    speedRate *= GetReplayRate(false);

                    //Play NTSC Video apparant as PAL
                    dxPlay.PlayNTSCasPAL = settings.PlayNTSCasPAL;
                    

                    if (0 != speedRate)
                    {
                        if (Math.Abs(dxPlay.SpeedRate / speedRate - 1) > 0.001)
                        {
                            dxPlay.SpeedRate = speedRate;
                        }
                    }

                    if (!VidFileExists.Value)
                    {
                        return false;
                    }

                    // First step after a reset: the player is stopped, the sync header and length
                    // are reloaded, host timing restarts from now, and the AVI frame count is
                    // taken for GetReplayRate. When fileName contains .avi and the base lookup
                    // succeeds, GetFileInfo runs InitReplayCustom again, which resets the reader
                    // and reopens it at the first record.
                    if ((null == r) || firstFrame)
                    {
                        if (dxPlay != null)
                        {
                            dxPlay.Stop();
                        }

                        ReadVidInitData();
                        GetFileInfo(fileName);
                        timingHelper.CalcFrequencyRelation();
                        timingHelper.SetHostStartToNow();

                        fileLengthTimeAVI = Convert.ToInt32(dxPlay.Duration * 1000);
                        fileLengthTime = (fileLengthTimeVID == -1) ? fileLengthTimeAVI : fileLengthTimeVID;
                        timingHelper.FileLengthTime = fileLengthTime;
                        nrFramesInAVI = dxPlay.NrFramesInAVI;

                        firstFrame = false;
                    }

                    // fs is the stream the base passes for this step, and the player follows its
                    // file name.
                    if (dxPlay.FileName != fs.Name)
                    {
                        dxPlay.FileName = fs.Name;
                    }

                    // Single-step mode reads one record per step and rewinds the player to its
                    // frame unless a jump is running. On the first step, syncPos moves the
                    // position to the stamp from the timing helper.
                    if (stepMode && !stepComplete)
                    {
                        if (!updateSyncTime())
                        {
                            return false;
                        }

                        dxPlay.PlayFrameRunning();

                        if (!jump)
                        {
                            dxPlay.Rewind(frames);
                        }

                        updateFileSyncTime();

                        if (firstTime)
                        {
                            timingHelper.StepEndTimeStamp = hostTime;
                            timingHelper.StepEndTime = fileCurrentTime;

                            syncPos(fs, false);
                        }

                        stepComplete = true;
                    }
                    else if (fileLengthTime > fileCurrentTime)
                    {
                        // Stops when at most one 16-byte block is left after the reader, so the
                        // last block is never read as a record.
                        if ((r.BaseStream != null) && (r.BaseStream.Position >= (r.BaseStream.Length - 16)))
                        {
                            StopReplay();
                            resetSync();
                            ReplayState = ReplayStates.Stopped;
                            return false;
                        }

                        updateSyncTime();

                        bool forceTimeMatch = false;

                        if (!jump && (null != dxPlay))
                        {
                            // In real-time replay without stream sync, or with sync ignored, the
                            // timing helper decides whether the host must catch up. A true result
                            // forces a frame check below and makes this record be read again.
                            if ((tempRealTimeReplay) && !stepMode)
                            {
                                if (!settings.SyncWithStream || timingHelper.IgnoreSync)
                                {
                                    forceTimeMatch = timingHelper.SyncHostWithSource(hostTime, Controller.Instance.ReplaySpeedRate);
                                }
                            }

                            if (!forceTimeMatch)
                            {
                                if (settings.SyncWithStream && (tempRealTimeReplay || 0 >= runToTime))
                                {
                                    if (!timingHelper.IgnoreSync)
                                    {
                                        // Target frame for the shared sync time, shifted by
                                        // StartSyncTime and converted from ms to seconds.
                                        long frame = dxPlay.FrameOfTime((StartSyncTime + timingHelper.CurrentSyncTime) / 1000.0);

                                        // The video is ahead of the sync time, so the player
                                        // pauses and the reader steps back one record, which is
                                        // read again on the next call.
                                        if (dxPlay.GetFrame() > frame)
                                        {
                                            dxPlay.Pause();
                                            setFrame = 0;

                                            if (r.BaseStream.Position >= 16)
                                            {
                                                r.BaseStream.Position -= 16;
                                            }

                                            System.Threading.Thread.Sleep(20);
                                        }
                                        else
                                        {
                                            // After a pause, records are read until frames reaches
                                            // the target, and the player is moved there before it
                                            // runs again.
                                            if (dxPlay.Paused)
                                            {
                                                while (frames < frame && ReplayState != ReplayStates.Exit)
                                                {
                                                    if (!updateSyncTime())
                                                    {
                                                        break;
                                                    }
                                                }

                                                if (frame != dxPlay.GetFrame())
                                                {
                                                    dxPlay.Rewind(frame);
                                                }
                                            }

                                            dxPlay.PlayFrameRunning();

                                            // Waits in 20 ms slices until the player reaches the
                                            // record's frame, the timing helper asks to break,
                                            // replay exits, or sync is ignored.
                                            do
                                            {
                                                if (timingHelper.BreakSync)
                                                {
                                                    timingHelper.BreakSync = false;
                                                    break;
                                                }

                                                System.Threading.Thread.Sleep(20);

                                                if (dxPlay.GetFrame() >= frames || ReplayState == ReplayStates.Exit)
                                                {
                                                    break;
                                                }
                                            } while (!timingHelper.IgnoreSync);
                                        }
                                    }
                                    else
                                    {
                                        dxPlay.PlayFrameRunning();
                                    }
                                }
                                else
                                {
                                    dxPlay.PlayFrameRunning();
                                }
                            }

                            // Run-to-time mode reads records up to 5 frames before the target,
                            // then sets setFrame to 10 to force the frame check below.
                            if (!tempRealTimeReplay && 0 < runToTime)
                            {
                                long frame = dxPlay.FrameOfTime(runToTime / 1000.0) - 5;

                                while (frames < frame)
                                {
                                    if (!updateSyncTime() || ReplayState == ReplayStates.Exit || ReplayState == ReplayStates.ReadyToPlay)
                                    {
                                        break;
                                    }
                                }

                                setFrame = 10;
                            }
                            else
                            {
                                ++setFrame;
                            }

                            // Every 10th step, or when forced, the player is rewound to frames
                            // only if it is more than 10 frames off. For example, player 120
                            // against frames 105 rewinds; player 108 does not.
                            if (setFrame >= 10 || forceTimeMatch)
                            {
                                long nativeFrame = dxPlay.GetFrame();

                                if (nativeFrame != frames)
                                {
                                    if (nativeFrame - frames > 10 || nativeFrame - frames < -10)
                                    {
                                        dxPlay.Rewind(frames);
                                    }
                                }

                                // A forced time match reads this record again on the next call.
                                if (forceTimeMatch && r.BaseStream.Position >= 16)
                                {
                                    r.BaseStream.Position -= 16;
                                }

                                setFrame = 0;
                            }
                        }

                        // Passes the step end stamp and time to the timing helper.
                        updateFileSyncTime();

                        timingHelper.StepEndTimeStamp = hostTime;
                        timingHelper.StepEndTime = fileCurrentTime;
                    }
                    else
                    {
                        return false;
                    }

                    timingHelper.LastTimeStamp = hostTime;

                    return true;
                }
                catch (Exception e)
                {
                    ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
                }
                finally
                {
                    ReleaseExitLock();
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the sync file's length once, while fileLengthTimeVID is -1, and leaves the reader
        /// on the first record at 16. The reader is reopened first. The record 32 bytes from the
        /// end then gives the sync frame count and end stamp, provided the length is a multiple of
        /// 16 and at least 64. Example: begin 5,000,000, end 65,000,000, no offset and frequency
        /// 1,000,000 give 60000 ms.
        /// </summary>
        private void ReadVidInitData()
        {
            if (-1 != fileLengthTimeVID)
            {
                return;
            }

            if (!openSync())
            {
                return;
            }

            if (((f.Length % 16) == 0) && (f.Length >= 64))
            {
                f.Position = f.Length - 32;

                nrFramesInVID = r.ReadInt64();
                long clockEnd = r.ReadInt64();
                Int64 diffStampValue = sourceTimingBeginStampValue - sourceTimingBeginStampValueVid;
                // The end stamp gets the same offset shift that updateSyncTime applies to every
                // record.
                clockEnd -= diffStampValue;

                fileLengthTimeVID = (int)(((clockEnd - sourceTimingBeginStampValue) * 1000.0) / timingHelper.SourceTimingClockFrequency);
            }

            f.Position = 16;
        }

        /// <summary>
        /// Steps one record back while fileCurrentTime is above 0. The reader moves back two
        /// records because reading advances one: position 80 goes to 48 and the read ends at 64.
        /// Unless jumping, the player shows the record's frame. In step mode the first step jumps
        /// to the stamp from SyncAfterStep, using the existing jumpToTime for the percentage.
        /// </summary>
        protected override bool PlayBackwardCustom(FileStream fs)
        {
            try
            {
                isOnFirstFrame = false;

                if (fileCurrentTime > 0)
                {
                    if (VidFileExists.Value)
                    {
                        if (firstFrame)
                        {
                            openSync();
                            firstFrame = false;
                        }
                        if (r.BaseStream.Position >= 32)
                        {
                            r.BaseStream.Position -= 32;
                        }

                        updateSyncTime();

                        if (!jump)
                        {
                            dxPlay.PlayFrameRunning();
                            dxPlay.Rewind(frames);
                        }
                    }

                    timingHelper.StepEndTimeStamp = hostTime;
                    timingHelper.StepEndTime = fileCurrentTime;

                    if (stepMode && !stepComplete)
                    {
                        if (firstTime)
                        {
                            updateFileSyncTime();

                            jumpToTimeStamp = timingHelper.SyncAfterStep();

                            if (jumpToTimeStamp != 0 && jumpToTimeStamp != -1)
                            {
                                ReplayState = ReplayStates.JumpToTime;
                                JumpToTimeSyncronCustom(fs, jumpToTime * 100 / (float)(dxPlay.Duration * 1000), true);
                                firstTime = false;
                                tempRealTimeReplay = true;
                            }

                            firstTime = false;
                            // StepEnd is set even when no jump was needed.
                            timingHelper.StepEnd = true;
                        }

                        stepComplete = true;
                    }

                    timingHelper.LastTimeStamp = hostTime;

                    updateFileSyncTime();
                }

                return true;
            }
            catch (Exception e)
            {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Error);
            }

            return false;
        }

        /// <summary>
        /// Pauses the player. When the timing helper requests sync, it ends the jump and moves to
        /// the sync position after a short wait. It then reads the current record again, stepping
        /// back 16 bytes if past the first record, and rewinds the player to its frame, so the
        /// shown frame and fileCurrentTime agree. Returns whether the player reports paused.
        /// </summary>
        protected override bool PausedCustom(FileStream fs)
        {
            dxPlay.Pause();

            if (timingHelper.Syncronize)
            {
                timingHelper.JumpEnd = true;

                if (syncPos(fs, true))
                {
                    timingHelper.LastTimeStamp = hostTime;
                }
            }

            if (null == r)
            {
                return true;
            }

            if (r.BaseStream.Position > 16)
            {
                r.BaseStream.Position -= 16;
            }

            updateSyncTime();
            dxPlay.Rewind(frames);
            updateFileSyncTime();

            return dxPlay.Paused;
        }

        /// <summary>
        /// Coarse seek in the sync file toward framePosition2, assuming about one 16-byte record
        /// per frame. It jumps by the frame difference times 16, clamped to the file, reads that
        /// record, then corrects an overshoot in steps halved while above 5 frames. Returns true
        /// when the first jump did not pass the target. Returns false when correction was needed or
        /// there is no valid sync file; after false, JumpToTimeSyncronCustom stops calling it and
        /// reads record by record.
        /// </summary>
        private bool JumpFrames(long framePosition2)
        {
            if (!VidFileExists.Value)
            {
                return false;
            }

            if (null == r)
            {
                openSync();
                firstFrame = false;
            }

            try
            {
                // Example: frames 100 and target 400 give 4800 bytes forward. If that record says
                // 410, the overshoot of 10 is halved to 5 and 80 bytes are stepped back.
                long dif = (framePosition2 - frames) * 16;

                if (0 < dif)
                {
                    if (r.BaseStream.Position + dif + 16 <= r.BaseStream.Length)
                    {
                        r.BaseStream.Position += dif;
                    }
                    else
                    {
                        r.BaseStream.Position = r.BaseStream.Length - 32;
                    }

                    r.BaseStream.Seek(r.BaseStream.Position, SeekOrigin.Begin);
                    updateSyncTime();

                    dif = frames - framePosition2;
                    while (0 < dif)
                    {
                        if (5 < dif)
                        {
                            dif /= 2;
                        }

                        dif *= 16;

                        if (r.BaseStream.Position >= dif + 16)
                        {
                            r.BaseStream.Position -= dif;
                        }
                        else
                        {
                            r.BaseStream.Position = 16;
                        }

                        r.BaseStream.Seek(r.BaseStream.Position, SeekOrigin.Begin);
                        updateSyncTime();

                        // Back to the start of the record just read, so the next read repeats it.
                        if (r.BaseStream.Position >= 32)
                        {
                            r.BaseStream.Position -= 16;
                        }
                        else
                        {
                            r.BaseStream.Position = 16;
                        }

                        r.BaseStream.Seek(r.BaseStream.Position, SeekOrigin.Begin);

                        dif = frames - framePosition2;
                        if (0 >= dif)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Backward case: dif is negative, so adding it moves back, but never before
                    // the first record at 16.
                    if (r.BaseStream.Position >= -dif + 16)
                    {
                        r.BaseStream.Position += dif;
                    }
                    else
                    {
                        r.BaseStream.Position = 16;
                    }

                    r.BaseStream.Seek(r.BaseStream.Position, SeekOrigin.Begin);
                    updateSyncTime();

                    if (r.BaseStream.Position >= 16)
                    {
                        r.BaseStream.Position -= 16;
                    }
                    else
                    {
                        r.BaseStream.Position = 16;
                    }

                    r.BaseStream.Seek(r.BaseStream.Position, SeekOrigin.Begin);

                    dif = framePosition2 - frames;
                    while (0 < dif)
                    {
                        if (5 < dif)
                        {
                            dif /= 2;
                        }

                        dif *= 16;

                        if (r.BaseStream.Position + dif + 16 <= r.BaseStream.Length)
                        {
                            r.BaseStream.Position += dif;
                        }
                        else
                        {
                            r.BaseStream.Position = r.BaseStream.Length - 32;
                        }

                        r.BaseStream.Seek(r.BaseStream.Position, SeekOrigin.Begin);

                        updateSyncTime();

                        dif = framePosition2 - frames;
                        if (0 >= dif)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            finally
            {
                // fileCurrentTime follows the last record read, even on an early return.
                updateFileSyncTime();
            }
        }

        /// <summary>
        /// Seeks the player to a percentage of its duration (0 to 100, else false). It then moves
        /// the sync reader to the record for the player's new frame. Finally it fine-tunes the
        /// reader so its host stamp is near the stamp from SyncAfterStep. Returns true even if the
        /// fine-tuning stops early.
        /// </summary>
        protected override bool JumpToTimeSyncronCustom(FileStream fs, float percentage, bool boStep)
        {
            if ((percentage < 0) || (percentage > 100))
            {
                return false;
            }

            if (null == dxPlay)
            {
                return true;
            }

            dxPlay.Pause();
            // Value in seconds: 25 percent of a 120 s video is 30 s.
            double newCurrent = percentage * dxPlay.Duration / 100;

            if (newCurrent > dxPlay.Duration)
            {
                stepComplete = true;
                return false;
            }

            long oldFrame = dxPlay.GetFrame();

            dxPlay.SeekCurrentPosition(newCurrent);

            if (!VidFileExists.Value)
            {
                return true;
            }

            long toFrame = dxPlay.GetFrame();

            if (null == r)
            {
                openSync();
                firstFrame = false;
            }

            // Frame 0 resets the reader directly to the first record.
            if ((r.BaseStream != null) && (0 == toFrame))
            {
                r.BaseStream.Position = 16;
                updateSyncTime();
                dxPlay.Rewind(frames);
                updateFileSyncTime();
                return true;
            }

            bool normalJump = true;

            // Forward: reads records until frames reaches the target, using JumpFrames while more
            // than 50 frames remain, until it returns false.
            if (oldFrame < toFrame)
            {
                while (frames < toFrame)
                {
                    if (!updateSyncTime())
                    {
                        break;
                    }

                    if (toFrame - frames > 50)
                    {
                        if (normalJump)
                        {
                            normalJump = JumpFrames(toFrame);
                        }
                    }
                }
            }
            else
            {
                // Backward: each pass steps back, rereads and steps back again. This leaves the
                // reader at the start of the record just read, one record earlier per pass, and
                // stops at the first record.
                while (frames > toFrame)
                {
                    if (16 >= r.BaseStream.Position)
                    {
                        break;
                    }

                    r.BaseStream.Position -= 16;
                    updateSyncTime();

                    if (16 < r.BaseStream.Position)
                    {
                        r.BaseStream.Position -= 16;

                        if (frames - toFrame > 50)
                        {
                            if (normalJump)
                            {
                                normalJump = JumpFrames(toFrame);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            jumpToTimeStamp = timingHelper.SyncAfterStep();
            timingHelper.LastTimeStamp = hostTime;

            // No fine-tuning happens when there is no sync stamp (0 or -1) or run-to-time mode is
            // active.
            if ((0 == jumpToTimeStamp) || (-1 == jumpToTimeStamp) || (0 < runToTime))
            {
                updateFileSyncTime();
                return true;
            }

            try
            {
                int loop = 0;
                int max = 2;
                int plusMinus = 0;
                // The tolerance is 1/40 of the clock frequency, for example 250,000 ticks at
                // 10,000,000 per second. Steps are 5 records when more than one second away, else
                // 1. Moving back subtracts one extra record because the read advances the reader.
                // Each reversal of direction lowers max from 2, so the second reversal ends the
                // loop; 2000 passes is the hard limit.
                while (Math.Abs(hostTime - jumpToTimeStamp) > (timingHelper.SourceTimingClockFrequency / 40))
                {
                    ++loop; if (loop > 2000) { break; }
                    long addul = 1;

                    if (Math.Abs(hostTime - jumpToTimeStamp) > timingHelper.SourceTimingClockFrequency)
                    {
                        addul = 5;
                    }

                    if (jumpToTimeStamp > hostTime)
                    {
                        if (plusMinus < 0)
                        {
                            --max;
                        }

                        plusMinus = 1;

                        if (r.BaseStream.Length < r.BaseStream.Position + 16 * addul)
                        {
                            break;
                        }
                        r.BaseStream.Position += 16 * addul;
                    }
                    else
                    {
                        if (plusMinus > 0)
                        {
                            --max;
                        }

                        plusMinus = -1;
                        long minul = 16 * (addul + 1);
                        if (r.BaseStream.Position <= minul)
                        {
                            break;
                        }
                        r.BaseStream.Position -= minul;
                    }
                    if (!updateSyncTime() || 0 >= hostTime || 0 >= max)
                    {
                        break;
                    }
                }
                updateFileSyncTime();
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
            }

            return true;
        }

        /// <summary>
        /// Returns the replay to the first frame, doing nothing more when already there. Otherwise
        /// it closes the reader, initialises the player on the UI thread if needed, parks it on
        /// frame 0, reloads the timing data from now and records the current host stamp. Returns -1
        /// if the player was disposed.
        /// </summary>
        protected override int ResetFileCustom(FileStream fs)
        {
            if (null != fs)
            {
                // Only the local reference is cleared; the caller's variable still points at the
                // closed stream.
                fs.Close();
                fs = null;
            }

            if (isOnFirstFrame)
            {
                return 0;
            }

            resetSync();

            if (null == dxPlay)
            {
                return -1;
            }

            bool restart = true;

            if (restart)
            {
                SetupDxPlay();
                Wait4InitReady();
            }

            SeekFirstSample(restart);
            InitTimerHelper(true);
            timingHelper.GetCurrentHostTimeStamp(ref currentHostTime);

            return 0;
        }
        /// <summary>
        /// Like SetOwner, it posts itself to the UI thread if needed and returns at once.
        /// InitDxPlay runs only while initReady is false, and the caller waits with Wait4InitReady.
        /// </summary>
        private void SetupDxPlay()
        {
            if (Form.InvokeRequired)
            {
                Form.BeginInvoke(new MethodInvoker(SetupDxPlay));
                return;
            }

            if (!initReady)
            {
                initReady = dxPlay.InitDxPlay();
            }
        }

        /// <summary>
        /// Closes the reader at file end, so the next forward step reloads the sync data.
        /// </summary>
        protected override bool PlayedToFileEndCustom(FileStream fs)
        {
            resetSync();

            return true;
        }

        /// <summary>
        /// Stops and disposes the player under dxVideoLock and sets it to null. InitReplayCustom
        /// creates a new one on the next init.
        /// </summary>
        protected override bool StoppedByErrorCustom(FileStream fs)
        {
            lock (dxVideoLock)
            {
                if (null != dxPlay)
                {
                    dxPlay.Stop();
                    dxPlay.Owner?.Invalidate(); // clear overlay window
                    dxPlay.Dispose();
                    dxPlay = null;
                }
            }

            return true;
        }

        public override string FileExtension => "avi";

        /// <summary>
        /// Matches only the exact text avi, so AVI or .avi are rejected.
        /// </summary>
        protected override bool IsValidExtension(string ext)
        {
            return ext.Equals(this.FileExtension);
        }

        public override void CreateDataInterfaces() { }

        /// <summary>
        /// Builds two entries: a load item wired to tsmiOpenFile_Click, and a label item with no
        /// click handler.
        /// </summary>
        protected override void CreateMenuItemList()
        {
            this.tsmiList = new List<ToolStripMenuItem>();

            ToolStripMenuItem tsmiOpenFile = new ToolStripMenuItem();
            tsmiOpenFile.Name = "OpenFile";
            tsmiOpenFile.Text = "Load Video-File";
            tsmiOpenFile.Click += tsmiOpenFile_Click;
            tsmiOpenFile.Tag = new MenuItemHandling(MenuSwitch.Unused, MenuSwitch.View, 0);
            tsmiList.Add(tsmiOpenFile);

            ToolStripMenuItem tsmiModul = new ToolStripMenuItem();
            tsmiModul.Text = "avi";
            tsmiModul.Size = new Size(40, 25);
            tsmiModul.Tag = new MenuItemHandling(MenuSwitch.Disabled, MenuSwitch.Unused, 0);
            tsmiList.Add(tsmiModul);
        }

        public void tsmiOpenFile_Click(object sender, EventArgs e)
        {
            ChooseFileToReplay();
        }

        /// <summary>
        /// Disposes the player and clears fileName only if the exit lock can be taken. While
        /// PlayForwardCustom holds it, the call does nothing, yet it still returns true.
        /// </summary>
        protected override bool ExitCustom()
        {
            if (GetExitLock())
            {
                if (null != dxPlay)
                {
                    dxPlay.Dispose();
                    dxPlay = null;
                }

                fileName = string.Empty;

                ReleaseExitLock();
            }

            return true;
        }

        /// <summary>
        /// Non-blocking try-acquire: returns true when there is no other holder and false
        /// otherwise, including a nested call on the same thread. Every true result must be paired
        /// with ReleaseExitLock.
        /// </summary>
        private bool GetExitLock()
        {
            lock (insideExitLock)
            {
                if (null != exitLock)
                {
                    return false;
                }

                exitLock = new object();
            }

            return true;
        }

        private void ReleaseExitLock()
        {
            lock (insideExitLock)
            {
                exitLock = null;
            }

        }

        /// <summary>
        /// ReplayState is set to Exit first so the waiting loops in PlayForwardCustom can end. The
        /// menu handlers are unhooked before ExitCustom releases the player.
        /// </summary>
        public override void Dispose()
        {
            ReplayState = ReplayStates.Exit;

            if (null != timingHelper)
            {
                timingHelper.Dispose();
            }

            foreach (ToolStripMenuItem tsmi in tsmiList)
            {
                tsmi.Click -= tsmiOpenFile_Click;
            }

            ExitCustom();

            base.Dispose();
        }

        /// <summary>
        /// The player is closed but kept, whereas ExitCustom disposes it.
        /// </summary>
        public override void CloseSource() // called when source / modeule was removed 
        {
            base.CloseSource();

            if( null != this.dxPlay)
            {
                this.dxPlay.Close();                
            }
        }

        /// <summary>
        /// While syncing with the stream, the speed cannot be raised for forward play; other states
        /// defer to the base.
        /// </summary>
        public override bool EnableChangeUp(double current, ReplayStates forState)
        {
            if (forState == ReplayStates.PlayForward && settings.SyncWithStream)
            {
                return false;
            }

            return base.EnableChangeUp(current, forState);
        }

        /// <summary>
        /// The same rule applies to lowering the speed.
        /// </summary>
        public override bool EnableChangeDown(double current, ReplayStates forState)
        {
            if (forState == ReplayStates.PlayForward && settings.SyncWithStream)
            {
                return false;
            }

            return base.EnableChangeDown(current, forState);
        }

        /// <summary>
        /// Converts the current record's host stamp into ms since the header begin stamp; for
        /// example, stamp 3,500,000 with begin 1,000,000 at 1,000,000 per second gives 2500. If the
        /// conversion overflows, it falls back to the player position in seconds times 1000, and if
        /// that fails too the time is 0. Without a frequency or sync file the value is left
        /// unchanged.
        /// </summary>
        private void updateFileSyncTime()
        {
            try
            {
                try
                {
                    if ((0 != timingHelper.SourceTimingClockFrequency) && System.IO.File.Exists(VidFileName))
                    {
                        fileCurrentTime = Convert.ToInt32(((hostTime - sourceTimingBeginStampValueVid) * 1000) / timingHelper.SourceTimingClockFrequency);
                    }
                }
                catch
                {
                    fileCurrentTime = Convert.ToInt32(1000 * dxPlay.CurrentPosition);
                }
            }
            catch { fileCurrentTime = 0; }
        }

        /// <summary>
        /// Opens VidFileName from the start, replacing any open reader. The header is the begin
        /// stamp and clock frequency, followed by the first record's frame and host stamp. The
        /// reader is moved back 16 bytes so updateSyncTime reads that record again. On any failure
        /// both handles are closed and false is returned.
        /// </summary>
        private bool openSync()
        {
            if (null != f || null != r)
            {
                resetSync();
            }

            try
            {
                f = System.IO.File.OpenRead(VidFileName);
                r = new BinaryReader(f);

                sourceTimingBeginStampValueVid = r.ReadInt64();
                // The timing helper's begin stamp and frequency are taken from this file's header.
                timingHelper.SourceTimingBeginStampValue = sourceTimingBeginStampValueVid;
                timingHelper.SourceTimingClockFrequency = r.ReadInt64();
                timingHelper.CalcFrequencyRelation();
                r.ReadInt64();

                sourceTimingBeginStampValue = r.ReadInt64();

                r.BaseStream.Position -= 16;

                fileCurrentTime = 0;
                // Until the first record is read, hostTime holds the first record's unshifted
                // stamp.
                hostTime = sourceTimingBeginStampValue;
                frames = 0;
                return true;
            }
            catch
            {
            }

            resetSync();
            return false;
        }

        /// <summary>
        /// Closes the reader and stream, zeroes the record state and sets firstFrame, so the next
        /// forward step reopens and reloads the sync file.
        /// </summary>
        private void resetSync()
        {
            firstFrame = true;

            if (null != r)
            {
                r.Close();
                r = null;
            }

            if (null != f)
            {
                f.Close();
                f = null;
            }

            fileCurrentTime = 0;
            hostTime = 0;
            frames = 0;
        }

        /// <summary>
        /// Reads the record at the reader position into frames and hostTime and advances 16 bytes.
        /// Returns false without reading when less than 16 bytes remain. The stamp is shifted by
        /// the header difference so the first record maps to the header begin stamp, then corrected
        /// by AdjustFramesAndHostTime.
        /// </summary>
        private bool updateSyncTime()
        {
            if (r.BaseStream.Length < r.BaseStream.Position + 16)
            {
                return false;
            }

            frames = r.ReadInt64();

            // Within the first 100 bytes, a frame number above 100 is treated as 0.
            if (r.BaseStream.Position < 100 && frames > 100)
            {
                frames = 0; //WORKAROUND
            }

            hostTime = r.ReadInt64();

            Int64 diffStampValue = sourceTimingBeginStampValue - sourceTimingBeginStampValueVid;
            hostTime -= diffStampValue;

            AdjustFramesAndHostTime(ref frames, ref hostTime);

            return true;
        }
    }
}
