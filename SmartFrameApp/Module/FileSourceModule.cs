/*
 * Replays one or more recorded files through a state machine. The public commands (StartReplay,
 * Pause, Step, JumpTo, RunToGivenTime, StopReplay, CloseSource) mostly just set replayState and a
 * few target fields, then call RunBGW. backgroundWorker1_DoWork loops, reads replayState on each
 * pass and calls the abstract *Custom hooks, where derived classes do the actual reading of the
 * FileStream. The timingHelper instance is shared by both sides: it holds the time anchors and the
 * Syncronize, BreakSync, JumpEnd, StepEnd and RunToGivenTimeEnd flags that coordinate this source
 * with others. Settings must be assigned before most members are used, because they read settings
 * without a null check.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.IO;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.WPF.Controls;

namespace SmartFrame.App.Module
{
    /// <summary>
    ///   FileSourceModule represents generic source module which provides
    ///   reading of one or more source files.
    /// </summary>
    public abstract class FileSourceModule : FileModule, IFileSource, IVolatilePlaySpeed
    {
        /// <summary>
        /// Cached name of the concrete runtime type, filled on the first read of module.
        /// </summary>
        private string _module;
        protected string module
        {
            get
            {
                // GetType() returns the derived class actually instantiated, not FileSourceModule
                // itself.
                if (_module == null)
                    _module = GetType().Name;
                return _module;
            }
        }

        /// <summary>
        /// CurrentTimestamp
        /// </summary>
        public long CurrentTimestamp => timingHelper == null ? 0 : timingHelper.LastTimeStamp;

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribing before the helper is disposed stops the settings object from calling
            // back into a disposed module.
            FileHistoryMenu?.Dispose(); FileHistoryMenu = null;
            if (settings != null)
                settings.PropertyChanged -= settings_PropertyChanged;
            if (timingHelper != null)
                timingHelper.Dispose();
            // With timingHelper null, every command that checks it returns early, so calls after
            // Dispose do nothing.
            timingHelper = null;
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Settings
        /// </summary>
        public override object Settings
        {
            get { return settings; }

            set
            {
                // Detach from the previous settings object first, so it stops raising
                // settings_PropertyChanged into this module. A value of any other type leaves
                // settings null, and fileName and tempRealTimeReplay keep their earlier values.
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyChanged;
                settings = value as FileSourceSettings;
                if (settings != null)
                {
                    // fileName and the real-time flag are copied once on assignment. Later
                    // RealTimeReplay changes arrive through settings_PropertyChanged, but later
                    // FileName changes are not copied here.
                    fileName = settings.FileName; 
                    settings.PropertyChanged += settings_PropertyChanged;
                    tempRealTimeReplay = settings.RealTimeReplay;
                }
            }
        }
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only RealTimeReplay is mirrored into tempRealTimeReplay; every other property name
            // is ignored.
            switch (e.PropertyName)
            {
                case "RealTimeReplay":
                    tempRealTimeReplay = settings.RealTimeReplay;
                    break;
            }
        }
        protected override void settings_InvisiblePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowPlayer is kept as the inverse of Invisible. GetFileInfo refuses to open files
            // while ShowPlayer is false, so hiding the module also blocks loading.
            if (e.PropertyName == "Invisible")
            {
                ((FileSourceSettings)Settings).ShowPlayer = !((FileSourceSettings)Settings).Invisible;
                Controller.Instance.UpdateForm();
            }
            base.settings_InvisiblePropertyChanged(sender, e);
        }

        /// <summary>
        /// ReplayState
        /// </summary>
        public ReplayStates ReplayState
        {
            get { return replayState; }
            // The setter does not call RunBGW, so a running worker sees the new state only on its
            // next loop pass.
            set { replayState = value; }
        }

        /// <summary>
        /// Syncronize
        /// </summary>
        public bool Syncronize => timingHelper == null ? false : timingHelper.Syncronize;

        /// <summary>
        /// FileCurrentTime
        /// </summary>
        public int FileCurrentTime
        {
            get { return fileCurrentTime; }
            set { fileCurrentTime = value; }
        }


        /// <summary>
        /// FileCurrentPercent
        /// </summary>
        public virtual int FileCurrentPercent
        {
            get
            {
                // A zero length returns 0 instead of dividing by zero.
                if (fileLengthTime == 0)
                    return 0;
                // fileCurrentTime is widened to long before multiplying by 100, so large times do
                // not overflow int. Example: 4500 of 9000 gives 50. Math.Round rounds halves to
                // even, so 1 of 200 (0.5) gives 0.
                return Convert.ToInt32(Math.Round(((double)(fileCurrentTime * 100L)) / ((double)fileLengthTime)));
            }
        }

        /// <summary>
        /// IsReplayingInRealTime
        /// </summary>
        public bool IsReplayingInRealTime
        {
            // Can differ from settings.RealTimeReplay. RunToEnd and RunToGivenTime switch it off
            // for the current run, while the Paused state, StopReplay and ResetFile switch it back
            // on.
            get { return tempRealTimeReplay; }
        }

        #region UI methods

        /// <summary>
        /// OnOpenRecentFile
        /// </summary>
        /// <param name="fileName"></param>
        protected void OnOpenRecentFile(string fileName)
        {
            // The controller is notified of the name even when OpenChoosenFiles returned false.
            OpenChoosenFiles(new string[] { fileName });
            ControllerCore.Instance.OnFilePlayerFileNameSet(fileName);
        }
        #endregion
        #region public

        /// <summary>
        /// ChooseFileToReplay
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="multiSelect"></param>
        /// <returns></returns>
        public virtual bool ChooseFileToReplay(string filter, bool multiSelect)
        {
            try
            {
                // After Dispose this returns false without setting ErrorChoosingFile.
                if (timingHelper == null)
                    return false;
                OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
                {
                    Multiselect = multiSelect,
                    Filter = filter,
                    DefaultExt = FileExtension
                };

                // Start folder precedence: the folder of the last batch's first file, overridden
                // by the folder of settings.FileName when that is set and is not the
                // noFileChoosenString placeholder. Each candidate is used only if the directory
                // still exists.
                if (fileNamesPlayBatch != null && !string.IsNullOrEmpty(fileNamesPlayBatch[0]))
                {
                    string dn = Path.GetDirectoryName(fileNamesPlayBatch[0]);
                    if (Directory.Exists(dn))
                        openFileDialog.InitialDirectory = dn;
                }
                if (!string.IsNullOrEmpty(settings.FileName) && settings.FileName != settings.noFileChoosenString)
                {
                    string dn = Path.GetDirectoryName(settings.FileName);
                    if (Directory.Exists(dn))
                        openFileDialog.InitialDirectory = dn;
                }
                // A cancelled dialog falls through to ErrorChoosingFile, just like an exception;
                // StartReplay then returns because of that state.
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    return OpenChoosenFiles(openFileDialog.FileNames);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Exception(ex);
            }
            replayState = ReplayStates.ErrorChoosingFile;
            return false;
        }

        /// <summary>
        /// OpenChoosenFiles
        /// </summary>
        /// <param name="filenames"></param>
        /// <returns></returns>
        public virtual bool OpenChoosenFiles(string[] filenames)
        {
            // The whole selection becomes the batch that the worker plays in order. An empty array
            // throws at index 0, before the try block.
            fileNamesPlayBatch = filenames;
            string fileName = fileNamesPlayBatch[0];
            FileHistoryMenu?.HistoryManager?.AddRecentFile(fileName);
            try
            {
                // The finally block restores the cursor on success and on failure alike.
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                settings.FileName = fileName;
                // This is the abstract one-argument overload. Its bool result is not checked, so
                // success here depends only on no exception being thrown.
                GetFileInfo(fileName);
                // The begin stamp is cached so that ResetFile and PlayedToFileEnd can restore it
                // later.
                sourceTimingBeginStampValue = timingHelper.SourceTimingBeginStampValue;
                // ResetFile makes the worker reopen the file and settle in Stopped.
                replayState = ReplayStates.ResetFile;
                return true;
            }
            catch (Exception ex)
            {
                ErrorManager.Exception(ex);
            }
            finally
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            replayState = ReplayStates.ErrorChoosingFile;
            return false;
        }

        /// <summary>
        /// GetFileInfo
        /// </summary>
        /// <param name="newFileName"></param>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected virtual bool GetFileInfo(string newFileName, out FileStream fs)
        {
            // Returns false with fs null when the player is hidden or deactivated, the drive is
            // missing, or the file is missing. On success the caller owns the opened stream and
            // must close it.
            fs = null;
            if (!settings.ShowPlayer || !settings.PlayerActivated)
                return false;
            if (!DirUtil.CheckIfDriveIsThere(newFileName))
            { return false; }
            if (!File.Exists(newFileName))
            { return false; }

            // fileCurrentTime, fileSize and fileName are updated only after the open succeeds.
            fs = File.OpenRead(newFileName);
            fileCurrentTime = 0;
            fs.Position = 0;
            fileSize = fs.Length;

            fileName = newFileName;
            return true;
        }

        /// <summary>
        /// Pause
        /// </summary>
        /// <returns></returns>
        public virtual bool Pause()
        {
            if (timingHelper == null)
                return false;
            // JumpEnd stays false until the worker's Paused case sets it true, which
            // SyncronizeWithSyncronizer(int) waits for.
            timingHelper.JumpEnd = false;
            replayState = ReplayStates.Paused;
            timingHelper.BreakSync = true;
            RunBGW(); // Resumes in case of paused
            return true;
        }

        /// <summary>
        /// JumpTo
        /// </summary>
        /// <param name="percentageOfFile"></param>
        public virtual void JumpTo(int percentageOfFile)
        {
            if (timingHelper == null)
                return;
            // The percentage is capped at 100 but has no lower bound; for example, 150 becomes
            // 100.
            timingHelper.JumpEnd = false;
            if (settings.PlayerActivated)
            {
                jumpToPercentage = Math.Min(percentageOfFile, 100);
                // Repeated jumps do not overwrite lastReplayState, so the state from before the
                // first jump is kept.
                if (replayState != ReplayStates.JumpToPercentage)
                    lastReplayState = replayState;
                // With no file loaded, or after an error stop, the worker runs InitReplay first.
                // InitReplay then moves on to JumpToPercentage because lastReplayState names that
                // state.
                if (replayState == ReplayStates.NotYetLoaded || replayState == ReplayStates.StoppedByError)
                {
                    replayState = ReplayStates.InitReplay;
                    lastReplayState = ReplayStates.JumpToPercentage;
                }
                else
                    replayState = ReplayStates.JumpToPercentage;
                RunBGW();
            }
        }

        /// <summary>
        /// Step
        /// </summary>
        /// <param name="forward"></param>
        /// <returns></returns>
        public virtual bool Step(bool forward)
        {
            // Returns false after Dispose, during continuous play, and for a backward step from
            // Stopped.
            if (timingHelper == null)
                return false;
            timingHelper.StepEnd = false;
            if (replayState == ReplayStates.PlayForward || replayState == ReplayStates.PlayBackward)
                return false;
            if (!forward && replayState == ReplayStates.Stopped)
                return false;
            
            // stepMode makes the worker pause once the hook reports stepComplete, or after
            // nrMessageFrames/50 loop passes.
            stepMode = true;
            forJump = false;
            firstTime = true;
            if (forward)
            {
                // InitReplay continues with PlayForward for any lastReplayState other than the two
                // jump states, so lastReplayState here only records the direction.
                if (replayState == ReplayStates.NotYetLoaded || replayState == ReplayStates.Stopped)
                {
                    replayState = ReplayStates.InitReplay;
                    lastReplayState = ReplayStates.PlayForward;
                }
                else
                    replayState = ReplayStates.PlayForward;
            }
            else
            {
                if (replayState == ReplayStates.NotYetLoaded || replayState == ReplayStates.Stopped)
                {
                    replayState = ReplayStates.InitReplay;
                    lastReplayState = ReplayStates.PlayBackward;
                }
                else
                    replayState = ReplayStates.PlayBackward;
            }
            RunBGW();
            return true;
        }

        /// <summary>
        /// StartReplay
        /// </summary>
        public virtual void StartReplay()
        {
            // -1 clears any pending run-to target left by RunToGivenTime.
            runToTime = -1;
            tempRealTimeReplay = settings.RealTimeReplay;
            if (settings.PlayerActivated)
            {
                // When the file is missing and OneFileNameForAll is off, the user is asked to
                // choose a file. If that fails, recording is switched off and nothing starts.
                if (!Controller.Instance.Settings.OneFileNameForAll &&
                    !FileUtil.CheckIfFileExists(fileName) 
                    && !ChooseFileToReplay())
                {
                    ControllerCore.Instance.Recording = false;
                    return;
                }
                if (replayState == ReplayStates.ErrorChoosingFile)
                    return;
                // Paused resumes from the current position; every other state goes through
                // InitReplay, which reopens the file from the start.
                replayState = (replayState == ReplayStates.Paused) ?
                                        ReplayStates.PlayForward :
                                        ReplayStates.InitReplay;
                RunBGW();
            }
        }

        /// <summary>
        /// RunToEnd
        /// </summary>
        public virtual void RunToEnd()
        {
            if (settings.PlayerActivated)
            {
                // Playing or paused continues from the current position; any other state restarts
                // through InitReplay.
                replayState = (replayState == ReplayStates.Paused || replayState == ReplayStates.PlayForward) ?
                                        ReplayStates.PlayForward :
                                        ReplayStates.InitReplay;
                // Switches off the real-time flag that IsReplayingInRealTime reports, for this run
                // only.
                tempRealTimeReplay = false;
                RunBGW();
            }
        }

        /// <summary>
        /// RunToGivenTime
        /// </summary>
        /// <param name="timeInMS"></param>
        /// <param name="preCalcTime_ms"></param>
        public virtual void RunToGivenTime(int timeInMS, uint preCalcTime_ms)
        {
            if (timingHelper == null)
                return;
            timingHelper.RunToGivenTimeEnd = false;
            runToTime = timeInMS;
            // Jump to a point before the target, then play up to it. Example: 10000 and 2000 give
            // jumpToTime 8000; PlayForward later pauses once fileCurrentTime reaches 10000. int
            // minus uint is computed as long, so 100 and 2000 give -1900.
            jumpToTime = (int)(timeInMS - preCalcTime_ms);
            // When not synchronized, RunToGivenTimeEnd stays false, and the JumpToTime case waits
            // up to about 2.5 s for sync or for that flag.
            if (!timingHelper.Syncronize)
                timingHelper.BreakSync = true;
            else
                timingHelper.RunToGivenTimeEnd = true;

            tempRealTimeReplay = false;
            // The SendNewFileEvent hook runs first; that case then switches to JumpToTime through
            // lastReplayState.
            replayState = ReplayStates.SendNewFileEvent;
            lastReplayState = ReplayStates.JumpToTime;
            RunBGW();
        }

        /// <summary>
        /// StopReplay
        /// </summary>
        public virtual void StopReplay()
        {
            if (timingHelper == null)
                return;
            // IsActivated is refreshed even when replay is already stopped.
            timingHelper.IsActivated = settings.PlayerActivated;
            if (replayState == ReplayStates.NotYetLoaded)//already stopped
                return;
            // The worker loop runs ResetFile even while the player is deactivated, so a stop still
            // resets position and closes out to Stopped.
            replayState = ReplayStates.ResetFile;
            stepMode = false;
            tempRealTimeReplay = true;
            timingHelper.BreakSync = true;
            RunBGW();
        }

        /// <summary>
        /// CloseSource
        /// </summary>
        public virtual void CloseSource()
        {
            try
            {
                // Exit makes the worker close its stream, call ExitCustom and leave the loop. Any
                // exception from RunBGW is swallowed.
                replayState = ReplayStates.Exit;
                RunBGW();
            }
            catch { }
        }
        #endregion
        #region protected

        /// <summary>
        /// backgroundWorker1_DoWork
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Index into fileNamesPlayBatch of the file currently playing.
                int numberOfFile = 0;
                // The stream lives only in this local; each new worker run starts with null and
                // reopens lazily.
                FileStream fs = null;
                // This local is separate from the nrMessageFrames field set by ResetFile. Only
                // this local, filled by InitReplayCustom, drives the step-mode pass limit.
                int nrMessageFrames = 0;

                int steps = 0;
                bool runThreadEnded = false;
                // setState makes PausedCustom run once per entry into Paused, not on every polling
                // pass.
                bool setState = true;

                if (timingHelper == null)
                    return;
                timingHelper.IsActivated = settings.PlayerActivated;

                // The loop also ends when the worker is cancelled, the helper is disposed or the
                // player is deactivated. The exception is ResetFile, which still runs while
                // deactivated.
                while (!runThreadEnded && !IsBGWCancelled && timingHelper != null && 
                   (settings.PlayerActivated || ReplayStates.ResetFile == replayState))
                {
                    // Force pause after Xms 
                    if (stepMode)
                    {
                       // Example: 5000 frames pause after 101 passes (steps > 100). With fewer
                       // than 50 frames the limit is 0, so the first pass pauses. With 0 frames
                       // there is no limit.
                       steps++;
                        if (nrMessageFrames > 0)
                            if (steps > nrMessageFrames / 50) // !!! 50 is a magic number!
                            {
                                replayState = ReplayStates.Paused;
                                steps = 0;
                                stepMode = false;
                            }
                    }

                    // The stream is opened lazily for states that need one. InitReplay opens its
                    // own, and Exit and the stopped states need none. If the begin stamp is still
                    // unknown, file info is read first.
                    if (fs == null && replayState != ReplayStates.InitReplay &&
                        replayState != ReplayStates.Exit && replayState != ReplayStates.Stopped && replayState != ReplayStates.StoppedByError)
                    {
                        if (sourceTimingBeginStampValue == 0 ||
                            timingHelper.SourceTimingBeginStampValue == 0)
                        {
                            if (GetFileInfo(fileName))
                                sourceTimingBeginStampValue = timingHelper.SourceTimingBeginStampValue;
                            else
                                replayState = settings.PlayerActivated ? ReplayStates.ErrorChoosingFile : ReplayStates.Paused;
                        }
                        // ResetFile also clears the jump and run targets and the step flags, then
                        // opens the stream.
                        ResetFile(ref fs);
                    }
                    switch (replayState)
                    {
                        case ReplayStates.InitReplay:
                            if (timingHelper == null)
                                break;
                            numberOfFile = 0;
                            // Starts at the batch's first file unless oneFileNameForAll is set;
                            // otherwise the current fileName becomes a one-file batch.
                            if (fileNamesPlayBatch != null && !oneFileNameForAll)
                            {
                                fileName = fileNamesPlayBatch[numberOfFile];
                            }
                            else
                            {
                                fileNamesPlayBatch = new string[] { fileName };
                            }

                            // When the file cannot be used, the worker stops with Result -1 and
                            // ends the loop.
                            if (!GetFileInfo(fileName))
                            {
                                try
                                {
                                    if (File.Exists(fileName))
                                        fs = File.OpenRead(fileName);
                                }
                                catch (Exception ex)
                                {
                                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, false);
                                }
                                tempRealTimeReplay = true;
                                replayState = ReplayStates.Stopped;
                                e.Result = -1;
                                return;
                            }
                            // Any stream opened by the lazy path is replaced by a fresh one
                            // positioned at the start.
                            if (fs != null)
                                fs.Close();
                            fs = File.OpenRead(fileName);
                            // The hook returns the frame count used for the step-mode pass limit.
                            nrMessageFrames = InitReplayCustom(fs);
                            sourceTimingBeginStampValue = timingHelper.SourceTimingBeginStampValue;

                            // Re-anchors host time so that real-time pacing counts from now.
                            timingHelper.SetHostStartToNow();

                            // A pending jump from JumpTo or RunToGivenTime takes over; otherwise
                            // playback starts.
                            replayState = (lastReplayState == ReplayStates.JumpToPercentage || lastReplayState == ReplayStates.JumpToTime) ?
                                lastReplayState : ReplayStates.PlayForward;
                            Thread.Sleep(110); //waiting for an update of a next data record
                            setState = true;
                            break;

                        case ReplayStates.PlayForward:
                            if (timingHelper == null)
                                break;
                            if (fs == null)
                                break;
                            stepComplete = false;
                            // True means data was played. False means the end of the file, or an
                            // error in step mode, which ends the worker through StoppedByError.
                            if (PlayForwardCustom(fs))
                            {
                                if (runToTime != -1)
                                {
                                    // The run-to target is met once the file time reaches or
                                    // passes it; the target is then cleared and replay pauses.
                                    if (runToTime <= fileCurrentTime)
                                    {
                                        runToTime = -1;
                                        replayState = ReplayStates.Paused;
                                    }
                                }
                                else if (stepComplete && stepMode)
                                {
                                    replayState = ReplayStates.Paused;
                                    steps = 0;
                                    stepMode = false;
                                }
                                // Records the time reached, which the Syncronize case reads back
                                // as its target.
                                timingHelper.StepEndTime = fileCurrentTime;
                                setState = true;
                                if (replayState != ReplayStates.Paused)
                                    continue;
                            }
                            else
                            {
                                replayState = stepMode ? ReplayStates.StoppedByError : ReplayStates.PlayedToFileEnd;
                                stepMode = false;
                            }
                            break;

                        case ReplayStates.PlayBackward:
                            if (timingHelper == null)
                                break;
                            stepComplete = false;
                            // Unlike PlayForward, fs is passed here without a null check.
                            if (PlayBackwardCustom(fs))
                            {
                                // Outside step mode, a completed backward step switches to a
                                // forward single step.
                                if (stepComplete)
                                { // !!! They are not really comparable because the threads can have a different time lag
                                    if (stepMode)
                                    {
                                        steps = 0;
                                        stepMode = false;
                                        replayState = ReplayStates.Paused;
                                    }
                                    else
                                    {
                                        stepMode = true;
                                        replayState = ReplayStates.PlayForward;
                                    }
                                }
                                timingHelper.StepEndTime = fileCurrentTime;
                                setState = true;
                            }
                            else
                            {
                                replayState = stepMode ? ReplayStates.StoppedByError : ReplayStates.PlayedToFileEnd;
                                stepMode = false;
                            }
                            break;

                        case ReplayStates.Paused:
                            if (timingHelper == null) break;
                            // PausedCustom and the reset of JumpEnd run only on the first pass
                            // after entering Paused.
                            if (setState)
                            {
                                timingHelper.JumpEnd = false;
                                PausedCustom(fs);
                                setState = false;
                                lastReplayState = ReplayStates.Paused;
                            }

                            tempRealTimeReplay = true;
                            // Rebasing the source stamp to the last one played and re-anchoring
                            // host time on every pass makes resumed playback continue from the
                            // pause point instead of catching up.
                            timingHelper.SourceTimingBeginStampValue = timingHelper.LastTimeStamp;
                            // These are the flags that both SyncronizeWithSyncronizer overloads
                            // wait for.
                            timingHelper.StepEnd = true;
                            timingHelper.JumpEnd = true;
                            timingHelper.SetHostStartToNow();
                            Thread.Sleep(50);
                            break;

                        case ReplayStates.JumpToPercentage:// jump to estimated time
                            jump = true;
                            // Estimate only. Example: a length of 60000 at 25 gives 15000.
                            jumpToTime = (int)(((float)fileLengthTime * jumpToPercentage) / 100);
                            if (timingHelper == null) break;

                            // After a successful seek, PlayForward runs in step mode, so replay
                            // pauses again after one step. If the seek fails, the file end is
                            // assumed.
                            if (JumpToTimeSyncronCustom(fs, jumpToPercentage, false))
                            {
                                jump = false;
                                timingHelper.SetHostStartToNow();
                                replayState = ReplayStates.PlayForward;
                                stepMode = true;
                                firstTime = true;
                                forJump = true;
                                setState = true;
                            }
                            else
                                replayState = ReplayStates.PlayedToFileEnd;
                            break;

                        case ReplayStates.JumpToTime:// jump to absolute time // used for sync and JumpTimeTo by Syncronizer
                            // A file of zero length cannot be mapped to a percentage, so the
                            // worker just pauses.
                            if (fileLengthTime == 0)
                            {
                                replayState = ReplayStates.Paused;
                                break;
                            }
                            if (timingHelper == null)
                                break;

                            if (!timingHelper.Syncronize)// to prevent loop
                            {
                                // Backs off 200 ms before the target: 5000 becomes 4800, and 150
                                // becomes 0.
                                jumpToTime = 200 < jumpToTime ? jumpToTime - 200 : 0;
                            }

                            int j = 0;
                            // Waits at most about 500 × 5 ms for synchronization or
                            // RunToGivenTimeEnd.
                            while (timingHelper != null && (!timingHelper.Syncronize &&
                                !timingHelper.RunToGivenTimeEnd))// wait for sync to HostLastTimeStamp -> for quick performance in AsyncMode
                            {
                                j++;
                                Thread.Sleep(5);
                                if (j > 500)
                                    break;
                            }
                            // First estimate of the target as a percentage, which the loop below
                            // refines over at most 99 seek attempts.
                            float percentTarget = (float)(jumpToTime * 100) / fileLengthTime;
                            jump = true;
                            for (int i = 2; timingHelper != null && i <= 100; i++)
                            {
                                //only for RunToGivenTime && Syncron
                                if (timingHelper.Syncronize && //"i" is used to limit repeating too many times. In synced Run2Given set it so that not much more than 2 event run is need to produce exact result
                                    ((int)Math.Ceiling(Math.Sqrt(100f / percentTarget)) > i)) //this is a function derives by observation of the improvement of the jump result at next time
                                {                                                            // use a function that generates results with continuously decreasing impact by "i"
                                    // Only applies while synchronized. Example: a target of 1 %
                                    // gives ceil(sqrt(100)) = 10, so i starts at 10; at 25 % the
                                    // value is 2, so i is unchanged.
                                    i = (int)Math.Ceiling(Math.Sqrt(100f / percentTarget));  // so that it will not last excessively long on slower computers
                                }

                                JumpToTimeSyncronCustom(fs, percentTarget, false);

                                // Stops when within 100 ms of the target, when the target is
                                // negative, when it lies beyond the file while synchronized, or
                                // after the last attempt.
                                if (Math.Abs(fileCurrentTime - jumpToTime) < 100 || jumpToTime < 0
                                    || ((jumpToTime > fileLengthTime && timingHelper.Syncronize)) || i >= 100)
                                {
                                    jump = false;
                                    replayState = ReplayStates.PlayForward;
                                    stepMode = true;
                                    forJump = true;
                                    timingHelper.RunToGivenTimeEnd = true;
                                    // A target beyond the file end resets to the start instead of
                                    // playing.
                                    if (jumpToTime > fileLengthTime)
                                    {
                                        replayState = ReplayStates.ResetFile;
                                        stepMode = false;
                                    }
                                    // With a run-to target, stepMode is cleared so playback
                                    // continues until PlayForward reaches runToTime.
                                    if (runToTime == -1)
                                        break;
                                    stepMode = false;
                                    break;
                                }
                                //!!! the following algorithm is not using save multipliers to go to 100%, it crashes if jumpto time -1 are set etc. but its fast and accurate for regular usage
                                float lastDifferenceInFileTime = (jumpToTime - fileCurrentTime) * 100f / fileLengthTime;
                                percentTarget += lastDifferenceInFileTime / 2;
                                // Keeps the next seek within 0 to 99.9 percent.
                                if (0f > percentTarget) percentTarget = 0f;
                                else if (100f < percentTarget) percentTarget = 99.9f;
                            }
                            setState = true;
                            break;

                        case ReplayStates.Syncronize:
                            if (timingHelper == null)
                                break;
                            // Target is the time of the last completed step; the timestamp from
                            // SyncAfterStep is kept in jumpToTimeStamp.
                            jumpToTimeStamp = timingHelper.SyncAfterStep();
                            jumpToTime = timingHelper.StepEndTime;

                            if (JumpToTimeSyncronCustom(fs, 
                                    ((float)(jumpToTime * 100) / ((float)fileLengthTime))//percent
                                , false))
                            {
                                // Returns to the state saved by JumpToTimeSyncron. If the seek
                                // fails, the state stays Syncronize and the seek is retried on the
                                // next pass.
                                replayState = lastReplayState;
                            }
                            break;

                        case ReplayStates.ResetFile:
                            Thread.Sleep(100); // happens when switching file source
                            ResetFile(ref fs);
                            setState = true;
                            replayState = ReplayStates.Stopped;
                            break;

                        case ReplayStates.PlayedToFileEnd:
                            if (timingHelper == null)
                                break;
                            // Restores the begin stamp captured when the file was opened, ready
                            // for the next file or a restart.
                            timingHelper.SourceTimingBeginStampValue = sourceTimingBeginStampValue;
                            fileCurrentTime = 0;
                            PlayedToFileEndCustom(fs);
                            // Moves to the next file of the batch. Example: with 3 files, index 0
                            // moves to 1 and index 2 stops.
                            if (fileNamesPlayBatch != null && numberOfFile + 1 < fileNamesPlayBatch.GetLength(0))
                            {
                                fs.Close();
                                numberOfFile++;
                                if (numberOfFile >= fileNamesPlayBatch.Length)
                                    numberOfFile = 0;
                                fileName = fileNamesPlayBatch[numberOfFile];

                                // A batch file that cannot be read ends the worker with Result -1.
                                if (!GetFileInfo(fileName))
                                {
                                    e.Result = -1;
                                    runThreadEnded = true;
                                    break;
                                }
                                fs = File.OpenRead(fileName);
                                timingHelper.SetHostStartToNow();
                                nrMessageFrames = InitReplayCustom(fs);
                                replayState = ReplayStates.PlayForward;
                            }
                            else
                            {
                                replayState = ReplayStates.Stopped;
                                e.Result = 0; // Result: 0=end of {file} reached without error.
                                // Outside batch mode the loop stays alive in Stopped, idling in
                                // the default case.
                                if (ModuleManager.Instance.IsBatchMode)
                                {
                                    runThreadEnded = true;
                                }
                                replayState = ReplayStates.Stopped;
                            }
                            break;


                        case ReplayStates.StoppedByError:
                            StoppedByErrorCustom(fs);
                            // Result codes set by this worker: 0 end reached, -1 file unavailable,
                            // -2 stopped by error, -3 exception.
                            e.Result = -2;
                            runThreadEnded = true;
                            break;

                        case ReplayStates.SendNewFileEvent:
                            SendNewFileEventCustom(fs);
                            // Lets RunToGivenTime reach JumpToTime without passing through
                            // InitReplay.
                            if (lastReplayState == ReplayStates.JumpToPercentage || lastReplayState == ReplayStates.JumpToTime)
                                replayState = lastReplayState;
                            else
                                replayState = ReplayStates.PlayForward; //Fix for IVSOURCEMODULES by which there is no InitReplay state!
                            break;

                        case ReplayStates.Exit:
                            // The worker ends here; ExitCustom runs after the stream is closed.
                            if (fs != null)
                                fs.Close();
                            runThreadEnded = true;
                            ExitCustom();
                            break;

                        case ReplayStates.RepeatReplay:
                            Thread.Sleep(50);
                            break;

                        default:
                            // Any state without its own case, such as Stopped or
                            // ErrorChoosingFile, lands here. It closes the stream, restores the
                            // real-time setting and polls every 50 ms.
                            tempRealTimeReplay = settings.RealTimeReplay;
                            replayState = ReplayStates.Stopped;
                            Thread.Sleep(50);
                            if (timingHelper != null)
                                timingHelper.SetHostStartToNow();
                            setState = true;
                            if (fs != null)
                                fs.Close();
                            fs = null;
                            break;
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception ends the worker: it is logged as a warning, shown to the user, and
                // the state becomes StoppedByError with Result -3.
                string msg = ErrorManager.Instance.Exception2Message(x);
                LogManager.Instance.AddLogEntry(msg, SwitchLevel.Warning);
                ShowWorkerError(msg);

                replayState = ReplayStates.StoppedByError;
                e.Result = -3;
            }
        }

        /// <summary>
        /// Kept out of the worker method, so the WPF box is only loaded when an error is shown (a
        /// runtime without WPF can still run the worker).
        /// </summary>
        private void ShowWorkerError(string msg)
        {
            // Owned by this module and titled with the settings name.
            SmartFrame.WPF.Controls.MessageBox.Show(this, msg, settings.Name, MessageBoxImage.Error);
        }

        /// <summary>
        /// ResetFile
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        private bool ResetFile(ref FileStream fs)
        {
            // Every position, target and step field is cleared before the file check, so they are
            // reset even when this returns false.
            timingHelper.SourceTimingBeginStampValue = AdjustedSourceTimingBeginStampValue;
            timingHelper.StepEndTime = 0;
            timingHelper.NextStepEndTime = 0;
            fileCurrentTime = 0;
            runToTime = -1;
            jumpToTime = -1;
            jumpToTimeStamp = -1;
            stepMode = false;
            jump = false;
            tempRealTimeReplay = true;
            jumpToPercentage = 0;
            stepComplete = false;
            nrMessageFrames = 0;
            forJump = false;

            // Returns false, leaving fs untouched, when no name is set, the name is the
            // placeholder or the file is missing.
            if (string.IsNullOrEmpty(settings.FileName) || fileName == settings.noFileChoosenString
                || !File.Exists(fileName))
                return false;
            
            if (fs != null)
                fs.Close();
            fs = File.OpenRead(fileName);
            if (fs == null)
            {
                replayState = ReplayStates.Stopped;
                return false;
            }
            // The frame count goes into the field, not into the worker's local counter.
            nrMessageFrames = ResetFileCustom(fs);
            return true;
        }
        /// <summary>
        /// Derived classes can override this to shift the stamp that ResetFile restores; the
        /// default is the cached begin stamp.
        /// </summary>
        protected virtual long AdjustedSourceTimingBeginStampValue
        {
            get { return sourceTimingBeginStampValue; }
        }
        #endregion
        #region internal

        /// <summary>
        /// SyncronizeWithSyncronizer
        /// </summary>
        /// <param name="percentageOfFile"></param>
        public void SyncronizeWithSyncronizer(int percentageOfFile)
        {
            if (timingHelper == null)
                return;
            // Only when not synchronized: waits up to about 21 × 50 ms for the Paused case to set
            // JumpEnd, then jumps.
            if (!timingHelper.Syncronize)
            {
                int i = 0;
                while (!timingHelper.JumpEnd)
                {
                    i++;
                    Thread.Sleep(50);
                    if (i > 20) break;
                }
                JumpTo(percentageOfFile);
            }
        }

        /// <summary>
        /// SyncronizeWithSyncronizer
        /// </summary>
        /// <param name="forward"></param>
        public void SyncronizeWithSyncronizer(bool forward)
        {
            if (timingHelper == null)
                return;
            // Waits up to about 200 × 5 ms for the Paused case to set StepEnd, then steps.
            if (!timingHelper.Syncronize)
            {
                int i = 0;
                while (!timingHelper.StepEnd)
                {
                    i++;
                    Thread.Sleep(5);
                    if (i > 200) break;
                }
                Step(forward);
            }
        }
        public void JumpToTimeSyncron()
        {
            if (timingHelper == null)
                return;
            // Saves the current state for the Syncronize case to restore. There is no RunBGW call,
            // so this takes effect only while the worker loop is running.
            lastReplayState = replayState;
            if (!timingHelper.Syncronize && lastReplayState != ReplayStates.Stopped)
                replayState = ReplayStates.Syncronize;
        }

        /// <summary>
        /// SendNewFileEventCustom
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        protected virtual bool SendNewFileEventCustom(FileStream fs)
        {
            // Default does nothing; the worker ignores the returned value.
            return true;
        }

        #endregion
                      
        #region auto-filenextion

        public virtual bool EnableChangeUp(double current, ReplayStates forState)
        {
            // Allows an increase only while current is below 8; forState is not used here.
            return current < 8;
        }
        public virtual bool EnableChangeDown(double current, ReplayStates forState)
        {
            // Allows a decrease only while current is above 0.07.
            return current > 0.07;
        }

        #endregion auto-filenextion        
        #region vars
        /// <summary>
        /// -1 means no run-to target is pending.
        /// </summary>
        protected int runToTime = -1;
        /// <summary>
        /// Milliseconds into the file; -1 after a reset.
        /// </summary>
        protected int jumpToTime = -1;
        protected long jumpToTimeStamp = -1;
        /// <summary>
        /// When set, the worker pauses after a completed step or after the pass limit.
        /// </summary>
        protected bool stepMode;
        protected bool jump;
        private float jumpToPercentage;
        /// <summary>
        /// State the worker returns to after InitReplay, SendNewFileEvent or Syncronize.
        /// </summary>
        protected ReplayStates lastReplayState;
        protected string[] fileNamesPlayBatch;
        protected bool tempRealTimeReplay = true;
        /// <summary>
        /// Created with the module; only Dispose sets it to null.
        /// </summary>
        protected RealTimeIO timingHelper = new RealTimeIO(true);
        protected bool stepComplete;
        private int nrMessageFrames;
        /// <summary>
        /// Begin stamp cached when a file is opened, restored at file end and on reset.
        /// </summary>
        protected long sourceTimingBeginStampValue;
        /// <summary>
        /// Set by Step and JumpToPercentage for derived classes to read.
        /// </summary>
        protected bool firstTime = true;
        protected bool forJump;
        protected RecentFilesContextMenu FileHistoryMenu;
        private FileSourceSettings settings;
        #endregion

        #region getter and setter
        protected ReplayStates replayState;
        protected int fileCurrentTime;
        #endregion
        #region abstract
        /// <summary>
        /// Called by StartReplay when the current file is missing; false cancels the start.
        /// </summary>
        public abstract bool ChooseFileToReplay();
        /// <summary>
        /// Used when opening, initializing and switching batch files; false stops the worker in the
        /// latter two cases.
        /// </summary>
        public abstract bool GetFileInfo(string newFileName);
        /// <summary>
        /// Returns the frame count that limits step-mode passes.
        /// </summary>
        protected abstract int InitReplayCustom(FileStream fs);
        /// <summary>
        /// True while data was played; may set stepComplete to end a single step.
        /// </summary>
        protected abstract bool PlayForwardCustom(FileStream fs);
        protected abstract bool PlayBackwardCustom(FileStream fs);
        /// <summary>
        /// Called once per entry into Paused.
        /// </summary>
        protected abstract bool PausedCustom(FileStream fs);
        /// <summary>
        /// The percentage may be fractional, between 0 and 100; every call here passes false for
        /// boStep.
        /// </summary>
        protected abstract bool JumpToTimeSyncronCustom(FileStream fs, float percentage, bool boStep);
        /// <summary>
        /// Returns the frame count stored by ResetFile.
        /// </summary>
        protected abstract int ResetFileCustom(FileStream fs);
        /// <summary>
        /// Called at each file end, before the batch advances.
        /// </summary>
        protected abstract bool PlayedToFileEndCustom(FileStream fs);
        protected abstract bool StoppedByErrorCustom(FileStream fs);
        protected abstract bool ExitCustom();
        #endregion
    }
}
