namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Sync slots of the sensors' sync schedule (8 entries, slave IDs counted from 0).
    /// </summary>
    public enum UMRRAppSyncSlot : byte
    {
        SLOT8 = 7,
    }

    /// <summary>
    /// Slave IDs of the sensors in a sync group.
    /// </summary>
    public static class SensorSlaveTable
    {
        /// <summary>
        /// No slot chosen: the sensor takes its slot from its key.
        /// </summary>
        public const byte AutoSlaveID = 0xFF;
    }
}
