/*
 * Serializable timing settings that keep a nominal and a CAN FD CANTimingParameter plus the
 * auto-detect and FD flags, stored through the base class's GetValue and SetValue with default
 * factories. Baud rates are recomputed after construction and after deserialization. Older flat
 * data with Prescaler, SJW, Tseg1 and Tseg2 entries is read and also written again for
 * compatibility.
 */
using System;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.HW;

namespace SmartFrame.Modules.HW.CAN
{
    [Serializable]
    [Obsolete("Use SmartFrame.App.Module.HW.CAN.CANTiming")]
    public class CANTiming : BaseSettingsSerializable
    {
        /// <summary>
        /// Computes both baud rates from the current timing values. With the defaults, both are
        /// 500000.
        /// </summary>
        public CANTiming()
        {
            TimingParameter.CalculateBaudrate();
            TimingParameterFD.CalculateBaudrate();
        }

        public CANTimingParameter TimingParameter
        {
            get { return GetValue(() => { return new CANTimingParameter(); }); }
            set { SetValue(value); }
        }

        public bool AutoDetectBaudrate
        {
            get { return GetValue(() => { return false; }); }
            set { SetValue(value); }
        }

        public bool EnableCANFD
        {
            get { return GetValue(() => { return false; }); }
            set { SetValue(value); }
        }

        public CANTimingParameter TimingParameterFD
        {
            get { return GetValue(() => { return new CANTimingParameter(); }); }
            set { SetValue(value); }
        }

        #region Serialization (for compatibility)

        public CANTiming(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning disable SFAPILIB100   // False positive. The constructor is calling the base constructor
            : base(info, context)
#pragma warning restore SFAPILIB100
        {

            // For data in the old format, the four timing values come from flat keys and are
            // written into TimingParameter.
            if (isOldPersistence)
            {
                // Load prescaler, sjw, tseg1, tseg2 values in case it was a old persistenced data
                TimingParameter.Prescaler = info.GetByte("Prescaler");
                TimingParameter.SJW = info.GetByte("SJW");
                TimingParameter.TSeg1 = info.GetByte("Tseg1");
                TimingParameter.TSeg2 = info.GetByte("Tseg2");

                // GetBoolean throws when the key is missing. The empty catch keeps the default
                // false for old data saved without this entry.
                try
                {
                    AutoDetectBaudrate = info.GetBoolean("AutoDetectBaudrate");
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs after all values are restored, so the baud rates match the deserialized prescaler
        /// and segment values.
        /// </summary>
        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            TimingParameter.CalculateBaudrate();
            TimingParameterFD.CalculateBaudrate();
        }

        /// <summary>
        /// The flat keys are added next to the base data, so readers of the old format still find
        /// the nominal timing. FD timing is not written as flat keys.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // For compatibility reasons, the values are serialized with same plain names as in old version
            info.AddValue("Prescaler", TimingParameter.Prescaler);
            info.AddValue("SJW", TimingParameter.SJW);
            info.AddValue("Tseg1", TimingParameter.TSeg1);
            info.AddValue("Tseg2", TimingParameter.TSeg2);
            info.AddValue("AutoDetectBaudrate", AutoDetectBaudrate);
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference-typed fields are shared with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
