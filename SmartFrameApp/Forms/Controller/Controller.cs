/*
 * A single WinForms tool window drives replay, monitoring and recording through a shared
 * controller core. Clicks, hot keys and the scroll bar become calls on cc, and the core's
 * PropertyChanged notifications return through ForwardControllerCorePropertyChanged to set the
 * matching button layout. The replay tab holds one player control for each module the core accepts
 * as a file player, and the record tab one recorder for each module it accepts as a file recorder.
 * UpdateForm rebuilds both lists as a whole after Reset has disposed the old ones. Each
 * UpdateControllerControls notification runs a pass that copies sizes, times, names and states
 * from the modules into those controls, and that pass ends or repeats a replay. Several public
 * entry points can be called from other threads and move onto the UI thread first, while the app
 * mode and the live-mode switch decide which tabs and record buttons are enabled or visible.
 */
namespace SmartFrame.App.Forms.Controller
{
    /// <summary>
    /// Most state queries, such as Replaying or Recording, read straight through to cc. What the
    /// form keeps itself is mainly the button layout, the live-mode switch, the DPI scaling flags
    /// and the hover texts held in control Tags.
    /// </summary>
    public class Controller : SmartFrame.App.View.SmartFrameForm, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Value of the previous scroll event. hScrollBar1_Scroll uses it to drop ThumbTrack events
        /// that report the same position again.
        /// </summary>
        private int oldTrackValue;
        /// <summary>
        /// Backing field for Instance, set on its first read.
        /// </summary>
        private static Controller instance;

        /// <summary>
        /// The shared controller core. Start, stop, pause and speed commands from this form go
        /// through it, and its PropertyChanged events drive the button layouts here.
        /// </summary>
        private IControllerCore cc;
        /// <summary>
        /// Cache for the module property, filled on the first read.
        /// </summary>
        private string _module;
        /// <summary>
        /// Set once the record tab's fixed panel and its two header buttons have been scaled for
        /// DPI, so later UpdateForm calls do not scale them a second time.
        /// </summary>
        private bool gotSclaed1;

        /// <summary>
        /// Set once the replay tab's playback panel and settings button have been scaled for DPI,
        /// for the same reason as gotSclaed1.
        /// </summary>
        private bool gotSclaed2;
        /// <summary>
        /// Handle of the most recent BeginInvoke made by UpdateControllerControls.
        /// </summary>
        private System.IAsyncResult result;
        /// <summary>
        /// Set when monitoring stops while the app mode is Auto, and cleared when monitoring starts
        /// again. SwitchModeIntern reads it to decide whether a mode change starts monitoring or
        /// stops recording.
        /// </summary>
        private bool applicationWasInAutoMode;
        /// <summary>
        /// Live mode requested by SwitchMode while no modules were loaded. LiveMode returns this
        /// value while it has one, and the next StartMonitoring(bool) call retries it.
        /// </summary>
        private bool? LiveModeIntermediate;
        /// <summary>
        /// Applied live mode. Changing it through LiveMode runs SwitchModeIntern.
        /// </summary>
        private bool _LiveMode;
        /// <summary>
        /// Timed recording started with Ctrl+Shift+O. It is disposed and set back to null once it
        /// reports an error or a stop, and only then can the next one start.
        /// </summary>
        private TimedRecordClass recordTimer;

        private System.Windows.Forms.Button btnReplayStart;
        private System.Windows.Forms.Button btnReplayStop;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabReplay;
        private System.Windows.Forms.TabPage tabRecord;
        private System.Windows.Forms.FlowLayoutPanel flpReplayTogglePlayerControls;
        private System.Windows.Forms.FlowLayoutPanel flpReplayDataPlayers;
        private System.Windows.Forms.Panel pnlReplayPlayBackControls;
        private System.Windows.Forms.Panel pnlRecordControls;
        private System.Windows.Forms.Button btnMonitor;
        private System.Windows.Forms.Button btnRecordStop;
        private System.Windows.Forms.FlowLayoutPanel flpRecorder;
        private System.Windows.Forms.FlowLayoutPanel flpRecordTogglePlayerControls;
        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.Windows.Forms.Button btnRateUp;
        private System.Windows.Forms.Button btnRateDown;
        private System.Windows.Forms.Button btnRecord;
        private System.Windows.Forms.Label lblReplayHover;
        private System.Windows.Forms.Label lblSpeedLabel;
        private System.Windows.Forms.CheckBox chkRepeat;
        private System.Windows.Forms.Label lblRecordHover;
        private System.Windows.Forms.Button btnPause;
        private System.Windows.Forms.Button btnRunToGivenTime;
        private System.Windows.Forms.Button btnRunToNextMarker;
        private System.Windows.Forms.Button btnPlayToNextMarker;
        private System.Windows.Forms.Button btnRunToEnd;
        private System.Windows.Forms.Button btnRecordSettings;
        private System.Windows.Forms.Button btnTestEvent;
        private System.Windows.Forms.Button btnSaveAs;
        private System.Windows.Forms.Button btnReplaySettings;

        /// <summary>
        /// Controller is the control center of the application, where
        /// all replays, recordings and monitorings can be started and stopped
        /// </summary>
        public static Controller Instance
        {
            // The form is created on the first read and kept for the rest of the run. A user close
            // only hides it (see Controller_FormClosing), so the same object stays usable.
            get
            {
                if (instance == null)
                {
                    instance = new Controller();
                }
                return instance;
            }
        }

        // for one click at a time on controller:
        private ControllerButtonClickStates lastState = ControllerButtonClickStates.Unknown;

        /// <summary>
        /// Holds the replay tab while DoUpdateControllerControls has taken it out of the tab
        /// control in Auto mode. It starts as a new, empty page.
        /// </summary>
        private System.Windows.Forms.TabPage replayTabPage = new System.Windows.Forms.TabPage();

        /// <summary>
        /// The constructor is private, so Instance is the only way to get the form. The core
        /// handler is attached only when the core implements INotifyPropertyChanged; without it, no
        /// button layout would follow the core's state.
        /// </summary>
        private Controller()
        {
            cc = ControllerCore.Instance;
            // capture the core's property change notifications
            System.ComponentModel.INotifyPropertyChanged ic = cc as System.ComponentModel.INotifyPropertyChanged;
            if (ic != null)
            {
                ic.PropertyChanged += ForwardControllerCorePropertyChanged;
            }
            InitializeComponent();
            SmartFrame.App.Settings.Module.App.SFAppType appLevelRuntime = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel;
            // For the two app types tested here the form starts minimized. SetButtons and
            // UpdateAppMode apply further limits for the same types.
            if (appLevelRuntime == SmartFrame.App.Settings.Module.App.SFAppType.DALBENOCal || appLevelRuntime == SmartFrame.App.Settings.Module.App.SFAppType.EOLCustomerVersion)
            {
                this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// Single dispatcher for the core's PropertyChanged events. Each known property name resets
        /// its group of buttons, and any other name is treated as a settings change and passed on
        /// to settings_PropertyChanged with the core as sender.
        /// </summary>
        private void ForwardControllerCorePropertyChanged(
            object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A fresh settings load brings its own form identifier, which is copied to the base
            // form.
            if ("SettingsLoad" == e.PropertyName)
            {
                FormIdentifierString = Settings.FormIdentifierString;
            }
            else if ("UpdateControllerControls" == e.PropertyName)
            {
                UpdateControllerControls();
            }
            else if ("Recording" == e.PropertyName)
            {
                // Restores the cursor that StartRecording or StopRecording replaced with the wait
                // cursor. The core reports the end of either one through this notification.
                PopCursor();
                if (cc.Recording)
                {
                    // While recording, an internal recording gets the InternalRecord layout with
                    // every record button disabled; any other recording gets StartRecord, which
                    // leaves only the stop button enabled.
                    ControllerButtonClickStates cbcs = Settings.IsInternalRecord ? ControllerButtonClickStates.InternalRecord : ControllerButtonClickStates.StartRecord;
                    this.SetButtons(cbcs, btnRecord);
                }
                else
                {
                    // When recording stops, StopRecord re-enables record, stop and settings and
                    // makes the recorder panels editable again.
                    this.SetButtons(ControllerButtonClickStates.StopRecord, btnRecordStop);
                }
                // Recomputes the default info text from the current trigger, then passes the
                // change on to this form's own listeners.
                btnRecordInfo(true);
                this.NotifyPropertyChanged(e.PropertyName);
            }
            else if (
                "Pausing" == e.PropertyName || "Replaying" == e.PropertyName)
            {
                // Three flag combinations are handled: neither flag means stopped, pausing alone
                // means paused, and replaying alone means playing. With both flags set, the
                // buttons stay as they are.
                if (!cc.Replaying && !cc.Pausing)
                {
                    this.SetButtons(
                        ControllerButtonClickStates.StopPlay,
                        btnReplayStop);
                }
                else if (!cc.Replaying && cc.Pausing)
                {
                    this.SetButtons(
                        ControllerButtonClickStates.PausePlay,
                        btnReplayStop);
                }
                else if (cc.Replaying && !cc.Pausing)
                {
                    this.SetButtons(
                        ControllerButtonClickStates.StartPlay,
                        btnReplayStart);
                }
            }
            else if ("SelectedSection" == e.PropertyName)
            {
                // Section 1 is the record tab and any other value selects the replay tab. This
                // matches the index that tabControl_SelectedIndexChanged sends to the core.
                tabControl.SelectedTab = cc.SelectedSection == 1 ? tabRecord : tabReplay;
            }
            else if ("Monitoring" == e.PropertyName)
            {
                // Monitoring on enables record, stop and settings and disables monitor; monitoring
                // off does the reverse.
                if (cc.Monitoring)
                {
                    this.SetButtons(ControllerButtonClickStates.StartMonitoring, btnMonitor);
                }
                else
                {
                    this.SetButtons(ControllerButtonClickStates.StopMonitoring, btnMonitor);
                }
 
            }
            else if ("ReplaySpeedUp" == e.PropertyName)
            {
                // Passing true redraws the speed percent and the hover text of the rate button.
                UpdateRateButtons(btnRateUp, true);
            }
            else if ("ReplaySpeedDown" == e.PropertyName)
            {
                UpdateRateButtons(btnRateDown, true);
            }
            else
            {
                // Settings names such as OneFileNameForAll, RecordSettings or RepeatReplay are not
                // handled above, so they reach the settings handler here.
                settings_PropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// When docked, the form stops sizing itself and the dock pane sets its size. When
        /// floating, it sizes to its tab control with a minimum width of 220 pixels.
        /// DockState.Unknown changes nothing.
        /// </summary>
        protected override void DockStateChangeCustom()
        {
            base.DockStateChangeCustom();
            if (DockState != SmartFrame.Forms.Docking.DockState.Unknown &&
                DockState != SmartFrame.Forms.Docking.DockState.Float)
            {
                this.AutoSize = false;
                this.MinimumSize = new System.Drawing.Size(0, 0);
            }
            else if (DockState == SmartFrame.Forms.Docking.DockState.Float)
            {
                this.AutoSize = true;
                this.MinimumSize = new System.Drawing.Size(220, 0);
            }
        }

        /// <summary>
        /// Localize the Controller form if resources are avaliable
        /// </summary>
        public void LocalizeController()
        {
            this.Text = SmartFrame.App.Properties.Resources.title_Controller;
            // The tabs are renamed only when both are present. In Auto mode
            // DoUpdateControllerControls can remove the replay tab, and index 0 would then be the
            // record tab.
            if (tabControl.TabPages.Count == 2)
            {
                tabControl.TabPages[0].Text = SmartFrame.App.Properties.Resources.Controller_Tab_Replay;
                tabControl.TabPages[1].Text = SmartFrame.App.Properties.Resources.Controller_Tab_Record;
                tabControl.Refresh();
            }
        }

        /// <summary>
        /// Returns the runtime type name, so a derived form reports its own name.
        /// </summary>
        private string module
        {
            get
            {
                if (_module == null)
                {
                    _module = this.GetType().Name;
                }
                return _module;
            }
        }

        #region Settings

        /// <summary>
        /// Read from the core on every access, so this form and the core always use whatever
        /// settings object the core holds at that moment.
        /// </summary>
        public SmartFrame.App.Settings.ControllerSettingsNew Settings
        {
            get { return cc.Settings; }
        }


        /// <summary>
        /// hotkeys ausschließlich von groß- und kleinbuchstaben
        /// </summary>
        private string checkHotKey(string hotkey, string lastHotkey)
        {
            // Keeps the first character of a longer string and accepts it only if it is an ASCII
            // letter; otherwise lastHotkey is returned. For example, "pause" gives "p" and "9x"
            // gives lastHotkey. A one-character value such as "9" is returned unchanged, because
            // the check runs only for longer strings.
            string controllerSetting = hotkey;
            if (controllerSetting.Length > 1)
            {
                controllerSetting = controllerSetting.Remove(1);
                if (controllerSetting[0] < 'A' || controllerSetting[0] > 'Z')
                {
                    if (controllerSetting[0] < 'a' || controllerSetting[0] > 'z')
                    {
                        controllerSetting = lastHotkey;
                    }
                }
            }
            return controllerSetting;
        }
        #endregion Settings

        #region Controller State

        /// <summary>
        /// Returns if Controller is in Pause
        /// </summary>
        public bool Pausing
        {
            get
            {
                return cc.Pausing;
            }
        }

        /// <summary>
        /// Returns if Controller is in Replay
        /// </summary>
        public bool Replaying
        {
            get
            {
                return cc.Replaying;
            }
        }

        /// <summary>
        /// Returns if state changed for monitoring
        /// </summary>
        public bool MonitoringChangeTo
        {
            get
            {
                return cc.MonitoringChangeTo;
            }
        }

        /// <summary>
        /// Returns if Controller is in Monitoring
        /// </summary>
        public bool Monitoring
        {
            get
            {
                return cc.Monitoring;
            }
        }

        /// <summary>
        /// Returns if Controller is in Recording
        /// </summary>
        public bool Recording
        {
            get
            {
                return cc.Recording;
            }
        }

        /// <summary>
        /// Gets the current replay speed rate
        /// </summary>
        public float ReplaySpeedRate
        {
            get
            {
                return cc.ReplaySpeedRate;
            }
        }
        #endregion Controller State

        #region Replay

        private void btnStartReplay_Click(object sender, System.EventArgs e)
        {
            // Unless the run-time user level is the one tested here, a running recording or
            // monitoring is stopped before replay starts. Each stop goes through
            // StartMonitoring(false), which picks the kind of stop from the current button states.
            if (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime !=
                SmartFrame.App.Settings.Module.App.SFUserLevel.TM_Customer_ETMDemo)
            {
                if (this.Recording) // in ETM Demo we use the replay controls to write results
                {
                    this.StartMonitoring(false);
                }
                if (this.Monitoring) // in ETM Demo we use the replay controls to write results
                {
                    this.StartMonitoring(false);
                }
            }

            // With one file name for all players, only the first activated file-module player is
            // checked. If its file is missing, the open-file dialog is shown for it, and the loop
            // ends either way. cc.StartReplay runs afterwards whatever the dialog returned.
            if (Settings.OneFileNameForAll)
            {
                foreach (SmartFrame.App.Module.IFilePlayer replayPlayer in flpReplayDataPlayers.Controls)
                {
                    SmartFrame.App.Module.FileModule fileModule = replayPlayer.FileSourceModule as SmartFrame.App.Module.FileModule;
                    if (fileModule != null) // can happen for IFileMerge
                    {
                        if (replayPlayer.Activated)
                        {
                            if (SmartFrame.Basic.FileUtil.CheckIfFileExists(fileModule.FileName))
                            {
                                break; // first acitvated file with existing filet
                            }
                            else
                            {
                                // no filename set
                                this.filePlayer_OpenFileButtonPressed(replayPlayer, System.EventArgs.Empty);
                                break; // leave foreach
                            }
                        }
                    }
                }
            }
            cc.StartReplay();
        }

        private void btnPause_Click(object sender, System.EventArgs e)
        {
            cc.PauseReplay();
        }

        /// <summary>
        /// Called by the repeat logic in DoUpdateControllerControls. In step mode nothing restarts,
        /// so the replay stays where it stopped.
        /// </summary>
        private void RestartReplay()
        {
            if (!cc.IsStepMode)
            {
                btnStartReplay_Click(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Occurs, when the replay has been stopped with the stop button.
        /// It means that the replay comes from the start.
        /// </summary>
        public event System.EventHandler ReplayStopped;

        /// <summary>
        /// Subscribers of ReplayStopped are told only after the core has been asked to stop.
        /// DoUpdateControllerControls also calls this handler with null arguments when a replay
        /// without repeat comes to a stop.
        /// </summary>
        private void btnStopReplay_Click(object sender, System.EventArgs e)
        {
            cc.StopReplay();
            if (ReplayStopped != null)
            {
                ReplayStopped(this, System.EventArgs.Empty);
            }
        }

        private void btnRateUp_Click(object sender, System.EventArgs e)
        {
            cc.ReplaySpeedUp();
            commitRateUpDown();
        }

        private void btnRateDown_Click(object sender, System.EventArgs e)
        {
            cc.ReplaySpeedDown();
            commitRateUpDown();
        }

        /// <summary>
        /// After the core changes the rate, the source of every player, activated or not,
        /// resynchronizes its position through JumpToTimeSyncron. The cast requires each source to
        /// be a FileSourceModule.
        /// </summary>
        private void commitRateUpDown()
        {
            foreach (SmartFrame.App.Module.IFilePlayer replayPlayer in flpReplayDataPlayers.Controls)
            {
                SmartFrame.App.Module.FileSourceModule fileSource = (SmartFrame.App.Module.FileSourceModule)replayPlayer.FileSourceModule;
                fileSource.JumpToTimeSyncron();
            }
        }

        // Success will set enabled states for btnRateDown and btnRateUp
        private void UpdateRateButtons(object sender, bool changed, SmartFrame.App.Module.ReplayStates state = SmartFrame.App.Module.ReplayStates.NotYetLoaded)
        {
            // Both flags start enabled, and GetReplaySpeedEnableByReplayState can only turn them
            // off.
            bool downEnabled = true;
            bool upEnabled = true;

            // NotYetLoaded is the default argument and means the caller gave no state. The state
            // is then taken from the core; for example, Replaying false and Pausing true gives
            // Paused.
            if (state == SmartFrame.App.Module.ReplayStates.NotYetLoaded)
            {
                state = cc.Replaying ? SmartFrame.App.Module.ReplayStates.PlayForward
                    : (cc.Pausing ? SmartFrame.App.Module.ReplayStates.Paused :
                    SmartFrame.App.Module.ReplayStates.Stopped);
            }

            this.GetReplaySpeedEnableByReplayState(state, ref upEnabled, ref downEnabled);

            btnRateDown.Enabled = downEnabled;
            btnRateUp.Enabled = upEnabled;

            // The label shows the rate as a percent with one decimal in the current culture. For
            // example, a rate of 1.5 gives "150.0%" and 0.25 gives "25.0%". The hover text for
            // sender is then refreshed.
            if (changed)
            {
                lblSpeedLabel.Text = (cc.ReplaySpeedRate * 100).ToString("F1") + "%";
                this.btnReplayButton_MouseEnter(sender, new System.EventArgs());
            }
        }

        /// <summary>
        /// A direction stays allowed only if the source of every activated player allows it at the
        /// current rate and state. Players that are not activated are not asked, so with none
        /// activated both directions stay allowed. The result comes back through the ref arguments,
        /// and the return value is true on every path.
        /// </summary>
        private bool GetReplaySpeedEnableByReplayState(SmartFrame.App.Module.ReplayStates state, ref bool enableUp, ref bool enableDown)
        {
            bool down = true, up = true;
            foreach (SmartFrame.App.Module.IFilePlayer replayPlayer in flpReplayDataPlayers.Controls)
            {
                if (replayPlayer.Activated)
                {
                    SmartFrame.App.Module.IVolatilePlaySpeed pSpeed = (SmartFrame.App.Module.FileSourceModule)replayPlayer.FileSourceModule;
                    if (pSpeed != null)
                    {
                        down &= pSpeed.EnableChangeDown(ReplaySpeedRate, state);
                        up &= pSpeed.EnableChangeUp(ReplaySpeedRate, state);
                    }
                }
            }

            enableUp = up;
            enableDown = down;
            return true;
        }

        #endregion Replay

        #region Recording

        /// <summary>
        /// Only to be used by DALBENO as workaround for CAL mode (developed 2013, 2016), can not be excluded,
        /// because else it would break the compilation of DALBENO modules
        /// </summary>
        [System.Obsolete]
        public void CalStartMonitor()
        {
            // Acts only while the monitor button is enabled. It starts monitoring and then
            // disables the monitor, record and stop buttons directly.
            if (btnMonitor.Enabled)
            {
                this.StartMonitoring(true);
                btnMonitor.Enabled = false;
                btnRecord.Enabled = false;
                btnRecordStop.Enabled = false;
                btnRecordSettings.Enabled = btnRecord.Enabled;
            }
        }

        private void btnMonitor_Click(object sender, System.EventArgs e)
        {
            // Besides starting monitoring, this handler starts the core's debug timer. The M key
            // and the other start paths in this form do not start that timer.
            this.StartMonitoring(true);
            cc.StartDebugTimer();
        }

        private void btnRecord_Click(object sender, System.EventArgs e)
        {
            // The record button is disabled first, so a second click cannot arrive while
            // StartRecording runs.
            btnRecord.Enabled = false;
            this.StartRecording();
        }

        private void btnRecordStop_Click(object sender, System.EventArgs e)
        {
            // Monitor is disabled first so that StartMonitoring(false) decides by btnRecord alone:
            // if record is enabled, only monitoring runs and it is stopped; if record is disabled,
            // a recording runs and it is stopped.
            btnMonitor.Enabled = false;
            this.StartMonitoring(false);
        }

        #endregion Recording

        #region Controller

        /// <summary>
        /// Applies one named button layout and stores it in lastState. Calls from other threads are
        /// posted to the UI thread with BeginInvoke and return at once, so the layout is applied
        /// later, in the order the calls were posted.
        /// </summary>
        private void SetButtons(
            ControllerButtonClickStates controllerButtonClickState,
            object sender)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(
                        delegate()
                        {
                            SetButtons(controllerButtonClickState, sender);
                        }), null);
                return;
            }
            switch (controllerButtonClickState)
            {
                // ReplayDefault resets the repeat box, speed label and hover text, then falls
                // through to the StopPlay layout.
                case ControllerButtonClickStates.ReplayDefault:
                    chkRepeat.Checked = Settings.RepeatReplay;
                    lblSpeedLabel.Text = "100%";
                    lblReplayHover.Text = "";
                    goto case ControllerButtonClickStates.StopPlay;
                // RecordDefault applies the StopMonitoring layout only while lastState is still
                // Unknown. Controller_Load calls it before ReplayDefault, so the record tab starts
                // with only the monitor button enabled.
                case ControllerButtonClickStates.RecordDefault:
                    if (lastState == ControllerButtonClickStates.Unknown)
                    {
                        goto case ControllerButtonClickStates.StopMonitoring;
                    }
                    break;
                case ControllerButtonClickStates.StartPlay:
                    // DoUpdateControllerControls and the hover handler read this Tag text:
                    // "Playing", "Paused" or "Stopped".
                    btnReplayStart.Tag = "Playing";
                    btnReplayStart.Enabled = false;
                    btnPause.Enabled = true;
                    UpdateRateButtons(this, false, SmartFrame.App.Module.ReplayStates.PlayForward);
                    break;
                case ControllerButtonClickStates.PausePlay:
                    btnReplayStart.Tag = "Paused";
                    btnPause.Enabled = false;
                    btnReplayStart.Enabled = true;
                    UpdateRateButtons(this, false, SmartFrame.App.Module.ReplayStates.Paused);
                    break;
                case ControllerButtonClickStates.StopPlay:
                    btnReplayStart.Image = StaticResources.play1616_trans2;
                    btnReplayStart.Tag = "Stopped";
                    btnPause.Enabled = false;
                    btnReplayStart.Enabled = true;
                    UpdateRateButtons(this, false, SmartFrame.App.Module.ReplayStates.Stopped);
                    break;
                case ControllerButtonClickStates.StartMonitoring:
                    btnRecord.Enabled = true;
                    btnRecordStop.Enabled = true;
                    btnRecordSettings.Enabled = true;
                    btnMonitor.Enabled = false;
                    break;
                case ControllerButtonClickStates.StartRecord:
                    btnRecord.Enabled = false;
                    btnRecordStop.Enabled = true;
                    // During a recording, the buttons and check boxes inside the recorder controls
                    // are disabled.
                    btnRecordSettings.Enabled = false;
                    SetReadonly(flpRecorder, false);
                    break;
                case ControllerButtonClickStates.StopRecord:
                    btnRecord.Enabled = true;
                    btnRecordStop.Enabled = true;
                    btnRecordSettings.Enabled = true;
                    SetReadonly(flpRecorder, true);
                    break;
                case ControllerButtonClickStates.InternalRecord:
                    btnRecordStop.Enabled = false;
                    btnRecord.Enabled = false;
                    btnRecordSettings.Enabled = false;
                    btnMonitor.Enabled = false;
                    break;
                case ControllerButtonClickStates.StopMonitoring:
                    btnRecord.Enabled = false;
                    btnRecordStop.Enabled = false;
                    btnRecordSettings.Enabled = false;
                    btnMonitor.Enabled = true;
                    break;
                case ControllerButtonClickStates.Intermediate:
                    // Intermediate disables every record-side button while a recording start or
                    // stop is in progress. The core's Recording notification then sets the final
                    // layout.
                    btnRecord.Enabled = false;
                    btnRecordStop.Enabled = false;
                    btnRecordSettings.Enabled = false;
                    btnMonitor.Enabled = false;
                    break;
            }
            // When a layout is applied for a button, the replay hover text for that button is
            // refreshed. Calls made with this form as sender skip the refresh.
            if (sender != this)
            {
                this.btnReplayButton_MouseEnter(sender, new System.EventArgs());
            }

            // The access attribute is built with two disallowed user levels. For the two app types
            // tested below, its Browsable value shows or hides the recording controls on every
            // layout change.
            SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute browseAttribute = new SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute();
            browseAttribute.NotAllowedUserLevels = new SmartFrame.App.Settings.Module.App.SFUserLevel[] { SmartFrame.App.Settings.Module.App.SFUserLevel.CalTechnican, SmartFrame.App.Settings.Module.App.SFUserLevel.CalEngineer };
            SmartFrame.App.Settings.Module.App.SFAppType appLevelRuntime = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel;
            // In case of CAl or EOL tools are only visible in diagnosis
            if (appLevelRuntime == SmartFrame.App.Settings.Module.App.SFAppType.DALBENOCal || appLevelRuntime == SmartFrame.App.Settings.Module.App.SFAppType.EOLCustomerVersion)
            {
                this.btnRecord.Visible = browseAttribute.Browsable;
                this.flpRecorder.Visible = browseAttribute.Browsable;
                this.flpRecordTogglePlayerControls.Visible = browseAttribute.Browsable;
            }

            lastState = controllerButtonClickState;
        }

        /// <summary>
        /// Walks the whole control tree under c. Only buttons and check boxes change, and val true
        /// enables them; containers are walked into but keep their own Enabled state.
        /// </summary>
        private void SetReadonly(System.Windows.Forms.Control c, bool val)
        {
            if (c is System.Windows.Forms.Button)
            {
                c.Enabled = val;
            }
            else if (c is System.Windows.Forms.CheckBox)
            {
                c.Enabled = val;
            }

            foreach (System.Windows.Forms.Control control in c.Controls)
            {
                SetReadonly(control, val);
            }
        }

        /// <summary>
        /// Order matters here. The saved location and tab are restored before sizing, and sizing
        /// happens before positioning. RecordDefault must run before ReplayDefault because it only
        /// acts while lastState is Unknown.
        /// </summary>
        private void Controller_Load(object sender, System.EventArgs e)
        {
            // Localize Resources if any
            LocalizeController();
            // Without settings, the designer location and the first tab are kept.
            if (Settings != null)
            {
                this.Location = Settings.Location;
                tabControl.SelectedIndex = (Settings.RecordTabSelected == true) ? 1 : 0;
            }
            CalcFormSize(tabControl.SelectedTab);
            PositionControls();

            cc.StartTimer();

            this.ShowSettingsClicked += new System.EventHandler(Controller_ShowSettingsClicked);

            this.SetButtons(ControllerButtonClickStates.RecordDefault, this);

            this.SetButtons(ControllerButtonClickStates.ReplayDefault, this);
        }

        /// <summary>
        /// Scaling Controller for High DPI
        /// </summary>
        /// <param name="controls"></param>
        private void ScaleControls(System.Windows.Forms.Control.ControlCollection controls)
        {
            // Scales each leaf control by the DPI factor and recurses into containers. Controls
            // that implement IFilePlayer are skipped, as are the two toggle panels when found as
            // children, so only their buttons are scaled when a panel's own Controls collection is
            // passed in.
            System.Drawing.SizeF scaleFactor = SmartFrame.App.Manager.HelperMethods.GetDPIScaleSizeF();

            // need only once per panel
            if (controls == flpRecordTogglePlayerControls.Controls && !gotSclaed1)
            {
                // The fixed record panel and its Save As and settings buttons are scaled once per
                // form. The toggle buttons passed in are new after each rebuild and are scaled on
                // every call.
                pnlRecordControls.Scale(scaleFactor);
                btnSaveAs.Scale(scaleFactor);
                btnRecordSettings.Scale(scaleFactor);
                gotSclaed1 = true;
            }
            // need only once per panel
            if (controls == flpReplayTogglePlayerControls.Controls && !gotSclaed2)
            {
                pnlReplayPlayBackControls.Scale(scaleFactor);
                btnReplaySettings.Scale(scaleFactor);
                gotSclaed2 = true;
            }

            // Containers are scaled through their children only, never as a whole, so no control
            // is scaled twice by one call.
            foreach (System.Windows.Forms.Control control in controls)
            {
                if (!(control is SmartFrame.App.Module.IFilePlayer)
                    && control != flpRecordTogglePlayerControls && control != flpReplayTogglePlayerControls)
                {
                    if (control.Controls.Count > 0)
                    {
                        ScaleControls(control.Controls);
                    }
                    else
                    {
                        control.Scale(scaleFactor);
                    }
                }
            }
        }

        private void Controller_ShowSettingsClicked(object sender, System.EventArgs e)
        {
            SmartFrame.App.Manager.ModuleManager.Instance.ShowPropertyGridDialog(Settings);
        }

        /// <summary>
        /// Pushes one changed controller setting down to every player or recorder, and rebuilds
        /// continuous file names where the trigger, folder, flag or name changed. Property names
        /// not listed here are ignored.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OneFileNameForAll")
            {
                // The cast requires the source of every player to be a FileModule.
                foreach (SmartFrame.App.Module.IFilePlayer replayPlayer in flpReplayDataPlayers.Controls)
                {
                    ((SmartFrame.App.Module.FileModule)replayPlayer.FileSourceModule).oneFileNameForAll = Settings.OneFileNameForAll;
                }
            }
            else if (e.PropertyName == "RecordingTrigger")
            {
                Settings.SettingsForAll = Settings.ContinuousRecordEnabled; // change settings for all as well
                // Every recorder takes the new trigger, and its file name is rebuilt when
                // continuous recording is on.
                foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                {
                    fileRecorder.FileSinkSettings.RecordingTrigger = Settings.RecordingTrigger;
                    RecorderUpdateContinuousFileName(Settings, (SmartFrame.App.Module.FileModule)fileRecorder.FileSinkModule);
                }
            }
            else if (e.PropertyName == "RecordFileFolder")
            {
                foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                {
                    fileRecorder.FileSinkSettings.ContinuousRecordFileFolder = Settings.RecordFileFolder;
                    RecorderUpdateContinuousFileName(Settings, (SmartFrame.App.Module.FileModule)fileRecorder.FileSinkModule);
                }
            }
            else if (e.PropertyName == "AlternativeRecordFileFolder")
            {
                foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                {
                    // The alternative folder is only copied here. File names are rebuilt by the
                    // next change that calls RecorderUpdateContinuousFileName, or when
                    // StartRecording runs.
                    fileRecorder.FileSinkSettings.AlternativeRecordFileFolder = Settings.AlternativeRecordFileFolder;
                }
            }
            else if (e.PropertyName == "ContinuousRecordEnabled")
            {
                Settings.SettingsForAll = Settings.ContinuousRecordEnabled; // change settings for all as well
                foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                {
                    fileRecorder.FileSinkSettings.ContinuousRecordEnabled = Settings.ContinuousRecordEnabled;
                    RecorderUpdateContinuousFileName(Settings, (SmartFrame.App.Module.FileModule)fileRecorder.FileSinkModule);
                }
            }
            else if (e.PropertyName == "ContinuousRecordFileName")
            {
                // A shared continuous name is pushed only when one file name is used for all;
                // otherwise each recorder keeps its own name.
                if (Settings.OneFileNameForAll)
                {
                    foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                    {
                        fileRecorder.FileSinkSettings.ContinuousRecordFileName = Settings.ContinuousRecordFileName;
                        RecorderUpdateContinuousFileName(Settings, (SmartFrame.App.Module.FileModule)fileRecorder.FileSinkModule);
                    }
                }
            }
            else if (e.PropertyName == "ContinuousRecordLength")
            {
                foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                {
                    fileRecorder.FileSinkSettings.ContinuousRecordLength = Settings.ContinuousRecordLength;
                }
            }
            else if (e.PropertyName == "RecordSettings")
            {
                // workaround: "one setting for all" can only happen with "record continuously active"
                if (!Settings.ContinuousRecordEnabled && Settings.SettingsForAll)
                {
                    Settings.SettingsForAll = false;
                }
                // With shared settings and continuous recording, each recorder takes all five
                // values and a path built from folder, backslash, name, dot and extension; for
                // example, D:\rec, run and dr2 give D:\rec\run.dr2. Without shared settings, each
                // recorder reactivates its own settings.
                foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                {
                    if (Settings.SettingsForAll && Settings.ContinuousRecordEnabled)
                    {
                        fileRecorder.FileSinkSettings.ContinuousRecordEnabled = Settings.ContinuousRecordEnabled;
                        fileRecorder.FileSinkSettings.ContinuousRecordFileFolder = Settings.RecordFileFolder;
                        fileRecorder.FileSinkSettings.ContinuousRecordFileName = Settings.ContinuousRecordFileName;
                        fileRecorder.FileSinkSettings.ContinuousRecordLength = Settings.ContinuousRecordLength;
                        fileRecorder.FileSinkSettings.RecordingTrigger = Settings.RecordingTrigger;
                        ((SmartFrame.App.Module.IFileModule)fileRecorder.FileSinkModule).FileName =
                            Settings.RecordFileFolder + @"\" + Settings.ContinuousRecordFileName +
                            "." + ((SmartFrame.App.Module.FileModule)fileRecorder.FileSinkModule).FileExtension;
                    }
                    else if (!Settings.SettingsForAll)
                    {
                        fileRecorder.ActivateSettings(true);
                    }
                }
            }
            else if (e.PropertyName == "RepeatReplay")
            {
                chkRepeat.Checked = Settings.RepeatReplay;
            }
        }

        /// <summary>
        /// recalculate file name in fileinfo from
        /// RecordFileFolder+ContinuousRecordFileName
        /// </summary>
        /// <param name="crs"></param>
        /// <param name="fm"></param>
        private void RecorderUpdateContinuousFileName(SmartFrame.App.Settings.ControllerSettingsNew crs, SmartFrame.App.Module.FileModule fm)
        {
            // Does nothing unless continuous recording is on. The folder is whichever one
            // SelectRecordFolder picks from the primary and alternative folders, and the module's
            // own extension is added. For example, D:\rec, cont and dr2 give D:\rec\cont.dr2.
            if (crs.ContinuousRecordEnabled)
            {
                string newName = SmartFrame.App.Module.FileSinkFileName.SelectRecordFolder(Settings.RecordFileFolder, Settings.AlternativeRecordFileFolder);
                fm.FileName = string.Format("{0}\\{1}.{2}", newName,
                    crs.ContinuousRecordFileName, fm.FileExtension);

            }
        }

        private void Controller_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Only real form closes with loaded settings store anything.
            if (!(sender is System.Windows.Forms.Form) || Settings == null)
            {
                return;
            }

            Settings.FormIdentifierString = FormIdentifierString;

            Settings.Location = this.Location;

            // When the form floats, the location of its float window replaces the form's own
            // location.
            if (FloatPane != null && FloatPane.FloatWindow != null)
            {
                Settings.Location = FloatPane.FloatWindow.Location;
            }
            Settings.RecordTabSelected = (tabControl.SelectedIndex == 1);
            
            // The form is hidden before the close reason is checked. A user close is then
            // cancelled so the single instance stays alive, and Settings.Show stores the hidden
            // state, which is false at this point. Other close reasons go ahead.
            this.Visible = false;
            
            if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
            {
                e.Cancel = true;
                Settings.Show = this.Visible;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Reset unhooks and disposes the players, recorders and toggle buttons added at run
            // time before the base class disposes the rest.
            Reset();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Removes all playing modules of rekuired module settings has been made
        /// </summary>
        internal void Reset()
        {
            // Empties both tabs' dynamic content. UpdateForm calls this before rebuilding.
            DisposeReplay();
            DisposeRecord();
        }
                
        private void Controller_Shown(object sender, System.EventArgs e)
        {
        }

        #endregion Controller

        #region FormHandling

        private void DisposeFilePlayers(System.Windows.Forms.Control.ControlCollection cc)
        {
            // Here the parameter cc is a control collection, not the core field. The controls are
            // copied to a list first because disposing a WinForms control removes it from its
            // parent's collection, which would change cc while it is being enumerated. Clear then
            // empties the collection in any case.
            System.Collections.Generic.List<System.Windows.Forms.Control> controls = new System.Collections.Generic.List<System.Windows.Forms.Control>();
            foreach (System.Windows.Forms.Control control in cc)
            {
                SmartFrame.App.Module.IFilePlayer fp = control as SmartFrame.App.Module.IFilePlayer;
                if (fp != null)
                {
                    fp.OpenFileButtonPressed -= filePlayer_OpenFileButtonPressed;
                    fp.OpenSettingsButtonPressed -= filePlayer_OpenSettingsButtonPressed;
                }
                controls.Add(control);
            }

            foreach (System.Windows.Forms.Control control in controls)
            {
                control.Dispose();
            }
            cc.Clear();
        }

        private void DisposeReplayControls(System.Windows.Forms.Control.ControlCollection cc)
        {
            // Same copy-then-dispose pattern for the replay toggle buttons, unhooking
            // ShowPlayerButton_Click from each.
            System.Collections.Generic.List<System.Windows.Forms.Control> controls = new System.Collections.Generic.List<System.Windows.Forms.Control>();

            foreach (System.Windows.Forms.Control control in cc)
            {
                System.Windows.Forms.Button b = control as System.Windows.Forms.Button;
                if (b != null)
                {
                    b.Click -= ShowPlayerButton_Click;
                }
                controls.Add(control);
            }
            foreach (System.Windows.Forms.Control control in controls)
            {
                control.Dispose();
            }
            cc.Clear();
        }

        private void DisposeReplay()
        {
            DisposeReplayControls(flpReplayTogglePlayerControls.Controls);
            DisposeFilePlayers(flpReplayDataPlayers.Controls);
        }

        private void DisposeFileRecorders(System.Windows.Forms.Control.ControlCollection cc)
        {
            // Same pattern as DisposeFilePlayers for recorders, unhooking their three event
            // handlers.
            System.Collections.Generic.List<System.Windows.Forms.Control> controls = new System.Collections.Generic.List<System.Windows.Forms.Control>();
            foreach (System.Windows.Forms.Control control in cc)
            {
                SmartFrame.App.Module.IFileRecorder fp = control as SmartFrame.App.Module.IFileRecorder;
                if (fp != null)
                {
                    fp.ActivationButtonPressed -= fileRecorder_ActivationButtonPressed;
                    fp.OpenSettingsButtonPressed -= fileRecorder_OpenSettingsButtonPressed;
                    fp.SaveAsButtonPressed -= OnBtnSaveAsPressed;
                }
                controls.Add(control);
            }

            foreach (System.Windows.Forms.Control control in controls)
            {
                control.Dispose();
            }
            cc.Clear();

        }

        private void DisposeRecordControls(System.Windows.Forms.Control.ControlCollection cc)
        {
            // Same pattern for the record toggle buttons, unhooking ShowRecorderButton_Click from
            // each.
            System.Collections.Generic.List<System.Windows.Forms.Control> controls = new System.Collections.Generic.List<System.Windows.Forms.Control>();

            foreach (System.Windows.Forms.Control control in cc)
            {
                System.Windows.Forms.Button b = control as System.Windows.Forms.Button;
                if (b != null)
                {
                    b.Click -= ShowRecorderButton_Click;
                }
                controls.Add(control);
            }
            foreach (System.Windows.Forms.Control control in controls)
            {
                control.Dispose();
            }
            cc.Clear();
        }

        private void DisposeRecord()
        {
            DisposeRecordControls(flpRecordTogglePlayerControls.Controls);
            DisposeFileRecorders(flpRecorder.Controls);
        }

        /// <summary>
        /// Offers the module to the core as a file player. If the core declines, the new FilePlayer
        /// is dropped without being wired or added.
        /// </summary>
        private void AddModuleAsFilePlayer(SmartFrame.App.Module.SmartFrameModule module)
        {
            SmartFrame.App.Module.IFilePlayer fp = new FilePlayer();
                
            if (!cc.PrepareModuleAsFilePlayer(module, fp))
            {
                return;
            }

            fp.ActivationButtonPressed += FilePlayer_ActivationButtonPressed;
            fp.OpenFileButtonPressed += filePlayer_OpenFileButtonPressed;
            fp.OpenSettingsButtonPressed += filePlayer_OpenSettingsButtonPressed;
            (fp as System.Windows.Forms.Control).Name = "filePlayer";

            // The player is appended, so its index in flpReplayDataPlayers is Controls.Count - 1.
            // Each toggle button below stores that index in its Tag.
            flpReplayDataPlayers.Controls.Add(fp as System.Windows.Forms.Control);

            // Every menu item of the module whose MenuItemHandling tag targets the Controller gets
            // a toggle button. Each item's Tag is read as a MenuItemHandling.
            foreach (System.Windows.Forms.ToolStripMenuItem tsmi in module.TSMIList)
            {
                SmartFrame.App.Module.MenuItemHandling mih = tsmi.Tag as SmartFrame.App.Module.MenuItemHandling;
                if (mih.Menu == SmartFrame.App.Module.MenuSwitch.Controller)
                {
                    System.Windows.Forms.Button b = new System.Windows.Forms.Button();
                    // Toggle buttons find their player by position. These indexes stay valid
                    // because players are never removed one at a time; Reset clears the panels as
                    // a whole.
                    b.Tag = flpReplayDataPlayers.Controls.Count - 1;
                    b.AutoSize = false;
                    b.Text = tsmi.Text;
                    // ShowPlayer true gives Standard here, and the click call just below flips it
                    // to Flat and shows the player. ShowPlayer false gives Flat, and the click
                    // flips it to Standard and hides the player. After this call, Flat always
                    // means shown.
                    b.FlatStyle = fp.FileSourceSettings.ShowPlayer ? System.Windows.Forms.FlatStyle.Standard : System.Windows.Forms.FlatStyle.Flat;
                    ShowPlayerButton_Click(b, new System.EventArgs());
                    b.Click += ShowPlayerButton_Click;

                    flpReplayTogglePlayerControls.Controls.Add((System.Windows.Forms.Control)b);
                    flpReplayTogglePlayerControls.SetFlowBreak(b, false);
                    // The toggle panel grows by each button's width, and CalcFormSize uses that
                    // width for the replay tab's minimum width.
                    flpReplayTogglePlayerControls.Width += b.Width;
                }
            }

        }

        /// <summary>
        /// Offers the module to the core as a file recorder. If the core declines, the new
        /// FileRecorder is dropped without being wired or added.
        /// </summary>
        private void AddModuleAsFileRecorder(SmartFrame.App.Module.SmartFrameModule module)
        {
            SmartFrame.App.Module.IFileRecorder fr = new FileRecorder();
                
            if (!cc.PrepareModuleAsFileRecorder(module, fr))
            {
                return;
            }

            fr.ActivationButtonPressed += fileRecorder_ActivationButtonPressed;
            fr.OpenSettingsButtonPressed += fileRecorder_OpenSettingsButtonPressed;
            fr.SaveAsButtonPressed += OnBtnSaveAsPressed;

            flpRecorder.Controls.Add(fr as System.Windows.Forms.Control);
                        
            foreach (System.Windows.Forms.ToolStripMenuItem tsmi in module.TSMIList)
            {
                SmartFrame.App.Module.MenuItemHandling mih = tsmi.Tag as SmartFrame.App.Module.MenuItemHandling;
                if (mih.Menu == SmartFrame.App.Module.MenuSwitch.Controller)
                {
                    System.Windows.Forms.Button b = new System.Windows.Forms.Button();
                    // Same index-in-Tag scheme as for players, here pointing into flpRecorder.
                    b.Tag = flpRecorder.Controls.Count - 1;
                    b.AutoSize = false;
                    b.Text = tsmi.Text;
                    if (!fr.FileSinkSettings.ShowRecorder)
                    {
                        b.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                    }
                    else
                    {
                        b.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
                    }
                    // As with players, this first click applies the saved ShowRecorder value and
                    // leaves Flat meaning shown.
                    ShowRecorderButton_Click(b, new System.EventArgs());
                    b.Click += ShowRecorderButton_Click;
                   
                    flpRecordTogglePlayerControls.Controls.Add((System.Windows.Forms.Control)b);
                    flpRecordTogglePlayerControls.SetFlowBreak(b, false);
                    flpRecordTogglePlayerControls.Width += b.Width;
                }
            }
        }

        /// <summary>
        /// Rebuilds both tabs from the module manager's current modules. Each module is offered
        /// both as player and as recorder, and the core decides which one it becomes. Exceptions
        /// are reported at Error level, and the method returns true in every case.
        /// </summary>
        public bool UpdateForm()
        {
            try
            {
                this.Reset();
                foreach (SmartFrame.App.Module.SmartFrameModule module in SmartFrame.App.Manager.ModuleManager.Instance.Modules)
                {
                    this.AddModuleAsFilePlayer(module);
                    this.AddModuleAsFileRecorder(module);
                }
                // Only the new toggle buttons are scaled; empty toggle panels are skipped.
                if (flpRecordTogglePlayerControls.Controls.Count > 0)
                {
                    this.ScaleControls(flpRecordTogglePlayerControls.Controls);
                }
                if (flpReplayTogglePlayerControls.Controls.Count > 0)
                {
                    this.ScaleControls(flpReplayTogglePlayerControls.Controls);
                }

                this.CalcFormSize(tabControl.SelectedTab);
                this.PositionControls();
            }
            catch (System.Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SmartFrame.App.Manager.SwitchLevel.Error);
            }

            return true;
        }

        /// <summary>
        /// Places the controls of the selected tab only; the other tab is arranged when it is
        /// selected. With a tab width of 212 and a 24-pixel settings button, the button's left edge
        /// is at 212 - 24 - 5 = 183.
        /// </summary>
        private void PositionControls()
        {
            this.SuspendLayout();

            if (tabControl.SelectedTab == tabReplay)
            {
                btnReplaySettings.Location = new System.Drawing.Point(tabReplay.Width - btnReplaySettings.Width - 5, flpReplayTogglePlayerControls.Location.Y + 5);
                // Players are centred horizontally below the toggle panel.
                flpReplayDataPlayers.Location = new System.Drawing.Point((tabReplay.Width - flpReplayDataPlayers.Width) / 2, flpReplayTogglePlayerControls.Size.Height);
                // With no players, the playback panel moves up under the settings button instead
                // of under an empty panel.
                if (flpReplayDataPlayers.Height > 0)
                {
                    this.pnlReplayPlayBackControls.Location = new System.Drawing.Point((tabReplay.Width - pnlReplayPlayBackControls.Width) / 2, flpReplayDataPlayers.Location.Y + flpReplayDataPlayers.Height);
                }
                else
                {
                    this.pnlReplayPlayBackControls.Location = new System.Drawing.Point((tabReplay.Width - pnlReplayPlayBackControls.Width) / 2, btnReplaySettings.Location.Y + btnReplaySettings.Height);
                }
            }
            else if (tabControl.SelectedTab == tabRecord)
            {
                btnRecordSettings.Location = new System.Drawing.Point(tabRecord.Width - btnRecordSettings.Width - 5, flpRecordTogglePlayerControls.Location.Y + 5);
                // Save As sits left of the settings button. With a tab width of 212 and two
                // 24-pixel buttons, it starts at 212 - 24 - 24 - 15 = 149, which leaves a 10-pixel
                // gap before the settings button at 183.
                btnSaveAs.Location = new System.Drawing.Point(tabRecord.Width - btnSaveAs.Width - btnRecordSettings.Width - 15, flpRecordTogglePlayerControls.Location.Y + 5);
                flpRecorder.Location = new System.Drawing.Point((tabRecord.Width - flpRecorder.Width) / 2, flpRecordTogglePlayerControls.Location.Y + flpRecordTogglePlayerControls.Height);
                if (flpRecorder.Height > 0)
                {
                    this.pnlRecordControls.Location = new System.Drawing.Point((tabRecord.Width - pnlRecordControls.Width) / 2, flpRecorder.Location.Y + flpRecorder.Height);
                }
                else
                {
                    this.pnlRecordControls.Location = new System.Drawing.Point((tabRecord.Width - pnlRecordControls.Width) / 2, btnRecordSettings.Location.Y + btnRecordSettings.Height);
                }
            }
            else
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleError("Wrong tab index in CalcFormSize (Controller)", SmartFrame.App.Manager.SwitchLevel.Warning);
            }

            this.ResumeLayout();

        }

        /// <summary>
        /// Shared by the tab's Save As button, each recorder's SaveAsButtonPressed and
        /// StartRecording. The dialog result is not used further, and the chosen path goes to every
        /// recorder, not only the sender.
        /// </summary>
        private void OnBtnSaveAsPressed(object sender, System.EventArgs e)
        {
            bool fileName = ChooseFileToSave("Datei (*.*) |*.*;");
        }

        #endregion FormHandling

        #region PlayerEvents

        /// <summary>
        /// Opens a save dialog with the given filter, starting in the record folder when that
        /// folder exists. On OK, the chosen folder becomes the new RecordFileFolder and the full
        /// path is given to every recorder. Cancel returns false, and any exception is reported as
        /// a warning and also returns false.
        /// </summary>
        public virtual bool ChooseFileToSave(string filter)
        {
            try
            {
                System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                sfd.Filter = filter;
                string initialDirectory = Settings.RecordFileFolder;
                if (System.IO.Directory.Exists(initialDirectory))
                {
                    sfd.InitialDirectory = initialDirectory;
                }

                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Settings.RecordFileFolder = System.IO.Path.GetDirectoryName(sfd.FileName);
                    propagateFileName(sfd.FileName);
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SmartFrame.App.Manager.SwitchLevel.Warning);
                return false;
            }
        }

        /// <summary>
        /// Handles open file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void filePlayer_OpenFileButtonPressed(object sender, System.EventArgs e)
        {
            // Only IFilePlayer senders are handled. Replay is stopped before the dialog opens, so
            // no file changes while it plays.
            SmartFrame.App.Module.IFilePlayer fp = sender as SmartFrame.App.Module.IFilePlayer;
            if (fp == null)
            {
                return;
            }

            cc.StopReplay();
            // Ask to choose replay File
            if (((SmartFrame.App.Module.IFileSource)fp.FileSourceModule).ChooseFileToReplay())
            {
                // Every player, activated or not, is passed to the core together with the one
                // whose file changed.
                cc.OnFilePlayerFileNameSet(this.ReplayPlayers(false), fp);
            }
        }

        /// <summary>
        /// Builds a new list on each call. With activeOnly false it returns every player in panel
        /// order.
        /// </summary>
        private System.Collections.Generic.IList<SmartFrame.App.Module.IFilePlayer> ReplayPlayers(bool activeOnly = true)
        {
            System.Collections.Generic.IList<SmartFrame.App.Module.IFilePlayer> replayPlayers = new System.Collections.Generic.List<SmartFrame.App.Module.IFilePlayer>();
            foreach (SmartFrame.App.Module.IFilePlayer fp in flpReplayDataPlayers.Controls)
            {
                if (!activeOnly || fp.Activated)
                {
                    replayPlayers.Add(fp);
                }
            }
            return replayPlayers;
        }

        /// <summary>
        /// Returns a new list of every recorder in panel order on each read, with no filter.
        /// </summary>
        private System.Collections.Generic.IList<SmartFrame.App.Module.IFileRecorder> FileRecorders
        {
            get
            {
                System.Collections.Generic.IList<SmartFrame.App.Module.IFileRecorder> fileRecorders = new System.Collections.Generic.List<SmartFrame.App.Module.IFileRecorder>();
                foreach (SmartFrame.App.Module.IFileRecorder fp in flpRecorder.Controls)
                {
                        fileRecorders.Add(fp);
                }
                return fileRecorders;
            }
        }

        /// <summary>
        /// Handles open FilePlayerSettings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void filePlayer_OpenSettingsButtonPressed(object sender, System.EventArgs e)
        {
            // Open Settings of Module
            SmartFrame.App.Module.IFilePlayer fp = sender as SmartFrame.App.Module.IFilePlayer;
            if (fp == null)
            {
                return;
            }

            SmartFrame.App.Manager.ModuleManager.Instance.ShowPropertyGridDialog((SmartFrame.App.Module.FileModule)fp.FileSourceModule);
        }

        /// <summary>
        /// Handles open FileRecorderSettings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fileRecorder_OpenSettingsButtonPressed(object sender, System.EventArgs e)
        {
            // Open Settings of Module
            SmartFrame.App.Module.IFileRecorder fp = sender as SmartFrame.App.Module.IFileRecorder;
            if (fp == null)
            {
                return;
            }

            SmartFrame.App.Manager.ModuleManager.Instance.ShowPropertyGridDialog((SmartFrame.App.Module.FileModule)fp.FileSinkModule);
        }

        /// <summary>
        /// Handles activation button of a file player
        /// </summary>
        private void FilePlayer_ActivationButtonPressed(object sender, System.EventArgs e)
        {
            // The activation is first saved to the player's settings. During replay, the toggled
            // source is stopped or started on its own. During a pause, a newly activated source is
            // paused so it matches the others. Otherwise only the setting changes.
            SmartFrame.App.Module.IFilePlayer fp = (SmartFrame.App.Module.IFilePlayer)sender;
            fp.FileSourceSettings.PlayerActivated = fp.Activated;

            if (cc.Replaying)
            {
                bool activate = fp.Activated;
                if (!activate)
                {
                    ((SmartFrame.App.Module.IFileSource)fp.FileSourceModule).StopReplay();
                }
                else
                {
                    ((SmartFrame.App.Module.IFileSource)fp.FileSourceModule).StartReplay();
                }
            }
            else if (cc.Pausing)
            {
                bool activate = fp.Activated;
                if (!activate)
                {
                    ((SmartFrame.App.Module.IFileSource)fp.FileSourceModule).StopReplay();
                }
                else
                {
                    ((SmartFrame.App.Module.IFileSource)fp.FileSourceModule).Pause();
                }
            }
        }

        /// <summary>
        /// Handles Pane Player open/close
        /// </summary>
        private void ShowPlayerButton_Click(object sender, System.EventArgs e)
        {
            // Flat means shown. Clicking a Flat button hides the player and saves ShowPlayer
            // false; clicking a Standard one shows it and saves true. Afterwards the replay tab is
            // resized and its controls are placed again.
            System.Windows.Forms.Button button = (System.Windows.Forms.Button)sender;

            if (button.FlatStyle == System.Windows.Forms.FlatStyle.Flat)
            {
                button.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
                flpReplayDataPlayers.Controls[(System.Int32)button.Tag].Hide();
                ((SmartFrame.App.Module.IFilePlayer)flpReplayDataPlayers.Controls[(System.Int32)button.Tag]).FileSourceSettings.ShowPlayer = false;
            }
            else
            {
                button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                flpReplayDataPlayers.Controls[(System.Int32)button.Tag].Show();
                ((SmartFrame.App.Module.IFilePlayer)flpReplayDataPlayers.Controls[(System.Int32)button.Tag]).FileSourceSettings.ShowPlayer = true;
            }

            // Call to recalc the new left point for all player
            this.CalcFormSize(tabReplay);
            this.PositionControls();
        }

        /// <summary>
        /// Handles activation button of a file recorder
        /// </summary>
        private void fileRecorder_ActivationButtonPressed(object sender, System.EventArgs e)
        {
            // Only the settings flag follows the recorder's activation; a running recording is not
            // touched here.
            SmartFrame.App.Module.IFileRecorder fp = (SmartFrame.App.Module.IFileRecorder)sender;
            fp.FileSinkSettings.RecorderActivated = fp.Activated;
        }

        /// <summary>
        /// Handles Pane Player open/close
        /// </summary>
        private void ShowRecorderButton_Click(object sender, System.EventArgs e)
        {
            // Same Flat-means-shown toggle as ShowPlayerButton_Click, here for recorders and the
            // record tab.
            System.Windows.Forms.Button button = (System.Windows.Forms.Button)sender;

            if (button.FlatStyle == System.Windows.Forms.FlatStyle.Flat)
            {
                button.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
                flpRecorder.Controls[(System.Int32)button.Tag].Hide();
                ((SmartFrame.App.Module.IFileRecorder)flpRecorder.Controls[(System.Int32)button.Tag]).FileSinkSettings.ShowRecorder = false;
            }
            else
            {
                button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                flpRecorder.Controls[(System.Int32)button.Tag].Show();
                ((SmartFrame.App.Module.IFileRecorder)flpRecorder.Controls[(System.Int32)button.Tag]).FileSinkSettings.ShowRecorder = true;
            }

            // Call to recalc the new left point for all recorder
            this.CalcFormSize(tabRecord);
            this.PositionControls();
        }

        /// <summary>
        /// Resizes and arranges the controls for the new tab, then tells the core the section
        /// index: 0 for replay, 1 for record.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.CalcFormSize(tabControl.SelectedTab);
            this.PositionControls();
            cc.SelectSection(tabControl.SelectedIndex);
        }

        /// <summary>
        /// Calculates the size of the given tab page from its panels
        /// </summary>
        private void CalcFormSize(System.Windows.Forms.TabPage tab)
        {
            // Sizes the tab page and the tab control from the three parts stacked in the given
            // tab. The height is the sum of the parts' heights and vertical margins plus 10.
            this.SuspendLayout();

            System.Drawing.Size newSize = new System.Drawing.Size();
            int minWidth;
            if (tab == tabReplay)
            {
                // For example, a replay toggle panel 120 pixels wide with the default 3-pixel
                // margins and the 24-pixel settings button gives a minimum width of 120 + 6 + 24 +
                // 15 = 165.
                minWidth = flpReplayTogglePlayerControls.Size.Width + flpReplayTogglePlayerControls.Margin.Horizontal + btnReplaySettings.Width + 15;
                newSize.Height = flpReplayTogglePlayerControls.Size.Height + flpReplayTogglePlayerControls.Margin.Vertical
                    + flpReplayDataPlayers.Size.Height + flpReplayDataPlayers.Margin.Vertical
                    + pnlReplayPlayBackControls.Height + pnlReplayPlayBackControls.Margin.Vertical + 10;
                // The widest candidate wins. Players 300 pixels wide with 2-pixel margins give 300
                // + 4 = 304. If neither the players nor the playback panel is wider than 165, the
                // width is 165.
                if (flpReplayDataPlayers.Size.Width > minWidth)
                {
                    newSize.Width = flpReplayDataPlayers.Size.Width + flpReplayDataPlayers.Margin.Horizontal;
                }
                else if (pnlReplayPlayBackControls.Width > minWidth)
                {
                    newSize.Width = pnlReplayPlayBackControls.Width + pnlReplayPlayBackControls.Margin.Horizontal;
                }
                else
                {
                    newSize.Width = minWidth;
                }
                tabReplay.Size = newSize;
                tabControl.Size = newSize;
            }
            else if (tab == tabRecord)
            {
                // The record minimum also leaves room for the Save As button. The recorder branch
                // below also adds the recorder panel's X offset.
                minWidth = flpRecordTogglePlayerControls.Size.Width + flpRecordTogglePlayerControls.Margin.Horizontal + btnSaveAs.Width + btnRecordSettings.Width + 15;
                newSize.Height = flpRecordTogglePlayerControls.Size.Height + flpRecordTogglePlayerControls.Margin.Vertical
                    + flpRecorder.Size.Height + flpRecorder.Margin.Vertical
                    + pnlRecordControls.Height + pnlRecordControls.Margin.Vertical + 10;
                if (flpRecorder.Size.Width > minWidth)
                {
                    newSize.Width = flpRecorder.Location.X + flpRecorder.Size.Width + flpRecorder.Margin.Horizontal;
                }
                else if (pnlRecordControls.Width > minWidth)
                {
                    newSize.Width = pnlRecordControls.Width + pnlRecordControls.Margin.Horizontal;
                }
                else
                {
                    newSize.Width = minWidth;
                }
                tabRecord.Size = newSize;
                tabControl.Size = newSize;
            }
            else
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleError("Wrong tab index in CalcFormSize (Controller)", SmartFrame.App.Manager.SwitchLevel.Warning);
            }

            this.ResumeLayout();
        }

        /// <summary>
        /// Runs one refresh pass. It copies each player's and recorder's values from its module,
        /// writing a view property only when the value differs. On the way it records whether any
        /// player still runs, whether one failed, whether an active player is not in real time and
        /// whether none is activated, then uses these to lock views, end or repeat the replay, and
        /// in Auto mode apply the access rules. Exceptions are reported at Error level.
        /// </summary>
        private void DoUpdateControllerControls(object sender, System.EventArgs e)
        {
            // With no players, allPlayersStopped and noPlayerActivated both stay true.
            bool allPlayersStopped = true;
            bool notInRealTime = false;
            bool errorOccured = false;
            bool noPlayerActivated = true;
            try
            {
                SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute toolsAccess = new SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute();
                // The tools attribute is built with the listed user levels. In Auto mode, its
                // Browsable value shows or hides the toggle buttons and the per-player and
                // per-recorder buttons.
                toolsAccess.NotAllowedUserLevels = new SmartFrame.App.Settings.Module.App.SFUserLevel[] { SmartFrame.App.Settings.Module.App.SFUserLevel.VW3_Controller, SmartFrame.App.Settings.Module.App.SFUserLevel.VW3_SDL, SmartFrame.App.Settings.Module.App.SFUserLevel.VW3_ServiceTech };

                foreach (SmartFrame.App.Module.IFilePlayer filePlayer in flpReplayDataPlayers.Controls)
                {
                    // Players whose module or settings are missing are skipped completely, so they
                    // count neither as running nor as activated.
                    if (filePlayer.FileSourceModule != null && filePlayer.FileSourceModule.Settings != null)
                    {
                        SmartFrame.App.Module.IFileModule playerFile = filePlayer as SmartFrame.App.Module.IFileModule;
                        SmartFrame.App.Module.IFileModule sourceFile = (SmartFrame.App.Module.IFileModule)filePlayer.FileSourceModule;
                        SmartFrame.App.Module.IFileSource fileSource = (SmartFrame.App.Module.IFileSource)filePlayer.FileSourceModule;
                        SmartFrame.App.Module.FileModule fileModule = (SmartFrame.App.Module.FileModule)filePlayer.FileSourceModule;
                        SmartFrame.App.Settings.Module.File.FileSourceSettings sourceSettings = (SmartFrame.App.Settings.Module.File.FileSourceSettings)filePlayer.FileSourceModule.Settings;

                        if (playerFile.FileSize != sourceFile.FileSize)
                        {
                            playerFile.FileSize = sourceFile.FileSize;
                        }
                        if (playerFile.FileLengthTime != sourceFile.FileLengthTime)
                        {
                            playerFile.FileLengthTime = sourceFile.FileLengthTime;
                        }
                        if (filePlayer.ReplayState != fileSource.ReplayState)
                        {
                            filePlayer.ReplayState = fileSource.ReplayState;
                        }
                        if (filePlayer.DataPTU != fileModule.DataPTU)
                        {
                            filePlayer.DataPTU = fileModule.DataPTU;
                        }
                        if (filePlayer.DataDoppler != fileModule.DataDoppler)
                        {
                            filePlayer.DataDoppler = fileModule.DataDoppler;
                        }

                        // Any of these five states counts as running and keeps allPlayersStopped
                        // false. The error states only set errorOccured.
                        if (fileSource.ReplayState == SmartFrame.App.Module.ReplayStates.PlayForward
                            || fileSource.ReplayState == SmartFrame.App.Module.ReplayStates.PlayBackward
                            || fileSource.ReplayState == SmartFrame.App.Module.ReplayStates.JumpToPercentage
                            || fileSource.ReplayState == SmartFrame.App.Module.ReplayStates.InitReplay
                            || fileSource.ReplayState == SmartFrame.App.Module.ReplayStates.PlayedToFileEnd)
                        {
                            allPlayersStopped = false;
                        }
                        else if (((SmartFrame.App.Module.IFileSource)filePlayer.SFModule).ReplayState == SmartFrame.App.Module.ReplayStates.StoppedByError
                            || fileSource.ReplayState == SmartFrame.App.Module.ReplayStates.ErrorChoosingFile)
                        {
                            errorOccured = true;
                        }

                        if (filePlayer.FileCurrentTime != fileSource.FileCurrentTime)
                        {
                            filePlayer.FileCurrentTime = fileSource.FileCurrentTime;
                        }
                        if (filePlayer.FileName != sourceFile.FileName)
                        {
                            filePlayer.FileName = sourceFile.FileName;
                        }

                        // The bar follows the position only for an activated, synchronized player
                        // with a known length, and only when the percent lies inside the bar's
                        // range; otherwise the bar keeps its value.
                        if (sourceSettings.PlayerActivated && playerFile.FileLengthTime > 0 && fileSource.Syncronize)
                        {
                            int currentPercent = fileSource.FileCurrentPercent;
                            if (hScrollBar1.Value != currentPercent && currentPercent >= hScrollBar1.Minimum && currentPercent <= hScrollBar1.Maximum)
                            {
                                hScrollBar1.Value = currentPercent;
                            }
                        }

                        // The one-file-name flag is pushed to every source on every pass.
                        fileModule.oneFileNameForAll = Settings.OneFileNameForAll;

                        SmartFrame.App.Module.ReplayStates moduleState = ((SmartFrame.App.Module.IFileSource)filePlayer.SFModule).ReplayState;
                        // Only activated players that are loaded and not in an error state count
                        // toward notInRealTime.
                        if (sourceSettings.PlayerActivated
                            && moduleState != SmartFrame.App.Module.ReplayStates.StoppedByError
                            && moduleState != SmartFrame.App.Module.ReplayStates.NotYetLoaded
                            && fileSource.ReplayState != SmartFrame.App.Module.ReplayStates.ErrorChoosingFile)
                        {
                            notInRealTime |= !fileSource.IsReplayingInRealTime;
                        }
                        noPlayerActivated &= !sourceSettings.PlayerActivated;
                    }
                }

                // Views are locked when at least one activated player is not replaying in real
                // time.
                SmartFrame.App.Manager.ModuleManager.Instance.LockAllViews(this, notInRealTime && !noPlayerActivated);

                // If every player has stopped while the start button's Tag still says Playing,
                // repeat with no error restarts the replay and keeps the playing layout. Without
                // repeat, and outside step mode, the replay is stopped as if the stop button had
                // been pressed. With any other Tag, the stopped layout is applied.
                if (allPlayersStopped)
                {
                    if (btnReplayStart.Tag != null && btnReplayStart.Tag.ToString() == "Playing")
                    {
                        if (Settings.RepeatReplay && !errorOccured)
                        {
                            RestartReplay();
                            this.SetButtons(ControllerButtonClickStates.StartPlay, this);
                        }
                        else if (!cc.IsStepMode)
                        {
                            btnStopReplay_Click(null, null);
                        }
                    }
                    else
                    {
                        this.SetButtons(ControllerButtonClickStates.StopPlay, this);
                    }
                }

                foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                {
                    SmartFrame.App.Module.IFileModule sinkFile = fileRecorder.FileSinkModule as SmartFrame.App.Module.IFileModule;
                    if (sinkFile != null)
                    {
                        SmartFrame.App.Module.IFileModule recorderFile = fileRecorder as SmartFrame.App.Module.IFileModule;
                        if (recorderFile.FileLengthTime != sinkFile.FileLengthTime)
                        {
                            recorderFile.FileLengthTime = sinkFile.FileLengthTime;
                        }
                        if (recorderFile.FileSize != sinkFile.FileSize)
                        {
                            recorderFile.FileSize = sinkFile.FileSize;
                        }
                        if (fileRecorder.RecordState != ((SmartFrame.App.Module.IFileSink)fileRecorder.FileSinkModule).RecordState)
                        {
                            fileRecorder.RecordState = ((SmartFrame.App.Module.IFileSink)fileRecorder.FileSinkModule).RecordState;
                        }
                        // A sink file name ending in .vid is shown with .avi instead; for example,
                        // rec\cam.vid appears as rec\cam.avi. Replace changes every .vid in the
                        // name, not only the ending.
                        if (fileRecorder.FileName != sinkFile.FileName && !sinkFile.FileName.EndsWith(".vid"))
                        {
                            fileRecorder.FileName = sinkFile.FileName;
                        }
                        else if (sinkFile.FileName.EndsWith(".vid"))
                        {
                            string videoFileName = sinkFile.FileName.Replace(".vid", ".avi");
                            if (fileRecorder.FileName != videoFileName)
                            {
                                fileRecorder.FileName = videoFileName;
                            }
                        }
                    }
                }

                SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute recordAccess = new SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute();
                recordAccess.NotAllowedUserLevels = new SmartFrame.App.Settings.Module.App.SFUserLevel[] { SmartFrame.App.Settings.Module.App.SFUserLevel.VW3_Controller };
                // In Auto mode, when the record access attribute is not browsable, the replay tab
                // is removed and kept in replayTabPage. It is inserted back at index 0 once the
                // attribute is browsable again, and the three record buttons follow the same
                // value.
                if (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.AppMode == SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Auto)
                {
                    if (recordAccess.Browsable && replayTabPage != null && tabControl.TabPages.Count == 1)
                    {
                        tabControl.TabPages.Insert(0, replayTabPage);
                    }
                    else if (!recordAccess.Browsable && tabControl.TabPages.Count > 1)
                    {
                        replayTabPage = tabControl.TabPages[0];
                        tabControl.TabPages.Remove(replayTabPage);
                    }
                    btnMonitor.Visible = recordAccess.Browsable;
                    btnRecord.Visible = recordAccess.Browsable;
                    btnRecordStop.Visible = recordAccess.Browsable;
                    foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
                    {
                        fileRecorder.UpdateFileRecorderButton(toolsAccess.Browsable);
                    }
                    foreach (System.Windows.Forms.Control control in flpRecordTogglePlayerControls.Controls)
                    {
                        control.Visible = toolsAccess.Browsable;
                    }
                    foreach (System.Windows.Forms.Control control in flpReplayTogglePlayerControls.Controls)
                    {
                        control.Visible = toolsAccess.Browsable;
                    }
                    foreach (SmartFrame.App.Module.IFilePlayer filePlayer in flpReplayDataPlayers.Controls)
                    {
                        filePlayer.UpdateFilePlayerButton(toolsAccess.Browsable);
                    }
                }
            }
            catch (System.Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SmartFrame.App.Manager.SwitchLevel.Error);
            }
        }

        /// <summary>
        /// The core runs to the end and the playing layout is shown. The button passed as sender
        /// gets its hover text refreshed.
        /// </summary>
        private void btnRunToEnd_Click(object sender, System.EventArgs e)
        {
            cc.RunToEnd();
            this.SetButtons(ControllerButtonClickStates.StartPlay, sender);
        }

        /// <summary>
        /// The core runs to the given time and the paused layout is shown, with the hover text of
        /// the sender refreshed.
        /// </summary>
        private void btnRunToGivenTime_Click(object sender, System.EventArgs e)
        {
            cc.RunToGivenTime();
            this.SetButtons(ControllerButtonClickStates.PausePlay, sender);
        }

        private void UpdateControllerControls()
        {
            // Nothing is refreshed once the main form is exiting. From another thread the pass is
            // posted with BeginInvoke and its handle kept in result; on the UI thread it runs at
            // once.
            if (MainForm.Instance.DoExit)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                System.EventArgs args = new System.EventArgs();
                object[] parameters = new object[] { this, args };
                result = this.BeginInvoke(new System.EventHandler(DoUpdateControllerControls), parameters);
                return;
            }
            DoUpdateControllerControls(this, new System.EventArgs());
        }

        private void hScrollBar1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            // Listeners hear about the scroll before the players move. Large steps and thumb drags
            // jump all activated players to the new percent, and small steps move one step forward
            // or back. A ThumbTrack at the same value as the previous event is dropped, so
            // dragging through 40, 41, 41 jumps twice. Other event types move nothing.
            this.NotifyPropertyChanged("ScrollBar");
            System.Collections.Generic.IList<SmartFrame.App.Module.IFilePlayer> players = this.ReplayPlayers(true);
            if (e.Type == System.Windows.Forms.ScrollEventType.LargeDecrement || e.Type == System.Windows.Forms.ScrollEventType.LargeIncrement)
            {
                cc.ReplayJumpTo(players, e.NewValue);
            }
            else if (e.Type == System.Windows.Forms.ScrollEventType.ThumbTrack && e.NewValue != oldTrackValue)
            {
                cc.ReplayJumpTo(players, e.NewValue);
            }
            else if (e.Type == System.Windows.Forms.ScrollEventType.SmallIncrement)
            {
                cc.ReplayStepTo(players, true);
            }
            else if (e.Type == System.Windows.Forms.ScrollEventType.SmallDecrement)
            {
                cc.ReplayStepTo(players, false);
            }
            oldTrackValue = e.NewValue;
            // The bar is kept at its value so it does not move under the user. Its position is
            // written only by DoUpdateControllerControls from the replay's current percent.
            // (Mono gives OldValue -1 for steps and track clicks; the bar's value is valid.)
            e.NewValue = hScrollBar1.Value;
        }

        /// <summary>
        /// Gives every recorder the same full path. Sinks that implement IFileSink2 are set to
        /// overwrite an existing file first, and the recorder view then shows the name read back
        /// from the sink.
        /// </summary>
        public void propagateFileName(string fileName)
        {
            foreach (SmartFrame.App.Module.IFileRecorder recorder in flpRecorder.Controls)
            {
                SmartFrame.App.Module.IFileModule fileSink = recorder.FileSinkModule as SmartFrame.App.Module.IFileModule;
                if (fileSink is SmartFrame.App.Module.IFileSink2)
                {
                    (fileSink as SmartFrame.App.Module.IFileSink2).OverwriteExisting = true;
                }
                fileSink.FileName = fileName;
                recorder.FileName = fileSink.FileName;
            }
        }

        /// <summary>
        /// Maps NumPad0 to NumPad5 to Event0 to Event5. Any other key gives EventText.
        /// </summary>
        private string KeyEvent(System.Windows.Forms.Keys keyCode)
        {
            switch (keyCode)
            {
                case System.Windows.Forms.Keys.NumPad0:
                    return "Event0";
                case System.Windows.Forms.Keys.NumPad1:
                    return "Event1";
                case System.Windows.Forms.Keys.NumPad2:
                    return "Event2";
                case System.Windows.Forms.Keys.NumPad3:
                    return "Event3";
                case System.Windows.Forms.Keys.NumPad4:
                    return "Event4";
                case System.Windows.Forms.Keys.NumPad5:
                    return "Event5";
            }
            return "EventText";
        }

        /// <summary>
        /// Appends one line to an _event.log file next to the current data file. When both the
        /// record and monitor buttons are disabled, as during a recording, every activated recorder
        /// gets a line with its recorded length. Otherwise, when the start button is disabled, only
        /// the first activated player with a file source gets a line with its current position.
        /// Exceptions are reported as warnings.
        /// </summary>
        private void writeEventFile(System.Windows.Forms.Keys keyCode)
        {
            try
            {
                System.TimeSpan time;
                string file, evtFile;
                int fileLength;
                string val;
                if ((!btnRecord.Enabled) && (!btnMonitor.Enabled))
                {
                    file = "";
                    foreach (SmartFrame.App.Module.IFileRecorder recorder in flpRecorder.Controls)
                    {
                        if (recorder.Activated && ((SmartFrame.App.Module.IFileModule)recorder).FileLengthTime >= 0)
                        {
                            evtFile = recorder.FileName;
                            if (evtFile.Length < 0)
                            {
                                return;
                            }

                            fileLength = ((SmartFrame.App.Module.IFileModule)recorder).FileLengthTime;
                            // The milliseconds become a time text with hundredths last. For
                            // example, 3725340 ms is 1 h 2 min 5 s 340 ms and is written
                            // 01:02:05:34. Under an hour the hours field is left out, so 65430 ms
                            // is written 01:05:43.
                            time = new System.TimeSpan(0, 0, 0, 0, fileLength);
                            if (time.Hours > 0)
                            {
                                val = time.Hours.ToString("D2") + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2") + ":" + (time.Milliseconds / 10).ToString("D2");
                            }
                            else
                            {
                                val = time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2") + ":" + (time.Milliseconds / 10).ToString("D2");
                            }

                            // The log name replaces the extension, so rec\run.dr2 becomes
                            // rec\run_event.log. The writer appends, so earlier lines in the file
                            // are kept.
                            file = evtFile.Substring(0, evtFile.LastIndexOf('.'));
                            file += "_event.log";

                            System.IO.TextWriter tw = new System.IO.StreamWriter(file, true);
                            // Record lines hold the time, the key's name and the event name, for
                            // example NumPad2 and Event2.
                            tw.WriteLine("{0};    Code: {1};    {2}", val, keyCode, KeyEvent(keyCode));
                            tw.Close();

                            SmartFrame.App.Manager.LogFileManager.Instance.WriteToLogFile("Recordevent: " + keyCode.ToString() + " in file: " + evtFile, SmartFrame.App.Manager.SwitchLevel.Verbose);
                        }
                    }
                }
                else if (!btnReplayStart.Enabled)
                {
                    // Replay side: the loop stops after the first player that gets a line.
                    string eventFileName = "";
                    foreach (SmartFrame.App.Module.IFilePlayer replayplayer in flpReplayDataPlayers.Controls)
                    {
                        if (replayplayer.Activated && ((SmartFrame.App.Module.IFileModule)replayplayer).FileLengthTime >= 0 && replayplayer.FileSourceModule is SmartFrame.App.Module.FileSourceModule)
                        {
                            string file2 = replayplayer.FileName;
                            if (file2.Length < 0 || file2.Contains(".") == false)
                            {
                                return;
                            }
                            int curtime = replayplayer.FileCurrentTime;
                            time = new System.TimeSpan(0, 0, 0, 0, curtime);

                            if (time.Hours > 0)
                            {
                                val = time.Hours.ToString("D2") + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2") + ":" + (time.Milliseconds / 10).ToString("D2");
                            }
                            else
                            {
                                val = time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2") + ":" + (time.Milliseconds / 10).ToString("D2");
                            }
                            eventFileName = file2.Substring(0, file2.LastIndexOf('.'));
                            eventFileName += "_event.log";

                            System.IO.TextWriter tw = new System.IO.StreamWriter(eventFileName, true);
                            // Replay lines hold the position, the source's current time stamp and
                            // the event name.
                            string entry = string.Format("{0};    {1};    {2}", val, ((SmartFrame.App.Module.FileSourceModule)replayplayer.FileSourceModule).CurrentTimestamp, KeyEvent(keyCode));
                            tw.WriteLine(entry);
                            tw.Close();

                            SmartFrame.App.Manager.LogFileManager.Instance.WriteToLogFile("Replay event entry: " + entry + " in file: " + file2, SmartFrame.App.Manager.SwitchLevel.Verbose);
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SmartFrame.App.Manager.SwitchLevel.Warning, false);
            }
        }

        #endregion PlayerEvents

        /// <summary>
        /// Keys reach this handler first because KeyPreview is set. The letter and number-pad
        /// shortcuts and the configurable hot keys work only when the access attribute built with
        /// the listed user level is browsable. S or NumPad9 stops, R or NumPad6 records, M
        /// monitors, and NumPad0 to NumPad5 write an event line.
        /// </summary>
        private void Controller_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute propertyGridChange = new SmartFrame.App.Settings.Module.App.SFPropertyAccessControlAttribute();
            propertyGridChange.NotAllowedUserLevels = new SmartFrame.App.Settings.Module.App.SFUserLevel[] { SmartFrame.App.Settings.Module.App.SFUserLevel.VW3_Controller };
            if (propertyGridChange.Browsable)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.S || e.KeyCode == System.Windows.Forms.Keys.NumPad9)
                {
                    this.StartMonitoring(false);
                }
                else if (e.KeyCode == System.Windows.Forms.Keys.R || e.KeyCode == System.Windows.Forms.Keys.NumPad6)
                {
                    this.StartRecording();
                }
                else if (e.KeyCode == System.Windows.Forms.Keys.M)
                {
                    this.StartMonitoring(true);
                }
                else if (e.KeyCode >= System.Windows.Forms.Keys.NumPad0 && e.KeyCode <= System.Windows.Forms.Keys.NumPad5)
                {
                    writeEventFile(e.KeyCode);
                }

                if (Replaying)
                {
                    // Hot keys compare the key's enum name with the setting in upper case, so a
                    // setting of p matches Keys.P. While replaying, pause and stop apply; while
                    // paused, replay and stop; otherwise only replay.
                    if (e.KeyCode.ToString() == Settings.HotKeyPause.ToUpper())
                    {
                        btnPause_Click(this, new System.EventArgs());
                    }
                    if (e.KeyCode.ToString() == Settings.HotKeyStop.ToUpper())
                    {
                        btnStopReplay_Click(this, new System.EventArgs());
                    }
                }
                else if (cc.Pausing)
                {
                    if (e.KeyCode.ToString() == Settings.HotKeyReplay.ToUpper())
                    {
                        btnStartReplay_Click(this, new System.EventArgs());
                    }
                    if (e.KeyCode.ToString() == Settings.HotKeyStop.ToUpper())
                    {
                        btnStopReplay_Click(this, new System.EventArgs());
                    }
                }
                else if (e.KeyCode.ToString() == this.Settings.HotKeyReplay.ToUpper())
                {
                    this.btnStartReplay_Click(this, new System.EventArgs());
                }
            }

            // Ctrl+Shift shortcuts sit outside the access check, so they work for every user
            // level.
            if (e.Shift && e.Control)
            {
                if (e.KeyCode == System.Windows.Forms.Keys.E)
                {
                    // Sends the alarm-analyzer command to the core's command sink, if the core has
                    // one.
                    SmartFrame.App.Module.IO.SFCommand command = new SmartFrame.App.Module.IO.SFCommand(SmartFrame.App.Module.IO.SFCommandSwitch.NewAlarmAnalyzerResultsForTargetDraw);
                    SmartFrame.App.Module.IO.DataSink diSrc = FindDataSinkInterface(cc as SmartFrame.App.Module.IO.IIODataInterfaces);
                    if (diSrc != null)
                    {
                        diSrc.OnNewDataEvent(this, new SmartFrame.App.Module.IO.DataEventArgs(command));
                    }
                }
                else if (e.KeyCode == System.Windows.Forms.Keys.I)
                {
                    // Asks the single CAN data file sink for a timed recording into Test.dr2 next
                    // to the executable, passing two Int64 parameters. With zero or several such
                    // sinks, nothing is sent.
                    string exeFileName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    string fileName = exeFileName + "\\Test.dr2";
                    SmartFrame.App.Module.IO.SFCommand command = new SmartFrame.App.Module.IO.SFCommand(SmartFrame.App.Module.IO.SFCommandSwitch.StartTimedRecording);
                    command.Parameters.Add(fileName);
                    command.Parameters.Add((System.Int64)0);
                    command.Parameters.Add((System.Int64)10000);
                    System.Collections.Generic.List<SmartFrame.App.Module.IFileSink> fileSinks = (cc as IControllerUtil).GetCANDataFileSinkModules(SmartFrame.App.Manager.ModuleManager.Instance.Modules);
                    if (fileSinks.Count == 1)
                    {
                        SmartFrame.App.Module.IO.DataSink diSrc = FindDataSinkInterface(fileSinks[0] as SmartFrame.App.Module.IO.IIODataInterfaces);
                        if (diSrc != null)
                        {
                            diSrc.OnNewDataEvent(this, new SmartFrame.App.Module.IO.DataEventArgs(command));
                        }
                    }
                }
                else if (e.KeyCode == System.Windows.Forms.Keys.O)
                {
                    // Starts a TimedCANRecordClass for the same file, but only while no timed
                    // recording is running. Rt_PropertyChanged clears it when it ends.
                    if (recordTimer == null)
                    {
                        string exeFileName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                        string fileName = exeFileName + "\\Test.dr2";
                        recordTimer = new TimedCANRecordClass(fileName, 0, 10000, false);
                        recordTimer.PropertyChanged += Rt_PropertyChanged;
                        recordTimer.Run();
                    }
                }
            }
        }

        /// <summary>
        /// Once the timed recording reports an error or the end of its stop function, it is
        /// disposed and recordTimer is cleared, so Ctrl+Shift+O can start another one.
        /// </summary>
        private void Rt_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            TimedRecordClass trc = sender as TimedRecordClass;
            if (e.PropertyName == "BErrorOccured" || e.PropertyName == "BStopFunctionExecuted")
            {
                if (recordTimer != null)
                {
                    recordTimer.Dispose();
                }
                recordTimer = null;
            }
        }

        /// <summary>
        /// Returns the module's first data interface that accepts SFCommand values, or null when
        /// there is none.
        /// </summary>
        private static SmartFrame.App.Module.IO.DataSink FindDataSinkInterface(SmartFrame.App.Module.IO.IIODataInterfaces diModule)
        {
            foreach (SmartFrame.App.Module.IO.DataIO io in diModule.DataInterfaces)
            {
                if (io is SmartFrame.App.Module.IO.TDataSink<SmartFrame.App.Module.IO.SFCommand>)
                {
                    return io as SmartFrame.App.Module.IO.TDataSink<SmartFrame.App.Module.IO.SFCommand>;
                }
            }
            return null;
        }

        /// <summary>
        ///check if the file or directory exist
        /// </summary>
        public static bool GetFileNameDisplayText(string fileName,
            int maxLength, out string displayFileName, bool replay)
        {
            // Replay names are checked as files and record names as folders. An existing name
            // longer than maxLength is cut from the front and keeps its last maxLength characters;
            // for example, a 30-character path with maxLength 20 shows characters 10 to 29.
            // Otherwise the localized choose-file text is returned together with false.
            if ((replay && SmartFrame.Basic.FileUtil.CheckIfFileExists(fileName))
                || (!replay && SmartFrame.Basic.DirUtil.CheckIfDirectoryExists(fileName)))
            {
                displayFileName = fileName.Length > maxLength
                    ? fileName.Substring(fileName.Length - maxLength)
                    : fileName;
                return true;
            }
            displayFileName = SmartFrame.App.Properties.Resources.string_ChooseFile;
            return false;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for this form. The forwarded Recording change and the scroll bar
        /// both use it.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// After EditRecordSettings, the hover label is reset to the current record info.
        /// </summary>
        private void btnRecordSettings_Click(object sender, System.EventArgs e)
        {
            cc.EditRecordSettings();
            this.btnRecordButton_MouseLeave(null, null);
        }

        private void btnReplaySettings_Click(object sender, System.EventArgs e)
        {
            cc.EditReplaySettings();
        }

        /// <summary>
        /// Sends the same alarm-analyzer command as Ctrl+Shift+E, but directly to the core's first
        /// data interface. The cast requires cc to be a ControllerCore. The button starts hidden.
        /// </summary>
        private void btnTestEvent_Click(object sender, System.EventArgs e)
        {
            SmartFrame.App.Module.IO.SFCommand command = new SmartFrame.App.Module.IO.SFCommand(SmartFrame.App.Module.IO.SFCommandSwitch.NewAlarmAnalyzerResultsForTargetDraw);
            SmartFrame.App.Module.IO.DataSink diSrc = (cc as ControllerCore).DataInterfaces[0] as SmartFrame.App.Module.IO.DataSink;
            diSrc.OnNewDataEvent(this, new SmartFrame.App.Module.IO.DataEventArgs(command));
        }

        #region Buttons

        /// <summary>
        /// Builds the two tabs and their fixed controls and wires the click, hover and form events.
        /// btnRunToNextMarker and btnPlayToNextMarker start disabled with no click handler,
        /// btnTestEvent starts hidden, and KeyPreview lets Controller_KeyDown see keys before the
        /// focused child control.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Controller));
            this.btnReplayStart = new System.Windows.Forms.Button();
            this.btnReplayStop = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabReplay = new System.Windows.Forms.TabPage();
            this.btnReplaySettings = new System.Windows.Forms.Button();
            this.pnlReplayPlayBackControls = new System.Windows.Forms.Panel();
            this.btnRunToEnd = new System.Windows.Forms.Button();
            this.btnRunToGivenTime = new System.Windows.Forms.Button();
            this.btnRunToNextMarker = new System.Windows.Forms.Button();
            this.btnPlayToNextMarker = new System.Windows.Forms.Button();
            this.btnPause = new System.Windows.Forms.Button();
            this.chkRepeat = new System.Windows.Forms.CheckBox();
            this.lblSpeedLabel = new System.Windows.Forms.Label();
            this.lblReplayHover = new System.Windows.Forms.Label();
            this.btnRateDown = new System.Windows.Forms.Button();
            this.btnRateUp = new System.Windows.Forms.Button();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.flpReplayTogglePlayerControls = new System.Windows.Forms.FlowLayoutPanel();
            this.flpReplayDataPlayers = new System.Windows.Forms.FlowLayoutPanel();
            this.tabRecord = new System.Windows.Forms.TabPage();
            this.btnSaveAs = new System.Windows.Forms.Button();
            this.btnRecordSettings = new System.Windows.Forms.Button();
            this.flpRecorder = new System.Windows.Forms.FlowLayoutPanel();
            this.flpRecordTogglePlayerControls = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlRecordControls = new System.Windows.Forms.Panel();
            this.btnTestEvent = new System.Windows.Forms.Button();
            this.lblRecordHover = new System.Windows.Forms.Label();
            this.btnRecord = new System.Windows.Forms.Button();
            this.btnMonitor = new System.Windows.Forms.Button();
            this.btnRecordStop = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.tabReplay.SuspendLayout();
            this.pnlReplayPlayBackControls.SuspendLayout();
            this.tabRecord.SuspendLayout();
            this.pnlRecordControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnReplayStart
            // 
            this.btnReplayStart.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnReplayStart.Image = ((System.Drawing.Image)(resources.GetObject("btnReplayStart.Image")));
            this.btnReplayStart.Location = new System.Drawing.Point(14, 4);
            this.btnReplayStart.Name = "btnReplayStart";
            this.btnReplayStart.Size = new System.Drawing.Size(35, 35);
            this.btnReplayStart.TabIndex = 0;
            this.btnReplayStart.UseVisualStyleBackColor = true;
            this.btnReplayStart.Click += new System.EventHandler(this.btnStartReplay_Click);
            this.btnReplayStart.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnReplayStart.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // btnReplayStop
            // 
            this.btnReplayStop.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnReplayStop.CausesValidation = false;
            this.btnReplayStop.Image = ((System.Drawing.Image)(resources.GetObject("btnReplayStop.Image")));
            this.btnReplayStop.Location = new System.Drawing.Point(158, 4);
            this.btnReplayStop.Name = "btnReplayStop";
            this.btnReplayStop.Size = new System.Drawing.Size(35, 35);
            this.btnReplayStop.TabIndex = 1;
            this.btnReplayStop.UseVisualStyleBackColor = true;
            this.btnReplayStop.Click += new System.EventHandler(this.btnStopReplay_Click);
            this.btnReplayStop.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnReplayStop.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabReplay);
            this.tabControl.Controls.Add(this.tabRecord);
            this.tabControl.ItemSize = new System.Drawing.Size(82, 30);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(220, 386);
            this.tabControl.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.tabControl.TabIndex = 2;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(tabControl_SelectedIndexChanged);
            // 
            // tabReplay
            // 
            this.tabReplay.Controls.Add(this.btnReplaySettings);
            this.tabReplay.Controls.Add(this.pnlReplayPlayBackControls);
            this.tabReplay.Controls.Add(this.flpReplayTogglePlayerControls);
            this.tabReplay.Controls.Add(this.flpReplayDataPlayers);
            this.tabReplay.Location = new System.Drawing.Point(4, 34);
            this.tabReplay.Name = "tabReplay";
            this.tabReplay.Padding = new System.Windows.Forms.Padding(3);
            this.tabReplay.Size = new System.Drawing.Size(212, 348);
            this.tabReplay.TabIndex = 0;
            this.tabReplay.Text = "Replay";
            this.tabReplay.UseVisualStyleBackColor = true;
            // 
            // btnReplaySettings
            // 
            this.btnReplaySettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReplaySettings.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnReplaySettings.BackgroundImage")));
            this.btnReplaySettings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnReplaySettings.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnReplaySettings.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnReplaySettings.FlatAppearance.BorderSize = 0;
            this.btnReplaySettings.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnReplaySettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReplaySettings.Location = new System.Drawing.Point(185, 2);
            this.btnReplaySettings.Margin = new System.Windows.Forms.Padding(8);
            this.btnReplaySettings.Name = "btnReplaySettings";
            this.btnReplaySettings.Size = new System.Drawing.Size(24, 24);
            this.btnReplaySettings.TabIndex = 8;
            this.btnReplaySettings.UseVisualStyleBackColor = true;
            this.btnReplaySettings.Click += new System.EventHandler(btnReplaySettings_Click);
            // 
            // pnlReplayPlayBackControls
            // 
            this.pnlReplayPlayBackControls.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pnlReplayPlayBackControls.AutoSize = true;
            this.pnlReplayPlayBackControls.Controls.Add(this.btnRunToEnd);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnRunToGivenTime);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnRunToNextMarker);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnPlayToNextMarker);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnPause);
            this.pnlReplayPlayBackControls.Controls.Add(this.chkRepeat);
            this.pnlReplayPlayBackControls.Controls.Add(this.lblSpeedLabel);
            this.pnlReplayPlayBackControls.Controls.Add(this.lblReplayHover);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnRateDown);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnRateUp);
            this.pnlReplayPlayBackControls.Controls.Add(this.hScrollBar1);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnReplayStart);
            this.pnlReplayPlayBackControls.Controls.Add(this.btnReplayStop);
            this.pnlReplayPlayBackControls.Location = new System.Drawing.Point(3, 212);
            this.pnlReplayPlayBackControls.Name = "pnlReplayPlayBackControls";
            this.pnlReplayPlayBackControls.Size = new System.Drawing.Size(200, 140);
            this.pnlReplayPlayBackControls.TabIndex = 4;
            // 
            // btnRunToEnd
            // 
            this.btnRunToEnd.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRunToEnd.Image = ((System.Drawing.Image)(resources.GetObject("btnRunToEnd.Image")));
            this.btnRunToEnd.Location = new System.Drawing.Point(158, 40);
            this.btnRunToEnd.Margin = new System.Windows.Forms.Padding(0);
            this.btnRunToEnd.Name = "btnRunToEnd";
            this.btnRunToEnd.Size = new System.Drawing.Size(35, 35);
            this.btnRunToEnd.TabIndex = 12;
            this.btnRunToEnd.UseVisualStyleBackColor = true;
            this.btnRunToEnd.Click += new System.EventHandler(this.btnRunToEnd_Click);
            this.btnRunToEnd.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnRunToEnd.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // btnRunToGivenTime
            // 
            this.btnRunToGivenTime.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRunToGivenTime.Image = ((System.Drawing.Image)(resources.GetObject("btnRunToGivenTime.Image")));
            this.btnRunToGivenTime.Location = new System.Drawing.Point(122, 40);
            this.btnRunToGivenTime.Name = "btnRunToGivenTime";
            this.btnRunToGivenTime.Size = new System.Drawing.Size(35, 35);
            this.btnRunToGivenTime.TabIndex = 11;
            this.btnRunToGivenTime.UseVisualStyleBackColor = true;
            this.btnRunToGivenTime.Click += new System.EventHandler(this.btnRunToGivenTime_Click);
            this.btnRunToGivenTime.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnRunToGivenTime.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // btnRunToNextMarker
            // 
            this.btnRunToNextMarker.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRunToNextMarker.Enabled = false;
            this.btnRunToNextMarker.Image = ((System.Drawing.Image)(resources.GetObject("btnRunToNextMarker.Image")));
            this.btnRunToNextMarker.Location = new System.Drawing.Point(86, 40);
            this.btnRunToNextMarker.Name = "btnRunToNextMarker";
            this.btnRunToNextMarker.Size = new System.Drawing.Size(35, 35);
            this.btnRunToNextMarker.TabIndex = 10;
            this.btnRunToNextMarker.UseVisualStyleBackColor = true;
            this.btnRunToNextMarker.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnRunToNextMarker.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // btnPlayToNextMarker
            // 
            this.btnPlayToNextMarker.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnPlayToNextMarker.Enabled = false;
            this.btnPlayToNextMarker.Image = ((System.Drawing.Image)(resources.GetObject("btnPlayToNextMarker.Image")));
            this.btnPlayToNextMarker.Location = new System.Drawing.Point(50, 40);
            this.btnPlayToNextMarker.Name = "btnPlayToNextMarker";
            this.btnPlayToNextMarker.Size = new System.Drawing.Size(35, 35);
            this.btnPlayToNextMarker.TabIndex = 9;
            this.btnPlayToNextMarker.UseVisualStyleBackColor = true;
            this.btnPlayToNextMarker.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnPlayToNextMarker.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // btnPause
            // 
            this.btnPause.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnPause.CausesValidation = false;
            this.btnPause.Enabled = false;
            this.btnPause.Image = ((System.Drawing.Image)(resources.GetObject("btnPause.Image")));
            this.btnPause.Location = new System.Drawing.Point(50, 4);
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(35, 35);
            this.btnPause.TabIndex = 8;
            this.btnPause.UseVisualStyleBackColor = true;
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            this.btnPause.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnPause.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // chkRepeat
            // 
            this.chkRepeat.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.chkRepeat.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkRepeat.Image = ((System.Drawing.Image)(resources.GetObject("chkRepeat.Image")));
            this.chkRepeat.Location = new System.Drawing.Point(14, 40);
            this.chkRepeat.Name = "chkRepeat";
            this.chkRepeat.Size = new System.Drawing.Size(35, 35);
            this.chkRepeat.TabIndex = 7;
            this.chkRepeat.UseVisualStyleBackColor = true;
            this.chkRepeat.CheckedChanged += new System.EventHandler(this.chkRepeat_CheckedChanged);
            this.chkRepeat.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.chkRepeat.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // lblSpeedLabel
            // 
            this.lblSpeedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSpeedLabel.AutoSize = true;
            this.lblSpeedLabel.Location = new System.Drawing.Point(157, 108);
            this.lblSpeedLabel.Name = "lblSpeedLabel";
            this.lblSpeedLabel.Size = new System.Drawing.Size(14, 13);
            this.lblSpeedLabel.TabIndex = 6;
            this.lblSpeedLabel.Text = "sl";
            // 
            // lblReplayHover
            // 
            this.lblReplayHover.AutoEllipsis = true;
            this.lblReplayHover.AutoSize = true;
            this.lblReplayHover.Location = new System.Drawing.Point(16, 108);
            this.lblReplayHover.Name = "lblReplayHover";
            this.lblReplayHover.Size = new System.Drawing.Size(79, 13);
            this.lblReplayHover.TabIndex = 5;
            this.lblReplayHover.Text = "lblReplayHover";
            // 
            // btnRateDown
            // 
            this.btnRateDown.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRateDown.CausesValidation = false;
            this.btnRateDown.Image = ((System.Drawing.Image)(resources.GetObject("btnRateDown.Image")));
            this.btnRateDown.Location = new System.Drawing.Point(122, 4);
            this.btnRateDown.Name = "btnRateDown";
            this.btnRateDown.Size = new System.Drawing.Size(35, 35);
            this.btnRateDown.TabIndex = 4;
            this.btnRateDown.UseVisualStyleBackColor = true;
            this.btnRateDown.Click += new System.EventHandler(this.btnRateDown_Click);
            this.btnRateDown.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnRateDown.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // btnRateUp
            // 
            this.btnRateUp.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRateUp.CausesValidation = false;
            this.btnRateUp.Image = ((System.Drawing.Image)(resources.GetObject("btnRateUp.Image")));
            this.btnRateUp.Location = new System.Drawing.Point(86, 4);
            this.btnRateUp.Name = "btnRateUp";
            this.btnRateUp.Size = new System.Drawing.Size(35, 35);
            this.btnRateUp.TabIndex = 3;
            this.btnRateUp.UseVisualStyleBackColor = true;
            this.btnRateUp.Click += new System.EventHandler(this.btnRateUp_Click);
            this.btnRateUp.MouseEnter += new System.EventHandler(this.btnReplayButton_MouseEnter);
            this.btnRateUp.MouseLeave += new System.EventHandler(this.btnReplayButton_MouseLeave);
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.hScrollBar1.Location = new System.Drawing.Point(14, 80);
            this.hScrollBar1.Maximum = 110;
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(179, 22);
            this.hScrollBar1.TabIndex = 2;
            this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // flpReplayTogglePlayerControls
            // 
            this.flpReplayTogglePlayerControls.AutoSize = true;
            this.flpReplayTogglePlayerControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpReplayTogglePlayerControls.Location = new System.Drawing.Point(0, 0);
            this.flpReplayTogglePlayerControls.Name = "flpReplayTogglePlayerControls";
            this.flpReplayTogglePlayerControls.Size = new System.Drawing.Size(0, 0);
            this.flpReplayTogglePlayerControls.TabIndex = 2;
            // 
            // flpReplayDataPlayers
            // 
            this.flpReplayDataPlayers.AutoSize = true;
            this.flpReplayDataPlayers.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpReplayDataPlayers.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpReplayDataPlayers.Location = new System.Drawing.Point(0, 34);
            this.flpReplayDataPlayers.Margin = new System.Windows.Forms.Padding(2);
            this.flpReplayDataPlayers.Name = "flpReplayDataPlayers";
            this.flpReplayDataPlayers.Size = new System.Drawing.Size(0, 0);
            this.flpReplayDataPlayers.TabIndex = 3;
            // 
            // tabRecord
            // 
            this.tabRecord.Controls.Add(this.btnSaveAs);
            this.tabRecord.Controls.Add(this.btnRecordSettings);
            this.tabRecord.Controls.Add(this.flpRecorder);
            this.tabRecord.Controls.Add(this.flpRecordTogglePlayerControls);
            this.tabRecord.Controls.Add(this.pnlRecordControls);
            this.tabRecord.Location = new System.Drawing.Point(4, 34);
            this.tabRecord.Name = "tabRecord";
            this.tabRecord.Padding = new System.Windows.Forms.Padding(3);
            this.tabRecord.Size = new System.Drawing.Size(212, 348);
            this.tabRecord.TabIndex = 1;
            this.tabRecord.Text = "Record";
            this.tabRecord.UseVisualStyleBackColor = true;
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnSaveAs.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnSaveAs.BackgroundImage")));
            this.btnSaveAs.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnSaveAs.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnSaveAs.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnSaveAs.FlatAppearance.BorderSize = 0;
            this.btnSaveAs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSaveAs.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.btnSaveAs.Location = new System.Drawing.Point(157, 2);
            this.btnSaveAs.Margin = new System.Windows.Forms.Padding(8);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(24, 24);
            this.btnSaveAs.TabIndex = 9;
            this.btnSaveAs.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnSaveAs.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.btnSaveAs.UseVisualStyleBackColor = false;
            this.btnSaveAs.Click += new System.EventHandler(this.OnBtnSaveAsPressed);
            // 
            // btnRecordSettings
            // 
            this.btnRecordSettings.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnRecordSettings.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnRecordSettings.BackgroundImage")));
            this.btnRecordSettings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnRecordSettings.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnRecordSettings.FlatAppearance.BorderColor = System.Drawing.Color.White;
            this.btnRecordSettings.FlatAppearance.BorderSize = 0;
            this.btnRecordSettings.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnRecordSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRecordSettings.Location = new System.Drawing.Point(185, 2);
            this.btnRecordSettings.Margin = new System.Windows.Forms.Padding(8);
            this.btnRecordSettings.Name = "btnRecordSettings";
            this.btnRecordSettings.Size = new System.Drawing.Size(24, 24);
            this.btnRecordSettings.TabIndex = 7;
            this.btnRecordSettings.UseVisualStyleBackColor = true;
            this.btnRecordSettings.Click += new System.EventHandler(btnRecordSettings_Click);
            // 
            // flpRecorder
            // 
            this.flpRecorder.AutoSize = true;
            this.flpRecorder.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpRecorder.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpRecorder.Location = new System.Drawing.Point(0, 34);
            this.flpRecorder.Margin = new System.Windows.Forms.Padding(2);
            this.flpRecorder.Name = "flpRecorder";
            this.flpRecorder.Size = new System.Drawing.Size(0, 0);
            this.flpRecorder.TabIndex = 7;
            // 
            // flpRecordTogglePlayerControls
            // 
            this.flpRecordTogglePlayerControls.AutoSize = true;
            this.flpRecordTogglePlayerControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpRecordTogglePlayerControls.Location = new System.Drawing.Point(0, 0);
            this.flpRecordTogglePlayerControls.Name = "flpRecordTogglePlayerControls";
            this.flpRecordTogglePlayerControls.Size = new System.Drawing.Size(0, 0);
            this.flpRecordTogglePlayerControls.TabIndex = 6;
            // 
            // pnlRecordControls
            // 
            this.pnlRecordControls.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pnlRecordControls.AutoSize = true;
            this.pnlRecordControls.Controls.Add(this.btnTestEvent);
            this.pnlRecordControls.Controls.Add(this.lblRecordHover);
            this.pnlRecordControls.Controls.Add(this.btnRecord);
            this.pnlRecordControls.Controls.Add(this.btnMonitor);
            this.pnlRecordControls.Controls.Add(this.btnRecordStop);
            this.pnlRecordControls.Location = new System.Drawing.Point(0, 250);
            this.pnlRecordControls.Name = "pnlRecordControls";
            this.pnlRecordControls.Size = new System.Drawing.Size(204, 71);
            this.pnlRecordControls.TabIndex = 5;
            // 
            // btnTestEvent
            // 
            this.btnTestEvent.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnTestEvent.Location = new System.Drawing.Point(182, 49);
            this.btnTestEvent.Name = "btnTestEvent";
            this.btnTestEvent.Size = new System.Drawing.Size(22, 19);
            this.btnTestEvent.TabIndex = 8;
            this.btnTestEvent.Tag = "ForTestingRecordTriggerEvent";
            this.btnTestEvent.Text = "€";
            this.btnTestEvent.UseVisualStyleBackColor = true;
            this.btnTestEvent.Visible = false;
            this.btnTestEvent.Click += new System.EventHandler(btnTestEvent_Click);
            // 
            // lblRecordHover
            // 
            this.lblRecordHover.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblRecordHover.AutoEllipsis = true;
            this.lblRecordHover.AutoSize = true;
            this.lblRecordHover.Location = new System.Drawing.Point(13, 36);
            this.lblRecordHover.Name = "lblRecordHover";
            this.lblRecordHover.Size = new System.Drawing.Size(0, 13);
            this.lblRecordHover.TabIndex = 6;
            // 
            // btnRecord
            // 
            this.btnRecord.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRecord.Enabled = false;
            this.btnRecord.Image = ((System.Drawing.Image)(resources.GetObject("btnRecord.Image")));
            this.btnRecord.Location = new System.Drawing.Point(74, 4);
            this.btnRecord.Name = "btnRecord";
            this.btnRecord.Size = new System.Drawing.Size(46, 28);
            this.btnRecord.TabIndex = 2;
            this.btnRecord.UseVisualStyleBackColor = true;
            this.btnRecord.Click += new System.EventHandler(this.btnRecord_Click);
            this.btnRecord.MouseEnter += new System.EventHandler(this.btnRecordButton_MouseEnter);
            this.btnRecord.MouseLeave += new System.EventHandler(this.btnRecordButton_MouseLeave);
            // 
            // btnMonitor
            // 
            this.btnMonitor.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnMonitor.Image = ((System.Drawing.Image)(resources.GetObject("btnMonitor.Image")));
            this.btnMonitor.Location = new System.Drawing.Point(18, 4);
            this.btnMonitor.Name = "btnMonitor";
            this.btnMonitor.Size = new System.Drawing.Size(46, 28);
            this.btnMonitor.TabIndex = 0;
            this.btnMonitor.UseVisualStyleBackColor = true;
            this.btnMonitor.Click += new System.EventHandler(this.btnMonitor_Click);
            this.btnMonitor.MouseEnter += new System.EventHandler(this.btnRecordButton_MouseEnter);
            this.btnMonitor.MouseLeave += new System.EventHandler(this.btnRecordButton_MouseLeave);
            // 
            // btnRecordStop
            // 
            this.btnRecordStop.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRecordStop.CausesValidation = false;
            this.btnRecordStop.Image = ((System.Drawing.Image)(resources.GetObject("btnRecordStop.Image")));
            this.btnRecordStop.Location = new System.Drawing.Point(130, 4);
            this.btnRecordStop.Name = "btnRecordStop";
            this.btnRecordStop.Size = new System.Drawing.Size(46, 28);
            this.btnRecordStop.TabIndex = 1;
            this.btnRecordStop.UseVisualStyleBackColor = true;
            this.btnRecordStop.Click += new System.EventHandler(this.btnRecordStop_Click);
            this.btnRecordStop.MouseEnter += new System.EventHandler(this.btnRecordButton_MouseEnter);
            this.btnRecordStop.MouseLeave += new System.EventHandler(this.btnRecordButton_MouseLeave);
            // 
            // Controller
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(221, 388);
            this.Controls.Add(this.tabControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(180, 0);
            this.Name = "Controller";
            this.ShowIcon = false;
            this.Text = "Controller";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Controller_FormClosing);
            this.Load += new System.EventHandler(this.Controller_Load);
            this.Shown += new System.EventHandler(this.Controller_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Controller_KeyDown);
            this.tabControl.ResumeLayout(false);
            this.tabReplay.ResumeLayout(false);
            this.tabReplay.PerformLayout();
            this.pnlReplayPlayBackControls.ResumeLayout(false);
            this.pnlReplayPlayBackControls.PerformLayout();
            this.tabRecord.ResumeLayout(false);
            this.tabRecord.PerformLayout();
            this.pnlRecordControls.ResumeLayout(false);
            this.pnlRecordControls.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion Buttons

        private delegate void InvokeClick(object sender, System.EventArgs e);

        /// <summary>
        /// Button layouts that SetButtons applies. Unknown is only the starting value of lastState
        /// and has no case of its own, and Intermediate is used while a recording start or stop is
        /// in progress.
        /// </summary>
        private enum ControllerButtonClickStates : int
        {
            ReplayDefault = 0,
            RecordDefault = 1,
            StartPlay = 2,
            PausePlay = 3,
            StopPlay = 4,
            StartMonitoring = 5,
            StopMonitoring = 6,
            StartRecord = 7,
            StopRecord = 8,
            InternalRecord = 9,
            Intermediate = 10,
            Unknown = 11
        }

        #region Replay/Record Checking

        #region Application Auto Mode

        /// <summary>
        /// Reports a pending request from SwitchMode while there is one, otherwise the applied
        /// value.
        /// </summary>
        bool LiveMode
        {
            get
            {
                if (LiveModeIntermediate.HasValue)
                    return LiveModeIntermediate.Value;
                else
                    return _LiveMode;
            }
            set
            {
                // Setting clears any pending request and calls SwitchModeIntern only on a real
                // change, so setting the same value again does nothing.
                LiveModeIntermediate = null;
                if (_LiveMode != value)
                {
                    _LiveMode = value;
                    SwitchModeIntern();
                }
            }
        }

        /// <summary>
        /// Signals the program if the program switches from Live mode to replay mode. The program might have to adopt tho that situation
        /// </summary>
        public event System.EventHandler LiveModeWasAutoSwitchedOff;

        /// <summary>
        /// Switches between replay and live mode for analyzers
        /// </summary>
        /// <param name="liveMode"></param>
        public void SwitchMode(bool liveMode)
        {
            // With no modules loaded, the request is parked in LiveModeIntermediate, which
            // LiveMode then reports, and StartMonitoring(bool) retries it later. With modules
            // loaded, the value is applied at once.
            if (SmartFrame.App.Manager.ModuleManager.Instance.Modules.Count == 0)
            {
                LiveModeIntermediate = liveMode;
            }
            else
            {
                LiveMode = liveMode;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Invoke, so the caller waits until the switch
        /// is done. Live mode acts only in the Auto and Default app modes, and non-live mode only
        /// in Auto and Replay. In both cases the monitor, record and stop buttons and each
        /// recorder's button are hidden.
        /// </summary>
        void SwitchModeIntern()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    SwitchModeIntern();
                }));
                return;
            }

            if (LiveMode == true)
            {
                if ((SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.AppMode == SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Auto)
                    || (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.AppMode == SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Default))
                {
                    // Unless monitoring was stopped in Auto mode, entering live mode stops replay
                    // and starts monitoring through the button handlers.
                    if (!this.applicationWasInAutoMode)
                    {
                        this.btnStopReplay_Click(this.btnReplayStop, System.EventArgs.Empty);
                        this.btnMonitor_Click(this.btnMonitor, System.EventArgs.Empty);
                    }
                    if (tabControl.TabPages.Count > 1)
                    {
                        tabControl.TabPages[1].Enabled = true;
                    }
                    btnMonitor.Visible = false;
                    btnRecord.Visible = false;
                    btnRecordStop.Visible = false;
                    foreach (SmartFrame.App.Module.IFileRecorder m in flpRecorder.Controls)
                    {
                        m.UpdateFileRecorderButton(false);
                    }
                }
            }
            else
            {
                // Leaving live mode after monitoring was stopped in Auto mode stops recording
                // through the stop button handler. LiveModeWasAutoSwitchedOff is raised on every
                // switch to non-live, whatever the app mode.
                if ((SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.AppMode == SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Auto)
                    || (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.AppMode == SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Replay))
                {
                    if (this.applicationWasInAutoMode)
                    {
                        this.btnRecordStop_Click(this.btnRecordStop, System.EventArgs.Empty);
                        this.btnRecordStop_Click(this.btnRecordStop, System.EventArgs.Empty);
                    }
                    tabControl.TabPages[0].Enabled = true;
                    btnMonitor.Visible = false;
                    btnRecord.Visible = false;
                    btnRecordStop.Visible = false;
                    foreach (SmartFrame.App.Module.IFileRecorder m in flpRecorder.Controls)
                    {
                        m.UpdateFileRecorderButton(false);
                    }
                }
                // Make it transparent for other analyzers to do an action if needed
                if (this.LiveModeWasAutoSwitchedOff != null)
                {
                    this.LiveModeWasAutoSwitchedOff(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Tracks a stop made in Auto mode. Stopping monitoring in Auto sets
        /// applicationWasInAutoMode and refreshes the tabs. The next start clears the flag,
        /// refreshes again and forces LiveMode off, which runs SwitchModeIntern only if live mode
        /// was on.
        /// </summary>
        private void CheckAppMode(bool monitoringOn)
        {
            // Check app mode: only live analyzers will monitor when "monitoring" button is pressed in Steering-mode
            if (!monitoringOn &&
                SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.AppMode == SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Auto)
            {
                this.applicationWasInAutoMode = true;
                UpdateAppMode();
            }
            else if (monitoringOn && applicationWasInAutoMode)
            {
                this.applicationWasInAutoMode = false;
                UpdateAppMode();
                LiveMode = false;
            }
        }

        /// <summary>
        /// Enables tabs by app mode. Auto and any mode not listed enable both tabs, Live disables
        /// replay and requests live mode, and Replay disables record and requests non-live mode.
        /// Where the default label sits among the cases has no effect in C#.
        /// </summary>
        internal void UpdateAppMode()
        {
            SmartFrame.App.Settings.SmartFrameAppSettings.AppModes appMode = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.AppMode;
            switch (appMode)
            {
                case SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Auto:
                    tabControl.TabPages[0].Enabled = true;
                    if (tabControl.TabPages.Count > 1)
                    {
                        tabControl.TabPages[1].Enabled = true;
                    }
                    break;
                default:
                    tabControl.TabPages[0].Enabled = true;
                    if (tabControl.TabPages.Count > 1)
                    {
                        tabControl.TabPages[1].Enabled = true;
                    }
                    break;
                case SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Live:
                    tabReplay.Enabled = false;
                    tabRecord.Enabled = true;
                    SwitchMode(true);
                    break;
                case SmartFrame.App.Settings.SmartFrameAppSettings.AppModes.Replay:
                    tabReplay.Enabled = true;
                    tabRecord.Enabled = false;
                    SwitchMode(false);
                    break;
            }
            // The two app types tested here always end in live mode with only the record tab
            // enabled, whatever the app mode.
            SmartFrame.App.Settings.Module.App.SFAppType appLevelRuntime = SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel;
            // In case of CAl or EOL tools are only visible in diagnosis only
            if (appLevelRuntime == SmartFrame.App.Settings.Module.App.SFAppType.DALBENOCal || appLevelRuntime == SmartFrame.App.Settings.Module.App.SFAppType.EOLCustomerVersion)
            {
                this.tabReplay.Enabled = false;
                this.tabRecord.Enabled = true;
                this.SwitchMode(true);
            }
        }
        #endregion Application Auto Mode

        /// <summary>
        /// Posts itself to the UI thread when needed, shows the record tab if asked, then calls the
        /// one-argument overload.
        /// </summary>
        public void StartMonitoring(bool boStatus, bool switchToRecordTab)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(
                        delegate()
                        {
                            StartMonitoring(boStatus, switchToRecordTab);
                        }), null);
                return;
            }

            if (switchToRecordTab)
            {
                tabControl.SelectedTab = tabRecord;
            }

            StartMonitoring(boStatus);
        }

        /// <summary>
        /// A parked live-mode request takes precedence and is retried instead of any start or stop.
        /// Otherwise true starts monitoring, and false reads the buttons: monitor disabled with
        /// record enabled means only monitoring runs and it is stopped, and both disabled means a
        /// recording runs and it is stopped. With monitor enabled, nothing happens.
        /// </summary>
        public void StartMonitoring(bool boStatus)
        {
            if (LiveModeIntermediate.HasValue)
            {
                SwitchMode(LiveMode);
            }
            else if (boStatus)
            {
                StartMonitoring();
            }
            else if (!btnMonitor.Enabled && btnRecord.Enabled)
            {
                StopMonitoring();
            }
            else if (!btnMonitor.Enabled && !btnRecord.Enabled)
            {
                StopRecording();
            }
        }

        /// <summary>
        /// Starts monitoring only when the core reports that it is not monitoring yet.
        /// </summary>
        public void EnsureMonitoring()
        {
            if (!this.Monitoring)
            {
                this.StartMonitoring();
            }
        }
        
        /// <summary>
        /// Starts monitoring
        /// </summary>
        public void StartMonitoring()
        {
            // Posted to the UI thread when needed. Replay is stopped first unless the user level
            // is the one tested here. Then the core starts, CheckAppMode(true) clears the
            // Auto-mode flag, and recording follows at once when automatic start of continuous
            // recording is set.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(
                        delegate()
                        {
                            StartMonitoring();
                        }), null);
                return;
            }

            if (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime !=
                SmartFrame.App.Settings.Module.App.SFUserLevel.TM_Customer_ETMDemo)
            {
                if (Replaying)
                {
                    // Stop replay
                    this.btnStopReplay_Click(this, System.EventArgs.Empty);
                }
            }

            cc.StartMonitoring();
            CheckAppMode(true);

            if (this.Settings.IsAutoStartContinuousRecording)
            {
                StartRecording();
            }
        }

        /// <summary>
        /// Posted to the UI thread when needed. After the core stops, CheckAppMode(false) marks a
        /// stop made in Auto mode.
        /// </summary>
        public void StopMonitoring()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(
                        delegate()
                        {
                            StopMonitoring();
                        }), null);
                return;
            }
            cc.StopMonitoring();

            // Check app mode: only live analyzers will monitor when "monitoring" button is pressed in Steering-mode
            CheckAppMode(false);
        }

        /// <summary>
        /// Starts true, so the first DisableController call is the first one that changes any
        /// button.
        /// </summary>
        private bool _RecordControlEnabled = true;

        /// <summary>
        /// Enables the controller so that it is clickable and usable.
        /// </summary>
        public void EnableController()
        {
            RecordControlEnabled = true;
        }

        /// <summary>
        /// Disable controller until all archiving is finished
        /// </summary>
        public void DisableController()
        {
            RecordControlEnabled = false;
        }

        /// <summary>
        /// gets or sets if the controller is clickable and usable
        /// </summary>
        private bool RecordControlEnabled
        {
            get { return _RecordControlEnabled; }
            // Only a real change touches the buttons. Enabling applies StopRecord, with record,
            // stop and settings enabled; disabling applies InternalRecord, with every record
            // button disabled.
            set
            {
                if (_RecordControlEnabled != value)
                {
                    _RecordControlEnabled = value;
                    ControllerButtonClickStates cbcs = value ?
                        ControllerButtonClickStates.StopRecord : ControllerButtonClickStates.InternalRecord;
                    this.SetButtons(cbcs, btnRecord);
                }
            }
        }

        public System.DateTime RecordingStartAt
        {
            get { return cc.RecordingStartAt; }
            set { cc.RecordingStartAt = value; }
        }

        /// <summary>
        /// A single saved cursor; null means there is nothing to restore.
        /// </summary>
        private System.Windows.Forms.Cursor _PushedCursor { get; set; }

        /// <summary>
        /// Holds one saved cursor only, so pushes do not nest.
        /// </summary>
        private void PushCursor(System.Windows.Forms.Cursor newCursor)
        {
            _PushedCursor = Cursor;
            Cursor = newCursor;
        }

        /// <summary>
        /// Posted to the UI thread when needed. Restores the saved cursor once and clears it, so a
        /// second pop does nothing.
        /// </summary>
        private void PopCursor()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(
                    new System.Windows.Forms.MethodInvoker(
                        delegate()
                        {
                            PopCursor();
                        }), null);
                return;
            }

            if (null != _PushedCursor)
            {
                Cursor = _PushedCursor;
                _PushedCursor = null;
            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread. The wait cursor and the Intermediate layout remain
        /// until the core raises Recording, whose handler restores the cursor and sets the final
        /// layout.
        /// </summary>
        public void StartRecording()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new System.Windows.Forms.MethodInvoker(
                        delegate()
                        {
                            StartRecording();
                        }), null);
                return;
            }

            PushCursor(System.Windows.Forms.Cursors.WaitCursor);

            SetButtons(ControllerButtonClickStates.Intermediate, btnRecord);
            btnMonitor.Enabled = false;
            // The timetable message appears only when the trigger is Timetable and recording was
            // not started automatically. MessageBox.Show blocks until it is closed, so the core
            // starts recording only after that.
            if (Settings.RecordingTrigger == SmartFrame.App.Settings.Module.File.FileSinkSettings.StartRecordTrigger.Timetable && 
                !this.Settings.IsAutoStartContinuousRecording)
            {
                string infoText = SmartFrame.App.Properties.Resources.MessageInfo_TimeTableRecord_1 + System.Environment.NewLine + System.Environment.NewLine;

                // display Timer-Information 
                foreach (SmartFrame.App.Settings.TimeTableRecordTime timer in Settings.RecordTimeTable)
                {
                    // Only entries whose Hour text contains pm or am are listed, with the suffix
                    // moved after the minute. Other entries are left out of the message.
                    if (timer.Hour.Contains("pm"))
                    {
                        infoText += string.Format("{0:00}", timer.Hour.Replace("pm", "")) + ":" + string.Format("{0:00}", timer.Minute) + "pm " + SmartFrame.App.Properties.Resources.Length + ": " + timer.LengthInMinute.ToString() + " " + SmartFrame.App.Properties.Resources.Minutes + System.Environment.NewLine;
                    }
                    else if (timer.Hour.Contains("am"))
                    {
                        infoText += string.Format("{0:00}", timer.Hour.Replace("am", "")) + ":" + string.Format("{0:00}", timer.Minute) + "am " + SmartFrame.App.Properties.Resources.Length + ": " + timer.LengthInMinute.ToString() + " " + SmartFrame.App.Properties.Resources.Minutes + System.Environment.NewLine;
                    }
                }
                infoText += System.Environment.NewLine + SmartFrame.App.Properties.Resources.MessageInfo_TimeTableRecord_2;

                System.Windows.Forms.MessageBox.Show(infoText, "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }

            foreach (SmartFrame.App.Module.IFileRecorder fileRecorder in flpRecorder.Controls)
            {
                SmartFrame.App.Module.FileModule fm = fileRecorder.FileSinkModule as SmartFrame.App.Module.FileModule;
                if (fm != null)
                {
                    // With shared continuous settings, each recorder's file path, trigger, flag
                    // and length are overwritten from the controller settings before the start.
                    // The path uses the folder that SelectRecordFolder returns.
                    if (this.Settings.SettingsForAll && this.Settings.ContinuousRecordEnabled)
                    {
                        string newName = SmartFrame.App.Module.FileSinkFileName.SelectRecordFolder(Settings.RecordFileFolder, Settings.AlternativeRecordFileFolder);

                        // Load with control settings name and path
                        fm.FileName = newName + @"\" + Settings.ContinuousRecordFileName +
                            "." + fm.FileExtension;
                        fileRecorder.FileSinkSettings.RecordingTrigger = Settings.RecordingTrigger;
                        fileRecorder.FileSinkSettings.ContinuousRecordEnabled = Settings.ContinuousRecordEnabled;
                        fileRecorder.FileSinkSettings.ContinuousRecordLength = Settings.ContinuousRecordLength;
                    }

                    // When DirUtil.CheckIfDirectoryExists reports false for the file name, the
                    // Save As dialog opens, and the path chosen there goes to every recorder.
                    if (!SmartFrame.Basic.DirUtil.CheckIfDirectoryExists(fm.FileName))                     // Please choose StoragePath
                    {
                        this.OnBtnSaveAsPressed(fileRecorder, System.EventArgs.Empty);
                    }
                }
            }

            // The core is asked to start whatever that dialog returned.
            cc.StartRecording();
        }

        /// <summary>
        /// Runs synchronously on the UI thread and does nothing when no recording runs.
        /// </summary>
        public void StopRecording()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(
                    new System.Windows.Forms.MethodInvoker(
                        delegate()
                        {
                            StopRecording();
                        }), null);
                return;
            }
            if (!Recording)
            {
                return;
            }

            PushCursor(System.Windows.Forms.Cursors.WaitCursor);

            this.SetButtons(ControllerButtonClickStates.Intermediate, btnRecord);
            // The hover label's stored default becomes the stop-record message until the core's
            // Recording notification resets it.
            this.btnRecordInfoDefault(SmartFrame.App.Properties.Resources.Controller_Info_StopRecord);
            cc.StopRecording();
        }

        #endregion Replay/Record Checking

        # region HoverControllerButtons

        /// <summary>
        /// sl - Speedlabel, h - hover info
        /// supposes that Controller_Load is called before
        /// </summary>
        private void btnReplayButton_MouseEnter(object sender, System.EventArgs e)
        {
            // The Tag set by SetButtons picks the text. Because + binds tighter than ?:, only the
            // start text gets the hot key; with HotKeyReplay R it reads "<start text> (R)", while
            // the continue text has no hot key.
            if (sender == btnReplayStart)
            {
                bool isPaused = btnReplayStart.Tag.ToString() == "Paused";
                lblReplayHover.Text = isPaused ?
                    SmartFrame.App.Properties.Resources.Controller_Hover_ContinueReplay :
                    SmartFrame.App.Properties.Resources.Controller_Hover_StartReplay + " (" + Settings.HotKeyReplay + ")";
            }
            else if (sender == btnPause)
            {
                // When the Tag is not Playing, the pause hover leaves the label unchanged.
                if (btnReplayStart.Tag.ToString() == "Playing")
                {
                    lblReplayHover.Text = SmartFrame.App.Properties.Resources.Controller_Hover_PauseReplay + " (" + Settings.HotKeyPause + ")";
                }
            }
            else if (sender == btnReplayStop)
            {
                lblReplayHover.Text = SmartFrame.App.Properties.Resources.Controller_Hover_StopReplay + " (" + Settings.HotKeyStop + ")";
            }
            else if (sender == btnRateUp)
            {
                lblReplayHover.Text = cc.ReplaySpeedInfo(true);
            }
            else if (sender == btnRateDown)
            {
                lblReplayHover.Text = cc.ReplaySpeedInfo(false);
            }
            else if (sender == chkRepeat)
            {
                lblReplayHover.Text = chkRepeat.Checked ?
                    SmartFrame.App.Properties.Resources.Controller_Hover_RepeatOn :
                    SmartFrame.App.Properties.Resources.Controller_Hover_RepeatOff;
            }
            else if (sender == btnRunToEnd)
            {
                lblReplayHover.Text = SmartFrame.App.Properties.Resources.Controller_Hover_RunToEnd;
            }
            else if (sender == btnRunToGivenTime)
            {
                lblReplayHover.Text = SmartFrame.App.Properties.Resources.Controller_Hover_RunToTime;
            }
            else if (sender == btnPlayToNextMarker)
            {
                lblReplayHover.Text = SmartFrame.App.Properties.Resources.Controller_Hover_PlayToNextMarker;
            }
            else if (sender == btnRunToNextMarker)
            {
                lblReplayHover.Text = SmartFrame.App.Properties.Resources.Controller_Hover_RunToNextMarker;
            }
        }

        private void btnReplayButton_MouseLeave(object sender, System.EventArgs e)
        {
            lblReplayHover.Text = "";
        }

        /// <summary>
        /// A disabled button gets an empty hover. For the stop button, an enabled record button
        /// means only monitoring runs, so the text says stop monitoring; otherwise it says stop
        /// recording. Any other sender leaves hover null, which shows the default info instead.
        /// </summary>
        private void btnRecordButton_MouseEnter(object sender, System.EventArgs e)
        {
            string hover = null;
            if (sender == btnMonitor)
            {
                hover = btnMonitor.Enabled ? SmartFrame.App.Properties.Resources.Controller_Hover_StartMonitoring : "";
            }
            else if (sender == btnRecord)
            {
                hover = btnRecord.Enabled ? SmartFrame.App.Properties.Resources.Controller_Hover_StartRecording : "";
            }
            else if (sender == btnRecordStop)
            {
                if (btnRecordStop.Enabled)
                {
                    hover = btnRecord.Enabled
                        ? SmartFrame.App.Properties.Resources.Controller_Hover_StopMonitoring
                        : SmartFrame.App.Properties.Resources.Controller_Hover_StopRecording;
                }
                else
                {
                    hover = "";
                }
            }

            btnRecordInfoText(hover);
        }

        private void btnRecordButton_MouseLeave(
            object sender = null, System.EventArgs e = null)
        {
            btnRecordInfo(false);
        }

        /// <summary>
        /// Posted to the label's thread when needed. A null message falls back to the default info.
        /// </summary>
        private void btnRecordInfoText(string msg)
        {
            if (lblRecordHover.InvokeRequired)
            {
                lblRecordHover.BeginInvoke(new System.Action<string>(btnRecordInfoText),
                    new object[] { msg });
                return;
            }

            if (msg == null)
            {
                btnRecordInfo(false);
            }
            else
            {
                lblRecordHover.Text = msg;
            }
        }

        /// <summary>
        /// Stores msg as the default in the label's Tag, then shows the record info.
        /// </summary>
        private void btnRecordInfoDefault(string msg)
        {
            if (lblRecordHover.InvokeRequired)
            {
                lblRecordHover.BeginInvoke(new System.Action<string>(btnRecordInfoDefault),
                    new object[] { msg });
                return;
            }
            lblRecordHover.Tag = msg;
            btnRecordInfo(false);
        }

        /// <summary>
        /// Picks the record info text. A reset or a missing Tag recomputes the default from the
        /// trigger. While monitor is enabled, the no-monitoring text wins; while record is enabled,
        /// the trigger text "&lt;disp_RecordingTrigger&gt;: &lt;localized trigger&gt;" is shown;
        /// only with both disabled does the stored default appear.
        /// </summary>
        private void btnRecordInfo(bool reset = false)
        {
            if (lblRecordHover.InvokeRequired)
            {
                lblRecordHover.BeginInvoke(new System.Action<bool>(btnRecordInfo), new object[] { reset });
                return;
            }

            if (reset || lblRecordHover.Tag == null)
            {
                lblRecordHover.Tag = btnRecordDefaultInfo();
            }
            string info = (string)lblRecordHover.Tag;

            if (btnMonitor.Enabled)
            {
                info = SmartFrame.App.Properties.Resources.Controller_Info_NoMonitoring;
            }
            else if (btnRecord.Enabled)
            {
                info = string.Format("{0}: {1}",
                    SmartFrame.App.Properties.Resources.disp_RecordingTrigger,
                    SmartFrame.Basic.LocalizationUtil.GetLocalizedString(Settings.RecordingTrigger));
            }
            lblRecordHover.Text = info;
        }
        /// <summary>
        /// Maps the core's trigger to its waiting text. A trigger not listed gives an empty string.
        /// </summary>
        private string btnRecordDefaultInfo()
        {
            string defaultInfo = "";
            switch (cc.Settings.RecordingTrigger)
            {
                case SmartFrame.App.Settings.Module.File.FileSinkSettings.StartRecordTrigger.Normal:
                    defaultInfo = SmartFrame.App.Properties.Resources.Controller_Info_NormalRecord;
                    break;
                case SmartFrame.App.Settings.Module.File.FileSinkSettings.StartRecordTrigger.Event:
                    defaultInfo = SmartFrame.App.Properties.Resources.Controller_Info_RecordWait4Event;
                    break;
                case SmartFrame.App.Settings.Module.File.FileSinkSettings.StartRecordTrigger.Timetable:
                    defaultInfo = SmartFrame.App.Properties.Resources.Controller_Info_RecordWait4Timetable;
                    break;
            }
            if (cc.Settings.ContinuousRecordEnabled)
            {
                defaultInfo = defaultInfo ?? "";
            }
            return defaultInfo;
        }

        /// <summary>
        /// The handler is detached while the setting is written, so a settings notification that
        /// sets chkRepeat.Checked again cannot re-enter it. The hover text is then refreshed to
        /// show the new repeat state.
        /// </summary>
        private void chkRepeat_CheckedChanged(object sender, System.EventArgs e)
        {
            chkRepeat.CheckedChanged -= chkRepeat_CheckedChanged;
            Settings.RepeatReplay = chkRepeat.Checked;
            chkRepeat.CheckedChanged += chkRepeat_CheckedChanged;
            this.btnReplayButton_MouseEnter(sender, new System.EventArgs());
        }
        #endregion
    }
}
