/*
 * Holds one editable command for a device on a CAN channel: the channel, device, parameter number,
 * value and action are kept as text, alongside the data format, read/write mode, message type and
 * send-mode flags. All of it is shown in a property grid, and changes are announced through
 * PropertyChanged. The flags for free frame, FD frame and UAT with its format version are folded
 * into one integer by CmdType, whose setter rewrites them together. Up to 64 raw payload bytes
 * live in FDData and are also exposed one at a time as FD00 to FD63. Persistence goes through
 * ISerializable under a versioned key set, and the reading constructor falls back to defaults for
 * keys that older streams lack. Consumers turn a command into an InstructionBody (for UATv4 only),
 * a parameter-type byte or a formatted log line.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;

using SmartFrame.Basic;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.SMSCommand
{
    /// <summary>
    /// Because the class implements ISerializable, the formatter calls GetObjectData and the
    /// (SerializationInfo, StreamingContext) constructor rather than copying fields itself, so a
    /// new persisted field must be added in both places under the same key.
    /// ExpandableObjectConverter lets a property grid unfold a nested command in place.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SMSCommand : INotifyPropertyChangedImpl, ISerializable, ICloneable
    {
        /// <summary>
        /// Fully qualified name of this module's string table; the localizable attributes below
        /// refer to their keys by name and resolve them against SMSCommand.
        /// </summary>
        public const string ResourceManagerName = "SmartFrame.Modules.View.SMSCommand.Properties.Resources";

        private const string Category = "CommandValues";

        /// <summary>
        /// Starts as the localized "unnamed" text, and the deserializing constructor falls back to
        /// the same text when a stream has no CommandName key.
        /// </summary>
        private string commandName = Properties.Resources.unnamedCommand;

        private string commandDescription = string.Empty;

        /// <summary>
        /// Channel, device, parameter number, value and action are stored as the text the user
        /// typed. Nothing is parsed here, so invalid text is accepted. It is only interpreted later
        /// by Ident, GetInstruction and GetLogString, where a bad value yields null or a "wrong
        /// format" note in the log line.
        /// </summary>
        private string canNumber = "CAN1";

        private string deviceNumber = "0";

        private DataTypes format;

        private string parNumber = "0";

        private string parValue = "0";

        private string parAction = "0";

        /// <summary>
        /// Write is the default both for new commands and for streams whose ParReadWrite key is
        /// missing or unreadable.
        /// </summary>
        private ReadWriteModes parReadWrite = ReadWriteModes.Write;

        private MessageType messageType;

        /// <summary>
        /// Persisted under "ForSequence" and read without a guard, so a stream lacking this key
        /// stops the deserializing constructor at that point.
        /// </summary>
        private bool forSequence;

        /// <summary>
        /// The two lock flags work together: ValueFixed reports a locked value either when
        /// valueFixed is set or when rwFixed is set and the mode is ReadOnly.
        /// </summary>
        private bool valueFixed;

        private bool rwFixed;

        /// <summary>
        /// These two flags decide the raw-frame modes: CmdType checks sendAsFD first (-3) and then
        /// sendAsFree (-2), and Ident returns -1 unless one of them is set.
        /// </summary>
        private bool sendAsFree;

        private bool sendAsFD;

        /// <summary>
        /// Number of payload bytes in use. GetLogString prints FDData[0] up to index Length-1, and
        /// the deserializing constructor restores bytes 8 and up only when the FD flag is set and
        /// Length exceeds 8.
        /// </summary>
        private int length;

        /// <summary>
        /// sendAsUAT selects the UAT encoding whose layout follows uatFormatVersion. Setting
        /// SendAsUDT to true also switches this flag on.
        /// </summary>
        private bool sendAsUAT;

        private bool sendAsUDT;

        /// <summary>
        /// Not written by GetObjectData, so it lives only in memory; CopyFrom carries it over to
        /// copies.
        /// </summary>
        private UATResultCode udtUATResult;

        /// <summary>
        /// When UAT is active and neither raw mode is set, CmdType returns this enum's integer
        /// value, so the enum values and the CmdType codes must stay apart from -1, -2 and -3.
        /// </summary>
        private UATFormatVersions uatFormatVersion = UATFormatVersions.UATv1;

        /// <summary>
        /// Index fields 1 to 4 have been persisted since stream version 1. GetInstruction uses only
        /// the first two, as idx0 and idx1, while the log line prints all eight.
        /// </summary>
        private ushort _UATv2Index1;

        private ushort _UATv2Index2;

        private ushort _UATv2Index3;

        private ushort _UATv2Index4;

        /// <summary>
        /// Index fields 5 to 8 are read from streams of version 2 and later, and are reset to 0 for
        /// anything older.
        /// </summary>
        private ushort _UATv3Index5;

        private ushort _UATv3Index6;

        private ushort _UATv3Index7;

        private ushort _UATv3Index8;

        /// <summary>
        /// Category, display name and description come from localized resources looked up by these
        /// keys. The setter raises PropertyChanged only when the value really changes, so grid
        /// edits that leave the value the same fire nothing; most properties below follow the same
        /// pattern.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("CommandName", typeof(SMSCommand))]
        [LocalizableDescription("CommandName", typeof(SMSCommand))]
        [Browsable(true)]
        public string CommandName
        {
            get => this.commandName;
            set
            {
                // The static object.Equals accepts null on either side, so assigning null to a
                // null name raises no notification.
                if (!object.Equals(this.commandName, value))
                {
                    this.commandName = value;
                    this.NotifyPropertyChanged("CommandName");
                }
            }
        }

        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("CommandDescription", typeof(SMSCommand))]
        [LocalizableDescription("CommandDescription", typeof(SMSCommand))]
        [Browsable(true)]
        public string CommandDescription
        {
            get => this.commandDescription;
            set
            {
                if (!object.Equals(this.commandDescription, value))
                {
                    this.commandDescription = value;
                    this.NotifyPropertyChanged("CommandDescription");
                }
            }
        }

        /// <summary>
        /// Channel label as text, "CAN1" by default. GetLogString does not print it and takes the
        /// channel number from its canNr argument instead.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("CANNumber", typeof(SMSCommand))]
        [LocalizableDescription("CANNumber", typeof(SMSCommand))]
        [Browsable(true)]
        public string CANNumber
        {
            get => this.canNumber;
            set
            {
                if (!object.Equals(this.canNumber, value))
                {
                    this.canNumber = value;
                    this.NotifyPropertyChanged("CANNumber");
                }
            }
        }

        /// <summary>
        /// GetLogString prints only the part before the first "(", so a value such as "3(Motor)" is
        /// logged as device 3. GetInstruction does not read this value.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("DeviceNumber", typeof(SMSCommand))]
        [LocalizableDescription("DeviceNumber", typeof(SMSCommand))]
        [Browsable(true)]
        public string DeviceNumber
        {
            get => this.deviceNumber;
            set
            {
                if (!object.Equals(this.deviceNumber, value))
                {
                    this.deviceNumber = value;
                    this.NotifyPropertyChanged("DeviceNumber");
                }
            }
        }

        /// <summary>
        /// The format drives three consumers. SetCommandParameterType picks the parameter-type code
        /// from it, GetLogString chooses between integer and float parsing, and GetInstruction
        /// casts it through byte to UATDataTypes, so the enum's numeric values matter to both of
        /// the latter.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("Format", typeof(SMSCommand))]
        [LocalizableDescription("Format", typeof(SMSCommand))]
        [Browsable(true)]
        public DataTypes Format
        {
            get => this.format;
            set
            {
                if (!object.Equals(this.format, value))
                {
                    this.format = value;
                    this.NotifyPropertyChanged("Format");
                }
            }
        }

        /// <summary>
        /// GetInstruction parses this text with HMIConverter.getValidUInt16 into the instruction
        /// ID, and the log prints it padded to four columns.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("ParNumber", typeof(SMSCommand))]
        [LocalizableDescription("ParNumber", typeof(SMSCommand))]
        [Browsable(true)]
        public string ParNumber
        {
            get => this.parNumber;
            set
            {
                if (!object.Equals(this.parNumber, value))
                {
                    this.parNumber = value;
                    this.NotifyPropertyChanged("ParNumber");
                }
            }
        }

        /// <summary>
        /// The same text carries different meanings by mode. It holds the frame identifier read by
        /// Ident in free or FD mode, and the parameter value parsed by the log and by
        /// InstructionBody.SetValue otherwise.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("ParValue", typeof(SMSCommand))]
        [LocalizableDescription("ParValue", typeof(SMSCommand))]
        [Browsable(true)]
        public string ParValue
        {
            get => this.parValue;
            set
            {
                if (!object.Equals(this.parValue, value))
                {
                    this.parValue = value;
                    this.NotifyPropertyChanged("ParValue");
                }
            }
        }

        /// <summary>
        /// GetInstruction parses this text into the instruction's Section. That field is separate
        /// from the Section string property of this class.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("ParAction", typeof(SMSCommand))]
        [LocalizableDescription("ParAction", typeof(SMSCommand))]
        [Browsable(true)]
        public string ParAction
        {
            get => this.parAction;
            set
            {
                if (!object.Equals(this.parAction, value))
                {
                    this.parAction = value;
                    this.NotifyPropertyChanged("ParAction");
                }
            }
        }

        /// <summary>
        /// Combined with rwFixed, the ReadOnly mode locks the value in the ValueFixed getter.
        /// SetCommandParameterType uses this mode to choose a read, write or write-read code.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("ParReadWrite", typeof(SMSCommand))]
        [LocalizableDescription("ParReadWrite", typeof(SMSCommand))]
        [Browsable(true)]
        public ReadWriteModes ParReadWrite
        {
            get => this.parReadWrite;
            set
            {
                if (!object.Equals(this.parReadWrite, value))
                {
                    this.parReadWrite = value;
                    this.NotifyPropertyChanged("ParReadWrite");
                }
            }
        }

        /// <summary>
        /// GetInstruction turns this value into the request type through MessageType2Request, and
        /// for UATv4 commands it is also printed in the log line in place of the read/write mode.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName(typeof(SMSCommand), "MessageType")]
        [LocalizableDescription(typeof(SMSCommand), "MessageType")]
        [Browsable(true)]
        public MessageType MessageType
        {
            get => this.messageType;
            set
            {
                if (this.messageType != value)
                {
                    this.messageType = value;
                    this.NotifyPropertyChanged("MessageType");
                }
            }
        }

        /// <summary>
        /// The property grid shows this flag as a localized yes/no value through
        /// LocalizedBooleanYesNoConverter.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("ForSequence", typeof(SMSCommand))]
        [LocalizableDescription("ForSequence", typeof(SMSCommand))]
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [Browsable(true)]
        public bool ForSequence
        {
            get => this.forSequence;
            set => this.forSequence = value;
        }

        /// <summary>
        /// Derived lock flag. For example, with valueFixed false, rwFixed true and the mode set to
        /// ReadOnly the getter returns true, and with the mode set to Write it returns false. The
        /// setter stores only valueFixed, so the rwFixed part cannot be cleared through this
        /// property.
        /// </summary>
        [Browsable(false)]
        public bool ValueFixed
        {
            get => this.valueFixed || (this.rwFixed && (this.parReadWrite == ReadWriteModes.ReadOnly));
            set
            {
                if (!object.Equals(this.valueFixed, value))
                {
                    this.valueFixed = value;
                    this.NotifyPropertyChanged("ValueFixed");
                }
            }
        }

        /// <summary>
        /// Read-only in effect. It is true whenever the free-frame flag is off, and any value
        /// assigned is discarded, so the assignment in the CmdType setter changes nothing.
        /// </summary>
        [Browsable(false)]
        public bool UATFixed
        {
            get => !this.sendAsFree;
            set { }
        }

        [Browsable(false)]
        public bool RWFixed
        {
            get => this.rwFixed;
            set
            {
                if (!object.Equals(this.rwFixed, value))
                {
                    this.rwFixed = value;
                    this.NotifyPropertyChanged("RWFixed");
                }
            }
        }

        /// <summary>
        /// UATFixed is computed from this flag, so its change is announced as well, keeping bound
        /// controls up to date.
        /// </summary>
        [Browsable(false)]
        public bool SendAsFree
        {
            get => this.sendAsFree;
            set
            {
                if (!object.Equals(this.sendAsFree, value))
                {
                    this.sendAsFree = value;
                    this.NotifyPropertyChanged("SendAsFree");
                    this.NotifyPropertyChanged("UATFixed");
                }
            }
        }

        /// <summary>
        /// This flag takes priority over SendAsFree in CmdType, Ident and GetLogString.
        /// </summary>
        [Browsable(false)]
        public bool SendAsFD
        {
            get => this.sendAsFD;
            set
            {
                if (!object.Equals(this.sendAsFD, value))
                {
                    this.sendAsFD = value;
                    this.NotifyPropertyChanged("SendAsFD");
                    this.NotifyPropertyChanged("UATFixed");
                }
            }
        }

        /// <summary>
        /// Not checked against the 64-byte size of FDData; callers keep it within range.
        /// </summary>
        [Browsable(false)]
        public int Length
        {
            get => this.length;
            set
            {
                if (!object.Equals(this.length, value))
                {
                    this.length = value;
                    this.NotifyPropertyChanged("Length");
                }
            }
        }

        /// <summary>
        /// Identifier of a raw frame. It is -1 unless the free or FD flag is set. A ParValue
        /// beginning with lowercase "0x", such as "0x1F", is parsed by HexTypeConverter with ushort
        /// as the target type. Any other text, including an uppercase "0X" prefix, goes to
        /// HMIConverter.getInt with 1010 as its second argument. GetLogString prints the result as
        /// four or more hex digits.
        /// </summary>
        [Browsable(false)]
        public int Ident
        {
            get
            {
                if (!this.SendAsFree && !this.sendAsFD)
                {
                    return -1;
                }

                if (!string.IsNullOrWhiteSpace(this.ParValue) && this.ParValue.StartsWith("0x"))
                {
                    return Convert.ToInt32(HexTypeConverter.ParseHexString(this.ParValue, CultureInfo.InvariantCulture, typeof(ushort)));
                }

                return HMIConverter.getInt(this.ParValue, 1010);
            }
        }

        /// <summary>
        /// Folds the send-mode flags into one code, checked in this order: FD gives -3, free frame
        /// gives -2, UAT off gives -1, and otherwise the UAT format version as an integer. Not
        /// browsable in the grid, but CopyFrom reads and writes it.
        /// </summary>
        public int CmdType
        {
            get
            {
                // Reading the getter has a side effect. When the FD flag is set it also clears
                // SendAsFree through the property, which can raise SendAsFree and UATFixed
                // notifications, so CopyFrom's read of other.CmdType changes the source object.
                if (this.sendAsFD)
                {
                    this.SendAsFree = false;
                    return -3;
                }

                if (this.SendAsFree)
                {
                    return -2;
                }

                if (!this.SendAsUAT)
                {
                    return -1;
                }

                return (int)this.UATFormatVersion;
            }

            // The setter writes the backing fields directly, so only "CmdType" is announced, even
            // though format, the send flags, the lock flags and ParReadWrite may all change.
            set
            {
                // Assigning the current code does nothing, which also means the locks and mode are
                // not reapplied.
                if (this.CmdType == value)
                {
                    return;
                }

                // Captured before the switch changes any flag. Leaving free-frame mode is the only
                // transition that unlocks the value and mode and picks a new ParReadWrite.
                var oldCmdTypeIsCAN = this.CmdType == -2;

                switch (value)
                {
                    // FD frame: format is forced to uint32, UAT is switched on, the value and
                    // read/write mode are locked, and the mode is set to Write. The free flag is
                    // cleared because the getter ranks FD first anyway.
                    case -3:
                        this.format = DataTypes.uint32;
                        this.sendAsFree = false;
                        this.sendAsFD = true;
                        this.sendAsUAT = true;
                        this.valueFixed = true;
                        this.UATFixed = false;
                        this.rwFixed = true;
                        this.parReadWrite = ReadWriteModes.Write;
                        break;

                    // Free frame: the same locking as for FD, with the free flag set and the FD
                    // flag cleared.
                    case -2:
                        this.format = DataTypes.uint32;
                        this.sendAsFree = true;
                        this.sendAsFD = false;
                        this.sendAsUAT = true;
                        this.valueFixed = true;
                        this.rwFixed = true;
                        this.parReadWrite = ReadWriteModes.Write;
                        break;

                    // Plain command without UAT. The lock flags and mode are left alone unless the
                    // previous code was -2, in which case they are unlocked and the mode becomes
                    // ReadOnly.
                    case -1:
                        this.sendAsFree = false;
                        this.sendAsFD = false;
                        this.sendAsUAT = false;

                        // For example, switching from -2 to -1 gives valueFixed false, rwFixed
                        // false and ReadOnly, whereas switching from -3 to -1 keeps the locks that
                        // FD mode set.
                        if (oldCmdTypeIsCAN)
                        {
                            this.valueFixed = false;
                            this.rwFixed = false;
                            this.parReadWrite = ReadWriteModes.ReadOnly;
                        }

                        break;

                    // Any other value is taken as a UAT format version. Values above UATv4 return
                    // early with no change and no notification.
                    default:
                        if (value > (int)UATFormatVersions.UATv4)
                        {
                            return;
                        }

                        this.sendAsFree = false;
                        this.sendAsFD = false;
                        this.sendAsUAT = true;
                        this.uatFormatVersion = (UATFormatVersions)value;

                        // When leaving free-frame mode for a UAT version, the command becomes
                        // editable again in WriteRead mode; coming from any other mode keeps the
                        // current locks and mode.
                        if (oldCmdTypeIsCAN)
                        {
                            this.valueFixed = false;
                            this.rwFixed = false;
                            this.parReadWrite = ReadWriteModes.WriteRead;
                        }

                        break;
                }

                this.NotifyPropertyChanged("CmdType");
            }
        }

        /// <summary>
        /// The following three auto-properties are not persisted by GetObjectData and survive only
        /// through CopyFrom.
        /// </summary>
        [Browsable(false)]
        public bool SendInBatch { get; set; }

        [Browsable(false)]
        public bool ForceSendingPause { get; set; }

        /// <summary>
        /// Written by SetCommandParameterType; it keeps its last value until that method runs
        /// again.
        /// </summary>
        [Browsable(false)]
        public byte ParType { get; set; }

        [Browsable(true)]
        public bool SendAsUAT
        {
            get => this.sendAsUAT;
            set
            {
                if (!object.Equals(this.sendAsUAT, value))
                {
                    this.sendAsUAT = value;
                    this.NotifyPropertyChanged("SendAsUAT");
                }
            }
        }

        /// <summary>
        /// Turning UDT on also turns UAT on through the property, so both notifications fire.
        /// Turning UDT off leaves SendAsUAT as it is.
        /// </summary>
        [Browsable(false)]
        public bool SendAsUDT
        {
            get => this.sendAsUDT;
            set
            {
                if (!object.Equals(this.sendAsUDT, value))
                {
                    this.sendAsUDT = value;
                    this.NotifyPropertyChanged("SendAsUDT");

                    if (value)
                    {
                        this.SendAsUAT = value;
                    }
                }
            }
        }

        /// <summary>
        /// Persisted from stream version 4, reset to 0 for older streams, and handed unchanged to
        /// InstructionBody.Signature.
        /// </summary>
        [Browsable(false)]
        public UInt32 signature { get; set; } = 0;

        /// <summary>
        /// A result kept only in memory, neither serialized nor read from a stream; CopyFrom copies
        /// it.
        /// </summary>
        [Browsable(false)]
        public UATResultCode UDTUATResult
        {
            get => this.udtUATResult;
            set
            {
                if (!object.Equals(this.udtUATResult, value))
                {
                    this.udtUATResult = value;
                    this.NotifyPropertyChanged("UDTUATResult");
                }
            }
        }

        /// <summary>
        /// Changing the version here does not recompute dimension, which is derived from the
        /// version only while deserializing a stream.
        /// </summary>
        [LocalizableCategory("CommandValues", typeof(SMSCommand))]
        [LocalizableDisplayName("UATFormatVersion", typeof(SMSCommand))]
        [LocalizableDescription("UATFormatVersion", typeof(SMSCommand))]
        [Browsable(true)]
        public UATFormatVersions UATFormatVersion
        {
            get => this.uatFormatVersion;
            set
            {
                if (!object.Equals(this.uatFormatVersion, value))
                {
                    this.uatFormatVersion = value;
                    this.NotifyPropertyChanged("UATFormatVersion");
                }
            }
        }

        /// <summary>
        /// The deserializing constructor assigns these index properties through their setters, so a
        /// restore raises PropertyChanged for them, while CopyFrom writes the backing fields
        /// without notifying.
        /// </summary>
        [Browsable(false)]
        public UInt16 UATv2Index1
        {
            get { return this._UATv2Index1; }
            set
            {
                if (!object.Equals(this._UATv2Index1, value))
                {
                    this._UATv2Index1 = value;
                    this.NotifyPropertyChanged("UATv2Index1");
                }
            }
        }

        [Browsable(false)]
        public UInt16 UATv2Index2
        {
            get { return this._UATv2Index2; }
            set
            {
                if (!object.Equals(this._UATv2Index2, value))
                {
                    this._UATv2Index2 = value;
                    this.NotifyPropertyChanged("UATv2Index2");
                }
            }
        }

        /// <summary>
        /// Hidden from debugger windows, like the other upper index properties and the FD bytes, to
        /// keep the variable views short.
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public UInt16 UATv2Index3
        {
            get { return this._UATv2Index3; }
            set
            {
                if (!object.Equals(this._UATv2Index3, value))
                {
                    this._UATv2Index3 = value;
                    this.NotifyPropertyChanged("UATv2Index3");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public UInt16 UATv2Index4
        {
            get { return this._UATv2Index4; }
            set
            {
                if (!object.Equals(this._UATv2Index4, value))
                {
                    this._UATv2Index4 = value;
                    this.NotifyPropertyChanged("UATv2Index4");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public UInt16 UATv3Index5
        {
            get { return this._UATv3Index5; }
            set
            {
                if (!object.Equals(this._UATv3Index5, value))
                {
                    this._UATv3Index5 = value;
                    this.NotifyPropertyChanged("UATv3Index5");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public UInt16 UATv3Index6
        {
            get { return this._UATv3Index6; }
            set
            {
                if (!object.Equals(this._UATv3Index6, value))
                {
                    this._UATv3Index6 = value;
                    this.NotifyPropertyChanged("UATv3Index6");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public UInt16 UATv3Index7
        {
            get { return this._UATv3Index7; }
            set
            {
                if (!object.Equals(this._UATv3Index7, value))
                {
                    this._UATv3Index7 = value;
                    this.NotifyPropertyChanged("UATv3Index7");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public UInt16 UATv3Index8
        {
            get { return this._UATv3Index8; }
            set
            {
                if (!object.Equals(this._UATv3Index8, value))
                {
                    this._UATv3Index8 = value;
                    this.NotifyPropertyChanged("UATv3Index8");
                }
            }
        }

        /// <summary>
        /// The version written by GetObjectData. The deserializing constructor reads the stream
        /// version into a local and leaves this property at 4, so a restored older command is saved
        /// again in the current layout.
        /// </summary>
        [Browsable(false)]
        public int SerialFileFormatVersion { get; set; } = 4;

        /// <summary>
        /// Both sizes start at 1, are reset to 1 for each stream of version 1 or later, and are
        /// restored from streams of version 3 and later.
        /// </summary>
        [Browsable(false)]
        public UInt16 dim0Size { get; set; } = (UInt16)1U;

        [Browsable(false)]
        public UInt16 dim1Size { get; set; } = (UInt16)1U;

        /// <summary>
        /// Section text and its description, persisted from version 3. This string is unrelated to
        /// InstructionBody.Section, which GetInstruction takes from ParAction.
        /// </summary>
        [Browsable(false)]
        public string Section { get; set; } = "";

        [Browsable(false)]
        public string SectionDescription { get; set; } = "";

        /// <summary>
        /// Defaults to 2, which matches Create's default parameter. The deserializing constructor
        /// derives it from the UAT version and then overrides it with a stored value from version
        /// 4. GetInstruction casts it to InstructionBody.Dimension.
        /// </summary>
        [Browsable(false)]
        public Byte dimension { get; set; } = 2;

        /// <summary>
        /// Raises PropertyChanged for a run of FDnn properties after FDData was written directly.
        /// The range is clamped to 0..63: for example, startIdx 60 with 8 items notifies FD60 to
        /// FD63, and startIdx -3 with 8 items notifies FD00 to FD04.
        /// </summary>
        public void NotifyFDDataChanged(int startIdx, int nbOfItems = 8)
        {
            for (int i = Math.Max(0, startIdx), e = Math.Min(64, startIdx + nbOfItems); i < e; i++)
            {
                // The "D2" format pads to two digits, so index 5 becomes "FD05", matching the
                // property names exactly.
                this.NotifyPropertyChanged("FD" + i.ToString("D2"));
            }
        }

        /// <summary>
        /// Each of the 64 FDnn properties is a view of one byte of FDData and announces only its
        /// own name. Code that fills FDData directly must call NotifyFDDataChanged to update
        /// bindings.
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD00
        {
            get { return this.FDData[0]; }
            set
            {
                if (!object.Equals(this.FDData[0], value))
                {
                    this.FDData[0] = value;
                    this.NotifyPropertyChanged("FD00");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD01
        {
            get { return this.FDData[1]; }
            set
            {
                if (!object.Equals(this.FDData[1], value))
                {
                    this.FDData[1] = value;
                    this.NotifyPropertyChanged("FD01");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD02
        {
            get { return this.FDData[2]; }
            set
            {
                if (!object.Equals(this.FDData[2], value))
                {
                    this.FDData[2] = value;
                    this.NotifyPropertyChanged("FD02");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD03
        {
            get { return this.FDData[3]; }
            set
            {
                if (!object.Equals(this.FDData[3], value))
                {
                    this.FDData[3] = value;
                    this.NotifyPropertyChanged("FD03");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD04
        {
            get { return this.FDData[4]; }
            set
            {
                if (!object.Equals(this.FDData[4], value))
                {
                    this.FDData[4] = value;
                    this.NotifyPropertyChanged("FD04");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD05
        {
            get { return this.FDData[5]; }
            set
            {
                if (!object.Equals(this.FDData[5], value))
                {
                    this.FDData[5] = value;
                    this.NotifyPropertyChanged("FD05");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD06
        {
            get { return this.FDData[6]; }
            set
            {
                if (!object.Equals(this.FDData[6], value))
                {
                    this.FDData[6] = value;
                    this.NotifyPropertyChanged("FD06");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD07
        {
            get { return this.FDData[7]; }
            set
            {
                if (!object.Equals(this.FDData[7], value))
                {
                    this.FDData[7] = value;
                    this.NotifyPropertyChanged("FD07");
                }
            }
        }

        /// <summary>
        /// Bytes from index 8 up are restored from a stream only in FD mode with Length above 8; in
        /// free-frame mode just the first eight are read back.
        /// </summary>
        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD08
        {
            get { return this.FDData[8]; }
            set
            {
                if (!object.Equals(this.FDData[8], value))
                {
                    this.FDData[8] = value;
                    this.NotifyPropertyChanged("FD08");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD09
        {
            get { return this.FDData[9]; }
            set
            {
                if (!object.Equals(this.FDData[9], value))
                {
                    this.FDData[9] = value;
                    this.NotifyPropertyChanged("FD09");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD10
        {
            get { return this.FDData[10]; }
            set
            {
                if (!object.Equals(this.FDData[10], value))
                {
                    this.FDData[10] = value;
                    this.NotifyPropertyChanged("FD10");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD11
        {
            get { return this.FDData[11]; }
            set
            {
                if (!object.Equals(this.FDData[11], value))
                {
                    this.FDData[11] = value;
                    this.NotifyPropertyChanged("FD11");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD12
        {
            get { return this.FDData[12]; }
            set
            {
                if (!object.Equals(this.FDData[12], value))
                {
                    this.FDData[12] = value;
                    this.NotifyPropertyChanged("FD12");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD13
        {
            get { return this.FDData[13]; }
            set
            {
                if (!object.Equals(this.FDData[13], value))
                {
                    this.FDData[13] = value;
                    this.NotifyPropertyChanged("FD13");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD14
        {
            get { return this.FDData[14]; }
            set
            {
                if (!object.Equals(this.FDData[14], value))
                {
                    this.FDData[14] = value;
                    this.NotifyPropertyChanged("FD14");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD15
        {
            get { return this.FDData[15]; }
            set
            {
                if (!object.Equals(this.FDData[15], value))
                {
                    this.FDData[15] = value;
                    this.NotifyPropertyChanged("FD15");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD16
        {
            get { return this.FDData[16]; }
            set
            {
                if (!object.Equals(this.FDData[16], value))
                {
                    this.FDData[16] = value;
                    this.NotifyPropertyChanged("FD16");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD17
        {
            get { return this.FDData[17]; }
            set
            {
                if (!object.Equals(this.FDData[17], value))
                {
                    this.FDData[17] = value;
                    this.NotifyPropertyChanged("FD17");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD18
        {
            get { return this.FDData[18]; }
            set
            {
                if (!object.Equals(this.FDData[18], value))
                {
                    this.FDData[18] = value;
                    this.NotifyPropertyChanged("FD18");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD19
        {
            get { return this.FDData[19]; }
            set
            {
                if (!object.Equals(this.FDData[19], value))
                {
                    this.FDData[19] = value;
                    this.NotifyPropertyChanged("FD19");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD20
        {
            get { return this.FDData[20]; }
            set
            {
                if (!object.Equals(this.FDData[20], value))
                {
                    this.FDData[20] = value;
                    this.NotifyPropertyChanged("FD20");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD21
        {
            get { return this.FDData[21]; }
            set
            {
                if (!object.Equals(this.FDData[21], value))
                {
                    this.FDData[21] = value;
                    this.NotifyPropertyChanged("FD21");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD22
        {
            get { return this.FDData[22]; }
            set
            {
                if (!object.Equals(this.FDData[22], value))
                {
                    this.FDData[22] = value;
                    this.NotifyPropertyChanged("FD22");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD23
        {
            get { return this.FDData[23]; }
            set
            {
                if (!object.Equals(this.FDData[23], value))
                {
                    this.FDData[23] = value;
                    this.NotifyPropertyChanged("FD23");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD24
        {
            get { return this.FDData[24]; }
            set
            {
                if (!object.Equals(this.FDData[24], value))
                {
                    this.FDData[24] = value;
                    this.NotifyPropertyChanged("FD24");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD25
        {
            get { return this.FDData[25]; }
            set
            {
                if (!object.Equals(this.FDData[25], value))
                {
                    this.FDData[25] = value;
                    this.NotifyPropertyChanged("FD25");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD26
        {
            get { return this.FDData[26]; }
            set
            {
                if (!object.Equals(this.FDData[26], value))
                {
                    this.FDData[26] = value;
                    this.NotifyPropertyChanged("FD26");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD27
        {
            get { return this.FDData[27]; }
            set
            {
                if (!object.Equals(this.FDData[27], value))
                {
                    this.FDData[27] = value;
                    this.NotifyPropertyChanged("FD27");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD28
        {
            get { return this.FDData[28]; }
            set
            {
                if (!object.Equals(this.FDData[28], value))
                {
                    this.FDData[28] = value;
                    this.NotifyPropertyChanged("FD28");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD29
        {
            get { return this.FDData[29]; }
            set
            {
                if (!object.Equals(this.FDData[29], value))
                {
                    this.FDData[29] = value;
                    this.NotifyPropertyChanged("FD29");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD30
        {
            get { return this.FDData[30]; }
            set
            {
                if (!object.Equals(this.FDData[30], value))
                {
                    this.FDData[30] = value;
                    this.NotifyPropertyChanged("FD30");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD31
        {
            get { return this.FDData[31]; }
            set
            {
                if (!object.Equals(this.FDData[31], value))
                {
                    this.FDData[31] = value;
                    this.NotifyPropertyChanged("FD31");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD32
        {
            get { return this.FDData[32]; }
            set
            {
                if (!object.Equals(this.FDData[32], value))
                {
                    this.FDData[32] = value;
                    this.NotifyPropertyChanged("FD32");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD33
        {
            get { return this.FDData[33]; }
            set
            {
                if (!object.Equals(this.FDData[33], value))
                {
                    this.FDData[33] = value;
                    this.NotifyPropertyChanged("FD33");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD34
        {
            get { return this.FDData[34]; }
            set
            {
                if (!object.Equals(this.FDData[34], value))
                {
                    this.FDData[34] = value;
                    this.NotifyPropertyChanged("FD34");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD35
        {
            get { return this.FDData[35]; }
            set
            {
                if (!object.Equals(this.FDData[35], value))
                {
                    this.FDData[35] = value;
                    this.NotifyPropertyChanged("FD35");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD36
        {
            get { return this.FDData[36]; }
            set
            {
                if (!object.Equals(this.FDData[36], value))
                {
                    this.FDData[36] = value;
                    this.NotifyPropertyChanged("FD36");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD37
        {
            get { return this.FDData[37]; }
            set
            {
                if (!object.Equals(this.FDData[37], value))
                {
                    this.FDData[37] = value;
                    this.NotifyPropertyChanged("FD37");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD38
        {
            get { return this.FDData[38]; }
            set
            {
                if (!object.Equals(this.FDData[38], value))
                {
                    this.FDData[38] = value;
                    this.NotifyPropertyChanged("FD38");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD39
        {
            get { return this.FDData[39]; }
            set
            {
                if (!object.Equals(this.FDData[39], value))
                {
                    this.FDData[39] = value;
                    this.NotifyPropertyChanged("FD39");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD40
        {
            get { return this.FDData[40]; }
            set
            {
                if (!object.Equals(this.FDData[40], value))
                {
                    this.FDData[40] = value;
                    this.NotifyPropertyChanged("FD40");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD41
        {
            get { return this.FDData[41]; }
            set
            {
                if (!object.Equals(this.FDData[41], value))
                {
                    this.FDData[41] = value;
                    this.NotifyPropertyChanged("FD41");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD42
        {
            get { return this.FDData[42]; }
            set
            {
                if (!object.Equals(this.FDData[42], value))
                {
                    this.FDData[42] = value;
                    this.NotifyPropertyChanged("FD42");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD43
        {
            get { return this.FDData[43]; }
            set
            {
                if (!object.Equals(this.FDData[43], value))
                {
                    this.FDData[43] = value;
                    this.NotifyPropertyChanged("FD43");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD44
        {
            get { return this.FDData[44]; }
            set
            {
                if (!object.Equals(this.FDData[44], value))
                {
                    this.FDData[44] = value;
                    this.NotifyPropertyChanged("FD44");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD45
        {
            get { return this.FDData[45]; }
            set
            {
                if (!object.Equals(this.FDData[45], value))
                {
                    this.FDData[45] = value;
                    this.NotifyPropertyChanged("FD45");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD46
        {
            get { return this.FDData[46]; }
            set
            {
                if (!object.Equals(this.FDData[46], value))
                {
                    this.FDData[46] = value;
                    this.NotifyPropertyChanged("FD46");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD47
        {
            get { return this.FDData[47]; }
            set
            {
                if (!object.Equals(this.FDData[47], value))
                {
                    this.FDData[47] = value;
                    this.NotifyPropertyChanged("FD47");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD48
        {
            get { return this.FDData[48]; }
            set
            {
                if (!object.Equals(this.FDData[48], value))
                {
                    this.FDData[48] = value;
                    this.NotifyPropertyChanged("FD48");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD49
        {
            get { return this.FDData[49]; }
            set
            {
                if (!object.Equals(this.FDData[49], value))
                {
                    this.FDData[49] = value;
                    this.NotifyPropertyChanged("FD49");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD50
        {
            get { return this.FDData[50]; }
            set
            {
                if (!object.Equals(this.FDData[50], value))
                {
                    this.FDData[50] = value;
                    this.NotifyPropertyChanged("FD50");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD51
        {
            get { return this.FDData[51]; }
            set
            {
                if (!object.Equals(this.FDData[51], value))
                {
                    this.FDData[51] = value;
                    this.NotifyPropertyChanged("FD51");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD52
        {
            get { return this.FDData[52]; }
            set
            {
                if (!object.Equals(this.FDData[52], value))
                {
                    this.FDData[52] = value;
                    this.NotifyPropertyChanged("FD52");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD53
        {
            get { return this.FDData[53]; }
            set
            {
                if (!object.Equals(this.FDData[53], value))
                {
                    this.FDData[53] = value;
                    this.NotifyPropertyChanged("FD53");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD54
        {
            get { return this.FDData[54]; }
            set
            {
                if (!object.Equals(this.FDData[54], value))
                {
                    this.FDData[54] = value;
                    this.NotifyPropertyChanged("FD54");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD55
        {
            get { return this.FDData[55]; }
            set
            {
                if (!object.Equals(this.FDData[55], value))
                {
                    this.FDData[55] = value;
                    this.NotifyPropertyChanged("FD55");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD56
        {
            get { return this.FDData[56]; }
            set
            {
                if (!object.Equals(this.FDData[56], value))
                {
                    this.FDData[56] = value;
                    this.NotifyPropertyChanged("FD56");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD57
        {
            get { return this.FDData[57]; }
            set
            {
                if (!object.Equals(this.FDData[57], value))
                {
                    this.FDData[57] = value;
                    this.NotifyPropertyChanged("FD57");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD58
        {
            get { return this.FDData[58]; }
            set
            {
                if (!object.Equals(this.FDData[58], value))
                {
                    this.FDData[58] = value;
                    this.NotifyPropertyChanged("FD58");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD59
        {
            get { return this.FDData[59]; }
            set
            {
                if (!object.Equals(this.FDData[59], value))
                {
                    this.FDData[59] = value;
                    this.NotifyPropertyChanged("FD59");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD60
        {
            get { return this.FDData[60]; }
            set
            {
                if (!object.Equals(this.FDData[60], value))
                {
                    this.FDData[60] = value;
                    this.NotifyPropertyChanged("FD60");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD61
        {
            get { return this.FDData[61]; }
            set
            {
                if (!object.Equals(this.FDData[61], value))
                {
                    this.FDData[61] = value;
                    this.NotifyPropertyChanged("FD61");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD62
        {
            get { return this.FDData[62]; }
            set
            {
                if (!object.Equals(this.FDData[62], value))
                {
                    this.FDData[62] = value;
                    this.NotifyPropertyChanged("FD62");
                }
            }
        }

        [Browsable(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public byte FD63
        {
            get { return this.FDData[63]; }
            set
            {
                if (!object.Equals(this.FDData[63], value))
                {
                    this.FDData[63] = value;
                    this.NotifyPropertyChanged("FD63");
                }
            }
        }

        /// <summary>
        /// Public payload buffer of 64 bytes. It is read and written by the FDnn properties, copied
        /// by CopyFrom and printed by GetLogString.
        /// </summary>
        public byte[] FDData = new byte[64];

        /// <summary>
        /// Defaults come from the field and property initializers: Write mode, UATv1, dimension 2,
        /// sizes 1, an all-zero payload and the "unnamed" text.
        /// </summary>
        public SMSCommand()
        {
        }

        /// <summary>
        /// Builds an independent copy with its own payload array; see CopyFrom for the order of the
        /// copying steps.
        /// </summary>
        public SMSCommand(SMSCommand other)
        {
            this.CopyFrom(other);
        }

        /// <summary>
        /// Reads a stream of any version. Each group of keys that a version added sits in its own
        /// try, so older streams fall back to defaults group by group. The outer catch ends the
        /// whole read silently, which leaves the later fields at their initializer values instead
        /// of failing the load.
        /// </summary>
        public SMSCommand(SerializationInfo info, StreamingContext context)
        {
            int version = 0;

            try
            {
                // A stream without a version key is dated by its size. More than 9 entries means
                // version 1, because UAT keys are present; otherwise it is version 0.
                try
                {
                    version = info.GetInt32("SerialFileFormatVersion");
                }
                catch
                {
                    if (info.MemberCount > 9)
                    {
                        version = 1;
                    }
                    else
                    {
                        version = 0;
                    }
                }

                try
                {
                    this.commandName = info.GetString("CommandName");
                }
                catch
                {
                    this.commandName = SmartFrame.Modules.View.SMSCommand.Properties.Resources.unnamedCommand;
                }

                // These keys are read without a guard. If one is missing, the outer catch ends the
                // read here and every field after it keeps its initializer value, for example
                // CANNumber "CAN1" and a zero payload.
                this.canNumber = info.GetString("CANNumber");
                this.deviceNumber = info.GetString("DeviceNumber");
                // The format is read by SMSCommandControl.GetFormat from the same info and context
                // rather than by a direct key lookup.
                this.format = SMSCommandControl.GetFormat(info, context);

                this.parNumber = info.GetString("ParNumber");
                this.parValue = info.GetString("ParValue");
                this.parAction = info.GetString("ParAction");

                this.forSequence = info.GetBoolean("ForSequence");

                try
                {
                    this.parReadWrite = (ReadWriteModes)info.GetValue("ParReadWrite", typeof(ReadWriteModes));
                }
                catch
                {
                    this.parReadWrite = ReadWriteModes.Write;
                }

                // Zeroes the payload so that bytes not present in the stream, or not read in the
                // current mode, are 0 and not leftovers.
                for (int i = 0; i < this.FDData.Length; i++)
                {
                    this.FDData[i] = 0;
                }

                // UAT settings exist from version 1. Version 0 streams take the else branch, which
                // turns UAT off and clears all eight indices.
                if (version >= 1)
                {
                    // One guard covers all six reads, so a single missing key resets the UAT flag,
                    // the version and indices 1 to 4 together, even those already read.
                    try
                    {
                        this.sendAsUAT = info.GetBoolean("UAT");
                        this.uatFormatVersion = (UATFormatVersions)info.GetValue("UATFormatVersion", typeof(UATFormatVersions));
                        this.UATv2Index1 = info.GetUInt16("UATv2Index1");
                        this.UATv2Index2 = info.GetUInt16("UATv2Index2");
                        this.UATv2Index3 = info.GetUInt16("UATv2Index3");
                        this.UATv2Index4 = info.GetUInt16("UATv2Index4");
                    }
                    catch
                    {
                        this.sendAsUAT = false;
                        this.uatFormatVersion = UATFormatVersions.UATv1;
                        this.UATv2Index1 = 0;
                        this.UATv2Index2 = 0;
                        this.UATv2Index3 = 0;
                        this.UATv2Index4 = 0;
                    }

                    if (version >= 2)
                    {
                        try
                        {
                            this.UATv3Index5 = info.GetUInt16("UATv3Index5");
                            this.UATv3Index6 = info.GetUInt16("UATv3Index6");
                            this.UATv3Index7 = info.GetUInt16("UATv3Index7");
                            this.UATv3Index8 = info.GetUInt16("UATv3Index8");
                        }
                        catch
                        {
                            this.UATv3Index5 = 0;
                            this.UATv3Index6 = 0;
                            this.UATv3Index7 = 0;
                            this.UATv3Index8 = 0;
                        }
                    }

                    // Sizes and section texts are reset before the optional read. If the version 3
                    // read fails partway, keys read earlier stay: for example, dim0Size read as 4
                    // with dim1Size missing leaves sizes 4 and 1.
                    this.dim1Size = this.dim0Size = (UInt16)1U;
                    this.Section = this.SectionDescription = string.Empty;

                    if (version >= 3)
                    {
                        try
                        {
                            this.dim0Size = info.GetUInt16("dim0Size");
                            this.dim1Size = info.GetUInt16("dim1Size");
                            this.Section = info.GetString("Section");
                            this.SectionDescription = info.GetString("SectionDescription");
                        }
                        catch
                        {
                        }
                    }

                    // The initial dimension depends on the UAT version: UATv1 gives 0, UATv2 gives
                    // 4, UATv3 gives 8 and UATv4 gives 2. Any other version keeps the current
                    // value.
                    switch (this.uatFormatVersion)
                    {
                        case UATFormatVersions.UATv1:
                            this.dimension = 0;
                            break;

                        case UATFormatVersions.UATv2:
                            this.dimension = 4;
                            break;

                        case UATFormatVersions.UATv3:
                            this.dimension = 8;
                            break;

                        case UATFormatVersions.UATv4:
                            this.dimension = 2;
                            break;
                    }

                    // The signature is cleared first; then for version 4 the stored dimension and
                    // signature replace the derived values. If dimension is present but signature
                    // is missing, the stored dimension is kept and the signature stays 0.
                    this.signature = 0;

                    if (version >= 4)
                    {
                        try
                        {
                            this.dimension = info.GetByte("dimension");
                            this.signature = info.GetUInt32("signature");
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    this.sendAsUAT = false;
                    this.uatFormatVersion = UATFormatVersions.UATv1;
                    this.UATv2Index1 = 0;
                    this.UATv2Index2 = 0;
                    this.UATv2Index3 = 0;
                    this.UATv2Index4 = 0;
                    this.UATv3Index5 = 0;
                    this.UATv3Index6 = 0;
                    this.UATv3Index7 = 0;
                    this.UATv3Index8 = 0;
                }

                // These fields are read in sequence under one guard. A stream lacking
                // "Description" leaves the lock flags, the free flag and MessageType at their
                // defaults. The description is assigned through the property and therefore raises
                // PropertyChanged.
                try
                {
                    this.CommandDescription = info.GetString("Description");
                    this.valueFixed = info.GetBoolean("ValueFixed");
                    this.rwFixed = info.GetBoolean("RWFixed");
                    this.sendAsFree = info.GetBoolean("Free");
                    // MessageType is read only from streams with at least 25 entries; smaller
                    // streams keep the default message type.
                    this.MessageType = info.MemberCount >= 25 ? (MessageType)info.GetValue("MessageType", typeof(MessageType)) : default(MessageType);
                }
                catch
                {
                }

                // The FD flag has its own guard, so a stream written before the flag existed still
                // keeps everything read so far.
                try
                {
                    this.sendAsFD = info.GetBoolean("FD");
                }
                catch
                {
                    // backward
                }

                // Length and the first eight payload bytes are restored only for raw-frame
                // commands; UAT and plain commands keep a zero payload and a Length of 0.
                try
                {
                    if (this.sendAsFree || this.sendAsFD)
                    {
                        this.length = info.GetInt32("Length");

                        this.FDData[0] = info.GetByte("FD00");
                        this.FDData[1] = info.GetByte("FD01");
                        this.FDData[2] = info.GetByte("FD02");
                        this.FDData[3] = info.GetByte("FD03");
                        this.FDData[4] = info.GetByte("FD04");
                        this.FDData[5] = info.GetByte("FD05");
                        this.FDData[6] = info.GetByte("FD06");
                        this.FDData[7] = info.GetByte("FD07");
                    }
                }
                catch
                {
                    // backward
                }

                // The remaining 56 bytes are read only for FD frames longer than 8 bytes. A
                // missing key stops at that byte and leaves the following bytes zero.
                try
                {
                    if (this.SendAsFD && this.Length > 8)
                    {
                        this.FDData[8] = info.GetByte("FD08");
                        this.FDData[9] = info.GetByte("FD09");
                        this.FDData[10] = info.GetByte("FD10");
                        this.FDData[11] = info.GetByte("FD11");
                        this.FDData[12] = info.GetByte("FD12");
                        this.FDData[13] = info.GetByte("FD13");
                        this.FDData[14] = info.GetByte("FD14");
                        this.FDData[15] = info.GetByte("FD15");
                        this.FDData[16] = info.GetByte("FD16");
                        this.FDData[17] = info.GetByte("FD17");
                        this.FDData[18] = info.GetByte("FD18");
                        this.FDData[19] = info.GetByte("FD19");
                        this.FDData[20] = info.GetByte("FD20");
                        this.FDData[21] = info.GetByte("FD21");
                        this.FDData[22] = info.GetByte("FD22");
                        this.FDData[23] = info.GetByte("FD23");
                        this.FDData[24] = info.GetByte("FD24");
                        this.FDData[25] = info.GetByte("FD25");
                        this.FDData[26] = info.GetByte("FD26");
                        this.FDData[27] = info.GetByte("FD27");
                        this.FDData[28] = info.GetByte("FD28");
                        this.FDData[29] = info.GetByte("FD29");
                        this.FDData[30] = info.GetByte("FD30");
                        this.FDData[31] = info.GetByte("FD31");
                        this.FDData[32] = info.GetByte("FD32");
                        this.FDData[33] = info.GetByte("FD33");
                        this.FDData[34] = info.GetByte("FD34");
                        this.FDData[35] = info.GetByte("FD35");
                        this.FDData[36] = info.GetByte("FD36");
                        this.FDData[37] = info.GetByte("FD37");
                        this.FDData[38] = info.GetByte("FD38");
                        this.FDData[39] = info.GetByte("FD39");
                        this.FDData[40] = info.GetByte("FD40");
                        this.FDData[41] = info.GetByte("FD41");
                        this.FDData[42] = info.GetByte("FD42");
                        this.FDData[43] = info.GetByte("FD43");
                        this.FDData[44] = info.GetByte("FD44");
                        this.FDData[45] = info.GetByte("FD45");
                        this.FDData[46] = info.GetByte("FD46");
                        this.FDData[47] = info.GetByte("FD47");
                        this.FDData[48] = info.GetByte("FD48");
                        this.FDData[49] = info.GetByte("FD49");
                        this.FDData[50] = info.GetByte("FD50");
                        this.FDData[51] = info.GetByte("FD51");
                        this.FDData[52] = info.GetByte("FD52");
                        this.FDData[53] = info.GetByte("FD53");
                        this.FDData[54] = info.GetByte("FD54");
                        this.FDData[55] = info.GetByte("FD55");
                        this.FDData[56] = info.GetByte("FD56");
                        this.FDData[57] = info.GetByte("FD57");
                        this.FDData[58] = info.GetByte("FD58");
                        this.FDData[59] = info.GetByte("FD59");
                        this.FDData[60] = info.GetByte("FD60");
                        this.FDData[61] = info.GetByte("FD61");
                        this.FDData[62] = info.GetByte("FD62");
                        this.FDData[63] = info.GetByte("FD63");
                    }
                }
                catch
                {
                    // backward
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a command from typed values by converting each one to text. Any exception, such
        /// as a null Value whose ToString call throws, is swallowed and yields null, so callers
        /// must check the result.
        /// </summary>
        public static SMSCommand? Create(object? Value, int ParNr, int DeviceId, int Action, object CanNr, DataTypes Format, ReadWriteModes RWMode, byte dimension = 2, UInt32 signature = 0)
        {
            try
            {
                // The initializer goes through the property setters, but no handler can be
                // attached yet, so no notifications reach anyone.
                return new SMSCommand() { ParValue = Value.ToString(), ParNumber = ParNr.ToString(), DeviceNumber = DeviceId.ToString(), ParAction = Action.ToString(), CANNumber = CanNr.ToString(), Format = Format, ParReadWrite = RWMode, dimension = dimension, signature = signature };
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Writes every field unconditionally, including all 64 payload bytes even for UAT or plain
        /// commands. The reading constructor decides by version and mode which of them to use.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Several keys differ from the property names ("UAT", "Description", "Free", "FD");
            // they must match the strings the deserializing constructor reads, or the stored data
            // is silently dropped on load.
            info.AddValue("SerialFileFormatVersion", this.SerialFileFormatVersion);
            info.AddValue("CommandName", this.commandName);
            info.AddValue("CANNumber", this.canNumber);
            info.AddValue("DeviceNumber", this.deviceNumber);
            info.AddValue("Format", this.format);
            info.AddValue("ParNumber", this.parNumber);
            info.AddValue("ParValue", this.parValue);
            info.AddValue("ParAction", this.parAction);
            info.AddValue("ForSequence", this.forSequence);
            info.AddValue("ParReadWrite", this.parReadWrite);
            info.AddValue("UAT", this.sendAsUAT);
            info.AddValue("UATFormatVersion", this.uatFormatVersion);
            info.AddValue("UATv2Index1", this.UATv2Index1);
            info.AddValue("UATv2Index2", this.UATv2Index2);
            info.AddValue("UATv2Index3", this.UATv2Index3);
            info.AddValue("UATv2Index4", this.UATv2Index4);
            info.AddValue("UATv3Index5", this.UATv3Index5);
            info.AddValue("UATv3Index6", this.UATv3Index6);
            info.AddValue("UATv3Index7", this.UATv3Index7);
            info.AddValue("UATv3Index8", this.UATv3Index8);

            info.AddValue("Description", this.CommandDescription);
            info.AddValue("ValueFixed", this.valueFixed);
            info.AddValue("RWFixed", this.rwFixed);
            info.AddValue("Free", this.sendAsFree);
            info.AddValue("MessageType", this.MessageType);
            info.AddValue("FD", this.SendAsFD);
            info.AddValue("Length", this.Length);

            // The bytes are read through the FDnn properties, which return FDData[0] to FDData[63]
            // as they are.
            info.AddValue("FD00", this.FD00);
            info.AddValue("FD01", this.FD01);
            info.AddValue("FD02", this.FD02);
            info.AddValue("FD03", this.FD03);
            info.AddValue("FD04", this.FD04);
            info.AddValue("FD05", this.FD05);
            info.AddValue("FD06", this.FD06);
            info.AddValue("FD07", this.FD07);

            info.AddValue("FD08", this.FD08);
            info.AddValue("FD09", this.FD09);
            info.AddValue("FD10", this.FD10);
            info.AddValue("FD11", this.FD11);
            info.AddValue("FD12", this.FD12);
            info.AddValue("FD13", this.FD13);
            info.AddValue("FD14", this.FD14);
            info.AddValue("FD15", this.FD15);

            info.AddValue("FD16", this.FD16);
            info.AddValue("FD17", this.FD17);
            info.AddValue("FD18", this.FD18);
            info.AddValue("FD19", this.FD19);
            info.AddValue("FD20", this.FD20);
            info.AddValue("FD21", this.FD21);
            info.AddValue("FD22", this.FD22);
            info.AddValue("FD23", this.FD23);

            info.AddValue("FD24", this.FD24);
            info.AddValue("FD25", this.FD25);
            info.AddValue("FD26", this.FD26);
            info.AddValue("FD27", this.FD27);
            info.AddValue("FD28", this.FD28);
            info.AddValue("FD29", this.FD29);
            info.AddValue("FD30", this.FD30);
            info.AddValue("FD31", this.FD31);

            info.AddValue("FD32", this.FD32);
            info.AddValue("FD33", this.FD33);
            info.AddValue("FD34", this.FD34);
            info.AddValue("FD35", this.FD35);
            info.AddValue("FD36", this.FD36);
            info.AddValue("FD37", this.FD37);
            info.AddValue("FD38", this.FD38);
            info.AddValue("FD39", this.FD39);

            info.AddValue("FD40", this.FD40);
            info.AddValue("FD41", this.FD41);
            info.AddValue("FD42", this.FD42);
            info.AddValue("FD43", this.FD43);
            info.AddValue("FD44", this.FD44);
            info.AddValue("FD45", this.FD45);
            info.AddValue("FD46", this.FD46);
            info.AddValue("FD47", this.FD47);

            info.AddValue("FD48", this.FD48);
            info.AddValue("FD49", this.FD49);
            info.AddValue("FD50", this.FD50);
            info.AddValue("FD51", this.FD51);
            info.AddValue("FD52", this.FD52);
            info.AddValue("FD53", this.FD53);
            info.AddValue("FD54", this.FD54);
            info.AddValue("FD55", this.FD55);

            info.AddValue("FD56", this.FD56);
            info.AddValue("FD57", this.FD57);
            info.AddValue("FD58", this.FD58);
            info.AddValue("FD59", this.FD59);
            info.AddValue("FD60", this.FD60);
            info.AddValue("FD61", this.FD61);
            info.AddValue("FD62", this.FD62);
            info.AddValue("FD63", this.FD63);

            // Written last, these keys make up the version 3 and version 4 groups that the
            // constructor reads under their own guards.
            info.AddValue("dim0Size", this.dim0Size);
            info.AddValue("dim1Size", this.dim1Size);
            info.AddValue("Section", this.Section);
            info.AddValue("SectionDescription", this.SectionDescription);
            info.AddValue("dimension", this.dimension);
            info.AddValue("signature", this.signature);
        }

        /// <summary>
        /// MemberwiseClone copies the field values one by one. CopyFrom, by contrast, copies the
        /// payload bytes into this instance's own array.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone() as SMSCommand;
        }

        /// <summary>
        /// Copies state field by field, mostly into backing fields, so few notifications fire. The
        /// order matters: the free and FD flags are copied before the CmdType assignment, so the
        /// setter usually finds the code equal and returns. For UAT codes it sets the UAT flag and
        /// version, which the later lines then overwrite with the source values anyway.
        /// </summary>
        public void CopyFrom(SMSCommand other)
        {
            this.SerialFileFormatVersion = other.SerialFileFormatVersion;
            this.commandName = other.commandName;
            this.commandDescription = other.commandDescription;
            this.canNumber = other.canNumber;
            this.deviceNumber = other.deviceNumber;
            this.format = other.format;
            this.parNumber = other.parNumber;
            this.parValue = other.parValue;
            this.parAction = other.parAction;
            this.parReadWrite = other.parReadWrite;
            this.messageType = other.messageType;
            this.forSequence = other.forSequence;
            this.valueFixed = other.valueFixed;
            this.rwFixed = other.rwFixed;
            this.sendAsFree = other.sendAsFree;
            this.sendAsFD = other.sendAsFD;
            this.length = other.length;
            // Reading other.CmdType clears the source's SendAsFree when its FD flag is set. The
            // setter here may also rewrite format, the lock flags and ParReadWrite, which were
            // copied above.
            this.CmdType = other.CmdType;
            this.SendInBatch = other.SendInBatch;
            this.ForceSendingPause = other.ForceSendingPause;
            this.ParType = other.ParType;
            this.sendAsUAT = other.sendAsUAT;
            this.sendAsUDT = other.sendAsUDT;
            this.udtUATResult = other.udtUATResult;
            this.uatFormatVersion = other.uatFormatVersion;
            this._UATv2Index1 = other._UATv2Index1;
            this._UATv2Index2 = other._UATv2Index2;
            this._UATv2Index3 = other._UATv2Index3;
            this._UATv2Index4 = other._UATv2Index4;
            this._UATv3Index5 = other._UATv3Index5;
            this._UATv3Index6 = other._UATv3Index6;
            this._UATv3Index7 = other._UATv3Index7;
            this._UATv3Index8 = other._UATv3Index8;
            // Copies exactly 64 bytes from the source payload into this instance's array, so the
            // two objects do not share payload bytes afterwards.
            Buffer.BlockCopy(other.FDData, 0, this.FDData, 0, 64);
            this.Section = other.Section;
            this.SectionDescription = other.SectionDescription;
            this.dim0Size = other.dim0Size;
            this.dim1Size = other.dim1Size;
            this.dimension = other.dimension;
            this.signature = other.signature;
        }

        /// <summary>
        /// Maps protocol request types to message types. The two mappings are not inverses.
        /// ParameterWrite goes to PARAMETER_WRITEREAD, and every unlisted request type, including
        /// Param_Set_Parameter, comes back as ParameterWrite.
        /// </summary>
        public static MessageType Request2MessageType(SMSInterfaceUtils.RequestTypes rt)
        {
            switch (rt)
            {
                case SMSInterfaceUtils.RequestTypes.Cmd:
                    return MessageType.Command;
                case SMSInterfaceUtils.RequestTypes.PARAMETER_WRITE_READ_AND_NOTIFY:
                    return MessageType.Status;
                case SMSInterfaceUtils.RequestTypes.Param_Get_Parameter:
                    return MessageType.ParameterRead;
                case SMSInterfaceUtils.RequestTypes.PARAMETER_WRITEREAD:
                    return MessageType.ParameterWriteRead;
                default:
                    return MessageType.ParameterWrite;
            }
        }

        /// <summary>
        /// ParameterWrite and ParameterWriteRead both produce PARAMETER_WRITEREAD. Param_Set_Parameter
        /// is returned only for message types not listed in the switch.
        /// </summary>
        public static SMSInterfaceUtils.RequestTypes MessageType2Request(MessageType mt)
        {
            switch (mt)
            {
                case MessageType.Command:
                    return SMSInterfaceUtils.RequestTypes.Cmd;
                case MessageType.Status:
                    return SMSInterfaceUtils.RequestTypes.PARAMETER_WRITE_READ_AND_NOTIFY;
                case MessageType.ParameterRead:
                    return SMSInterfaceUtils.RequestTypes.Param_Get_Parameter;
                case MessageType.ParameterWrite:
                case MessageType.ParameterWriteRead:
                    return SMSInterfaceUtils.RequestTypes.PARAMETER_WRITEREAD;
            }
            return SMSInterfaceUtils.RequestTypes.Param_Set_Parameter;
        }

        /// <summary>
        /// Builds a protocol instruction, but only for UAT commands in format version 4; every
        /// other command gives null. Parse failures, a failed SetValue and any exception also give
        /// null, so null covers both "not applicable" and "invalid".
        /// </summary>
        public InstructionBody? GetInstruction()
        {
            InstructionBody? ib = null;

            if (!this.sendAsUAT || this.uatFormatVersion != UATFormatVersions.UATv4)
            {
                return ib;
            }

            try
            {
                ib = new InstructionBody();

                // The request comes from MessageType2Request, so ParameterWrite and
                // ParameterWriteRead both produce PARAMETER_WRITEREAD. The response type is fixed
                // to NoResponse.
                ib.Request = SMSCommand.MessageType2Request(this.MessageType);
                ib.Response = Responses.NoResponse;
                // The text fields are parsed with HMIConverter.getValidUInt16: the action text
                // becomes the Section and the parameter number becomes the ID.
                ib.Section = HMIConverter.getValidUInt16(this.ParAction);
                ib.ID = HMIConverter.getValidUInt16(this.ParNumber);
                // Only the first two index fields go into the instruction; indices 3 to 8 are not
                // used for UATv4.
                ib.idx0 = this._UATv2Index1;
                ib.idx1 = this._UATv2Index2;
                // The byte is cast to the Dimension enum without a range check, and the same holds
                // for the format cast through UATDataTypes on the type line below.
                ib.Dim = (InstructionBody.Dimension)this.dimension;
                ib.Signature = this.signature;
                ib.Type = SMSInterfaceUtils.UATDataTypes2DataTypes((UATDataTypes)(byte)this.Format);

                // The value text is stored in the instruction's data type. Any response other than
                // Succes discards the half-built instruction.
                if (Responses.Succes != ib.SetValue(this.ParValue, ib.Type, false))
                {
                    return null;
                }

                return ib;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Sets ParType to the byte code of this command's parameter type. A negative
        /// readWriteOffset, or one equal to the integer value of the current mode, selects the
        /// standard code. Any other offset replaces the code for integer formats and gives offset+1
        /// for VirtualFloat. IEEE754 floats ignore the offset.
        /// </summary>
        public void SetCommandParameterType(int readWriteOffset)
        {
            // Cleared first, so formats not handled below end with ParType 0.
            this.ParType = 0;

            // UDT commands and UATv4 commands skip the table and carry the raw format value as
            // their type byte.
            if (this.sendAsUDT || (this.sendAsUAT && this.uatFormatVersion == UATFormatVersions.UATv4))
            {
                this.ParType = (byte)this.Format;
                return;
            }

            CmdParameterTypes pt = CmdParameterTypes.WriteInt;

            switch (this.Format)
            {
                case DataTypes.Int:
                case DataTypes.int8:
                case DataTypes.uint8:
                case DataTypes.int16:
                case DataTypes.uint16:
                case DataTypes.uint32:
                    {
                        switch (this.ParReadWrite)
                        {
                            case ReadWriteModes.Write:
                                pt = CmdParameterTypes.WriteInt;

                                // For example, with an integer format in Write mode, an offset of
                                // -1 gives WriteInt, while an offset k that differs from
                                // (int)ReadWriteModes.Write gives k itself.
                                if (readWriteOffset < 0 || readWriteOffset == (int)ReadWriteModes.Write)
                                {
                                    this.ParType = (byte)pt;
                                }
                                else
                                {
                                    // The byte cast keeps only the low eight bits in the default
                                    // unchecked context, so an offset of 300 becomes 44.
                                    this.ParType = (byte)readWriteOffset;
                                }

                                break;
                            case ReadWriteModes.ReadOnly:
                                pt = CmdParameterTypes.ReadInt;

                                if (readWriteOffset < 0 || readWriteOffset == (int)ReadWriteModes.ReadOnly)
                                {
                                    this.ParType = (byte)pt;
                                }
                                else
                                {
                                    this.ParType = (byte)readWriteOffset;
                                }

                                break;
                            case ReadWriteModes.WriteRead:
                                pt = CmdParameterTypes.WriteReadInt;

                                if (readWriteOffset < 0 || readWriteOffset == (int)ReadWriteModes.WriteRead)
                                {
                                    this.ParType = (byte)pt;
                                }
                                else
                                {
                                    this.ParType = (byte)readWriteOffset;
                                }

                                break;
                        }
                    }

                    break;
                case DataTypes.VirtualFloat:
                    {
                        switch (this.ParReadWrite)
                        {
                            case ReadWriteModes.Write:
                                pt = CmdParameterTypes.WriteVirtualFloat;

                                if (readWriteOffset < 0 || readWriteOffset == (int)ReadWriteModes.Write)
                                {
                                    this.ParType = (byte)pt;
                                }
                                else
                                {
                                    // For VirtualFloat the override is one above the offset, so an
                                    // offset k that differs from the mode's value gives k+1, where
                                    // integer formats would give k.
                                    this.ParType = (byte)(1 + readWriteOffset);
                                }

                                break;
                            case ReadWriteModes.ReadOnly:
                                pt = CmdParameterTypes.ReadVirtualFloat;

                                if (readWriteOffset < 0 || readWriteOffset == (int)ReadWriteModes.ReadOnly)
                                {
                                    this.ParType = (byte)pt;
                                }
                                else
                                {
                                    this.ParType = (byte)(1 + readWriteOffset);
                                }

                                break;
                            case ReadWriteModes.WriteRead:
                                pt = CmdParameterTypes.WriteReadVirtualFloat;

                                if (readWriteOffset < 0 || readWriteOffset == (int)ReadWriteModes.WriteRead)
                                {
                                    this.ParType = (byte)pt;
                                }
                                else
                                {
                                    this.ParType = (byte)(1 + readWriteOffset);
                                }

                                break;
                        }
                    }

                    break;
                // IEEE754 floats always use their fixed read, write or write-read code, whatever
                // offset is passed.
                case DataTypes.IEEE754Float:
                    {
                        switch (this.ParReadWrite)
                        {
                            case ReadWriteModes.Write:
                                pt = CmdParameterTypes.WriteIEEE754Float;
                                this.ParType = (byte)pt;
                                break;
                            case ReadWriteModes.ReadOnly:
                                pt = CmdParameterTypes.ReadIEEE754Float;
                                this.ParType = (byte)pt;
                                break;
                            case ReadWriteModes.WriteRead:
                                pt = CmdParameterTypes.WriteReadIEEE754Float;
                                this.ParType = (byte)pt;
                                break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Writes the line built by GetLogString at Info level. If LogFileManager.Instance is null,
        /// nothing is logged and no exception is raised.
        /// </summary>
        public virtual void WriteToLog(string prefix, string cmd, int canNr)
        {
            LogFileManager? logmgr = LogFileManager.Instance;

            if (null != logmgr)
            {
                string text = this.GetLogString(prefix, cmd, canNr);
                logmgr.WriteToLogFile(text, SwitchLevel.Info, true);
            }
        }

        /// <summary>
        /// The hex converter is a WPF value converter; it is used from here only, so building a
        /// log line does not need WPF loaded (Mono cannot load it) unless a hex value is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static object HexToLong(string value)
        {
            return new HexStringConverter().ConvertBack(value, typeof(long), null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds one fixed-column log line. A header that depends on the send mode comes first,
        /// then the channel and device, and then either action, parameter, value and UAT indices,
        /// or the frame length with the payload bytes in hex.
        /// </summary>
        public string GetLogString(string prefix, string cmd, int canNr)
        {
            // A prefix with text gets one trailing space. A null prefix becomes empty, and a
            // whitespace-only prefix is kept as it is with no added space.
            StringBuilder sb = new StringBuilder(string.IsNullOrWhiteSpace(prefix) ? (prefix ?? string.Empty) : prefix + " ");

            if (string.IsNullOrEmpty(cmd))
            {
                cmd = "send";
            }

            if (this.SendAsUAT)
            {
                // Raw frames print the identifier from Ident as at least four hex digits, so an
                // identifier of 0x123 appears as "0x0123".
                if (this.SendAsFD)
                {
                    sb.Append(cmd + " FD   Ident 0x" + this.Ident.ToString("X4"));
                }
                else if (this.SendAsFree)
                {
                    sb.Append(cmd + " Free Ident 0x" + this.Ident.ToString("X4"));
                }
                else
                {
                    // The UAT label is the version's integer value plus one, followed by the
                    // command word padded to seven characters.
                    sb.Append("UATv" + ((int)this.UATFormatVersion + 1).ToString() + " " + cmd.PadRight(7));

                    // UATv4 commands show the message type in brackets; older UAT versions show
                    // the read/write mode instead.
                    if (this.UATFormatVersion == UATFormatVersions.UATv4)
                    {
                        sb.Append("(" + CommandUtil.MessageTypeString(this.MessageType) + "):");
                    }
                    else
                    {
                        sb.Append("(" + CommandUtil.RWString(this.ParReadWrite) + "):");
                    }
                }
            }
            else
            {
                // Pads the command so that the prefix and command fill 23 characters: prefix "RX "
                // (3 characters) with "send:" padded to 20 gives 23. A prefix longer than 23
                // characters makes the width negative, and PadRight then throws
                // ArgumentOutOfRangeException.
                sb.Append((cmd + ":").PadRight(23 - sb.Length));
            }

            // The channel number comes from the caller's canNr, not from the CANNumber property,
            // and is right-aligned in 10 columns.
            sb.Append((string.Format("CAN{0}", canNr).PadLeft(10)));
            sb.Append(", Dev" + (this.DeviceNumber.Contains("(") ? this.DeviceNumber.Substring(0, this.DeviceNumber.IndexOf("(")) : this.DeviceNumber).PadLeft(3));

            // Plain and UAT parameter commands print action, parameter and value. Free and FD
            // frames go to the payload branch instead.
            if (!this.SendAsFree && !this.sendAsFD)
            {
                sb.Append(", Act" + this.ParAction.ToString().PadLeft(5));
                sb.Append(", Par" + this.ParNumber.ToString().PadLeft(4));

                object? nrv = null;
                switch (this.Format)
                {
                    case DataTypes.Int:
                    case DataTypes.int8:
                    case DataTypes.uint8:
                    case DataTypes.int16:
                    case DataTypes.uint16:
                    case DataTypes.uint32:
                        {
                            if (string.IsNullOrWhiteSpace(this.ParValue))
                            {
                                nrv = "int empty";
                            }
                            else
                            {
                                try
                                {
                                    // For integer formats the "0x" is cut off before HexToLong, so
                                    // "0x1F" is passed as "1F". Decimal text is parsed with
                                    // Int64.Parse in the current culture.
                                    if (this.ParValue.StartsWith("0x"))
                                    {
                                        nrv = HexToLong(this.ParValue.Substring(2));
                                    }
                                    else
                                    {
                                        nrv = Int64.Parse(this.ParValue);
                                    }
                                }
                                catch
                                {
                                    // A parse failure prints a note in the value column instead of
                                    // throwing, so a malformed command can still be logged.
                                    nrv = "int wrong format";
                                }
                            }
                        }

                        break;

                    case DataTypes.VirtualFloat:
                    case DataTypes.IEEE754Float:
                        {
                            if (string.IsNullOrWhiteSpace(this.ParValue))
                            {
                                nrv = "float empty";
                            }
                            else
                            {
                                try
                                {
                                    // For float formats the whole text, including "0x", is handed
                                    // to HexToLong; decimal text goes through
                                    // HMIConverter.getValidFloat.
                                    if (this.ParValue.StartsWith("0x"))
                                    {
                                        nrv = HexToLong(this.ParValue);
                                    }
                                    else
                                    {
                                        nrv = HMIConverter.getValidFloat(this.ParValue);
                                    }
                                }
                                catch
                                {
                                    nrv = "float wrong format";
                                }
                            }
                        }

                        break;
                }

                // Parsed numbers are formatted by CommandUtil.GetValueString, while the empty or
                // wrong-format notes are printed as they are. Both are right-aligned in 35
                // columns.
                if (!(nrv is string))
                {
                    sb.Append(", Value" + CommandUtil.GetValueString(nrv).PadLeft(35) + " ");
                }
                else
                {
                    sb.Append(", Value" + nrv.ToString().PadLeft(35) + " ");
                }

                // UAT commands append the index list, passing the version as its integer value
                // plus one together with all eight indices.
                if (this.SendAsUAT)
                {
                    sb.Append(CommandUtil.GetUATIndexString((int)this.UATFormatVersion + 1, this.UATv2Index1, this.UATv2Index2, this.UATv2Index3, this.UATv2Index4, this.UATv3Index5, this.UATv3Index6, this.UATv3Index7, this.UATv3Index8));
                }
            }
            else
            {
                // Prints Length and the bytes in two-digit hex: Length 3 with bytes 01, 02 and FF
                // gives ", Len  3 [01, 02, FF]". FDData[0] is printed even when Length is 0.
                sb.Append(", Len" + this.Length.ToString().PadLeft(3) + " [" + this.FDData[0].ToString("X2"));

                for (int i = 1; i < this.Length; i++)
                {
                    sb.Append(", " + this.FDData[i].ToString("X2"));
                }

                sb.Append("]");
            }

            return sb.ToString();
        }
    }
}
