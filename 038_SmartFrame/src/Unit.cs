namespace SmartFrame
{
    /// <summary>
    /// Client IDs of the units on the network: the top byte holds the client type (e.g.
    /// 0x01000000, 0x04000000), the lower three bytes the unit's serial number.
    /// </summary>
    public static class Unit
    {
        public static uint ID2SN(uint clientID)
        {
            return clientID & 0x00FFFFFF;
        }

        /// <summary>
        /// Product code a sensor reports (SWExpro): the hexadecimal number of its type, as in
        /// UnitType (UMRR_9D = 0x9D).
        /// </summary>
        public enum EXPROCode
        {
            Unknown = 0,
            UMRR_11 = 0x11,
            UMRR_12 = 0x12,
            UMRR_A1 = 0xA1,
            UMRR_A4 = 0xA4,
            UMRR_A7 = 0xA7,
        }

        /// <summary>
        /// Sensors with firmware configurations, regions and waveforms (TMIB V3 connects them).
        /// </summary>
        public static bool IsFamilyUMRR_RR(this UnitType type)
        {
            switch (type)
            {
                case UnitType.UMRR_11:
                case UnitType.UMRR_12:
                case UnitType.UMRR_9D:
                case UnitType.UMRR_9F:
                case UnitType.UMRR_A1:
                case UnitType.UMRR_A4:
                case UnitType.UMRR_A7:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The CAN sensors from UMRR-0C to UMRR-11 (TMIB V2 connects them).
        /// </summary>
        public static bool IsFamilyUMRR_0C_11(UnitType type)
        {
            switch (type)
            {
                case UnitType.UMRR_0C:
                case UnitType.UMRR_0F:
                case UnitType.UMRR_10:
                case UnitType.UMRR_11:
                    return true;
                default:
                    return false;
            }
        }
    }
}
