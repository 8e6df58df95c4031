using SmartFrame.Basic;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Persisted through ISerializable. Only the identifier string is stored, and IdentifierUInt is
    /// rebuilt from it on load. The number of stored entries distinguishes older saves from newer
    /// ones.
    /// </summary>
    [Serializable, TypeConverter(typeof(MiniCANSpecSettingsConverter))]
    public class MiniCANSpecSettings : ISerializable, INotifyPropertyChanged
    {
        #region variables

        #region CAN channel related

        /// <summary>
        /// Identifier of the CAN message
        /// </summary>
        private uint identifierUInt;
        #endregion
        #region CAN frame/signal specification
        /// <summary>
        /// Identifier of the CAN message, as string (to account for hex notation)
        /// </summary>
        string identifier = "0x3F2";

        /// <summary>
        /// CAN bus specification
        /// </summary>
        private int canChannelNr = 1;

        /// <summary>
        /// Category string for the CAN Value specification
        /// </summary>
        private const string CANValueSpecCategory = "CANValueSpec";

        /// <summary>
        /// Message format (Intel or Motorola)
        /// </summary>
        private MessageFormat messageFormat;

        #endregion
        #region Value format related
        /// <summary>
        /// Written with its enum type (see GetObjectData), so this type's name and member values
        /// are part of the saved data.
        /// </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum ValueFormat { Int, Float };

        /// <summary>
        /// Defaults to Int, the member with value 0.
        /// </summary>
        ValueFormat format;

        /// <summary>
        /// Start byte within CAN message, counting starts at 0
        /// </summary>
        private byte startByte;

        /// <summary>
        /// End byte within CAN message, function interprets this byte fully
        /// </summary>
        private byte endByte;

        /// <summary>
        /// Start bit within CAN message. Function interprets this bit fully.
        /// </summary>
        private byte startBit;

        /// <summary>
        /// End bit within CAN message. Function does NOT interpret this bit.
        /// </summary>
        private byte endBit;

        private int offset;
        #endregion
        #region Value manipulation
        private const string ValueManipulationCategory = "ValueManipulation";
        private bool checkModeSignal;
        #endregion

        #region Mode signal
        /// <summary>
        /// Category name of the mode signal. Is hard coded here as this is the newly defined structure for CAN settings and InterpretedData
        /// </summary>
        private const string ModeSignalCategory = "ModeSignal";

        /// <summary>
        /// Interpreted value of the mode signal to gate for in display
        /// </summary>
        private int modeSignalValue;

        /// <summary>
        /// CAN specification of the mode signal. Start byte
        /// </summary>
        private byte modeSingalStartByte;

        /// <summary>
        /// CAN specification of the mode signal. End Byte
        /// </summary>
        private byte modeSingalEndByte;

        /// <summary>
        /// CAN specification of the mode signal. Start Bit
        /// </summary>
        private byte modeSingalStartBit;

        /// <summary>
        /// CAN specification of the mode signal. End Bit
        /// </summary>
        private byte modeSingalEndBit;
        #endregion
        #endregion

        #region constructor
        /// <summary>
        /// Parses the default "0x3F2" so IdentifierUInt starts as 1010 rather than 0.
        /// </summary>
        public MiniCANSpecSettings() {
            DetermineIdentifier();
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Get identifier as uint, to avoid too many conversions
        /// </summary>
        [Browsable(false)]
        public uint IdentifierUInt
        {
            get { return identifierUInt; }
            // Does not update the identifier string. Only the string is serialized, so a value set
            // here alone is replaced by the parsed string after a save and load.
            set { identifierUInt = value; }
        }

        /// <summary>
        /// Determines uint identifier from hex or decimal string notation. Called from constructor and from property setter.
        /// </summary>
        private void DetermineIdentifier()
        {
            // Only a lowercase "0x" prefix selects hex, so "0X3F2" goes to the decimal branch and
            // throws FormatException. The prefix is cut off because AllowHexSpecifier does not
            // accept it.
            if (identifier.StartsWith("0x"))
            {
                // A bare "0x" gives 0. A null identifier throws at StartsWith, and values above
                // uint.MaxValue throw OverflowException.
                if (identifier.Length == 2)
                {
                    identifierUInt = 0;
                }
                else
                    identifierUInt = uint.Parse(identifier.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else
            {
                // An empty string gives 0. The decimal parse uses the current culture: "1010"
                // gives 1010, and "-1" throws OverflowException.
                if (identifier.Length == 0)
                {
                    identifierUInt = 0;
                }
                else
                    identifierUInt = uint.Parse(identifier);
            }
        }

        /// <summary>
        /// Identifier of the CAN message, as string (to account for hex notation)
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), CANValueSpecCategory, "Identifier", "Identifier")]
        public string Identifier
        {
            get { return identifier; }
            set
            {
                // The string is assigned before parsing. If parsing throws, Identifier holds the
                // new text while IdentifierUInt keeps the previous number.
                identifier = value;
                DetermineIdentifier();
            }
        }
        [SmartFrame.App.Settings.Module.App.SFPropertyAccessControl(NotAllowedAppTypes = new SmartFrame.App.Settings.Module.App.SFAppType[] {
            SmartFrame.App.Settings.Module.App.SFAppType.OfflineViewer, SmartFrame.App.Settings.Module.App.SFAppType.DataPro_ViDaS })]
        [Browsable(true)]
        public SmartFrame.Basic.CANSpec.DataFormat MessageFormat
        {
            // The two enums are converted by numeric value, so their members must keep matching
            // numbers.
            get { return (SmartFrame.Basic.CANSpec.DataFormat)((short)Convert.ToInt32(this.messageFormat)); }
            set { this.messageFormat = (SmartFrame.Modules.DataPro.Interpretation.MessageFormat)(Convert.ToInt32(value)); }
        }


        /// <summary>
        /// Integer or float
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), CANValueSpecCategory, "Format", "Format")]
        public ValueFormat Format
        {
            get { return format; }
            set { format = value; }
        }


        /// <summary>
        /// CAN bus specification (can be 1 or 2)
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), CANValueSpecCategory, "CANChannelNr", "CANChannelNr")]
        public int CANChannelNr
        {
            get { return canChannelNr; }
            // No range check; any int is stored.
            set { canChannelNr = value; }
        }

        /// <summary>
        /// Start byte within CAN message, counting starts at 0 (even with Motorola format!)
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), CANValueSpecCategory, "StartByte", "StartByte")]
        public byte StartByte
        {
            get { return startByte; }
            set { startByte = value; }
        }

        /// <summary>
        /// End byte within CAN message, function interprets this byte fully
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), CANValueSpecCategory, "EndByte", "EndByte")]
        public byte EndByte
        {
            get { return endByte; }
            set { endByte = value; }
        }

        /// <summary>
        /// Start bit within CAN message. Function interprets this bit fully. (even with Motorola format!)
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), CANValueSpecCategory, "StartBit", "StartBit")]
        public byte StartBit
        {
            get { return startBit; }
            set { startBit = value; }
        }

        /// <summary>
        /// End bit within CAN message. Function does NOT interpret this bit, only the next bit.
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), CANValueSpecCategory, "EndBit", "EndBit")]
        public byte EndBit
        {
            get { return endBit; }
            set { endBit = value; }
        }

        /// <summary>
        /// Value offset
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ValueManipulationCategory, "Offset", "Offset")]
        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        private float resolution = 1;

        /// <summary>
        /// Value resolution.
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ValueManipulationCategory, "Resolution", "Resolution")]
        public float Resolution
        {
            get { return resolution; }
            set { resolution = value; }
        }

        /// <summary>
        /// Check a mode signal
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ModeSignalCategory, "CheckModeSignal", "CheckModeSignal", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool CheckModeSignal
        {
            get { return checkModeSignal; }
            set { checkModeSignal = value; }
        }
        /// <summary>
        /// Interpreted value of the mode signal to gate for in display
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ModeSignalCategory, "ModeSignalValue", "ModeSignalValue")]
        public int ModeSignalValue
        {
            get { return modeSignalValue; }
            set { modeSignalValue = value; }
        }

        /// <summary>
        /// Mode signal start byte
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ModeSignalCategory, "ModeSignalStartByte", "ModeSignalStartByte")]
        public byte ModeSignalStartByte
        {
            get { return modeSingalStartByte; }
            set { modeSingalStartByte = value; }
        }
        /// <summary>
        /// Mode signal end byte
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ModeSignalCategory, "ModeSignalEndByte", "ModeSignalEndByte")]
        public byte ModeSignalEndByte
        {
            get { return modeSingalEndByte; }
            set { modeSingalEndByte = value; }
        }


        /// <summary>
        /// Mode signal start bit
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ModeSignalCategory, "ModeSignalStartBit", "ModeSignalStartBit")]
        public byte ModeSignalStartBit
        {
            get { return modeSingalStartBit; }
            set { modeSingalStartBit = value; }
        }

        /// <summary>
        /// Mode signal end bit
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MiniCANSpecSettings), ModeSignalCategory, "ModeSignalEndBit", "ModeSignalEndBit")]
        public byte ModeSignalEndBit
        {
            get { return modeSingalEndBit; }
            set { modeSingalEndBit = value; }
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Sixteen entries are written. The deserialization constructor recognizes older saves by
        /// MemberCount (more than 9, more than 15), so adding or removing entries changes the
        /// counts those checks rely on.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            try
            {
                info.AddValue("Identifier", this.identifier);
                info.AddValue("Offset", this.offset);
                info.AddValue("Resolution", this.resolution);
                // Written with its type so it can be read back by GetValue with the same type.
                info.AddValue("Format", this.format, format.GetType());
                info.AddValue("CANChannelNr", this.canChannelNr);
                info.AddValue("StartByte", this.startByte);
                info.AddValue("EndByte", this.endByte);
                info.AddValue("StartBit", this.startBit);
                info.AddValue("EndBit", this.endBit);
                info.AddValue("CheckModeSignal", this.checkModeSignal);
                info.AddValue("ModeSignalValue", this.modeSignalValue);
                info.AddValue("ModeSignalStartByte", this.modeSingalStartByte);
                info.AddValue("ModeSignalEndByte", this.modeSingalEndByte);
                info.AddValue("ModeSignalStartBit", this.modeSingalStartBit);
                info.AddValue("ModeSignalEndBit", this.modeSingalEndBit);
                // Written as int and cast back on load.
                info.AddValue("MessageFormat", (int)this.messageFormat);
            }
            catch { }
        }

        /// <summary>
        /// Field initializers run first, so identifier "0x3F2", canChannelNr 1 and resolution 1
        /// remain for any entries never read. An exception in the first nine reads abandons
        /// everything after it; a null or malformed stored identifier only leaves IdentifierUInt at 0.
        /// </summary>
        public MiniCANSpecSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                this.identifier = info.GetString("Identifier");
                this.offset = info.GetInt32("Offset");
                this.resolution = info.GetSingle("Resolution");
                this.format = (MiniCANSpecSettings.ValueFormat) info.GetValue("Format", this.format.GetType());
                this.canChannelNr = info.GetInt32("CANChannelNr");
                this.startByte = info.GetByte("StartByte");
                this.endByte = info.GetByte("EndByte");
                this.startBit = info.GetByte("StartBit");
                this.endBit = info.GetByte("EndBit");
                // Must follow the identifier read. A null or malformed stored string leaves
                // IdentifierUInt at 0, and the mode signal and format entries are still read.
                try { DetermineIdentifier(); } catch { }
                // There are nine base entries. Saves holding only those skip the six mode-signal
                // entries, which then keep 0 and false.
                if (info.MemberCount > 9)
                {
                    this.modeSingalStartByte = info.GetByte("ModeSignalStartByte");
                    this.modeSingalEndByte = info.GetByte("ModeSignalEndByte");
                    this.modeSingalStartBit = info.GetByte("ModeSignalStartBit");
                    this.modeSingalEndBit = info.GetByte("ModeSignalEndBit");
                    this.modeSignalValue = info.GetInt32("ModeSignalValue");
                    this.checkModeSignal = info.GetBoolean("CheckModeSignal");
                }
                // The sixteenth entry is MessageFormat. When it is absent, messageFormat keeps its
                // default enum value 0; when it is present but unreadable, it falls back to INTEL.
                if (info.MemberCount > 15)
                {
                    try
                    {
                        // The cast does not validate, so an int outside the enum's members is kept
                        // as is.
                        this.messageFormat = (SmartFrame.Modules.DataPro.Interpretation.MessageFormat)info.GetInt32("MessageFormat");
                    }
                    catch
                    {
                        this.messageFormat = SmartFrame.Modules.DataPro.Interpretation.MessageFormat.INTEL;
                    }
                }
            }
            catch { }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String p)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(p));
            }
        }

        #endregion
    }
}
