
namespace SmartFrame.App.Module
{
    /// <summary>
    /// Categories the recordstates into monitor-state and actual recording-state. Or None, if the state doesn't belong to either.
    /// </summary>
    public enum RecordStateCategory
    {
        /// <summary>
        /// None marks states that are neither monitoring nor recording, such as idle.
        /// </summary>
        None,
        /// <summary>
        /// Monitor-state - waiting for trigger
        /// </summary>
        Standby,
        /// <summary>
        /// Monitor-state - currently getting data for buffer, but not writing to file.
        /// </summary>
        Monitoring,
        /// <summary>
        /// Monitoring (if used) was stopped and/or recording was triggered
        /// </summary>
        Record
    }

    /// <summary>
    /// Interface for File Sink Modules
    /// </summary>
    public interface IFileSink2 : IFileSink
    {
        /// <summary>
        /// Returns whether the sink is ready to start recording.
        /// </summary>
        bool PreRecord();

        /// <summary>
        /// Returns whether the pre-trigger buffer could be started before recording.
        /// </summary>
        bool PreBufferStart();

        /// <summary>
        /// Gets or sets bool whether file should be overwritten if filename already exists.
        /// </summary>
        bool OverwriteExisting { get; set; }


        /// <summary>
        /// Raised whenever the record state changes, so listeners can track the standby, monitoring
        /// and record phases.
        /// </summary>
        event RecordStateChangedEventHandler RecordStateChanged;    
    }


    public delegate void RecordStateChangedEventHandler(object sender, RecordStateChangedEventArgs e);
}
