namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    /// <summary>
    /// Columns of the per-vehicle grid, in the order PerVehicleCountDataToDisplay.GetOutputLine
    /// writes the CSV fields.
    /// </summary>
    public enum PerVehicleCountGridColumns
    {
        UMRRID,
        BusNo,
        MilliSecs,
        Seconds,
        Time,
        ObjectNumber,
        ObjectID,
        ML,
        L,
        Class,
        Speed,
        UnitSpeed,
        Heading,
        MeasZone,
        ObjectLength,
        SensorClass
    }
}
