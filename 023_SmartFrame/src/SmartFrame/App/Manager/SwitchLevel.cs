using SmartFrame.Basic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.App.Manager
{
    [TypeConverter(typeof(SFResourceEnumConverter)),
    ResourceManagerName("SmartFrame.Generic.Properties.Resources"),
    DataContract(Name = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public enum SwitchLevel : byte
    {
        [EnumMember]
        Verbose = 0,

        [EnumMember]
        Info = 1,

        [EnumMember]
        Warning = 2,

        [EnumMember]
        Error = 3,

        [EnumMember]
        StopError = 4,

        [EnumMember]
        Off = 5,

        // Names other versions of this enum use; log entries carry only the values 0 to 5.
        Debug = Verbose,
        Silent = Verbose,
        logging = Info,
        StopApplication = StopError,
        Function = Verbose,
        eInfo = Info,
        LowLevelError = Warning,
        Medium = Warning,
        High = Warning,
        ERROR = Error,
        ERROR_ON = Error,
        ErrorOutput = Error,
        Severe = Error,
        MessageBox = Error,
        // Off is written whatever the current level is.
        ALWAYS_ON = Off,
        Always = Off,
        SW1 = Info,
        SW2 = Warning,
        SW3 = Error,
        SwitchLevel2 = SW2,
        SwitchLevel3 = SW3,
        OnAndAsk = Info,
        OnAndKeep = Warning,
        OnAndShow = Error,
        Debug_1 = Verbose,
        Detailed = Verbose,
        Notifications = Info,
        Minor = Warning,
        Local = Warning,
        GetFromConfiguration = Warning,
        Low = Info,
        LowCritical = Warning,
        Critical = Error,
        WARNING = Warning,
        ShowMsgBox = Error,
        ShowDebugText = Verbose,
        SwitchApplication = GetFromConfiguration,
        Additional = Info,
        ProductionDetails = Verbose,
        V2 = Verbose,
        OnlyConsoleOutput = Verbose,
        OnlyConsoleHiddenTypes = Verbose,
        MAX_VALUE = Off,
        Basic = Info,
        ExcError = Error,
        FULL = Verbose,
        W12 = Warning,
        ErrorMessage = Error,
        Modul = Error,
        ApplicationError = Error,
    }
}
