/*
 * A CAN bit-timing set made of prescaler, SJW and the two time segments, with a baud rate derived
 * from an assumed 16 MHz clock. Values are kept in the settings base class, each with a default.
 * Equality and hashing use only the four timing fields, not Baudrate.
 */
using System;
using System.Diagnostics;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.HW;

namespace SmartFrame.Modules.HW.CAN
{
    [Serializable]
    [DebuggerDisplay("Baudrate: {Baudrate} Prescaler: {Prescaler} SJW: {SJW} TSeg1: {TSeg1} TSeg2: {TSeg2}")]
    public class CANTimingParameter : BaseSettingsSerializable
    {
        private static UInt32 ClockRate = 16000000; //16MHz

        public const string BaudratePropertyName = "CAN_Baudrate";

        public uint Baudrate
        {
            // Stored under "CAN_Baudrate", the same name RaiseBaudrateChangedEvent reports.
            // Setting it directly does not change the timing fields.
            get { return GetValue(() => { return 500000u; }, BaudratePropertyName); }
            set { SetValue(value, BaudratePropertyName); }
        }

        public byte TSeg1
        {
            get { return GetValue<byte>(() => { return 8; }); }
            set { SetValue(value); }
        }

        public byte TSeg2
        {
            get { return GetValue<byte>(() => { return 7; }); }
            set { SetValue(value); }
        }

        public void CalculateBaudrate()
        {
            // The formula is 16 MHz / (2 * Prescaler * (1 + TSeg1 + TSeg2)). The defaults 1, 8 and
            // 7 give 16000000 / 32 = 500000. Prescaler must not be zero, because the long division
            // would throw DivideByZeroException.
            Baudrate = (uint)((long)ClockRate / (2 * (long)Prescaler * (1 + TSeg1 + TSeg2)));
        }

        public byte SJW
        {
            get { return GetValue<byte>(() => { return 2; }); }
            set { SetValue(value); }
        }

        public byte Prescaler
        {
            get { return GetValue<byte>(() => { return 1; }); }
            set { SetValue(value); }
        }

        public CANTimingParameter() { }

        /// <summary>
        /// The baud rate is derived right after the four values are set, so it matches them.
        /// </summary>
        public CANTimingParameter(byte prescaler, byte sjw, byte tseg1, byte tseg2) 
        {
            Prescaler = prescaler;
            SJW = sjw;
            TSeg1 = tseg1;
            TSeg2 = tseg2;
            CalculateBaudrate();
        }

        public CANTimingParameter(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
#pragma warning disable SFAPILIB100   // False positive. The constructor is calling the base constructor
            : base(info, context)
#pragma warning restore SFAPILIB100
        {
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        public void RaiseBaudrateChangedEvent()
        {
            NotifyPropertyChanged(BaudratePropertyName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            CANTimingParameter canTimingParameter = obj as CANTimingParameter;
            if (canTimingParameter == null)
            {
                return false;
            }

            // Two sets with the same four values are equal even when their stored Baudrate values
            // differ.
            return Prescaler == canTimingParameter.Prescaler
                && SJW == canTimingParameter.SJW
                && TSeg1 == canTimingParameter.TSeg1
                && TSeg2 == canTimingParameter.TSeg2;
        }

        public override int GetHashCode()
        {
            // Built from the same four fields Equals compares, so equal objects get equal hash
            // codes.
            return Prescaler ^ SJW ^ TSeg1 ^ TSeg2;
        }
    }
}
