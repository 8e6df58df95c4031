using System;
using System.Drawing;
using System.Drawing.Design;
using SmartFrame.Basic;
using System.ComponentModel;
using SmartFrame.Modules.HW.CAN.Controls;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.App.Module.HW.CAN;


namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// CAN module settings class.
    /// </summary>
    [Serializable]
    [SFPropertyAccessControlAttribute(NotAllowedUserLevels = new [] { SFUserLevel.Service })]
    public class CANSettings : IOModuleSettings
    {
        #region Properties
        private const String CANDataPlaybackCategory = "CANDataPlayback";
        /// <summary>
        /// Indicates if the CAN data playback is enabled
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANSettings), CANDataPlaybackCategory, "EnablePlayback", "EnablePlayback", TypeConverter = typeof(LocalizedBooleanYesNoConverter), NotAllowedUserLevels =new[] { SFUserLevel.Service, SFUserLevel.Factory})]
        public bool EnablePlayback
        {
            get { return GetValue<Boolean>(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The delay in milliseconds to wait after a received CAN frame before checking for unexpected CAN frames.
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANSettings), CANDataPlaybackCategory, "FeedbackDelay", "FeedbackDelay", NotAllowedUserLevels = new[] { SFUserLevel.Service, SFUserLevel.Factory })]
        public ushort FeedbackDelay
        {
            // Zero means no extra wait after a received frame.
            get { return GetValue<ushort>(0); }
            set { SetValue(value); }
        }

        private const String CANDataPEAKCategory = "CAN FD Tx settings";
        /// <summary>
        /// Shall only classic CAN frames be sent when sending high-level CAN frames.
        /// </summary>
        [LocalizableDisplayName("OnlySendClassicCan", typeof(CANSettings))]
        [LocalizableDescription("OnlySendClassicCan", typeof(CANSettings))]
        [HMIProperty(BrowsableMode.AllowProduction, typeof(CANSettings), CANDataPEAKCategory, "OnlySendClassicCan", "OnlySendClassicCan")]
        public bool OnlySendClassicCan
        {
            // Defaults to true, so FD frames are only sent after this is switched off.
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }


        private const String ChannelCategory = "Channel";

        /// <summary>
        /// The channel number offset
        /// The CAN driver counts all channels starting from 0. if the PEAK driver handles also multiple type of CAN device (as ES58X now) the index is not the same anymore. So to not change the user configuration of existing projects we introduce the offset
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(CANSettings), ChannelCategory, "ChannelNrOffset", "ChannelNrOffset")]
        public byte ChannelNrOffset
        {
            // Subtracted from the bus number in GetTimingForBus; existing projects keep their
            // channel numbers by leaving this at 0.
            get { return GetValue<byte>(0); }
            set { SetValue(value); }
        }

        private const String CANTimingCategory = "CANTiming";
        /// <summary>
        /// The current CAN timing of the first PCAN-interface.
        /// The PCAN-PCI is able to set a separate CAN Bus timing for each channel.
        /// </summary>
        [SmartFrame.Basic.LocalizableCategory("CANTiming", (typeof(CANSettings)))]
        [Editor(typeof(SmartFrame.Modules.HW.CAN.BaudRateEditor), (typeof(UITypeEditor)))]
        [TypeConverter(typeof(SmartFrame.Modules.HW.CAN.CANTimingConverter))]
        [HMIProperty(BrowsableMode.AllowFactory, typeof(CANSettings), CANTimingCategory, "CANTimingCH1", "CANTimingCH1")]
        [Obsolete("Use ChannelTimings")]
        public SmartFrame.Modules.HW.CAN.CANTiming CANTimingCH1
        {
            // Each read without a stored value yields a fresh default timing rather than a shared
            // instance.
            get { return GetValue<SmartFrame.Modules.HW.CAN.CANTiming>(() => new SmartFrame.Modules.HW.CAN.CANTiming()); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The current CAN timing of the second PCAN-interface.
        /// The PCAN-PCI is able to set a separate CAN Bus timing for each channel.
        /// </summary>

        [Editor(typeof(SmartFrame.Modules.HW.CAN.BaudRateEditor), (typeof(UITypeEditor)))]
        [TypeConverter(typeof(SmartFrame.Modules.HW.CAN.CANTimingConverter))]
        [HMIProperty(BrowsableMode.AllowFactory, typeof(CANSettings), CANTimingCategory, "CANTimingCH2", "CANTimingCH2")]
        [Obsolete("Use ChannelTimings")]
        public SmartFrame.Modules.HW.CAN.CANTiming CANTimingCH2
        {
            get { return GetValue<SmartFrame.Modules.HW.CAN.CANTiming>(() => new SmartFrame.Modules.HW.CAN.CANTiming()); }
            set { SetValue(value); }
        }

        // Replaces CANTimingCH1 and CANTimingCH2 and holds one entry per channel, with no fixed
        // limit of two.
        [HMIProperty(BrowsableMode.Always, typeof(CANSettings), CANTimingCategory, "ChannelTimings", "ChannelTimings", Editor = typeof(ChannelTimingEditor))]
        public ObservableList<SmartFrame.App.Module.HW.CAN.CANTiming> ChannelTimings
        {
            // When no list is stored yet, the default is built from the obsolete per-channel
            // properties so older configurations keep their timings.
            get { return GetValue(CreateDefaultChannelTimings); }
            set { SetValue(value); }
        }

        public SmartFrame.App.Module.HW.CAN.CANTiming GetTimingForBus(int bus)
        {
            // Bus numbers are 1-based and shifted by ChannelNrOffset; with offset 2, bus 3 maps to
            // list index 0.
            int index = bus - ChannelNrOffset - 1;

            // Any bus outside the configured list, including buses below offset + 1, yields null,
            // so callers must handle a missing timing.
            if(ChannelTimings.Count > index && index >= 0)
            {
                return ChannelTimings[index];
            }

            return null;
        }

        // Copies the timing values instead of the obsolete objects themselves, since those are of
        // a different CANTiming type.
        private ObservableList<SmartFrame.App.Module.HW.CAN.CANTiming> CreateDefaultChannelTimings()
        {
            ObservableList<SmartFrame.App.Module.HW.CAN.CANTiming> defaultTimings = new ObservableList<CANTiming>();
            CANTiming ch1Timing = new CANTiming();
            ch1Timing.SetTiming(this.CANTimingCH1.TimingParameter.Prescaler, this.CANTimingCH1.TimingParameter.SJW, this.CANTimingCH1.TimingParameter.TSeg1, this.CANTimingCH1.TimingParameter.TSeg2,
                                this.CANTimingCH1.TimingParameterFD.Prescaler, this.CANTimingCH1.TimingParameterFD.SJW, this.CANTimingCH1.TimingParameterFD.TSeg1, this.CANTimingCH1.TimingParameterFD.TSeg2);
            CANTiming ch2Timing = new CANTiming();
            ch2Timing.SetTiming(this.CANTimingCH2.TimingParameter.Prescaler, this.CANTimingCH2.TimingParameter.SJW, this.CANTimingCH2.TimingParameter.TSeg1, this.CANTimingCH2.TimingParameter.TSeg2,
                                this.CANTimingCH2.TimingParameterFD.Prescaler, this.CANTimingCH2.TimingParameterFD.SJW, this.CANTimingCH2.TimingParameterFD.TSeg1, this.CANTimingCH2.TimingParameterFD.TSeg2);
            // Order matters: index 0 is channel 1 and index 1 is channel 2, matching the mapping
            // in GetTimingForBus.
            defaultTimings.Add(ch1Timing);
            defaultTimings.Add(ch2Timing);       
            return defaultTimings;
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CANSettings" /> class.
        /// </summary>
        public CANSettings()
        {
            // Called from both constructors so name, colour and description are set even when no
            // stored settings exist.
            SetDLLInfo();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CANSettings" /> class.
        /// </summary>
        /// <param name="moduleSettings">The module settings.</param>
        public CANSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();
            // Assigned after SetDLLInfo, so the stored values are swapped in after the defaults
            // were applied.
            SettingsList = moduleSettings.SettingsList;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Set DLL infos (Name, Description...)
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            moduleType = "HW";

            // Only fills the name and colour when empty, keeping values the user set, while the
            // description is always overwritten.
            if (String.IsNullOrWhiteSpace(Name))
            {
                Name = "${CAN_HW}";
            }

            if (ModuleRectColor == Color.Empty)
            {
                ModuleRectColor = Color.LightSkyBlue;
            }

            Description = "CAN HW API";
        }

        /// <summary>
        /// Method to set interfaces information.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            //Input settings.
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.FastTCPTimer));

            //Output settings.
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            // Two data outputs are registered; their order in the list is what tells them apart.
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
        }
        #endregion
    }
}
