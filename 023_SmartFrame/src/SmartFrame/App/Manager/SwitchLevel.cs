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
        warning = Warning,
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
        // Names the CAN players and recorder use (parts 021, 046).
        Show = Error,
        MsgBox = Error,
        LogFile = Info,
        ErrorLevel3 = Error,
        WarningLevel3 = Warning,
        StatusMessage3 = Info,
        Information = Info,
        // Names File_Video uses (part 033); t1 to t3 like SW1 to SW3.
        INFO = Info,
        INFORMATION = Info,
        IMPORTANT_INTERNAL = Info,
        INTERNAL = Verbose,
        CAMWARNING = Warning,
        EXCEPTION = Error,
        ReportOnly = Info,
        Light = Info,
        vendor = Verbose,
        Level_3 = Error,
        t1 = Info,
        t2 = Warning,
        t3 = Error,
        // Names the download view uses (part 037).
        LOW = Info,
        MEDIUM = Warning,
        HIGH = Error,
        normal = Info,
        normal2 = Verbose,
        important = Error,
        OutputImportant = Warning,
        // Names the target view uses (part 029).
        ShowAndSave = Error,
        DoMessageBox = Error,
        Progress = Info,
        LowPriority = Verbose,
        Print = Error,
        ErrorOk = Error,
        ConfigShowFail = Warning,
        ConfigShowFailAcknowledge = Error,
        BlockLocal = Warning,
        // Names the log analyzer uses (part 028); Unknown takes the entries of no own colour.
        STOPERROR = StopError,
        DEBUG = Verbose,
        Debugging = Verbose,
        Unknown = Verbose,
        // Name the file splitter uses (part 052) for errors shown to the user.
        View = Error,
        // Name the data recorder view (part 034) uses for an error the user must see.
        DisableApp = Error,
        // Names part 016 (traffic configurator) uses.
        ReportToUser = Error,
        Work = Info,
        DETAILED_INFO = Verbose,
        ERR_DEVELOPING_CAUGHT = Warning,
    }
}
