namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    /// <summary>
    /// Columns of the counting results grid. The value is the grid column and the row array index;
    /// Class0 to Class8 hold the counts per class and Overall follows them.
    /// </summary>
    public enum CountResultsGridColumns
    {
        UMRRID,
        Bus,
        MicroSeconds,
        Seconds,
        Time,
        ML,
        L,
        MeasLine,
        Class0,
        Class1,
        Class2,
        Class3,
        Class4,
        Class5,
        Class6,
        Class7,
        Class8,
        Overall
    }
}
