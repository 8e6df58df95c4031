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
        Help = HelpLine,
        StatisticsRectAlignmentLines = StatisticsDisplay,
        Normal = 15,
        Click,
        DistText,
        LongSightLine,
        OutlineLane,
        ObjectList,
        // Names the 3D control switches the drawing of each kind on and off by.
        STOPBAR = Stopbar,
        MEASLINE = MeasLine,
        RANGELINE = RangeLine,
        LOOP = Loop,
        LANE = Lane,
        SENSOR = Sensor,
        POLYGONS = Polygon,
        STATISTIC_RECT_LINE = StatisticsDisplay,
        RELAYPOINT = TriggerPoint,
        RELAYPOINTRANGE = TriggerPointRanges,
        SCALE_DRAWING = ScaleDrawing,
        TMIB_DRAWING = TMIB,
        COUNTING_ZONE = CountingZone,
        // Kinds the TMEM configurator (part 009) leaves out of the bird-view bounds.
        Black = 21,
        LaneBorder,
        Grey
    }
}
