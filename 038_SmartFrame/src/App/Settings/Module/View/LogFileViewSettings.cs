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

        public LogFileViewSettings() : base()
        {
        }

        public LogFileViewSettings(ModuleSettings moduleSettings) : base(moduleSettings)
        {
        }
    }
}
