namespace SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay
{
    /// <summary>
    /// Values are implicit and run 0 to 11, so inserting a member renumbers every later one.
    /// </summary>
    public enum StatisticItems
    {
        VehiclePresence,
        WrongDir,
        Headway,
        Gap,
        Volume,
        Occupancy,
        AvgSpeed,
        Speed85Percentile,
        AvgSpeedUnitSpeed,
        AvgSpeedMS,
        Speed85PercentileUnitSpeed,
        Speed85PercentileMS,
        // Names of the statistics frame items and of the statistic viewer.
        Vehicles = 12,
        Unknown = 13
    }
}
