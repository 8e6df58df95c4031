namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Adapter of the legacy RS485 protocol. The other protocol adapters take their error
    /// statistics from it.
    /// </summary>
    public static class RS485LegacyProtocolAdapter
    {
        /// <summary>
        /// Share of erroneous messages in percent, e.g. 1 error and 3 valid give 25; 0 without
        /// messages.
        /// </summary>
        public static uint calcErrorRatio(uint errorMessages, uint validMessages)
        {
            ulong total = (ulong)errorMessages + validMessages;
            return total == 0 ? 0 : (uint)(errorMessages * 100UL / total);
        }
    }
}
