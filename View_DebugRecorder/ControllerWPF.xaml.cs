/*
 * Drives a record and replay panel: the record and replay buttons, slider and toggles are wired to
 * calls on cc, and each module that cc accepts gets its own FileRecorder or FilePlayer view, whose
 * DataContext is later read back to find the controllers. A shared base filename
 * (recordCtrl.DestinationFilename or replayCtrl.SourceFilename) is pushed into every active
 * recorder or player with its own extension, and is pulled back only when all active ones agree on
 * the same base. Property-changed events from the recorders, the players, cc and the two panel
 * view models update status text, dot colours, slider position, routing status and the save/send
 * file lists. Setup runs in the Loaded handler: event subscriptions first, then building the
 * recorder and player lists, then settings and section restore. The Unloaded handler, which
 * Dispose also calls, undoes these steps. Several entry points can be called off the UI thread, so
 * they re-post themselves through the Dispatcher.
 */
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.View;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Forms.Docking;
using SmartFrame.Modules.View.DebugRecorder.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SmartFrame.Modules.View.DebugRecorder
{
    public partial class ControllerWPF : UserControl, INotifyPropertyChanged
    {
        #region Class members

        #region public property

        /// <summary>
        /// Set in the Loaded handler to whether a module implementing IViewTMEMConfigurator is
        /// loaded; when true, OnRecordStart skips the desktop file copy.
        /// </summary>
        public bool IsTMC { get; internal set; }

        /// <summary>
        /// Wrapper over IsCameraCheckedProperty so the value can take part in WPF binding; it
        /// defaults to false.
        /// </summary>
        public bool IsCameraChecked
        {
            get { return (bool)GetValue(IsCameraCheckedProperty); }
            set { SetValue(IsCameraCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsCameraCheckedProperty =
            DependencyProperty.Register("IsCameraChecked", typeof(bool), typeof(ControllerWPF), new PropertyMetadata(false));

        #endregion
        #region private property

        /// <summary>
        /// Static, so the chosen section outlives one control instance: the Unloaded handler saves
        /// DataCtrl.SelectedSection here, and the next Loaded passes it to ControllerDataContext
        /// and restores the matching section. The start value -1, like any value other than 0,
        /// selects the record section.
        /// </summary>
        private static int LastSelectedSection = -1;

        private string _module;
        /// <summary>
        /// Lazily caches GetType().Name on first read, so a subclass reports its own type name.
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

        /// <summary>
        /// Used to rebuffer file changed events if we get a bunch of them for the same source
        /// </summary>
        private Delayer delayer;

        /// <summary>
        /// Assigned from ControllerCore.Instance in the constructor; every record, replay, step,
        /// speed and monitoring request of this control goes through it. When it implements
        /// INotifyPropertyChanged, its events reach ControllerCorePropertyChanged.
        /// </summary>
        private IControllerCore cc;
        /// <summary>
        /// Wraps the saveSendController element from XAML; its FileList and SaveSendEnable are set
        /// on record and replay start and end.
        /// </summary>
        private SaveSendCtrl sscCtrl;
        /// <summary>
        /// View model that the constructor assigns as recordController.DataContext; changes to its
        /// DestinationFilename are handled in RecordCtrl_PropertyChanged.
        /// </summary>
        private RecordCtrl recordCtrl;
        /// <summary>
        /// View model that the constructor assigns as replayController.DataContext; changes to its
        /// SourceFilename are handled in ReplayCtrl_PropertyChanged.
        /// </summary>
        private ReplayCtrl replayCtrl;
        /// <summary>
        /// True only when SetVideoViewState(true) actually made the video window visible, so
        /// RestoreVideoViewState hides only a window this control itself showed.
        /// </summary>
        private bool videoViewActivated;

        #endregion
        #region Setup

        /// <summary>
        /// Every subscription here has a matching removal in UnloadControlElements; WPF can raise
        /// Loaded more than once for the same control, so the pair keeps handlers from being
        /// attached twice.
        /// </summary>
        private void LoadControlElements()
        {
            recordController.btnRecord.Click += BtnRecord_Click;
            recordController.btnStop.Click += BtnStop_Click;
            recordController.fsDestFile.searchButton.Click += SearchButton_Click;

            replayController.btnPlay.Click += BtnReplay_Click;
            replayController.btnPause.Click += BtnReplayPause_Click;
            replayController.btnSpeedUp.Click += BtnReplaySpeedUp_Click;
            replayController.btnSpeedDown.Click += BtnReplaySpeedDown_Click;
            replayController.btnStop.Click += BtnReplayStop_Click;
            replayController.btnEndless.Click += BtnEndless_Click;
            replayController.btnRunToPos.Click += BtnRunToPos_Click;
            replayController.btnRunToEnd.Click += BtnRunToEnd_Click;
            replayController.sliderReplay.ValueChanged += SliderReplay_ValueChanged;
            // Both slider arrow buttons share one handler, which tells the direction apart by
            // comparing the sender.
            replayController.btnSilderLeft.Click += BtnSilderLeftRight_Click;
            replayController.btnSilderRight.Click += BtnSilderLeftRight_Click;
            replayController.fsReplayFile.searchButton.Click += ReplaySearchButton_Click;
        }

        private void UnloadControlElements()
        {
            recordController.btnRecord.Click -= BtnRecord_Click;
            recordController.btnStop.Click -= BtnStop_Click;
            recordController.fsDestFile.searchButton.Click -= SearchButton_Click;

            replayController.btnPlay.Click -= BtnReplay_Click;
            replayController.btnPause.Click -= BtnReplayPause_Click;
            replayController.btnSpeedUp.Click -= BtnReplaySpeedUp_Click;
            replayController.btnSpeedDown.Click -= BtnReplaySpeedDown_Click;
            replayController.btnStop.Click -= BtnReplayStop_Click;
            replayController.btnEndless.Click -= BtnEndless_Click;
            replayController.btnRunToPos.Click -= BtnRunToPos_Click;
            replayController.btnRunToEnd.Click -= BtnRunToEnd_Click;
            replayController.sliderReplay.ValueChanged -= SliderReplay_ValueChanged;
            replayController.btnSilderLeft.Click -= BtnSilderLeftRight_Click;
            replayController.btnSilderRight.Click -= BtnSilderLeftRight_Click;
            replayController.fsReplayFile.searchButton.Click -= ReplaySearchButton_Click;
        }

        /// <summary>
        /// Empty; the Loaded handler calls it after the property-changed subscriptions and before
        /// the recorders and players are built.
        /// </summary>
        private void InitControlElements()
        {
        }

        /// <summary>
        /// Empty counterpart called from the Unloaded handler.
        /// </summary>
        private void DeinitControlElements()
        {
        }

        #endregion
        #region Control handler

        private void BtnRecord_Click(object sender, RoutedEventArgs e)
        {
            // OnRecordStart runs first because it builds the save/send and replay file lists from
            // the current recorder filenames and disables the replay grid before recording begins.
            OnRecordStart();
            cc.StartRecording();
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            // The end-of-recording work (OnRecordEnd) is not done here; it runs when cc raises
            // "Recording" and Recording is then false.
            cc.StopRecording();
        }

        private void BtnReplay_Click(object sender, RoutedEventArgs e)
        {
            // Save/send is disabled before replay starts; OnReplayEnd enables it again once cc
            // reports "Replaying" as false.
            OnReplayStart();
            cc.StartReplay();
        }

        private void BtnReplayPause_Click(object sender, RoutedEventArgs e)
        {
            cc.PauseReplay();
        }

        private void BtnReplaySpeedUp_Click(object sender, EventArgs e)
        {
            cc.ReplaySpeedUp();
        }

        private void BtnReplaySpeedDown_Click(object sender, EventArgs e)
        {
            cc.ReplaySpeedDown();
        }

        private void BtnReplayStop_Click(object sender, RoutedEventArgs e)
        {
            cc.StopReplay();
        }

        private void BtnEndless_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tb = sender as ToggleButton;
            // A null sender or an indeterminate (null) IsChecked both store false.
            cc.Settings.RepeatReplay = tb != null && tb.IsChecked.HasValue && tb.IsChecked.Value;
        }

        private void BtnRunToPos_Click(object sender, RoutedEventArgs e)
        {
            cc.RunToGivenTime();
        }

        private void BtnRunToEnd_Click(object sender, RoutedEventArgs e)
        {
            cc.RunToEnd();
        }

        /// <summary>
        /// The slider holds the replay position in tenths of a percent (see FileCurrentTime in
        /// FilePlayer_PropertyChanged). A rounded change of at most 10 in either direction is one
        /// step; for example 500 to 503 steps right. A larger change jumps to NewValue/10 percent;
        /// for example 500 to 750 jumps to 75. A change that rounds to 0 does nothing.
        /// Convert.ToInt32 rounds halves to even, so 755 gives 76 and 745 gives 74.
        /// </summary>
        private void SliderReplay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var activeFileReplay = GetFilePlayer(true);
            var difference = Convert.ToInt32(Math.Round(e.NewValue - e.OldValue));
            if (0 != difference)
            {
                if (10 >= difference && -10 <= difference)
                {
                    var right = (0 < difference);
                    cc.ReplayStepTo(activeFileReplay, right);
                }
                else
                {
                    cc.ReplayJumpTo(activeFileReplay, Convert.ToInt32(e.NewValue / 10));
                }
            }
        }

        private void BtnSilderLeftRight_Click(object sender, RoutedEventArgs e)
        {
            var files = GetFilePlayer(true);
            // Reference comparison with the right button; any other sender, including the left
            // button, steps left.
            var right = replayController.btnSilderRight == sender;
            cc.ReplayStepTo(files, right);
        }

        #endregion
        #region File Recorder

        /// <summary>
        /// Uses the save dialog of the first active recorder only; with no active recorder nothing
        /// happens. The chosen name, stripped of its extension, becomes the shared
        /// DestinationFilename, which RecordCtrl_PropertyChanged then writes into every active
        /// recorder with that recorder's own extension. The name is applied only when
        /// DirUtil.CheckIfDirectoryExists accepts it.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            var recorders = GetFileRecorder(true);
            if (recorders.Count == 0)
            {
                return;
            }

            if (((IFileSink)recorders[0].SFModule).ChooseFileToSave())
            {
                string pathIncludingExtension = recorders[0].FileSinkSettings.NextRecordFileName;
                // Remove extension for RecordCtrl.DestinationFilename!
                string path = FileUtil.GetCompleteFileNameWithoutExtension(pathIncludingExtension);
                // Check if value is valid
                if (DirUtil.CheckIfDirectoryExists(path))
                {
                    recordCtrl.DestinationFilename = path;
                }
            }
        }

        private void LoadFileRecorderHandler()
        {
        }

        private void UnloadFileRecorderHandler()
        {
        }

        /// <summary>
        /// Calls DeinitFileRecorderHandler first so that a repeated Loaded does not add duplicate
        /// recorder views or leave old handlers attached. Only modules for which
        /// ModuleAsFileRecorder returns a controller get a view, and Init runs after the view is
        /// added. Once all are built, the shared destination name is resynced and the record panel
        /// learns whether any recorder is activated.
        /// </summary>
        private void InitFileRecorderHandler()
        {
            DeinitFileRecorderHandler();

            foreach (var module in ModuleManager.Instance.Modules)
            {
                // Supply UI a IFileRecorder2 type for our extensions!
                var fr = ModuleAsFileRecorder(module);
                if (fr != null)
                {
                    AddFileRecorderToUI(FileRecorders, fr);
                    fr.Init();
                }
            }
            ResyncDestinationFilename();

            recordCtrl.AnyRecorderActivated = IsAnyRecorderActivated;
        }

        private void DeinitFileRecorderHandler()
        {
            // Each controller is unsubscribed before Deinit, and the children are then cleared, so
            // GetFileRecorder returns an empty list until the next Init.
            foreach (var fileRecorder in FileRecorders.Children)
            {
                var ctrl = (fileRecorder as FileRecorder)?.DataContext as IFileRecorder2;
                if (ctrl != null)
                {
                    ctrl.PropertyChanged -= FileRecorder_PropertyChanged;
                    ctrl.Deinit();
                }
            }
            FileRecorders.Children.Clear();
        }

        /// <summary>
        /// Takes the base name (extension removed) shared by all active recorders. For example
        /// "C:\r\a.xyz" and "C:\r\a.abc" give "C:\r\a". If any two differ, or no recorder is
        /// active, DestinationFilename is left unchanged.
        /// </summary>
        private void ResyncDestinationFilename()
        {
            var active = GetFileRecorder(true);
            string tmp = null;
            foreach (var fr in active)
            {
                string cand = FileUtil.GetCompleteFileNameWithoutExtension(fr.FileName);
                if (tmp == null)
                { 
                    tmp = cand; 
                }
                else if (tmp != cand)
                {
                    tmp = null;
                    break;
                }
            }
            if (tmp == null)
            {
                return;
            }
            recordCtrl.DestinationFilename = tmp;
        }

        /// <summary>
        /// IFileSink interface properties are used to display a handler UI
        /// </summary>
        internal void SyncWithSink()
        {
            // Off the UI thread it posts itself with BeginInvoke and returns at once, so a
            // background caller does not wait for the sync.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { SyncWithSink(); }));
                return;
            }

            foreach (var fileRecorder in FileRecorders.Children)
            {
                var ctrl = (fileRecorder as FileRecorder)?.DataContext as IFileRecorder2;
                if (ctrl != null)
                {
                    ctrl.SyncWithSink();
                }
            }
        }

        /// <summary>
        /// Returns a read-only shallow copy of all recorders
        /// Use this to prevent InvalidOperationException from multi threaded modification (iteration/modification)
        /// </summary>
        /// <param name="activeOnly">if true, return only the active ones</param>
        /// <returns>shallow copy of the recorders as read only</returns>
        internal IList<IFileRecorder2> GetFileRecorder(bool activeOnly = false)
        {
            // Off the UI thread, Dispatcher.Invoke runs the list build synchronously on the UI
            // thread so that the caller still gets a result. Each call returns a new list, so
            // callers can iterate it while FileRecorders.Children changes. Unlike GetFilePlayer2,
            // the default here returns inactive recorders too.
            if (!Dispatcher.CheckAccess())
            {
                var del = new BoolParmDelegate(GetFileRecorderInvoked);
                var dis = Dispatcher.Invoke(del, new object[] { activeOnly });
                var ret = dis as IList<IFileRecorder2>;
                return ret;
            }

            return GetFileRecorderInvoked(activeOnly);
        }

        /// <summary>
        /// Typed delegate for the Dispatcher.Invoke call above; its List result comes back as
        /// object and is cast to IList.
        /// </summary>
        private delegate List<IFileRecorder2> BoolParmDelegate(bool activeOnly);
        internal List<IFileRecorder2> GetFileRecorderInvoked(bool activeOnly = false)
        {
            var list = new List<IFileRecorder2>();
            // Children that are not FileRecorder views, or whose DataContext is not an
            // IFileRecorder2, are skipped.
            foreach (var fileRecorder in FileRecorders.Children)
            {
                var ctrl = (fileRecorder as FileRecorder)?.DataContext as IFileRecorder2;
                if (ctrl != null)
                {
                    if (!activeOnly || ctrl.Activated)
                    {
                        list.Add(ctrl);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// A fresh FileRecorderCtrl is offered to cc.PrepareModuleAsFileRecorder; if it is
        /// rejected, the controller is dropped without any subscription. SyncWithSink runs before
        /// the PropertyChanged subscription, so changes raised by that first sync do not reach
        /// FileRecorder_PropertyChanged.
        /// </summary>
        private IFileRecorder2 ModuleAsFileRecorder(SmartFrameModule module)
        {
            var fwc = new FileRecorderCtrl();
            if (!cc.PrepareModuleAsFileRecorder(module, fwc))
            {
                return null;
            }
            fwc.SyncWithSink();
            fwc.PropertyChanged += FileRecorder_PropertyChanged;
            return fwc;
        }

        /// <summary>
        /// The controller is set as the view's DataContext, which is how GetFileRecorderInvoked,
        /// SyncWithSink and DeinitFileRecorderHandler find it again.
        /// </summary>
        private void AddFileRecorderToUI(StackPanel list, IFileRecorder2 fileRecorder)
        {
            var fileRecorderDialog = new FileRecorder();
            fileRecorderDialog.DataContext = fileRecorder;
            FileRecorders.Children.Add(fileRecorderDialog);
        }

        /// <summary>
        /// "Activated" refreshes the panel's any-activated flag, and "FileName" resyncs the shared
        /// destination. "RecordState" picks one of three states: red "running" when recording and
        /// at least one active recorder is in RecordLoop, orange "prepare" when recording but none
        /// is, and gray with empty text otherwise. The dot colour is posted through the ellipse's
        /// Dispatcher because the event can arrive off the UI thread.
        /// </summary>
        private void FileRecorder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Activated")
            {
                recordCtrl.AnyRecorderActivated = IsAnyRecorderActivated;
            }
            else if (e.PropertyName == "RecordState")
            {
                recordCtrl.AnyRecorderActivated = IsAnyRecorderActivated;
                var btnRecordDot = recordController.ellipseRecording;
                if (AnyActivatedRecorderRunning)
                {
                    recordCtrl.RecordingState = Properties.Resources.str_RecStateRunning;
                    btnRecordDot.Dispatcher.BeginInvoke((Action)(() => { btnRecordDot.Fill = Brushes.Red; }));
                }
                else if (cc.Recording)
                {
                    recordCtrl.RecordingState = Properties.Resources.str_RecStatePrepare;
                    btnRecordDot.Dispatcher.BeginInvoke((Action)(() => { btnRecordDot.Fill = Brushes.Orange; }));
                }
                else
                {
                    recordCtrl.RecordingState = string.Empty;
                    btnRecordDot.Dispatcher.BeginInvoke((Action)(() => { btnRecordDot.Fill = Brushes.Gray; }));
                }
            }
            else if (e.PropertyName == "FileName")
            {
                ResyncDestinationFilename();
            }
        }

        /// <summary>
        /// Checks if the user has ticked at least one recorder extension.
        /// </summary>
        internal bool IsAnyRecorderActivated
        {
            get
            {
                // May go through Dispatcher.Invoke when read off the UI thread (see
                // GetFileRecorder).
                var active = GetFileRecorder(true);
                return 0 < active.Count;
            }
        }

        /// <summary>
        /// Checks if at least one activated recorder extension is running.
        /// </summary>
        internal bool AnyActivatedRecorderRunning
        {
            get
            {
                // The && short-circuits, so the recorder list is not built while cc is not
                // recording.
                return cc.Recording && 0 < CountModulState(GetFileRecorder(true), RecordStates.RecordLoop);
            }
        }

        /// <summary>
        /// Returns the number of active recorders where RecordState == given state
        /// </summary>
        /// <param name="active">list of active recorders</param>
        /// <param name="state">state to match</param>
        /// <returns>number of active recorders in given state</returns>
        internal int CountModulState(IList<IFileRecorder2> active, RecordStates state)
        {
            // An empty list gives 0.
            int cnt = 0;
            foreach (var fr in active)
            {
                if (fr.RecordState == state)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        #endregion
        #region File Player

        /// <summary>
        /// Replay counterpart of SearchButton_Click, using the open dialog of the first active
        /// player. FileList is cleared before the new SourceFilename is set, so the following
        /// ValidateReplayFilelist scans the directory again instead of returning early with the old
        /// list.
        /// </summary>
        private void ReplaySearchButton_Click(object sender, RoutedEventArgs e)
        {
            var players = GetFilePlayer2(true);
            if (players.Count == 0)
            {
                return;
            }

            if (((IFileSource)players[0].SFModule).ChooseFileToReplay())
            {
                string pathIncludingExtension = players[0].FileSourceSettings.FileName;
                // Remove extension for ReplayCtrl.SourceFilename!
                string path = FileUtil.GetCompleteFileNameWithoutExtension(pathIncludingExtension);
                // Check if value is valid
                if (DirUtil.CheckIfDirectoryExists(path))
                {
                    replayCtrl.FileList = null;
                    replayCtrl.SourceFilename = path;
                }
            }
        }

        private void LoadFilePlayerHandler()
        {
            // CAN routing settings button; removed again in UnloadFilePlayerHandler.
            replayController.btnCANRoutingSettings.Click += BtnCANRoutingSettings_Click;
        }

        private void UnloadFilePlayerHandler()
        {
            replayController.btnCANRoutingSettings.Click -= BtnCANRoutingSettings_Click;
        }

        /// <summary>
        /// Same rebuild pattern as InitFileRecorderHandler. After the players exist, it also
        /// refreshes the routing status, speed button enablement and repeat toggle, because all
        /// three depend on the active players or on cc settings.
        /// </summary>
        private void InitFilePlayerHandler()
        {
            DeinitFilePlayerHandler();

            foreach (var module in ModuleManager.Instance.Modules)
            {
                // Supply UI a IFilePlayer2 type for our extensions!
                var fp = ModuleAsFilePlayer(module);
                if (fp != null)
                {
                    AddFilePlayerToUI(FilePlayers, fp);
                    fp.Init();
                }
            }
            ResyncSourceFilename();

            UpdateAutoRoute();
            UpdateReplaySpeedButtons();
            UpdateReplayRepeatButton();

            replayCtrl.AnyPlayerActivated = IsAnyPlayerActivated;
        }

        private void DeinitFilePlayerHandler()
        {
            foreach (var filePlayer in FilePlayers.Children)
            {
                var ctrl = (filePlayer as FilePlayer)?.DataContext as IFilePlayer2;
                if (ctrl != null)
                {
                    ctrl.PropertyChanged -= FilePlayer_PropertyChanged;
                    ctrl.Deinit();
                }
            }
            FilePlayers.Children.Clear();
        }

        /// <summary>
        /// Same agreement rule as ResyncDestinationFilename. Setting SourceFilename makes
        /// ReplayCtrl_PropertyChanged rebuild the file lists and reopen the files.
        /// </summary>
        private void ResyncSourceFilename()
        {
            var active = GetFilePlayer2(true);
            string tmp = null;
            foreach (var fp in active)
            {
                string cand = FileUtil.GetCompleteFileNameWithoutExtension(fp.FileName);
                if (tmp == null)
                {
                    tmp = cand;
                }
                else if (tmp != cand)
                {
                    tmp = null;
                    break;
                }
            }
            if (tmp == null)
            {
                return;
            }
            replayCtrl.SourceFilename = tmp;
        }


        /// <summary>
        /// IFileSource interface properties are used to display a handler UI
        /// </summary>
        internal void SyncWithSource()
        {
            // Off the UI thread it posts itself and returns. After every player has synced,
            // CheckSourceRestart decides whether a replay that has run out must be restarted or
            // stopped.
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => { SyncWithSource(); }));
                return;
            }

            foreach (var filePlayer in FilePlayers.Children)
            {
                var ctrl = (filePlayer as FilePlayer)?.DataContext as IFilePlayer2;
                if (ctrl != null)
                {
                    ctrl.SyncWithSource();
                }
            }
            CheckSourceRestart();
        }

        /// <summary>
        /// Acts only during a continuous replay; paused step mode and a stopped core return at
        /// once. The replay counts as finished when no active player is in a playing state. An
        /// empty active list also counts as finished. Example: two players, one still playing, do
        /// nothing; both done, RepeatReplay on and no player in error, replay restarts through
        /// BtnReplay_Click; any error, or repeat off, stops it.
        /// </summary>
        internal void CheckSourceRestart()
        {
            if (!cc.Replaying)
            {
                return;
            }
            if (cc.IsStepMode)
            {
                return;
            }

            bool allStopped = true;
            bool anyError = false;
            var active = GetFilePlayer2(true);
            foreach (var fp in active)
            {
                var fmp = fp as IFilePlayer;
                if (ReplayStateHelper.IsPlaying(fmp.ReplayState))
                {
                    allStopped = false;
                }
                if (ReplayStateHelper.IsError(fmp.ReplayState))
                {
                    anyError = true;
                }
            }
            if (allStopped)
            {
                if (cc.Settings.RepeatReplay && !anyError)
                {
                    BtnReplay_Click(null, null);
                }
                else
                {
                    BtnReplayStop_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Reads FilePlayers.Children on the calling thread; unlike GetFileRecorder, there is no
        /// Dispatcher marshaling. Children whose DataContext is not an IFilePlayer2 are skipped.
        /// </summary>
        internal IList<IFilePlayer2> GetFilePlayer2(bool activeOnly = true)
        {
            var list = new List<IFilePlayer2>();
            foreach (var filePlayer in FilePlayers.Children)
            {
                var ctrl = (filePlayer as FilePlayer)?.DataContext as IFilePlayer2;
                if (ctrl != null)
                {
                    if (!activeOnly || ctrl.Activated)
                    {
                        list.Add(ctrl);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same filter as GetFilePlayer2 but returns the IFilePlayer view of each controller, which
        /// is the type that ReplayStepTo and ReplayJumpTo take.
        /// </summary>
        internal IList<IFilePlayer> GetFilePlayer(bool activeOnly = true)
        {
            var list = new List<IFilePlayer>();
            foreach (var filePlayer in FilePlayers.Children)
            {
                var ctrl = (filePlayer as FilePlayer)?.DataContext as IFilePlayer;
                if (ctrl != null)
                {
                    if (!activeOnly || ctrl.Activated)
                    {
                        list.Add(ctrl);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Same pattern as ModuleAsFileRecorder: rejected modules yield null, and the first
        /// SyncWithSource runs before the PropertyChanged subscription.
        /// </summary>
        private IFilePlayer2 ModuleAsFilePlayer(SmartFrameModule module)
        {
            var fpc = new FilePlayerCtrl();
            if (!cc.PrepareModuleAsFilePlayer(module, fpc))
            {
                return null;
            }
            fpc.SyncWithSource();
            fpc.PropertyChanged += FilePlayer_PropertyChanged;
            return fpc;
        }

        /// <summary>
        /// The controller becomes the view's DataContext; the GetFilePlayer methods read it back
        /// from there.
        /// </summary>
        private void AddFilePlayerToUI(StackPanel list, IFilePlayer2 filePLayer)
        {
            var fileRecorderDialog = new FilePlayer();
            fileRecorderDialog.DataContext = filePLayer;
            FilePlayers.Children.Add(fileRecorderDialog);
        }

        /// <summary>
        /// Handles each player property change. "ReplayState" changes go through a single Delayer
        /// created on the first such change (200 as first argument); each change calls Start, and
        /// its callback posts UpdateReplayState to the UI thread. "FileName" resyncs the shared
        /// source name first and then posts a routing refresh, since the routing table depends on
        /// the opened file.
        /// </summary>
        private void FilePlayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Activated")
            {
                replayCtrl.AnyPlayerActivated = IsAnyPlayerActivated;
            }
            else if (e.PropertyName == "ReplayState")
            {
                if (delayer == null)
                {
                    delayer = new Delayer(200, this, (o) =>
                    {
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            UpdateReplayState();
                        }));
                    });
                }
                delayer.Start();
            }
            else if (e.PropertyName == "FileName")
            {
                ResyncSourceFilename();
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateAutoRoute();
                }));
            }
            else if (e.PropertyName == "AutoRouter")
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateAutoRoute();
                }));
            }
            else if (e.PropertyName == "RouteDefinitions")
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    UpdateAutoRoute();
                }));
            }
            else if (e.PropertyName == "FileCurrentTime")
            {
                // Only players whose file length is above zero and whose source has Syncronize set
                // move the slider. The percent is scaled by 10 to slider units, so 42 % gives 420.
                var fmp = sender as IFilePlayer;
                var fm = fmp as IFileModule;
                if (0 < fm.FileLengthTime)
                {
                    var fileSource = fmp.FileSourceModule as IFileSource;
                    if (fileSource.Syncronize)
                    {
                        int sliderPos = fileSource.FileCurrentPercent * 10;
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            UpdateReplayPosition(sliderPos);
                        }));
                    }
                }
            }
        }

        #region Controller Handler

        /// <summary>
        /// Priority order: paused (blue) beats running (black), which beats prepare (orange), else
        /// gray with empty text. Example: replaying while one active player is not in PlayForward
        /// shows prepare. Runs on the UI thread because it is only reached through posted
        /// delegates.
        /// </summary>
        private void UpdateReplayState()
        {
            replayCtrl.AnyPlayerActivated = IsAnyPlayerActivated;

            var btnPlayStateDot = replayController.ellipsePlaying;
            if (cc.Pausing)
            {
                replayCtrl.ReplayState = Properties.Resources.str_PlayStatePaused;
                btnPlayStateDot.Fill = Brushes.Blue;
            }
            else if (AllActivatedPlayerRunning)
            {
                replayCtrl.ReplayState = Properties.Resources.str_PlayStateRunning;
                btnPlayStateDot.Fill = Brushes.Black;
            }
            else if (cc.Replaying)
            {
                replayCtrl.ReplayState = Properties.Resources.str_PlayStatePrepare;
                btnPlayStateDot.Fill = Brushes.Orange;
            }
            else
            {
                replayCtrl.ReplayState = string.Empty;
                btnPlayStateDot.Fill = Brushes.Gray;
            }

            replayCtrl.ccState = true; // force update
        }

        /// <summary>
        /// Checks if the user has ticked at least one player extension.
        /// </summary>
        internal bool IsAnyPlayerActivated
        {
            get
            {
                var active = GetFilePlayer2(true);
                return 0 < active.Count;
            }
        }

        /// <summary>
        /// Checks if all activated player extensions are running.
        /// </summary>
        internal bool AllActivatedPlayerRunning
        {
            get
            {
                // CheckModulState returns true for an empty list, so with no active players,
                // replaying alone counts as running.
                return cc.Replaying && CheckModulState(GetFilePlayer2(true), ReplayStates.PlayForward);
            }
        }

        /// <summary>
        /// Returns true, if all active modules are in the given replay state
        /// </summary>
        /// <param name="active">list of active modules</param>
        /// <param name="state">state to match</param>
        /// <returns>true/false</returns>
        internal bool CheckModulState(IList<IFilePlayer2> active, ReplayStates state)
        {
            // Returns false at the first player in another state; an empty list returns true.
            foreach (var filePlayer in active)
            {
                if ((filePlayer as IFilePlayer).ReplayState != state)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the first active player whose source implements ICANChannelRouting is used; with
        /// none, or with routing off, the status stays gray "off". Manual is green. In auto mode an
        /// empty table shows orange "waiting", one-by-one or an exact mapping is green, and
        /// anything else is orange "needs validation". An exact mapping shows its first pair; for
        /// example (1,2) gives "CH1 =&gt; CH2".
        /// </summary>
        internal void UpdateAutoRoute()
        {
            var routingStateColor = Brushes.Gray;
            var routingStateTxt = Properties.Resources.str_CANRoutingOff;
            var routingStateTT = "";

            var ctr = FindCANChannelRouter();
            if (ctr != null && ctr.AutoRouting != AutoRouteMode.Off)
            {
                var lst = ctr.RoutingTbl;
                if (ctr.AutoRouting == AutoRouteMode.Manual)
                {
                    routingStateColor = Brushes.Green;
                    routingStateTxt = Properties.Resources.str_CANRoutingManual;
                }
                else
                {
                    // Auto Routing
                    if (CANChannelRoutingHelper.NoRouting(lst))
                    {
                        routingStateColor = Brushes.Orange;
                        routingStateTxt = Properties.Resources.str_CANRoutingWait4Replay;
                    }
                    else if (CANChannelRoutingHelper.Is1By1Routing(lst))
                    {
                        routingStateColor = Brushes.Green;
                        routingStateTxt = Properties.Resources.str_CANRoutingOneByOne;
                    }
                    else if (CANChannelRoutingHelper.IsExactMapping(lst))
                    {
                        routingStateColor = Brushes.Green;
                        routingStateTxt = $"CH{lst[0].Item1} => CH{lst[0].Item2}";
                    }
                    else
                    {
                        routingStateColor = Brushes.Orange;
                        routingStateTxt = Properties.Resources.str_CANRoutingNeedValidation;
                    }
                }

                // Builds the tooltip with one line per table pair, showing a negative channel as a
                // dash; for example (3,-1) gives "CH3 => -". If the table adds no lines, the
                // tooltip falls back to the status text.
                foreach (Tuple<int, int> tp in lst)
                {
                    if (!string.IsNullOrWhiteSpace(routingStateTT))
                    {
                        routingStateTT += "\n";
                    }
                    string recChannel = 0 <= tp.Item1 ? $"CH{tp.Item1}" : "   -   ";
                    string repChannel = 0 <= tp.Item2 ? $"CH{tp.Item2}" : "-";
                    routingStateTT += recChannel + " => " + repChannel;
                }
            }

            replayCtrl.RoutingStateColor = routingStateColor;
            replayCtrl.RoutingStateTxt = routingStateTxt;
            replayCtrl.RoutingStateTT = string.IsNullOrEmpty(routingStateTT) ? routingStateTxt : routingStateTT;
        }

        /// <summary>
        /// Returns the first match in FilePlayers order, or null.
        /// </summary>
        private ICANChannelRouting FindCANChannelRouter()
        {
            var active = GetFilePlayer2(true);
            foreach (var fp in active)
            {
                if ((fp as IFilePlayer).FileSourceModule is ICANChannelRouting)
                {
                    return (fp as IFilePlayer).FileSourceModule as ICANChannelRouting;
                }
            }
            return null;
        }

        #region Configuration Handler

        /// <summary>
        /// Does nothing unless the router is a FileSourceModule. A replaying or paused replay is
        /// stopped while the settings dialog is open and started again afterwards; a paused replay
        /// therefore resumes as a fresh start, not paused. Any exception ends the handler without
        /// further steps.
        /// </summary>
        private void BtnCANRoutingSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var can = FindCANChannelRouter() as FileSourceModule;
                if (can != null)
                {
                    bool replaying = cc.Replaying || cc.Pausing;
                    if (replaying)
                    {
                        BtnReplayStop_Click(null, null);
                    }
                    ModuleManager.Instance.ShowPropertyGridDialog(can.Settings);
                    if (replaying)
                    {
                        BtnReplay_Click(null, null);
                    }
                }
            }
            catch { }
        }

        #endregion

        #endregion

        #region Ctrl Bar Replay Speed

        /// <summary>
        /// After a speed change, every active player's source jumps to the synchronised time; this
        /// runs before the buttons are updated.
        /// </summary>
        private void OnCommitReplaySpeedUpDown()
        {
            var active = GetFilePlayer2(true);
            foreach (var fp in active)
            {
                (fp.FileSourceModule as FileSourceModule).JumpToTimeSyncron();
            }
        }

        /// <summary>
        /// The state passed to the modules is PlayForward while replaying, else Paused while
        /// pausing, else Stopped. Each button stays enabled only if every active module allows that
        /// change, so with no active players both are enabled. A rate of 1.5 is shown as "150.0%",
        /// formatted in the current culture.
        /// </summary>
        private void UpdateReplaySpeedButtons()
        {
            var state = cc.Replaying ? ReplayStates.PlayForward :
                        cc.Pausing ? ReplayStates.Paused : ReplayStates.Stopped;

            var active = GetFilePlayer2(true);
            var speedDownActive = true;
            var speedUpActive = true;
            float speedRate = cc.ReplaySpeedRate;
            foreach (var player in active)
            {
                IVolatilePlaySpeed fsm = (FileSourceModule)player.FileSourceModule;
                if (fsm != null)
                {
                    speedDownActive &= fsm.EnableChangeDown(speedRate, state);
                    speedUpActive &= fsm.EnableChangeUp(speedRate, state);
                }
            }

            replayController.btnSpeedUp.IsEnabled = speedUpActive;
            replayController.btnSpeedDown.IsEnabled = speedDownActive;
            replayController.btnSpeedUp.ToolTip = cc.ReplaySpeedInfo(true);
            replayController.btnSpeedDown.ToolTip = cc.ReplaySpeedInfo(false);
            replayCtrl.ReplaySpeedRate = (cc.ReplaySpeedRate * 100f).ToString("F1") + "%";
        }

        /// <summary>
        /// Sets the toggle and tooltip from cc.Settings.RepeatReplay. The Checked handler is
        /// detached around the IsChecked assignment and attached afterwards, so the assignment
        /// itself raises no Checked call into BtnEndless_Click.
        /// </summary>
        private void UpdateReplayRepeatButton()
        {
            replayController.btnEndless.Checked -= BtnEndless_Click;
            replayController.btnEndless.IsChecked = cc.Settings.RepeatReplay;
            replayController.btnEndless.ToolTip = cc.Settings.RepeatReplay ? SmartFrame.App.Properties.Resources.Controller_Hover_RepeatOn : SmartFrame.App.Properties.Resources.Controller_Hover_RepeatOff; 
            replayController.btnEndless.Checked += BtnEndless_Click;
        }

        /// <summary>
        /// Positions outside the slider range, or equal to the current value, are ignored.
        /// ValueChanged is detached while the value is set, so positions that come from playback
        /// are not sent back to cc as step or jump commands.
        /// </summary>
        private void UpdateReplayPosition(int sliderPos)
        {
            var slider = replayController.sliderReplay;
            if (sliderPos >= slider.Minimum && sliderPos <= slider.Maximum && slider.Value != sliderPos)
            {
                slider.ValueChanged -= SliderReplay_ValueChanged;
                slider.Value = sliderPos;
                slider.ValueChanged += SliderReplay_ValueChanged;
            }
        }

        #endregion

        #endregion
        #endregion

        /// <summary>
        /// If InitializeComponent throws, the exception is swallowed and construction goes on. The
        /// view models are created after it because they need the XAML elements
        /// (saveSendController, recordController, replayController).
        /// </summary>
        public ControllerWPF()
        {
            cc = ControllerCore.Instance;

            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                e.ToString();
            }

            sscCtrl = new SaveSendCtrl(saveSendController);
            recordCtrl = new RecordCtrl();
            recordController.DataContext = recordCtrl;
            replayCtrl = new ReplayCtrl();
            replayController.DataContext = replayCtrl;

            //Events
            this.Loaded += ControllerWPF_Loaded;
            this.Unloaded += ControllerWPF_Unloaded;
        }

        #region Load/Unload Handling

        /// <summary>
        /// The order matters. Handlers are subscribed before the recorders and players are built.
        /// SyncWithRecordingSettings runs only after that, so its DestinationFilename is written
        /// into every active recorder by RecordCtrl_PropertyChanged. The radio Checked handlers are
        /// attached only after the saved section has been restored directly. Any exception skips
        /// the remaining steps.
        /// </summary>
        private void ControllerWPF_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IsTMC = ModuleManager.Instance.FindLoadedModule(typeof(IViewTMEMConfigurator)) != null;
                SetVideoViewState(true);

                LoadControlElements();
                LoadFileRecorderHandler();
                LoadFilePlayerHandler();

                DataCtrl = new ControllerDataContext(LastSelectedSection);

                recordCtrl.PropertyChanged += RecordCtrl_PropertyChanged;
                replayCtrl.PropertyChanged += ReplayCtrl_PropertyChanged;
                INotifyPropertyChanged ccProp = cc as INotifyPropertyChanged;
                if (ccProp != null)
                {
                    ccProp.PropertyChanged += ControllerCorePropertyChanged;
                }

                InitControlElements();
                InitFileRecorderHandler();
                InitFilePlayerHandler();

                sscCtrl.FileList = null;
                // Done by Record Start/Stop handler
                sscCtrl.SaveSendEnable = true;

                SyncWithRecordingSettings(cc.Settings);

                // Force button state update!
                recordCtrl.ccState = true;

                txtCommonInfo03.Text = string.Format(Properties.Resources.str_CommonInfo_03, Brand.SupportMailAddress);

                // Restore Selection
                switch (LastSelectedSection)
                {
                    // Only 0 restores the replay section; -1 (never saved) or any other value
                    // selects recording.
                    case 0: // REPLAY
                        SetReplayRecordSection(rbReplay, false);
                        break;
                    default: // RECORD
                        SetReplayRecordSection(rbRecording, true);
                        break;
                }

                rbRecording.Checked += RadioButtonRecord_Checked;
                rbReplay.Checked += RadioButtonReplay_Checked;
            }
            catch(Exception exc)
            {
                exc.ToString();
            }
        }

        /// <summary>
        /// Mirrors the Loaded steps roughly in reverse: it saves the selected section, tears down
        /// the players and recorders, detaches all handlers, clears the file lists, and hides the
        /// video window if this control showed it.
        /// </summary>
        private void ControllerWPF_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DataCtrl != null)
            {
                LastSelectedSection = DataCtrl.SelectedSection;
            }

            DeinitFilePlayerHandler();
            DeinitFileRecorderHandler();

            DeinitControlElements();

            INotifyPropertyChanged ccProp = cc as INotifyPropertyChanged;
            if (ccProp != null)
            {
                ccProp.PropertyChanged -= ControllerCorePropertyChanged;
            }

            rbRecording.Checked -= RadioButtonRecord_Checked;
            rbReplay.Checked -= RadioButtonReplay_Checked;

            recordCtrl.PropertyChanged -= RecordCtrl_PropertyChanged;
            replayCtrl.PropertyChanged -= ReplayCtrl_PropertyChanged;

            sscCtrl.FileList = null;
            replayCtrl.FileList = null;

            UnloadFilePlayerHandler();
            UnloadFileRecorderHandler();

            UnloadControlElements();

            RestoreVideoViewState();
        }

        public void Dispose()
        {
            // Runs the Unloaded steps directly; the handler does not read its sender or event
            // arguments.
            ControllerWPF_Unloaded(null, null);
        }

        #endregion

        #region Video View

        /// <summary>
        /// Looks at modules in ModuleManager order and stops at the first whose window is named
        /// "VideoForm". The window is shown only if it is hidden and hidden only if it is visible,
        /// and videoViewActivated is updated only when the state actually changes.
        /// </summary>
        private void SetVideoViewState(bool visible = true)
        {
            // Video Window
            foreach (var module in ModuleManager.Instance.Modules)
            {
                var vfm = module as ViewModule;
                if (vfm?.Window?.Name == "VideoForm")
                {
                    if (visible)
                    {
                        // Activate only, if deactivated
                        if (!vfm.Window.Visible)
                        {
                            ((DockContent)vfm.Window).Activate(true);
                            videoViewActivated = true;
                        }
                    }
                    else
                    {
                        // Passivate only if active
                        if (vfm.Window.Visible)
                        {
                            ((DockContent)vfm.Window).Hide();
                            videoViewActivated = false;
                        }
                    }
                    break;
                }
            }
        }

        private void RestoreVideoViewState()
        {
            if (videoViewActivated)
            {
                SetVideoViewState(false);
            }
        }

        #endregion

        #region File Management

        /// <summary>
        /// Gives every active recorder the shared base name with its own extension; for example
        /// "D:\rec\run1" and "abc" give "D:\rec\run1.abc". Path.ChangeExtension replaces whatever
        /// follows the last dot in the file name part.
        /// </summary>
        private void CommitDestinationFilename()
        {
            var recs = GetFileRecorder(true);
            foreach (var rec in recs)
            {
                (rec as IFileBase).FileName = Path.ChangeExtension(recordCtrl.DestinationFilename, rec.FileExtension);
            }
        }

        /// <summary>
        /// Returns early if a non-empty replay list already exists. Otherwise it gives every
        /// player, active or not, the source base name, then scans that directory for "base.*".
        /// Files whose extension an active player supports go into both the save/send and replay
        /// lists; files with one of otherExtensions go into save/send only. Extension matching is
        /// case-sensitive. An enumeration error keeps what was gathered before it. Both lists are
        /// assigned even when empty, and an empty replay list makes the next call scan again.
        /// </summary>
        private void ValidateReplayFilelist()
        {
            if (replayCtrl.FileList != null && 0 < replayCtrl.FileList.Count)
            {
                return;
            }

            var active = GetFilePlayer2(true);

            CommitDefaultFilename(replayCtrl.SourceFilename);

            var ssc = new Dictionary<string, long>();
            var rep = new List<string>();

            string dirnameIncludingFilename = replayCtrl.SourceFilename;
            string dirname = Path.GetDirectoryName(dirnameIncludingFilename);
            if (DirUtil.CheckIfDirectoryExists(dirname))
            {
                string filename = Path.GetFileName(dirnameIncludingFilename);
                filename = Path.ChangeExtension(filename, ".*");
                try
                {
                    var files = Directory.EnumerateFiles(dirname, filename, SearchOption.TopDirectoryOnly);
                    foreach (var file in files)
                    {
                        var ext = FileUtil.GetExtensionWithoutDot(file);
                        var smfile = FindPlayer4Extension(active, ext);
                        if (smfile != null)
                        {
                            // Implies recording extension!
                            AddOnce(ssc, file);
                            AddOnce(rep, file);
                        }
                        else if (0 <= otherExtensions.IndexOf(ext))
                        {
                            // AVI, VID, A2L,XML,... from other modules
                            AddOnce(ssc, file);
                        }
                    }
                }
                catch {}
            }

            sscCtrl.FileList = ssc;
            replayCtrl.FileList = rep;

            sscCtrl.ValidateFileList();
        }

        /// <summary>
        /// Includes inactive players as well (activeOnly false), so switching a player on later
        /// already finds a matching name.
        /// </summary>
        private void CommitDefaultFilename(string path)
        {
            var files = GetFilePlayer2(false);
            foreach (var file in files)
            {
                (file as IFileBase).FileName = Path.ChangeExtension(path, file.FileExtension);
            }
        }

        /// <summary>
        /// Iterates a copy of FileList. Files ending in "vid" are skipped. Each remaining file goes
        /// to the first active player that lists its extension, which is given the name and opens
        /// the file. The final SyncWithSource can then restart or stop a running replay.
        /// </summary>
        private void CommitSourceFilename()
        {
            var active = GetFilePlayer2(true);
            foreach (var file in replayCtrl.FileList.ToArray())
            {
                string ext = FileUtil.GetExtensionWithoutDot(file);
                if ("vid" == ext) continue;

                var fp = FindPlayer4Extension(active, ext);
                if (fp != null)
                {
                    fp.FileName = file;
                    ((fp as IFilePlayer2).FileSourceModule as IFileSource).OpenChoosenFiles(new[] { file });
                }
            }

            SyncWithSource();
        }

        /// <summary>
        /// First active player, in FilePlayers order, that lists ext exactly (case-sensitive); null
        /// if none.
        /// </summary>
        private IFileModule FindPlayer4Extension(IList<IFilePlayer2> active, string ext)
        {
            foreach (var fp in active)
            {
                var fm = fp as IFileModule;
                foreach (var fe in fm.FileExtensions)
                {
                    if (fe == ext)
                    {
                        return fm;
                    }
                }
            }
            return null;
        }

        #endregion

        #region Record/Replay Switch

        /// <summary>
        /// gridRecord.IsEnabled doubles as the current-mode flag, so checking the button of the
        /// section already active does nothing.
        /// </summary>
        private void RadioButtonRecord_Checked(object sender, RoutedEventArgs e)
        {
            if (gridRecord.IsEnabled) return;
            SetReplayRecordSection(sender as RadioButton, true);
        }

        private void RadioButtonReplay_Checked(object sender, RoutedEventArgs e)
        {
            if (!gridRecord.IsEnabled) return;
            SetReplayRecordSection(sender as RadioButton, false);
        }

        /// <summary>
        /// The two grids are always set opposite to each other. The video and monitoring update is
        /// posted through the button's Dispatcher, so a null button queues no update.
        /// </summary>
        private void SetReplayRecordSection(RadioButton b, bool isRecordMode)
        {
            gridRecord.IsEnabled = isRecordMode;
            gridReplay.IsEnabled = !isRecordMode;

            b?.Dispatcher.BeginInvoke((Action)(() =>
            {
                UpdateVideoView();
            }));
        }

        /// <summary>
        /// The core handler is detached while the section is selected and monitoring is started or
        /// stopped, so the property changes these calls raise are not handled one by one. After the
        /// handler is reattached, one synthetic "_RecPlayButtonStateUpdate_" forces both panels to
        /// refresh. Record mode makes sure monitoring runs, and replay mode makes sure it does not.
        /// </summary>
        private void UpdateVideoView()
        {
            INotifyPropertyChanged ccProp = cc as INotifyPropertyChanged;
            if (ccProp != null)
            {
                ccProp.PropertyChanged -= ControllerCorePropertyChanged;
            }

            int sel = DataCtrl.SelectedSection;

            cc.SelectSection(sel);

            if (gridRecord.IsEnabled && !cc.Monitoring)
            {
                cc.StartMonitoring();
            }

            if (gridReplay.IsEnabled && cc.Monitoring)
            {
                cc.StopMonitoring();
            }

            if (ccProp != null)
            {
                ccProp.PropertyChanged += ControllerCorePropertyChanged; // registering again!
            }

            ControllerCorePropertyChanged(null, new PropertyChangedEventArgs("_RecPlayButtonStateUpdate_"));
        }

        /// <summary>
        /// Builds the lists that belong to this recording before it starts. Save/send gets every
        /// otherExtensions name beside the destination, then each active recorder's file; files new
        /// to that map also go to the replay list. An ".avi" or ".vid" file, in any letter case,
        /// also adds its partner extension to save/send only; for example "D:\rec\run1.avi" adds
        /// "D:\rec\run1.vid".
        /// </summary>
        private void OnRecordStart()
        {
            gridReplay.IsEnabled = false;

            // don't send unless there is something to receive ;)
            sscCtrl.SaveSendEnable = false;

            var ssc = new Dictionary<string, long>();
            var rep = new List<string>();

            if (!IsTMC)
            {
                // A desktop copy that fails (e.g. a locked destination) does not stop the recording.
                try { CreateTempDesktopFile(); } catch (Exception) { }
            }

            // Always included other extensions - even if they are not written.
            foreach(var oe in otherExtensions)
            {
                string path = Path.ChangeExtension(recordCtrl.DestinationFilename, oe);
                AddOnce(ssc, path);
            }

            var active = GetFileRecorder(true);
            foreach (var fr in active)
            {
                string path = fr.FileName;
                if (AddOnce(ssc, path))
                {
                    AddOnce(rep, path);

                    // Additionally take ownership about other extensions, e.g. avi - vid
                    var ext = Path.GetExtension(path).ToLower();
                    if (".avi" == ext)
                    {
                        AddOnce(ssc, FileUtil.GetCompleteFileNameWithoutExtension(path) + ".vid");
                    }
                    else if (".vid" == ext)
                    {
                        AddOnce(ssc, FileUtil.GetCompleteFileNameWithoutExtension(path) + ".avi");
                    }
                }
            }

            sscCtrl.FileList = ssc;
            replayCtrl.FileList = rep;
        }

        /// <summary>
        /// The dictionary value is always 0 here. Returns true only when the key was newly added,
        /// which OnRecordStart uses to skip duplicate recorder files.
        /// </summary>
        private bool AddOnce(Dictionary<string, long> dict, string str)
        {
            if (dict.ContainsKey(str))
            {
                return false;
            }
            dict.Add(str, 0);
            return true;
        }

        /// <summary>
        /// Linear, case-sensitive duplicate check; returns true only when str was appended.
        /// </summary>
        private bool AddOnce(List<string> list, string str)
        {
            if (0 <= list.IndexOf(str))
            {
                return false;
            }
            list.Add(str);
            return true;
        }

        private void OnRecordEnd()
        {
            // The destination name with its extension removed becomes the replay source name in
            // the overload below.
            string val = FileUtil.GetCompleteFileNameWithoutExtension(recordCtrl.DestinationFilename);
            OnRecordEnd(val);
        }

        /// <summary>
        /// Off the UI thread it posts itself and returns. Setting SourceFilename makes
        /// ReplayCtrl_PropertyChanged rebuild the replay lists from the new recording, and the
        /// replay grid is enabled again.
        /// </summary>
        private void OnRecordEnd(string lastRecoringFileName)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => 
                { 
                    OnRecordEnd(lastRecoringFileName); 
                }));
                return;
            }

            // Restore latest session 
            replayCtrl.SourceFilename = lastRecoringFileName;

            // Just to display state?
            sscCtrl.ValidateFileList();

            gridReplay.IsEnabled = true;

            // done by Rec End/Stop handler
            sscCtrl.SaveSendEnable = true;
        }

        private void OnReplayStart()
        {
            sscCtrl.SaveSendEnable = false;
        }

        /// <summary>
        /// Off the UI thread it posts itself; on the UI thread it enables save/send again after a
        /// replay ends.
        /// </summary>
        private void OnReplayEnd()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    OnReplayEnd();
                }));
                return;
            }
            sscCtrl.SaveSendEnable = true;
        }

        /// <summary>
        /// Returns null when the desktop file already is the destination; otherwise an existing
        /// file at the destination is overwritten. Example: "D:\rec\run1" with a desktop file
        /// "C:\cfg\main.abc" gives "D:\rec\run1.abc". An I/O exception here is caught in
        /// OnRecordStart, and recording starts without the desktop copy.
        /// </summary>
        private string CreateTempDesktopFile()
        {
            var path = SettingsManager.Instance.LoadDesktopFilePath;
            var dest = Path.ChangeExtension(recordCtrl.DestinationFilename, Path.GetExtension(path));
            if (path == dest)
            {
                // Nothing to do;
                return null;
            }
            // File.Copy without the overwrite flag throws when the destination exists, so an
            // existing file is deleted first.
            if (File.Exists(dest))
            {
                File.Delete(dest);
            }
            File.Copy(path, dest);
            return dest;
        }

        #endregion

        /// <summary>
        /// A null settings object changes nothing. The record folder is combined with the
        /// continuous file name; when DirUtil.CheckIfDirectoryExists rejects that path, the
        /// directory of the executing assembly is used instead. The result reaches every active
        /// recorder through RecordCtrl_PropertyChanged.
        /// </summary>
        private void SyncWithRecordingSettings(ControllerSettingsNew cs)
        {
            if (cs == null)
            {
                return;
            }

            var path = Path.Combine(cs.RecordFileFolder, cs.ContinuousRecordFileName);
            if (!DirUtil.CheckIfDirectoryExists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), cs.ContinuousRecordFileName);
            }
            recordCtrl.DestinationFilename = path;
        }

        /// <summary>
        /// A new DestinationFilename is shown in the input box and written into every active
        /// recorder's FileName.
        /// </summary>
        private void RecordCtrl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("DestinationFilename" == e.PropertyName)
            {
                recordController.InternalSetInputFilename(recordCtrl.DestinationFilename);
                CommitDestinationFilename();
            }
        }


        /// <summary>
        /// Order matters: FileList is cleared first, so ValidateReplayFilelist scans the directory
        /// again, and only then are the found files handed to players in CommitSourceFilename.
        /// </summary>
        private void ReplayCtrl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("SourceFilename" == e.PropertyName)
            {
                replayCtrl.FileList = null; // DIRTY
                replayController.InternalSetInputFilename(replayCtrl.SourceFilename);
                ValidateReplayFilelist();
                CommitSourceFilename();
            }
        }

        /// <summary>
        /// Dispatches core property changes. "SettingsLoad" is ignored. Recording or Replaying
        /// turning false runs the end handler and then falls through to the forced button refresh.
        /// "RecordSettings" and "RepeatReplay" update local state and are then re-raised. Every
        /// name without its own case is re-raised as this control's PropertyChanged.
        /// </summary>
        private void ControllerCorePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SettingsLoad":
                    return; // skip handling
                case "SelectedSection":
                    if (DataCtrl != null)
                    {
                        DataCtrl.SelectedSection = cc.SelectedSection;
                    }
                    break;
                case "UpdateControllerControls":
                    SyncWithSource();
                    SyncWithSink();
                    break;
                case "Recording":
                    if (!cc.Recording)
                    {
                        OnRecordEnd();
                    }
                    goto case "_RecPlayButtonStateUpdate_";
                case "Replaying":
                    if (!cc.Replaying)
                    {
                        OnReplayEnd();
                    }
                    goto case "_RecPlayButtonStateUpdate_";
                case "Monitoring":
                case "Pausing":
                case "_RecPlayButtonStateUpdate_":
                    // Force sync
                    recordCtrl.ccState = true;
                    replayCtrl.ccState = true;
                    break;
                case "ReplaySpeedUp":
                case "ReplaySpeedDown":
                    OnCommitReplaySpeedUpDown();
                    UpdateReplaySpeedButtons();
                    break;
                case "ReplaySpeedRate":
                    // do nothing, called from UpdateReplaySpeedButtons
                    break;
                case "RecordSettings":
                    // A sender that is not a ControllerSettingsNew gives null, and
                    // SyncWithRecordingSettings then changes nothing.
                    SyncWithRecordingSettings(sender as ControllerSettingsNew);
                    goto default;
                case "RepeatReplay":
                    UpdateReplayRepeatButton();
                    goto default;
                default:
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        #region ViewModel

        /// <summary>
        /// Raised for core property names that ControllerCorePropertyChanged sends to default,
        /// including "RecordSettings" and "RepeatReplay".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Stored as spController.DataContext; it reads null while that context is not a
        /// ControllerDataContext, for example before the first Loaded.
        /// </summary>
        private ControllerDataContext DataCtrl
        {
            get { return spController.DataContext as ControllerDataContext; }
            set { spController.DataContext = value; }
        }

        /// <summary>
        /// Extensions of files written by other modules: OnRecordStart always adds them beside the
        /// destination to save/send, and ValidateReplayFilelist keeps matching files for save/send
        /// only, never for replay.
        /// </summary>
        private List<string> otherExtensions = new List<string>
        {
            SMSFiles.ENDING_TISF,
            SMSFiles.ENDING_SET,
            SMSFiles.ENDING_DESKTOP,
            SMSFiles.ENDING_NORVOLIN
        };

        #endregion ViewModel

    }
}
