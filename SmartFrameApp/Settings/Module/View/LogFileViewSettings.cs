using System;
using SmartFrame.App.Manager;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Settings of the log file output and its view. NewLogFileIntervall and
    /// LogFileNameSuffixMode are kept under (and announced as) the names LogFileOutput uses,
    /// "LogFileIntervall" and "PrefixMode".
    /// </summary>
    [Serializable]
    public class LogFileViewSettings : ViewSettings
    {
        public string LogFileFolder
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public string AlternativeLogFileFolder
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public string LogFileNameSuffixString
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public LogFileOutput.LogFileNameSuffixModes LogFileNameSuffixMode
        {
            get { return GetValue(LogFileOutput.LogFileNameSuffixModes.None, "PrefixMode"); }
            set { SetValue(value, "PrefixMode"); }
        }

        /// <summary>
        /// Minutes between "Software active" lines.
        /// </summary>
        public uint SWActiveAckIntervall
        {
            get { return GetValue(60u); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Hours between new log files.
        /// </summary>
        public uint NewLogFileIntervall
        {
            get { return GetValue(60u, "LogFileIntervall"); }
            set { SetValue(value, "LogFileIntervall"); }
        }

        /// <summary>
        /// Order of the log view: newest entry first or last.
        /// </summary>
        public bool LogFileMonitorNewestOnTop
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Rows of the log view (RowCount; -1: no limit).
        /// </summary>
        public DataGridControlSettings DataGridControlSettings
        {
            get { return GetValue(() => new DataGridControlSettings()); }
            set { SetValue(value); }
        }


        public LogFileViewSettings() : base()
        {
        }

        public LogFileViewSettings(ModuleSettings moduleSettings) : base(moduleSettings)
        {
        }
    }
}
