using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using SmartFrame.App.Module;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;

namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// Settings of HiLBox HW Interface
    /// </summary>
    [Serializable]
    public class HiLBoxSettings : IOModuleSettings
    {
        /// <summary>
        /// Determines if the data that the HiLBox will replay in the DATA PLAYBACK MODE will be sent.
        /// </summary>
        [Category("CAN Data Playback"), Description("Determines if replayed data should be sent")]
        public bool EnablePlayback
        {
            get
            {
                return GetValue(() => false);
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Port of HiLBox to connect to.
        /// </summary>
        [Category("Connection"), Description("Port of HiLBox to connect to.")]
        public ushort Port
        {
            get
            {
                // Returned when the setting has never been stored; the box is reached on port 30
                // unless this is changed.
                return GetValue(() => (ushort)30);
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Delay in [ms] until sending the next CAN messages.
        /// 0 = no delay.
        /// </summary>
        [Category("Download via HiLBox"), Description("Time which HiLBox will wait until next CAN-Message is sent to sensor.")]
        public uint Delay
        {
            get
            {
                // Default gap of 20 ms between CAN messages; SendCANData calls apiSendDelay only
                // when this is above 0.
                return GetValue(() => 20U);
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// IP-Address of HiLBox as string.
        /// </summary>
        [Category("Connection"), Description("IP adress of HiLBox to connect to.")]
        public String IPAddress
        {
            get
            {
                // Returned only when no address has been stored; Connect receives this string as
                // it stands, with no parsing.
                return GetValue(() => "192.168.0.231");
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Value that will be added to channel number. 
        /// Can distinct between CAN Channels of same kind on different module.
        /// </summary>
        [Category("CAN Channels"), Description("Value that will be added to channel number. For distinction of CAN Channels of different Hardware.")]
        public byte ChannelNrOffset
        {
            get
            {
                // Default 0, so channel numbers stay unchanged unless boxes of the same kind need
                // telling apart.
                return GetValue(() => (byte)0);
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Determines the protocol which is used for communication.
        /// </summary>
        [Description("Default: SCI_M for UMRR-A / SPI_nD for UMRR-9 (Determines the protocol used in the HilBox to receive/send data over the serial port 1)")]
        [Category("Serial Channels")]
        public SerialProtocols SerialProtocolCH1
        {
            get
            {
                // Both serial channels default to SCI_M, whose enum value 8 is passed to the box
                // as it stands.
                return GetValue(() => SerialProtocols.SCI_M);
            }
            set
            {
                SetValue(value);
                // Both serial channels raise the same "SerialProtocol" name, so a listener cannot
                // tell which channel changed.
                this.NotifyPropertyChanged("SerialProtocol");
            }
        }

        /// <summary>
        /// Determines the protocol which is used for communication.
        /// </summary>
        [Description("Default: SCI_M for UMRR-A / SPI_nD for UMRR-9 (Determines the protocol used in the HilBox to receive/send data over the serial port 2)")]
        [Category("Serial Channels")]
        public SerialProtocols SerialProtocolCH2
        {
            get
            {
                return GetValue(() => SerialProtocols.SCI_M);
            }
            set
            {
                SetValue(value);
                // Same notification name as channel 1 on purpose, so one listener covers both
                // channels.
                this.NotifyPropertyChanged("SerialProtocol");
            }
        }

        /// <summary>
        /// Determines the baudrates of the CAN channels (presc, sjw, tseg1, tseg2)
        /// Only default values.
        /// </summary>
        [Description("CANTiming Channel 1(determined by tseg1, tseg2, presc, sjw), click on ellipsis for manipulation")]
        [Category("CAN Channels")]
        public HiLBoxCANTiming CANTimingCH1
        {
            get
            {
                // The enum value is the baudrate in bit/s, so 500000 is the default for both CAN
                // channels.
                return GetValue(() => HiLBoxCANTiming.Baud_500k);
            }
            set
            {
                SetValue(value);
                // Both CAN channels notify under "CAN_Baudrate", not under their own property
                // names.
                this.NotifyPropertyChanged("CAN_Baudrate");
            }
        }
        /// <summary>
        /// Determines the baudrates of the CAN channels (presc, sjw, tseg1, tseg2)
        /// Only default values.
        /// </summary>
        [Description("CANTiming Channel2 (determined by tseg1, tseg2, presc, sjw), click on ellipsis for manipulation")]
        [Category("CAN Channels")]
        public HiLBoxCANTiming CANTimingCH2
        {
            get
            {
                return GetValue(() => HiLBoxCANTiming.Baud_500k);
            }
            set
            {
                SetValue(value);
                this.NotifyPropertyChanged("CAN_Baudrate");
            }
        }

        /// <summary>
        /// Determines the timings of the serial (SPI/SCI) channels (divider, tzp, tlh)
        /// Only default values. For output values "actual" value is used.
        /// </summary>
        [Description("Serial Channel 1, click on ellipsis for manipulation")]
        [Category("Serial Channels")]
        public HiLBoxSCITiming SCITimingCH1
        {
            get
            {
                // 4687500 bit/s is the default serial rate on both channels.
                return GetValue(() => HiLBoxSCITiming.Baud_4687K);
            }
            set
            {
                SetValue(value);
                // Shared notification name for both serial timing properties.
                this.NotifyPropertyChanged("SCI_Baudrate");
            }
        }
        /// <summary>
        /// Determines the timings of the serial (SPI/SCI) channels (divider, tzp, tlh)
        /// Only default values. For output values "actual" value is used.
        /// </summary>
        [Description("Serial Timing Channel2, click on ellipsis for manipulation")]
        [Category("Serial Channels")]
        public HiLBoxSCITiming SCITimingCH2
        {
            get
            {
                return GetValue(() => HiLBoxSCITiming.Baud_4687K);
            }
            set
            {
                SetValue(value);
                this.NotifyPropertyChanged("SCI_Baudrate");
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public HiLBoxSettings()
            : base()
        {
            // Runs the override below, so Name and ModuleRectColor are filled in only where they
            // are still empty.
            SetDLLInfo();

            // The module does no view update on a data trigger.
            this.DataProcessingTrigger = SmartFrame.App.Module.UpdateViewBy.None;
        }

        /// <summary>
        /// Constructor, for creating Settings class from ModuleSettings (can only be called by settings of HW_HiLBox_CAN) 
        /// </summary>
        /// <param name="moduleSettings"></param>
        public HiLBoxSettings(ModuleSettings moduleSettings)
            : base()
        {
            // Fills in the DLL info before the shared settings list is swapped in.
            SetDLLInfo();
            // Takes over the settings list of the given object, so values written through this
            // instance land in that shared list.
            base.settingsList = moduleSettings.SettingsList;
        }

        /// <summary>
        /// Sets information about the dll
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            this.Description = "HiLBox";
            // A name already stored is kept; only an empty one gets the default.
            if (String.IsNullOrEmpty(this.Name))
                this.Name = "HW_HiLBox";
            // Color.Empty marks a color never set, so a user's choice is not overwritten.
            if (this.ModuleRectColor == Color.Empty)
                this.ModuleRectColor = Color.GreenYellow;
            this.ModuleType = "HW";
        }

        /// <summary>
        /// create the input and output interfaces
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.CAN));
            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.UMRR_Data));

            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.CAN));
            (settingsList["InterfaceInfoList"] as List<DataInterfaceInfo>).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.UMRR_Data));
        }

        /// <summary>
        /// The protocols that can be used to communicate over serial port 1/2.
        /// </summary>
        public enum SerialProtocols { SCI = 0, SCI_M = 8, SPI = 1, SPI_nC = 3, SPI_nD = 5, SPI_nCD = 7 };

        /// <summary>
        /// The possible baudrates of the CAN channels.
        /// </summary>
        public enum HiLBoxCANTiming
        {
            /// <summary>
            /// Each value is the CAN bitrate in bit/s and is passed as the baudrate argument.
            /// </summary>
            Baud_100k = 100000,
            Baud_125k = 125000,
            Baud_250k = 250000,
            Baud_500k = 500000,
            Baud_1000k = 1000000
        }

        /// <summary>
        /// The possible timings of the serial (SPI/SCI) channels.
        /// Value is the resulting baudrate which can divide the clock acaulry, without rest.
        /// </summary>
        public enum HiLBoxSCITiming
        {
            /// <summary>
            /// Each value is the resulting bit rate in bit/s. Values that do not divide evenly are
            /// truncated to int, so 25000000/3.0 becomes 8333333.
            /// </summary>
            Baud_18750k = 18750000,
            Baud_15000k = 15000000,
            Baud_12500k = 12500000,
            Baud_10714k = 10714285,
            Baud_9375k = 9375000,
            /// <summary>
            /// The cast to int truncates the fraction: 8333333.33 becomes 8333333.
            /// </summary>
            Baud_8333k = (int)(25000000/3.0),
            Baud_7500k = 7500000,
            /// <summary>
            /// 150000000/22.0 is 6818181.8, truncated to 6818181.
            /// </summary>
            Baud_6818k = (int)(150000000/22.0),
            Baud_6250k = 6250000,
            /// <summary>
            /// 75000000/13.0 is 5769230.7, truncated to 5769230.
            /// </summary>
            Baud_5769k = (int)(75000000/13.0),
            Baud_5357k = 5357142,
            Baud_5000k = 5000000,
            Baud_4687K = 4687500,
            Baud_3125k = 3125000,
            Baud_2343k = 2343750,
            Baud_1875k = 1875000,
            Baud_1562k = 1562500,
            /// <summary>
            /// Stored as a rounded literal rather than a computed expression.
            /// </summary>
            Baud_1339k = 1339286,
            Baud_1172k = 1171875,
            Baud_1042k = 1041667,
            Baud_937k = 937500,
            Baud_852k = 852273
        }
    }
}
