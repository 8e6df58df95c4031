/*
 * Holds the value that a sequence item sends, along with the fixed-value flag and a copy of a free
 * frame's length and bytes. AdjustForCaller and AdjustCommandForCaller pass a caller's value on to
 * this object or to a command. A null ParValue means the command keeps its own value.
 */
using System;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.App.Settings.Module.DataPro
{
    /// <summary>
    /// Value a sequence item sends; null keeps the command's own value.
    /// </summary>
    [Serializable]
    public class SMSParValueForCommander : Basic.INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Stays null when built with the default constructor, which LogString reads as "use the
        /// command's value".
        /// </summary>
        string parValue;
        public string ParValue
        {
            get { return parValue; }
            set
            {
                if (!object.Equals(parValue, value))
                {
                    parValue = value;
                    NotifyPropertyChanged(nameof(ParValue));
                }
            }
        }

        /// <summary>
        /// Whether the value is kept as it is (the commander views' fixed-value box).
        /// </summary>
        bool valueFixed;
        public bool ValueFixed
        {
            get { return valueFixed; }
            set
            {
                if (valueFixed != value)
                {
                    valueFixed = value;
                    NotifyPropertyChanged(nameof(ValueFixed));
                }
            }
        }

        /// <summary>
        /// Length and bytes of a free (FD) frame, taken from the command the views edit.
        /// </summary>
        int length;
        public int Length
        {
            get { return length; }
            set
            {
                if (length != value)
                {
                    length = value;
                    NotifyPropertyChanged(nameof(Length));
                }
            }
        }

        /// <summary>
        /// Allocated once with 64 bytes and never replaced; the update methods only overwrite bytes
        /// in place.
        /// </summary>
        public byte[] FDData { get; private set; } = new byte[64];

        public void UpdateFD(SMSCommand cmd)
        {
            if (cmd?.FDData == null)
                return;
            // Copies at most 64 bytes. If the command holds 8 bytes, bytes 0 to 7 are overwritten
            // and bytes 8 to 63 keep their old contents.
            Buffer.BlockCopy(cmd.FDData, 0, FDData, 0, Math.Min(cmd.FDData.Length, FDData.Length));
            Length = cmd.Length;
        }

        public void UpdateFDValue(SMSCommand cmd, int index)
        {
            // The index must lie inside both arrays; any other index is ignored without an error.
            if (cmd?.FDData == null || index < 0 || index >= cmd.FDData.Length || index >= FDData.Length)
                return;
            FDData[index] = cmd.FDData[index];
        }

        public SMSParValueForCommander() { }

        public SMSParValueForCommander(SMSCommand cmd)
        {
            // Only the value is copied; ValueFixed, Length and the frame bytes keep their
            // defaults.
            parValue = cmd?.ParValue;
        }

        public SMSParValueForCommander(SMSParValueForCommander other)
        {
            parValue = other?.ParValue;
        }

        public void AdjustForCaller(SMSParValueForCommander caller)
        {
            // A null caller value never clears the value held here.
            if (caller?.ParValue != null)
                ParValue = caller.ParValue;
        }

        public static void AdjustCommandForCaller(SMSCommand cmd, SMSParValueForCommander caller)
        {
            // Whether the value is fixed is read from the command itself, not from this object's
            // ValueFixed.
            if (cmd == null || caller?.ParValue == null || cmd.ValueFixed)
                return;
            cmd.ParValue = caller.ParValue;
        }

        public string LogString(SMSCommand refCmd)
        {
            // With both values null, the result is "Value " with nothing after it.
            return "Value " + (ParValue ?? refCmd?.ParValue);
        }
    }
}
