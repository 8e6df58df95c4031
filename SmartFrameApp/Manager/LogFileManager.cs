/*
 * Sets up and drives the application's logging as a lazily created singleton. The constructor
 * picks a log display (a reflection-loaded analyzer view, or the built-in one if that fails),
 * skipping it in headless mode. It pushes the switch levels from the app settings into
 * LogFileOutput, ErrorManager and the view, then subscribes one handler to app settings and
 * ModuleManager so later edits are forwarded. Static Log helpers reach Instance and pass entries
 * on to LogManager, counting error-level entries. Dispose removes all handlers, drops the view and
 * clears the singleton, so the next Instance access builds a fresh one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Helper;
using SmartFrame.App.Modules;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.App.Manager
{
    public class LogFileManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// Backing field for Instance; set on first access and cleared by Dispose.
        /// </summary>
        static LogFileManager instance;
        /// <summary>
        /// Raised by the error-counting write overloads and exposed through ErrorCounter; it only
        /// starts again from zero when a new instance is built.
        /// </summary>
        int errorCounter = 0;
        /// <summary>
        /// Settings received through Initialize. They are kept so their PropertyChanged handler can
        /// be removed later, and settings_PropertyChanged reads folder, name and interval values
        /// from them.
        /// </summary>
        private LogFileViewSettings settings;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// In headless mode no view is created and LogFileView stays null, but the file output and
        /// error manager levels are still set.
        /// </summary>
        public LogFileManager()
        {
            if (!IsHeadless)
            {
                // The analyzer view is tried first; any failure there returns false and the
                // built-in view is used instead.
                if (!InitLogAnalyzerView())
                {
                    InitFallbackLogView();
                }
                LogFileView.CurrentLevel = SettingsManager.Instance.AppSettings.LogFileMonitorSwitchLevel;
            }

            LogFileOutput.CurrentLevel = SettingsManager.Instance.AppSettings.LogFileManagerSwitchLevel;
            ErrorManager.Instance.CurrentLevel = SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel;

            // Both sources share one handler, which tells events apart by property name and, for
            // "State", by sender.
            SettingsManager.Instance.AppSettings.PropertyChanged += settings_PropertyChanged;
            ModuleManager.Instance.PropertyChanged += settings_PropertyChanged;
        }

        /// <summary>
        /// Loads View_LogAnalyzer.dll from the current working directory, creates the named type
        /// through reflection, and docks it in the main form. Any exception along the way is
        /// swallowed and reported as false. LogFileView may already be assigned when a later step
        /// throws.
        /// </summary>
        private bool InitLogAnalyzerView()
        {
            if (IsHeadless)
                return false;
            try
            {
                string view_LogAnalyzer_LibraryFile = Directory.GetCurrentDirectory() + "\\View_LogAnalyzer.dll";
                WPFIntegration.EnsureApplication();
                Assembly asm = Assembly.LoadFrom(view_LogAnalyzer_LibraryFile);
                Type t = asm.GetType("SmartFrame.Modules.View.LogAnalyzer.View_LogAnalyzer");

                LogFileView = Activator.CreateInstance(t) as ILogView;

                var vs = SettingsManager.Instance.AppSettings.ModuleManagerSettings.LogViewSettings as ViewSettings;
                // A view settings object without a form identifier borrows the one from the log
                // manager settings.
                if (string.IsNullOrEmpty(vs.FormIdentifierString))
                {
                    vs.FormIdentifierString = SettingsManager.Instance.AppSettings.ModuleManagerSettings.LogManagerSettings.FormIdentifierString;
                }

                // The settings are assigned to the view and then read back. The object the view
                // returns is what gets stored in the app settings.
                LogFileView.Settings = vs;

                vs = LogFileView.Settings as ViewSettings;

                SettingsManager.Instance.AppSettings.ModuleManagerSettings.LogViewSettings= vs;

                // The view is docked with its stored size and location. Whether it is then shown
                // or hidden follows the view's own IsVisible.
                MainForm.Instance.AddViewDocked
                (
                    LogFileView.Form,
                    (LogFileView.Settings as ViewSettings).Size,
                    (LogFileView.Settings as ViewSettings).Location,
                    true
                );
                if (LogFileView.IsVisible)
                {
                    LogFileView.Show();
                }
                else
                {
                    LogFileView.Hide();
                }


                return true;

            }
            catch
            {
                return false;
            }

        }

        private void InitFallbackLogView()
        {
            if (IsHeadless)
                return;

            // Clears the stored analyzer view settings before the built-in view takes its place.
            SettingsManager.Instance.AppSettings.ModuleManagerSettings.LogViewSettings = null;

            // Disposes an analyzer view that was created before InitLogAnalyzerView failed, so it
            // does not linger alongside the replacement.
            LogFileView?.Dispose();
            LogFileView = new View_LogFile();
        }

        #endregion Constructors

        #region Methods

        public void WriteAcknowledgeLine(bool withDriveInfo)
        {
            LogManager.Instance.WriteAcknowledgeLine(withDriveInfo);
        }

        /// <summary>
        /// Built on first access. After Dispose the next access runs the full constructor again,
        /// including view setup and event subscriptions.
        /// </summary>
        public static LogFileManager Instance
        {
            get
            {
                if (instance == null)
                { instance = new LogFileManager(); }

                return instance;
            }
        }

        public static void DisposeInstance()
        {
            instance?.Dispose();
        }

        /// <summary>
        /// Handlers are detached before the singleton and view are cleared. This stops a settings
        /// change after disposal from reaching this object.
        /// </summary>
        public void Dispose()
        {
            if (settings != null)
            {
                settings.PropertyChanged -= settings_PropertyChanged;
                settings = null;
            }
            ModuleManager.Instance.PropertyChanged -= settings_PropertyChanged;
            SettingsManager.Instance.AppSettings.PropertyChanged -= settings_PropertyChanged;
            instance = null;
            LogFileView?.Dispose();
            LogFileView = null;
        }
        #endregion Methods

        #region Properties

        public ILogView LogFileView { get; private set; }

        public int ErrorCounter { get { return errorCounter;} }

        #endregion Properties

        #region Member-Methods

        /// <summary>
        /// This function writes the given string into the logfile
        /// </summary>
        /// <param name="messageLine">the complete messageline written into the log file</param>
        public void WriteToLogFile(string messageLine)
        {
            LogFileOutput.Output(messageLine);
        }

        /// <summary>
        /// This function adds the given message as a log entry
        /// </summary>
        /// <param name="message">the complete messageline</param>
        /// <param name="switchLevel">switching level</param>
        /// <param name="forceWriting">forces the entry to be written</param>
        public void WriteToLogFile(string message, SwitchLevel switchLevel, bool forceWriting)
        {
            LogManager.Instance.AddLogEntry(message, switchLevel, forceWriting: forceWriting);
        }

        /// <summary>
        /// This function adds the given message as a log entry and counts errors
        /// </summary>
        /// <param name="message">the complete messageline</param>
        /// <param name="switchLevel">switching level</param>
        public void WriteToLogFile(string message, SwitchLevel switchLevel)
        {
            LogManager.Instance.AddLogEntry(message, switchLevel, forceWriting: false);

            // Only entries at Error or above increase the counter. The overloads that take
            // forceWriting never change it.
            if (switchLevel >= SwitchLevel.Error)
            {
                errorCounter++;
            }
        }

        /// <summary>
        /// Exceptions from LogManager, such as a failed resource lookup or format, are swallowed.
        /// The counter only increases when AddLogEntry returns normally.
        /// </summary>
        private void WriteToLogFile(SwitchLevel switchLevel, string info, ResourceManager rm, string FormatName, params object[] parameter)
        {
            try
            {
                    LogManager.Instance.AddLogEntry(switchLevel, DateTime.Now, false, info, rm, FormatName, parameter);
                    if (switchLevel >= SwitchLevel.Error)
                    {
                        errorCounter++;
                    }

            }
            catch
            { }
        }

        private void WriteToLogFile(SwitchLevel switchLevel, bool forceWriting, string info, ResourceManager rm, string FormatName, params object[] parameter)
        {
            try
            {
                LogManager.Instance.AddLogEntry(switchLevel, DateTime.Now, forceWriting, info, rm, FormatName, parameter);

            }
            catch
            { }
        }

        #endregion Member-Methods

        #region Writing log infos

        public static void Log(string message)
        {
            // Messages without a level are written at SwitchLevel.Off.
            Instance.WriteToLogFile(message, SwitchLevel.Off);
        }

        public static void Log(string message, SwitchLevel switchLevel)
        {
            Instance.WriteToLogFile(message, switchLevel);
        }
        
        public static void LogDebug(string message, SwitchLevel switchlevel = SwitchLevel.Off)
        {
        }


		public static void Log(ResourceManager rm, string FormatName, params object[] parameter) 
		{ 
			// Passes null as info; the text comes only from the resource format and its
			// parameters.
			Instance.WriteToLogFile(SwitchLevel.Off, null, rm, FormatName, parameter);
		}
 
        public static void Log(SwitchLevel level, ResourceManager rm, string FormatName, params object[] parameter)
        {
            Instance.WriteToLogFile(level, null, rm, FormatName, parameter);
        }

        public static void LogDebug(SwitchLevel level, ResourceManager rm, string FormatName, params object[] parameter)
        {
        }

        #endregion


        public string LogFileName
        {
            get { return LogFileOutput.LogFileName; }
            set { LogFileOutput.LogFileName = value; }
        }

        public static bool IsHeadless { get; set; }

        #region Settings
        /// <summary>
        /// Returns without change in batch mode, when no view exists (for example headless), or
        /// when inputSettings is null. In those cases LogFileOutput keeps its current folders and
        /// intervals.
        /// </summary>
        internal void Initialize(LogFileViewSettings inputSettings)
        {
            if (LogFileView == null || inputSettings == null || ModuleManager.Instance.IsBatchMode)
                return;

            // Removes the handler from the settings being replaced, so the old object no longer
            // drives the output.
            if (this.settings != null)
                this.settings.PropertyChanged -= settings_PropertyChanged;

            settings = inputSettings;
            if (this.settings == null)
                return;

            settings.PropertyChanged += settings_PropertyChanged;

            // Copies every file-related setting at once. Later single changes arrive through
            // settings_PropertyChanged.
            LogFileOutput.LogFileDir = settings.LogFileFolder;
            LogFileOutput.AuxLogFileDir = settings.AlternativeLogFileFolder;
            LogFileOutput.LogFileNameSuffixString = settings.LogFileNameSuffixString;
            LogFileOutput.PrefixMode = settings.LogFileNameSuffixMode;
            LogFileOutput.SWActiveAckIntervall = settings.SWActiveAckIntervall;
            LogFileOutput.LogFileIntervall = settings.NewLogFileIntervall;
        }

        /// <summary>
        /// Maps a changed property name onto the matching output, error manager or view setting.
        /// Switch levels are read from the app settings. Folder, name and interval values are read
        /// from the settings given to Initialize. Any other name is ignored.
        /// </summary>
        private void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "State":
                    // "State" is only acted on when raised by ModuleManager. ErrorManager stays
                    // active for every state except Stopped.
                    if (!(sender is ModuleManager)) break;
                    ErrorManager.Instance.IsActive = ModuleManager.Instance.State != ModuleManager.AppState.Stopped;
                    break;
                case "LogFileManagerSwitchLevel":
                    LogFileOutput.CurrentLevel = SettingsManager.Instance.AppSettings.LogFileManagerSwitchLevel;
                    break;
                case "ErrorManagerSwitchLevel":
                    ErrorManager.Instance.CurrentLevel = SettingsManager.Instance.AppSettings.ErrorManagerSwitchLevel;
                    break;
                case "SWActiveAckIntervall":
                    LogFileOutput.SWActiveAckIntervall = settings.SWActiveAckIntervall;
                    break;
                case "LogFileIntervall":
                    LogFileOutput.LogFileIntervall = settings.NewLogFileIntervall;
                    break;
                case "LogFileFolder":
                // Either property name triggers the same folder update. The same holds for the two
                // names in the auxiliary folder case below.
                case "LogFileDir":
                    LogFileOutput.LogFileDir = settings.LogFileFolder;
                    break;
                case "AlternativeLogFileFolder":
                case "AuxLogFileDir":
                    LogFileOutput.AuxLogFileDir = settings.AlternativeLogFileFolder;
                    break;
                case "LogFileNameSuffixString":
                    LogFileOutput.LogFileNameSuffixString = settings.LogFileNameSuffixString;
                    break;
                case "PrefixMode":
                    LogFileOutput.PrefixMode = settings.LogFileNameSuffixMode;
                    break;
                case "LogFileMonitorSwitchLevel":
                    // LogFileView is null in headless mode and after Dispose, so the level is only
                    // applied when a view exists.
                    if (LogFileView != null)
                    {
                        LogFileView.CurrentLevel = SettingsManager.Instance.AppSettings.LogFileMonitorSwitchLevel;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion Settings
    }
}
