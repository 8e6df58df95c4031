namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// First parameter of an SFCommand that players send to recorders to keep them in step.
    /// FileInfos: a file was loaded; the parameters that follow are its name, the clock frequency
    /// and the time stamp it begins with.
    /// </summary>
    public enum SyncCommand
    {
        FileInfos,
        // The CAN player sends its file infos as FileInfos, which the CAN recorder
        // reads; PlayMessageToTimeStamp: [1] the time stamp played;
        // DAQPlaySyncFileReset: the file was rewound.
        PlayMessageToTimeStamp = FileInfos + 1,
        DAQPlaySyncFileReset,
        // The TMEM configurator: a replay starts, [1] the file replayed.
        StartReplay,
    }
}
