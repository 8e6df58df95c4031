/*
 * Holds the program's settings as properties that read and write through GetValue and SetValue of
 * BaseSettingsSerializable, each getter naming the value used when none is stored. Simple values
 * take a constant default, while the nested settings objects and the camera model list take a
 * factory that builds an empty one. The serialization constructor leaves all restoring to the base
 * class.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.App.Settings
{
    /// <summary>
    /// Everything a desktop file holds: the program settings and the ModuleManagerSettings.
    /// </summary>
    [Serializable]
    public class SmartFrameAppSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// What the Controller offers: Live monitoring and recording, Replay, or both (Auto,
        /// Default).
        /// </summary>
        public enum AppModes
        {
            Default,
            Auto,
            Live,
            Replay,
        }

        public AppModes AppMode
        {
            // An unset mode reads as Default, which the enum's own comment groups with Auto as
            // offering both Live and Replay.
            get { return GetValue(AppModes.Default); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Browsable(false) keeps the nested settings out of a PropertyGrid, so only the simple
        /// options show there.
        /// </summary>
        [Browsable(false)]
        public ModuleManagerSettings ModuleManagerSettings
        {
            // A factory rather than a constant, so each call without a stored value builds a fresh
            // ModuleManagerSettings instead of handing out a shared object.
            get { return GetValue(() => { return new ModuleManagerSettings(); }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public GlobalUnitSettings GlobalUnitSettings
        {
            get { return GetValue(() => { return new GlobalUnitSettings(); }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Culture name of the user interface, e.g. "en-US".
        /// </summary>
        public string Language
        {
            get { return GetValue("en-US"); }
            set { SetValue(value); }
        }

        public SwitchLevel ErrorManagerSwitchLevel
        {
            // The error manager defaults to Error, while both log-file switches below default to
            // Info.
            get { return GetValue(SwitchLevel.Error); }
            set { SetValue(value); }
        }

        public SwitchLevel LogFileManagerSwitchLevel
        {
            get { return GetValue(SwitchLevel.Info); }
            set { SetValue(value); }
        }

        public SwitchLevel LogFileMonitorSwitchLevel
        {
            get { return GetValue(SwitchLevel.Info); }
            set { SetValue(value); }
        }

        public bool ShowStartMonitoringDialog
        {
            // By default the start dialog is shown, and AutoStartMonitoring below keeps monitoring
            // from starting on its own.
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        public bool AutoStartMonitoring
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Network camera models of the program, shared by the video modules (File_Video).
        /// </summary>
        [Browsable(false)]
        public System.Collections.Generic.List<StreamDeviceSettings> CameraModels
        {
            get { return GetValue(() => new System.Collections.Generic.List<StreamDeviceSettings>()); }
            set { SetValue(value); }
        }

        public SmartFrameAppSettings() : base()
        {
        }

        /// <summary>
        /// Called when a desktop file is read; the base constructor restores the stored values.
        /// </summary>
        public SmartFrameAppSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
