using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.File;

namespace SmartFrame.App.Forms.Controller
{
    /// <summary>
    /// State and actions behind the Controller: monitoring of the hardware modules, recording by
    /// the file sinks and replay by the file sources. Every state change is reported through
    /// PropertyChanged under the name of the property.
    /// </summary>
    public class ControllerCore : ControllerCoreSMSComandHandling, IControllerCore, INotifyPropertyChanged
    {
        private static readonly float[] ReplaySpeedRates = { 0.0625f, 0.125f, 0.25f, 0.5f, 1f, 2f, 4f, 8f };
        private const int NormalSpeedIndex = 4;

        private static ControllerCore instance;

        private ControllerSettingsNew settings;
        private readonly Timer viewUpdateTimer = new Timer();
        private bool pausing;
        private bool replaying;
        private bool recording;
        private bool monitoring;
        private bool monitoringChangeTo;
        private int selectedSection;
        private int replaySpeedIndex = NormalSpeedIndex;
        private TimedRecordClass timedRecord;

        public static ControllerCore Instance => instance ?? (instance = new ControllerCore());

        private ControllerCore()
        {
            viewUpdateTimer.Interval = 200;
            viewUpdateTimer.Tick += ViewUpdateTimer_Tick;
            AddListener(SFCommandSwitch.StartTimedRecording);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Changes of the settings are passed on through PropertyChanged under their own names.
        /// </summary>
        public ControllerSettingsNew Settings
        {
            get
            {
                if (settings == null)
                {
                    Settings = new ControllerSettingsNew();
                }
                return settings;
            }
            set
            {
                if (settings != null)
                {
                    settings.PropertyChanged -= Settings_PropertyChanged;
                }
                settings = value;
                if (settings != null)
                {
                    settings.PropertyChanged += Settings_PropertyChanged;
                }
                NotifyPropertyChanged("SettingsLoad");
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Joins the core's command input to the command pins of the loaded modules.
        /// </summary>
        public void ConnectModules()
        {
            DisconnetModules();
            ConnectModules(ModuleManager.Instance.Modules.OfType<IIODataInterfaces>().ToList());
        }

        public void Shutdown()
        {
            StopTimer();
            StopReplay();
            StopRecording();
            StopMonitoring();
            DisconnetModules();
        }

        #region settings

        public bool IsEditSettingsEneabled => !Recording && !Replaying;

        public void EditAllSettings()
        {
            ModuleManager.Instance.ShowPropertyGridDialog(Settings);
        }

        public void EditRecordSettings()
        {
            EditAllSettings();
        }

        public void EditReplaySettings()
        {
            EditAllSettings();
        }

        #endregion

        #region players and recorders

        /// <summary>
        /// The player of a module: the module itself, or the one it embeds (File_Video).
        /// </summary>
        private static SmartFrameModule PlayerOf(SmartFrameModule module)
        {
            return (module as IFileSourceEmbedded)?.FileSourceModule ?? module;
        }

        public bool PrepareModuleAsFilePlayer(SmartFrameModule module, IFilePlayer filePlayer)
        {
            SmartFrameModule source = PlayerOf(module);
            FileSourceSettings sourceSettings = source.Settings as FileSourceSettings;
            if (!(source is IFileSource) || !(source is FileModule) || sourceSettings == null)
            {
                return false;
            }
            filePlayer.SFModule = module;
            filePlayer.FileSourceModule = source;
            filePlayer.FileSourceSettings = sourceSettings;
            filePlayer.ModuleName = sourceSettings.Name;
            filePlayer.FileName = ((FileModule)source).FileName;
            filePlayer.Activated = sourceSettings.PlayerActivated;
            return true;
        }

        public bool PrepareModuleAsFileRecorder(SmartFrameModule module, IFileRecorder fileRecorder)
        {
            FileSinkSettings sinkSettings = GetFileSinkSettings(module);
            SmartFrameModule sink = (module as IFileSinkEmbedded)?.FileSinkModule as SmartFrameModule ?? module;
            if (!(sink is IFileSink) || !(sink is FileModule) || sinkSettings == null)
            {
                return false;
            }
            fileRecorder.SFModule = module;
            fileRecorder.FileSinkModule = sink;
            fileRecorder.FileSinkSettings = sinkSettings;
            fileRecorder.ModuleName = sinkSettings.Name;
            fileRecorder.FileName = ((FileModule)sink).FileName;
            fileRecorder.Activated = sinkSettings.RecorderActivated;
            return true;
        }

        private IEnumerable<IFileSource> ActiveFileSources
        {
            get
            {
                return ModuleManager.Instance.Modules
                    .Where(m => m is IFileSource && (PlayerOf(m).Settings as FileSourceSettings)?.PlayerActivated == true)
                    .Cast<IFileSource>().ToList();
            }
        }

        private static IEnumerable<IFileSource> Sources(IList<IFilePlayer> players)
        {
            return players.Select(p => p.FileSourceModule as IFileSource).Where(s => s != null).ToList();
        }

        #endregion

        #region timer

        public void StartTimer()
        {
            viewUpdateTimer.Start();
        }

        public void StopTimer()
        {
            viewUpdateTimer.Stop();
        }

        /// <summary>
        /// While true the timer ticks do nothing.
        /// </summary>
        public bool SkipTimerActivity { get; set; }

        /// <summary>
        /// Slows the updates down while nothing runs.
        /// </summary>
        public void SetStandByTimer()
        {
            viewUpdateTimer.Interval = 1000;
        }

        /// <summary>
        /// Updates as often as monitoring and replay need.
        /// </summary>
        public void ActivateViewUpdateTimer()
        {
            viewUpdateTimer.Interval = 200;
            viewUpdateTimer.Start();
        }

        /// <summary>
        /// Starts the timer and reports every tick in the log at debug level.
        /// </summary>
        public void StartDebugTimer()
        {
            debugTimer = true;
            StartTimer();
        }

        private bool debugTimer;

        private void ViewUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (SkipTimerActivity)
            {
                return;
            }
            if (debugTimer)
            {
                LogManager.Log("Controller timer tick", SwitchLevel.Verbose);
            }
            foreach (IHWModule hwModule in GetHWModules())
            {
                hwModule.UpdateHWStatus();
            }
            ModuleManager.Instance.HWMonitor.UpdateView();
            foreach (SmartFrameModule module in ModuleManager.Instance.Modules)
            {
                (module as ViewModule)?.UpdateView();
            }
            NotifyPropertyChanged("UpdateControllerControls");
        }

        #endregion

        #region state

        public bool SelectSection(int sectionIdx)
        {
            selectedSection = sectionIdx;
            NotifyPropertyChanged(nameof(SelectedSection));
            return true;
        }

        public int SelectedSection => selectedSection;

        public bool Pausing
        {
            get { return pausing; }
            set { if (pausing != value) { pausing = value; NotifyPropertyChanged(nameof(Pausing)); } }
        }

        public bool Replaying
        {
            get { return replaying; }
            set { if (replaying != value) { replaying = value; NotifyPropertyChanged(nameof(Replaying)); } }
        }

        public bool Recording
        {
            get { return recording; }
            set { recording = value; NotifyPropertyChanged(nameof(Recording)); }
        }

        /// <summary>
        /// The monitoring state being switched to; equals Monitoring once the switch is done.
        /// </summary>
        public bool MonitoringChangeTo => monitoringChangeTo;

        public bool Monitoring
        {
            get { return monitoring; }
            set { if (monitoring != value) { monitoring = value; NotifyPropertyChanged(nameof(Monitoring)); } }
        }

        #endregion

        #region monitoring and recording

        /// <summary>
        /// Starts monitoring on every hardware module.
        /// </summary>
        public void StartMonitoring()
        {
            if (Monitoring)
            {
                return;
            }
            monitoringChangeTo = true;
            foreach (IHWModule hwModule in GetHWModules())
            {
                try
                {
                    hwModule.StartMonitoring();
                }
                catch (Exception exc)
                {
                    ErrorManager.Instance.HandleException(exc, SwitchLevel.Warning);
                }
            }
            Monitoring = true;
            ActivateViewUpdateTimer();
        }

        /// <summary>
        /// Stops a running recording, then monitoring on every hardware module.
        /// </summary>
        public void StopMonitoring()
        {
            if (!Monitoring)
            {
                return;
            }
            monitoringChangeTo = false;
            if (Recording)
            {
                StopRecording();
            }
            foreach (IHWModule hwModule in GetHWModules())
            {
                try
                {
                    hwModule.StopMonitoring();
                }
                catch (Exception exc)
                {
                    ErrorManager.Instance.HandleException(exc, SwitchLevel.Warning);
                }
            }
            Monitoring = false;
        }

        public DateTime RecordingStartAt { get; set; }

        /// <summary>
        /// Starts recording on every activated file sink that may start now.
        /// </summary>
        public void StartRecording()
        {
            StartRecordingIntern(null, GetActiveFileSinkModules(Monitoring));
        }

        public override void StartRecordingIntern(string fileName, List<IFileSink> activeModules)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                SetFileNameToModules(fileName, activeModules);
            }
            RecordingStartAt = DateTime.Now;
            foreach (IFileSink sink in activeModules)
            {
                IFileSink2 sink2 = sink as IFileSink2;
                if (sink2 == null || sink2.PreRecord())
                {
                    // The sink opens its file and prepares its buffers in the pre-record states
                    // (its worker waits in PreRecordDone); the record starts once that is done.
                    for (int i = 0; i < 200 && (sink.RecordState == RecordStates.PreRecordBegin || sink.RecordState == RecordStates.PreRecordLoop); i++)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    sink.StartRecord();
                }
            }
            Recording = activeModules.Count > 0;
        }

        public void StopRecording()
        {
            StopRecordingIntern();
        }

        public override void StopRecordingIntern()
        {
            foreach (IFileSink sink in GetFileSinkModules())
            {
                if (RecordStateHelper.IsRecording(sink.RecordState))
                {
                    sink.StopRecord();
                }
            }
            Recording = false;
        }

        /// <summary>
        /// StartTimedRecording: file name, delay till start and record duration in ms.
        /// </summary>
        protected override void OnHandleSFCommand(SFCommand command)
        {
            if (command.Command == SFCommandSwitch.StartTimedRecording &&
                command.ValidateParameter(typeof(string), typeof(long), typeof(long)) &&
                (timedRecord == null || timedRecord.BStopFunctionExecuted || timedRecord.BErrorOccured))
            {
                timedRecord?.Dispose();
                timedRecord = new TimedRecordClass(command.GetParameter<string>(0), command.GetParameter<long>(1), command.GetParameter<long>(2));
            }
        }

        /// <summary>
        /// Asks every module that takes parameters to set the real-time clocks of its devices; -1
        /// means all devices.
        /// </summary>
        public void SyncRTC(int settingsDeviceKey = -1)
        {
            foreach (IGetSetParam module in ModuleManager.Instance.Modules.OfType<IGetSetParam>())
            {
                module.SetParam("controller.syncRTC", settingsDeviceKey);
            }
        }

        #endregion

        #region replay

        public bool IsStepMode { get; private set; }

        public void StartReplay()
        {
            IsStepMode = false;
            foreach (IFileSource source in ActiveFileSources)
            {
                source.StartReplay();
            }
            Pausing = false;
            Replaying = true;
        }

        /// <summary>
        /// Pauses a running replay; a paused one goes on.
        /// </summary>
        public void PauseReplay()
        {
            if (Pausing)
            {
                StartReplay();
                return;
            }
            foreach (IFileSource source in ActiveFileSources)
            {
                source.Pause();
            }
            Replaying = false;
            Pausing = true;
        }

        public void StopReplay()
        {
            IsStepMode = false;
            foreach (IFileSource source in ActiveFileSources)
            {
                source.StopReplay();
            }
            Pausing = false;
            Replaying = false;
        }

        public void RunToEnd()
        {
            foreach (IFileSource source in ActiveFileSources)
            {
                source.RunToEnd();
            }
            Pausing = false;
            Replaying = true;
        }

        /// <summary>
        /// Asks for a file time and plays every activated player to it.
        /// </summary>
        public void RunToGivenTime()
        {
            using (Form dialog = new Form())
            using (NumericUpDown seconds = new NumericUpDown { Maximum = int.MaxValue / 1000, Dock = DockStyle.Top })
            using (Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom })
            {
                dialog.Text = Properties.Resources.title_RunToTimeDialog;
                dialog.ClientSize = new System.Drawing.Size(200, 60);
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.Controls.Add(seconds);
                dialog.Controls.Add(ok);
                dialog.AcceptButton = ok;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                int timeInMS = (int)seconds.Value * 1000;
                foreach (IFileSource source in ActiveFileSources)
                {
                    source.RunToGivenTime(timeInMS, 0);
                }
            }
            Replaying = false;
            Pausing = true;
        }

        /// <summary>
        /// A player steps only while it does not play on; the Controller pauses in step mode
        /// where a player took the step.
        /// </summary>
        public void ReplayStepTo(IList<IFilePlayer> activePlayers, bool forward)
        {
            bool stepped = false;
            foreach (IFileSource source in Sources(activePlayers))
            {
                stepped |= source.Step(forward);
            }
            if (stepped)
            {
                IsStepMode = true;
                Replaying = false;
                Pausing = true;
            }
        }

        /// <summary>
        /// After a jump a player plays one step at the new place and pauses there, so the
        /// Controller pauses in step mode as after a step.
        /// </summary>
        public void ReplayJumpTo(IList<IFilePlayer> activePlayers, int percentageOfFile)
        {
            IEnumerable<IFileSource> sources = Sources(activePlayers);
            foreach (IFileSource source in sources)
            {
                source.JumpTo(percentageOfFile);
            }
            if (sources.Any())
            {
                IsStepMode = true;
                Replaying = false;
                Pausing = true;
            }
        }

        public float ReplaySpeedRate => ReplaySpeedRates[replaySpeedIndex];

        public void ReplaySpeedUp()
        {
            if (replaySpeedIndex < ReplaySpeedRates.Length - 1)
            {
                replaySpeedIndex++;
                NotifyPropertyChanged(nameof(ReplaySpeedUp));
            }
        }

        public void ReplaySpeedDown()
        {
            if (replaySpeedIndex > 0)
            {
                replaySpeedIndex--;
                NotifyPropertyChanged(nameof(ReplaySpeedDown));
            }
        }

        /// <summary>
        /// The rate a click on speed up (or down) would give, in percent.
        /// </summary>
        public string ReplaySpeedInfo(bool up)
        {
            int index = Math.Max(0, Math.Min(ReplaySpeedRates.Length - 1, replaySpeedIndex + (up ? 1 : -1)));
            return (ReplaySpeedRates[index] * 100).ToString("F1") + "%";
        }

        /// <summary>
        /// A player opened a file: the players show the new names.
        /// </summary>
        public bool OnFilePlayerFileNameSet(string fileName)
        {
            NotifyPropertyChanged("UpdateControllerControls");
            return !string.IsNullOrEmpty(fileName);
        }

        /// <summary>
        /// The player shows its source's new file. With one file name for all, the other players
        /// open the file of the same name that fits them, where it exists.
        /// </summary>
        public void OnFilePlayerFileNameSet(IList<IFilePlayer> filePlayers, IFilePlayer filePlayer)
        {
            FileModule chosen = filePlayer.FileSourceModule as FileModule;
            if (chosen == null)
            {
                return;
            }
            filePlayer.FileName = chosen.FileName;
            if (!Settings.OneFileNameForAll)
            {
                return;
            }
            string baseName = System.IO.Path.ChangeExtension(chosen.FileName, null);
            foreach (IFilePlayer player in filePlayers)
            {
                FileModule other = player.FileSourceModule as FileModule;
                if (player == filePlayer || other == null)
                {
                    continue;
                }
                string otherName = baseName + "." + other.FileExtension;
                if (System.IO.File.Exists(otherName) && ((IFileSource)other).OpenChoosenFiles(new string[] { otherName }))
                {
                    player.FileName = other.FileName;
                }
            }
        }

        /// <summary>
        /// Asks the (activated) file sources for a parameter; true when one answered.
        /// </summary>
        public bool FilePlayerGetParam(string key, ref object value, bool activeOnly = true)
        {
            IEnumerable<IFileSource> sources = activeOnly ? ActiveFileSources : ModuleManager.Instance.Modules.OfType<IFileSource>();
            foreach (IGetSetParam source in sources.OfType<IGetSetParam>())
            {
                if (source.GetParam(key, ref value))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
