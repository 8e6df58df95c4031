/*
 * Each property keeps its value in the inherited settings list under the property's own name. Its
 * getter stores and returns the default on the first read. Its setter stores a new value and
 * raises PropertyChanged only when that value differs from the stored one. ModuleManagerSettings
 * reaches these settings through its ControllerSettings property, which uses the constructor
 * taking a ModuleSettings to rebuild a stored value of another type.
 */
using System;
using System.Collections.Generic;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.File;

namespace SmartFrame.App.Settings
{
    /// <summary>
    /// Settings of the Controller window: its place and the record and replay settings it hands
    /// to every recorder and player.
    /// </summary>
    [Serializable]
    public class ControllerSettingsNew : ViewSettings
    {
        public FileSinkSettings.StartRecordTrigger RecordingTrigger
        {
            get { return GetValue(FileSinkSettings.StartRecordTrigger.Normal); }
            set { SetValue(value); }
        }

        public List<TimeTableRecordTime> RecordTimeTable
        {
            // The factory gives each settings object its own list, created only when none is
            // stored yet under this name.
            get { return GetValue(() => { return new List<TimeTableRecordTime>(); }); }
            set { SetValue(value); }
        }

        public string RecordFileFolder
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public string AlternativeRecordFileFolder
        {
            get { return GetValue(string.Empty); }
            set { SetValue(value); }
        }

        public bool ContinuousRecordEnabled
        {
            get { return GetValue(false); }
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
            // Because the default is stored on the first read, changing this 60 affects only
            // settings objects in which the value has not yet been read or set.
            get { return GetValue(60); }
            set { SetValue(value); }
        }

        public bool AutoStartContinuousRecording
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Record settings are handed to every recorder.
        /// </summary>
        public bool SettingsForAll
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public bool OneFileNameForAll
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public bool RepeatReplay
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public string HotKeyReplay
        {
            // Each hot key is kept as a plain string under its property name; the defaults are R,
            // P and S.
            get { return GetValue("R"); }
            set { SetValue(value); }
        }

        public string HotKeyPause
        {
            get { return GetValue("P"); }
            set { SetValue(value); }
        }

        public string HotKeyStop
        {
            get { return GetValue("S"); }
            set { SetValue(value); }
        }

        public bool RecordTabSelected
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public bool IsInternalRecord
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public bool IsAutoStartContinuousRecording
        {
            // Reading this stores the defaults of both flags if they are not yet in the list. It
            // is true only when continuous recording is enabled and also set to start by itself.
            get { return ContinuousRecordEnabled && AutoStartContinuousRecording; }
        }

        public ControllerSettingsNew() : base()
        {
        }

        /// <summary>
        /// Builds these settings from other module settings. ModuleManagerSettings calls it when a
        /// desktop holds the controller settings as a different ModuleSettings type.
        /// </summary>
        public ControllerSettingsNew(ModuleSettings moduleSettings) : base(moduleSettings)
        {
        }
    }
}
