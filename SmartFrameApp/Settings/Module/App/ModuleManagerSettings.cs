using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.App.Settings.Module.App
{
    /// <summary>
    /// The desktop: the settings of the modules, the connections between their pins, the log
    /// views and the levels the program runs with.
    /// </summary>
    [Serializable]
    public class ModuleManagerSettings : BaseSettingsSerializable
    {
        [Browsable(false)]
        public List<ModuleSettings> ModuleSettingsList
        {
            get { return GetValue(() => { return new List<ModuleSettings>(); }); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public List<ModuleConnection> ModuleConnectionList
        {
            get { return GetValue(() => { return new List<ModuleConnection>(); }); }
            set { SetValue(value); }
        }

        public SFUserLevel UserLevelRunTime
        {
            get { return GetValue(SFUserLevel.SMS_Developer); }
            set { SetValue(value); }
        }

        public SFAppType AppLevel
        {
            get { return GetValue(SFAppType.Full); }
            set { SetValue(value); }
        }

        public bool LockedRunTime
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Set by the TM configurator views when they start; not kept in the desktop.
        /// </summary>
        [Browsable(false)]
        public bool TMConfiguratorDetected { get; set; }

        /// <summary>
        /// Settings of the log analyzer view; read back from a desktop as ViewSettings.
        /// </summary>
        [Browsable(false)]
        public ViewSettings LogViewSettings
        {
            get
            {
                ModuleSettings settings = GetValue<ModuleSettings>((ModuleSettings)null);
                if (settings != null && !(settings is ViewSettings))
                {
                    settingsList[nameof(LogViewSettings)] = settings = new ViewSettings(settings);
                }
                return (ViewSettings)settings;
            }
            set { SetValue<ModuleSettings>(value); }
        }

        /// <summary>
        /// Settings of the HW monitor window; read back from a desktop as ViewSettings.
        /// </summary>
        [Browsable(false)]
        public ViewSettings HWMonitorSettings
        {
            get
            {
                ModuleSettings settings = GetValue<ModuleSettings>(() => { return new ViewSettings { Size = new Size(400, 150), Location = new Point(290, 0) }; });
                if (!(settings is ViewSettings))
                {
                    settingsList[nameof(HWMonitorSettings)] = settings = new ViewSettings(settings);
                }
                return (ViewSettings)settings;
            }
            set { SetValue<ModuleSettings>(value); }
        }

        /// <summary>
        /// Settings of the log file output and of the built-in log view.
        /// </summary>
        [Browsable(false)]
        public LogFileViewSettings LogManagerSettings
        {
            get
            {
                ModuleSettings settings = GetValue<ModuleSettings>(() => { return new LogFileViewSettings(); });
                if (!(settings is LogFileViewSettings))
                {
                    settingsList[nameof(LogManagerSettings)] = settings = new LogFileViewSettings(settings);
                }
                return (LogFileViewSettings)settings;
            }
            set { SetValue<ModuleSettings>(value); }
        }

        /// <summary>
        /// Settings of the Controller window and of its record and replay options.
        /// </summary>
        [Browsable(false)]
        public ControllerSettingsNew ControllerSettings
        {
            get
            {
                ModuleSettings settings = GetValue<ModuleSettings>(() => { return new ControllerSettingsNew(); });
                if (!(settings is ControllerSettingsNew))
                {
                    settingsList[nameof(ControllerSettings)] = settings = new ControllerSettingsNew(settings);
                }
                return (ControllerSettingsNew)settings;
            }
            set { SetValue<ModuleSettings>(value); }
        }

        public ModuleManagerSettings() : base()
        {
        }

        public ModuleManagerSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
