namespace SmartFrame
{
    /// <summary>
    /// One frequency parameter set of a unit: unit and beam type, frequency band (FB), PRF set and
    /// transmit power in dBm (20 full power, 13 low power).
    /// </summary>
    public class UnitItem
    {
        public UnitType UnitType { get; set; }

        public SensorBeamTypes Type { get; set; }

        public int FB { get; set; }

        public int PRF { get; set; }

        public int DBM { get; set; }

        public bool isHighPower => DBM >= 20;

        public UnitItem()
        {
        }

        public UnitItem(UnitItem other)
        {
            UnitType = other.UnitType;
            Type = other.Type;
            FB = other.FB;
            PRF = other.PRF;
            DBM = other.DBM;
        }
    }
}
