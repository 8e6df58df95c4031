using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Forms.Controller;

namespace SmartFrame.App.Module
{
	#region enums

    /// <summary>
    /// Off is 0, so a default-initialized value means routing is off.
    /// </summary>
    public enum AutoRouteMode
    {
        Off = 0,
        On,
        Manual
    }

    /// <summary>
    /// Numbered implicitly from 0 in declaration order. Add new sync types at the end so existing
    /// numbers stay the same.
    /// </summary>
    public enum SyncType
    {
        StartMonitoring,
        NewFile,
        PlayTo,
        PlayBackTo,
        Pause,
        JumpTo,
        FileEnd,
        NewData,
        NewDataSilent,
        NewWPSData,
        NewCaliData,
        NewCANSpecLoaded,
        SetSingleValueHelper,
        RegisterCANInterpreter,
        RegisterWPSInterpreter,
        StartReplay,
        CheckTXQueueLength,
        ClearTXQueue,
        NewConfigFileList,
        NewLimitFileList,
        SFCommand,
        StatisticsRecalc,
        ClearingStatisticsData,
        None,
        CANReplayStep,
        CANSimulationStep,
        Logging,
        // Names File_RawDataSource uses: data was played (file time), a step ended, the display is
        // cleared.
        Data = Logging + 1,
        Stepped,
        Cleandisplay,
        StepCleandisplay,
        // Name the gateway modules (HW_MoxaOnCell, HW_SMSEthernet) use: SyncAsync asks the
        // senders to drop repeated messages from their send buffers.
        SyncAsync,
        // Name View_CANFreeMessage uses: frames whose sender waits for the answer.
        WITH_SEND_ANSWER = SyncAsync + 1,
        // Names DataPro_UMRR uses: KnockOut and StartFrame reset its processing.
        KnockOut = WITH_SEND_ANSWER + 1,
        StartFrame,
        // Names View_SMSCommand uses: a request for the value a read returns (and for assigning
        // it), which it passes to the CAN output.
        RequestReturn,
        RequestReturnAssign,
        // Name the CAN player uses: the first time stamp of the loaded file.
        FileStartTimeStamp = RequestReturnAssign + 1,
        // Names File_Video uses: the name of the file being recorded, a SFCommand,
        // the video overlay helper the target view sends.
        recordingFileName = FileStartTimeStamp + 1,
        Other,
        VideoOverlayHelper,
        // The TMEM configurator: interpreted frames of a TI bus, and interface definitions.
        TICANData = 1000,
        IFDefinitions = 1001,
    }

    /// <summary>
    /// NoAwnser is 0 and therefore the default. This is the type ISFCommandSubscriber.Notify
    /// returns.
    /// </summary>
    public enum SyncAwnserType
    {
        NoAwnser,
        NewFrame,
        ErrorOccured,
        // Names View_SMSCommand uses: the answer comes later, the sending was cancelled.
        LateAnswer = ErrorOccured + 1,
        Canceled,
    }

    /// <summary>
    /// Monitoring is 0, so a default RecordStates is Monitoring, not Invalid. Invalid is last, at
    /// 16.
    /// </summary>
    public enum RecordStates
    {
        Monitoring,     // just for monitoring, no recording
        PreBuffering,   // after starting Monitoring, preBuffering is started
        Stopped,        // Recording is stopped
        MonitorStoppedByError,   // Monitoring is stopped, because a problem appeared
        RecordStoppedByError,    // recording is stopped, because a problem appeared
        Closed,         // file is closed
        PreBufferingBegin,  // start Buffering
        MonitoringBegin,  // save next received data to preBuffer as long as next state is given
        PreRecordBegin,     // update pevRecordBegin to checkstate false, save next received data to preBuffer as long as next status is given
        PreRecordLoop,      // now write simultaneously received data in file.
        PreRecordDone,      // preRecord loop done, now write simultaneously received data in file.
        PreRecordFailed,    // PreRecord loop failed, insert error message into file and send internal event to internal recording service.
        RecordBegin,        // start Record loop for received data, not only from tmib -> to be simultaneously written
        RecordLoop,         // continued Record loop
        RecordFailed,       // stop record and close file
        RecordStop,         // finaly stop Record loop
        Invalid,
        PAUSE_TRIGGERED,    // recording waits for its trigger
    }

    /// <summary>
    /// NotYetLoaded is 0 and therefore the default state. RepeatReplay is last, at 16.
    /// </summary>
    public enum ReplayStates
    {
        NotYetLoaded,   // no new file loaded
        InitReplay,     // initializing new file on other player. e.g. open CSV File, open USB-Connection, start replay (to)
        ReadyToPlay,    // ready without pausing and at first position
        PlayForward,    // play to end
        PlayBackward,   // not supported at the moment
        Paused,         // replay is paused, pressed "Pause" e.g. by user
        Stopped,        // stops player, closes file
        PlayedToFileEnd,// play is finished
        ResetFile,      // FilePlayer is set back to start of datasource (file beginning)
        StoppedByError, // player have stopped by an internal error, recommended practises, close and stop threads, etc.
        JumpToPercentage,
        JumpToTime,
        Syncronize,
        Exit,
        ErrorChoosingFile,  // if user has canceled processing of choosing a new file
        SendNewFileEvent,   // is send to other player
        RepeatReplay,       // ReplayToEnd reached, indicates an automatic repetation of playing file, initReplay could be neccesary to call
    }

    /// <summary>
    /// Both is 2 and is a value of its own, not a flag combination. NewDataEvent | UpdateTimer
    /// gives 1, which is UpdateTimer.
    /// </summary>
    public enum UpdateViewBy
    {
        NewDataEvent,
        UpdateTimer,
        Both,
        None,
        // The CSV export writes when the interpretation sends its data.
        Catalog = None + 1,
        // The CAN grid runs its logic itself.
        Custom,
    }

    /// <summary>
    /// Each group restarts its own numbering, so members of different groups share values. Toolbar
    /// and NoSubMenu are both -1; File, ViewRaw and SettingsApp are all 0; Info and SettingsHW are
    /// both 4. Compare members only within their own group, and expect ToString to return any name
    /// with that value.
    /// </summary>
    public enum MenuSwitch
    {
        // main menu
        Controller = -2,
        Toolbar = -1,
        File = 0,
        View,
        Settings,
        Tools,
        Info,

        // submenu
        NoSubMenu = -1,

        //ViewMenu
        ViewRaw = 0,
        ViewCAN,
        ViewInterpreted,
        ViewSaphirX,

        //SettingsMenu
        SettingsApp = 0,
        SettingsDataPro,
        SettingsView,
        SettingsFile,
        SettingsHW,

        // items a file player or recorder holds that are in no main menu
        Unused = 100,
        DontCare,
        Disabled,
        HIDE,
        NONE,
        // Main menu and submenu of the traffic configurator; the program has no such menu.
        TMC = 5,
    }

    /// <summary>
    /// How a menu item opens its module (View_SequenceCommander); taken as the item index.
    /// </summary>
    public enum MenuSwitchOpen
    {
        Dummy,
    }
    #endregion

    /// <summary>
    /// What a view's menu item does with its window (the index of its MenuItemHandling).
    /// </summary>
    public enum WindowFunctionality
    {
        ShowDockedWindow,
    }

    public delegate void SyncEventHandler(object sender, SyncEventArgs e);

    #region interfaces

    public interface ICANChannelRouting
    {
        AutoRouteMode AutoRouting { get; set; }
        List<System.Tuple<int, int>> RoutingTbl { get; set; }
    }

    public interface ISettingsFactory
    {
        object CreateSettings();
    }

    public interface IFileSource
    {
        ReplayStates ReplayState { get; set; }

        // TimeStamp
        int FileCurrentTime { get; set; }
        int FileCurrentPercent { get; }

        bool Syncronize { get; }
        bool IsReplayingInRealTime { get; }

        bool Pause();
        void JumpTo(int percentageOfFile);
        bool Step(bool forward);

        void StartReplay();
        void RunToEnd();
        /// <summary>
        /// Both arguments are in milliseconds. preCalcTime_ms is unsigned, so it cannot be
        /// negative.
        /// </summary>
        void RunToGivenTime(int timeInMS, uint preCalcTime_ms);

        void StopReplay();
        void CloseSource();

        // file handling
        bool OpenChoosenFiles(string[] filenames);
        bool ChooseFileToReplay();

        /// <summary>
        /// The two overloads mirror JumpTo (a position in percent) and Step (one step forward or
        /// back).
        /// </summary>
        void SyncronizeWithSyncronizer(int percentageOfFile);
        void SyncronizeWithSyncronizer(bool forward);
    }

    public interface ISyncIn
    {
        void OnSyncEvent(object sender, SyncEventArgs e);
    }

    public interface ISyncOut
    {
        event SyncEventHandler SyncEvent;
    }

    public interface IFileSourceEmbedded
    {
        FileSourceModule FileSourceModule { get; }
    }

    /// <summary>
    /// Both checks take the current speed and the state it applies to, so a change can be allowed
    /// in one state and refused in another.
    /// </summary>
    public interface IVolatilePlaySpeed
    {
        bool EnableChangeUp(double current, ReplayStates forState);
        bool EnableChangeDown(double current, ReplayStates forState);
    }

    public interface IGetSetParam
    {
        /// <summary>
        /// GetParam passes value by ref, so the caller's value goes in and a result can come back
        /// in the same variable.
        /// </summary>
        bool SetParam(string key, object value);
        bool GetParam(string key, ref object value);
    }

    public interface IReceiveCommand
    {
        bool ReceiveCommand(object command);
    }

    public interface IFileSink
    {
        RecordStates RecordState { get; set; }
        bool ChooseFileToSave();
        bool StartRecord();
        void InitPreBuffer();
        void StopRecord();
    }

    public interface IFileSinkEmbedded
    {
        object FileSinkModule { get; }
        SmartFrameModule SmartFrameModule { get; }
    }

    /// <summary>
    /// FileSize is long because files can be larger than int allows, about 2 GB. FileLengthTime
    /// stays int.
    /// </summary>
    public interface IFileModule
    {
        string FileName { get; set; }
        int FileLengthTime { get; set;}
        long FileSize { get; set; }
        string[] FileExtensions { get; }
    }

    public interface IFileBase
    {
        event System.EventHandler ActivationButtonPressed;
        event System.EventHandler OpenSettingsButtonPressed;

        bool Activated { get; set; }
        string ModuleName { get; set; }
        string FileName { get; set; }
        SmartFrameModule SFModule { get; set; }
    }

    public interface IFilePlayer : IFileBase
    {
        event System.EventHandler OpenFileButtonPressed;
        
        ReplayStates ReplayState { get; set; }

        bool DataPTU { get; set; }
        bool DataDoppler { get; set; }

        int FileCurrentTime { get; set; }

        SmartFrameModule FileSourceModule { get; set; }
        SmartFrame.App.Settings.Module.File.FileSourceSettings FileSourceSettings { get; set; }

        void UpdateFilePlayerButton(bool browsable);
    }

    public interface IFileRecorder : IFileBase
    {
        event System.EventHandler SaveAsButtonPressed;

        RecordStates RecordState { get; set; }

        SmartFrameModule FileSinkModule { get; set; }

        SmartFrame.App.Settings.Module.File.FileSinkSettings FileSinkSettings { get; set; }

        void ActivateSettings(bool activate);
        void UpdateFileRecorderButton(bool browsable);
    }

    /// <summary>
    /// INotifyPropertyChanged lets bound views update when a player property changes.
    /// </summary>
    public interface IFilePlayer2 : IFilePlayer, System.ComponentModel.INotifyPropertyChanged
    {
        string FileExtension { get; }
        void Init();
        void Deinit();
        void SyncWithSource();
    }

    /// <summary>
    /// This is the recorder counterpart of IFilePlayer2, and SyncWithSink matches SyncWithSource.
    /// </summary>
    public interface IFileRecorder2 : IFileRecorder, System.ComponentModel.INotifyPropertyChanged
    {
        string FileExtension { get; }
        void Init();
        void Deinit();
        void SyncWithSink();
    }
    #endregion
}
