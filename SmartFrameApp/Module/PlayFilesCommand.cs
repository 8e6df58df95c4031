namespace SmartFrame.App.Module
{
    /// <summary>
    /// Command a player takes through IReceiveCommand: the files to play one after another, and
    /// whether to start the replay right away.
    /// </summary>
    public class PlayFilesCommand
    {
        public string[] Filenames { get; set; }

        public bool StartReplay { get; set; }
    }
}
