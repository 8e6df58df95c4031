namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// interface to determine current module uses CAN_RAW_DATA_PROTOCOL or CAN_FRAMES_PROTOCOL
    /// </summary>
    public interface IProtocolUser
    {
        /// <summary>
        /// Tells callers which application protocol the module's data uses, so they can decode it
        /// the right way.
        /// </summary>
        ApplicationProtocolType DataProtocol
        {
            get;
        }
    }
}
