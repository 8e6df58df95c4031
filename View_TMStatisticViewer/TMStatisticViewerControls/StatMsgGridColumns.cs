namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    /// <summary>
    /// Columns of the statistic message grid. The value is the grid column index, and the order is
    /// the order in which GetOutputLine writes the CSV fields.
    /// </summary>
    public enum StatMsgGridColumns
    {
        UMRRID,
        BusNo,
        FrameID,
        MicroSeconds,
        Seconds,
        Time,
        Message,
        ML,
        L,
        Class,
        Headway,
        Speed85Percentile,
        Speed85PercentileMS,
        Speed85PercentileUnitSpeed,
        AvgSpeed,
        AvgSpeedMS,
        AvgSpeedUnitSpeed,
        Gap,
        Volume,
        Occupancy,
        MeasZone,
        SensorClass
    }
}
