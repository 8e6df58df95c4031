namespace SmartFrame.App.Module
{
    /// <summary>
    /// Used to identify the Hardware Module - just in case. Use "is" or "as" to check that class/interface implements this interface.
    /// </summary>
    public interface IHWRS485 : IModuleIdentifier
    {
        /// <summary>
        /// Makes any preparations the Hardware Module needs to download (e.g. stop RS485 thread).
        /// </summary>
        /// <param name="busNr">The bus number for which to make the preparations.</param>
        /// <param name="baudrate">The baudrate that should be used for the download.</param>
        void PrepareForDownload(int busNr, int baudrate);

        /// <summary>
        /// Resets the port (e.g. restart connection and RS485 thread) after succesfull (or not) download.
        /// </summary>
        /// <param name="busNr">The bus number for which to reset.</param>
        void ResetPortAfterDownload(int busNr);

        /// <summary>
        /// Disconnects the hw module and ends the rs485 thread.
        /// </summary>
        void EndRS485Thread();

        /// <summary>
        /// Reports the baudrate currently used on the given bus, so it can be restored after a
        /// download.
        /// </summary>
        int GetRS485BaudrateFromBus(int busNr);
    }
}
