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

        /// <summary>
        /// Name and short name of the sensor the item was made from (TMEM configurator).
        /// </summary>
        public string Name { get; set; }

        public string shortName { get; set; }

        public DBMSelection PowerSelector
        {
            get => DBM2PowerSelection(DBM);
            set => DBM = PowerSelector2DBM(value);
        }

        public static bool IsHighPower(int dbm) => dbm >= 20;

        public static DBMSelection DBM2PowerSelection(int dbm) => IsHighPower(dbm) ? DBMSelection.HighPower : DBMSelection.LowPower;

        public static int PowerSelector2DBM(DBMSelection selection) => selection == DBMSelection.HighPower ? 20 : 13;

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
