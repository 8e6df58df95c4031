namespace SmartFrame.App.Module
{
    /// <summary>
    /// Implemented by sinks that record CAN data in a format that can be switched at runtime.
    /// </summary>
    public interface IFileCANDataSink
    {
        /// <summary>
        /// Method to get information about recording dataformat.
        /// </summary>
        int getRecordingFormat();

        /// <summary>
        /// Method to set recording dataformat
        /// </summary>
        void setRecordingFormat(int newrecordingdataformat);
    }
}
