using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.File
{
    /// <summary>
    /// Settings of a module that records to files.
    /// </summary>
    public abstract class FileSinkSettings : IOModuleSettings
    {
        public enum StartRecordTrigger
        {
            Normal,
            Event,
            Timetable,
            // The trigger File_Video stops its capture at.
            SignalKeyframeScanAny,
        }

        public StartRecordTrigger RecordingTrigger
        {
            get { return GetValue(StartRecordTrigger.Normal); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool RecorderActivated
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowRecorder
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// File to record to next; empty when none was chosen.
        /// </summary>
        [Browsable(false)]
        public string NextRecordFileName
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public bool ContinuousRecordEnabled
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public string ContinuousRecordFileFolder
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public string AlternativeRecordFileFolder
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public string ContinuousRecordFileName
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Minutes per file when recording continuously.
        /// </summary>
        public int ContinuousRecordLength
        {
            get { return GetValue(60); }
            set { SetValue(value); }
        }

        public bool EnableIPAddressSuffix
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public bool EnablePreBuffer
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Seconds kept in the pre-buffer.
        /// </summary>
        public long PreBufferedTime
        {
            get { return GetValue(10L); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool IsPreBufferingEnabled
        {
            get { return EnablePreBuffer && PreBufferedTime > 0; }
        }

        /// <summary>
        /// An internal record writes the data only: no export and no commands around it.
        /// </summary>
        [Browsable(false)]
        public bool IsInternalRecord
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public FileSinkSettings() : base()
        {
        }
    }
}
