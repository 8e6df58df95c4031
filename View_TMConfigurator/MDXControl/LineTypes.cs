namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
    /// <summary>
    /// Values run 0 to 14 in declaration order, so new kinds belong at the end.
    /// </summary>
    public enum LineTypes
    {
        HelpLine = 0,
        Lane,
        Stopbar,
        Loop,
        MeasLine,
        ScaleDrawing,
        Polygon,
        StatisticsDisplay,
        TriggerPoint,
        TriggerPointRanges,
        RangeLine,
        TMIB,
        Sensor,
        CountingZone,
        Camera,
        // Names the configuration pages use.
        Normal = 15,
        Click,
        DistText,
        LongSightLine,
        OutlineLane,
        ObjectList,
        // Kinds the TMEM configurator leaves out of the bird-view bounds.
        Black = 21,
        LaneBorder,
        Grey
    }
}
