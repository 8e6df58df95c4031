using System;
using System.Collections.Generic;

namespace SmartFrame.App.Module.HW.CAN
{
    /// <summary>
    /// Bit timing of one CAN channel: the nominal (arbitration) registers and the data phase
    /// registers for CAN FD. A bit rate is clock / (prescaler * (1 + TSeg1 + TSeg2)) with the 8 MHz
    /// time quantum clock of a 16 MHz controller, e.g. 500k for prescaler 1, TSeg1 8, TSeg2 7.
    /// Baudrate is raised as changed whenever a change of the registers changes it, so the adapters
    /// re-initialize the channel.
    /// </summary>
    [Serializable]
    public class CANTiming : Settings.BaseSettingsSerializable
    {
        public const uint Clock = 8000000;

        /// <summary>
        /// Registers of the timings whose names carry them: prescaler, SJW, TSeg1, TSeg2.
        /// </summary>
        private static readonly Dictionary<PredefinedTimings, byte[]> predefinedRegisters = new Dictionary<PredefinedTimings, byte[]>
        {
            { PredefinedTimings.baud1000k_1_2_4_3, new byte[] { 1, 2, 4, 3 } },
            { PredefinedTimings.baud500k_1_2_8_7, new byte[] { 1, 2, 8, 7 } },
            { PredefinedTimings.baud250k_2_3_8_7, new byte[] { 2, 3, 8, 7 } },
            { PredefinedTimings.baud125k_4_2_8_7, new byte[] { 4, 2, 8, 7 } },
            { PredefinedTimings.baud100k_4_4_11_8, new byte[] { 4, 4, 11, 8 } },
            { PredefinedTimings.baud800k_1_2_6_3, new byte[] { 1, 2, 6, 3 } },
            { PredefinedTimings.baud10k_32_4_16_8, new byte[] { 32, 4, 16, 8 } },
        };

        public CANTiming()
        {
        }

        public CANTiming(CANTiming other)
        {
            settingsList = new Dictionary<string, object>(other.SettingsList);
        }

        public CANTiming(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public byte Prescaler { get { return GetValue<byte>(1); } }
        public byte SJW { get { return GetValue<byte>(2); } }
        public byte TSeg1 { get { return GetValue<byte>(8); } }
        public byte TSeg2 { get { return GetValue<byte>(7); } }
        public byte PrescalerData { get { return GetValue<byte>(1); } }
        public byte SJWData { get { return GetValue<byte>(2); } }
        public byte TSeg1Data { get { return GetValue<byte>(8); } }
        public byte TSeg2Data { get { return GetValue<byte>(7); } }

        public uint Baudrate => Clock / (uint)(Prescaler * (1 + TSeg1 + TSeg2));

        public uint BaudrateData => Clock / (uint)(PrescalerData * (1 + TSeg1Data + TSeg2Data));

        public bool IsFDEnabled
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        public bool IsAutoDetectEnabled
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Choosing one of the timings named after their registers sets the nominal registers; any
        /// other choice (CUSTOM, ...) keeps the registers as they are.
        /// </summary>
        public PredefinedTimings Predefined
        {
            get { return GetValue(PredefinedTimings.baud500k_1_2_8_7); }
            set
            {
                byte[] registers;
                if (predefinedRegisters.TryGetValue(value, out registers))
                {
                    SetTiming(registers[0], registers[1], registers[2], registers[3], PrescalerData, SJWData, TSeg1Data, TSeg2Data);
                }
                SetValue(value);
            }
        }

        public void SetTiming(byte prescaler, byte sjw, byte tseg1, byte tseg2, byte prescalerData, byte sjwData, byte tseg1Data, byte tseg2Data)
        {
            uint baudrate = Baudrate;
            uint baudrateData = BaudrateData;
            SetValue(prescaler, nameof(Prescaler));
            SetValue(sjw, nameof(SJW));
            SetValue(tseg1, nameof(TSeg1));
            SetValue(tseg2, nameof(TSeg2));
            SetValue(prescalerData, nameof(PrescalerData));
            SetValue(sjwData, nameof(SJWData));
            SetValue(tseg1Data, nameof(TSeg1Data));
            SetValue(tseg2Data, nameof(TSeg2Data));
            if (baudrate != Baudrate || baudrateData != BaudrateData)
            {
                NotifyPropertyChanged(nameof(Baudrate));
            }
        }
    }
}
