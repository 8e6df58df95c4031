namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
    /// <summary>
    /// Arrow and stop kinds for a line's ends, with values running 0 to 6.
    /// </summary>
    public enum ArrowLineTypes
    {
        NoArrows = 0,
        BothEndArrows,
        EndOnlyArrow,
        StartOnlyArrow,
        BothEndStops,
        EndOnlyStop,
        StartOnlyStop,
        // Zone crossing mark of the TMEM configurator (part 009).
        Crossing1,
        // Names the 3D control and the configuration pages use.
        NONE = NoArrows,
        None = NoArrows,
        Normal = NoArrows,
        ARROW_LINE_END = EndOnlyArrow,
        ARROW_LINE_START = StartOnlyArrow,
        ARROW_LINE_END_ARROW_LINE_START = BothEndArrows,
        LINE_END = EndOnlyStop,
        StartAndEnd = BothEndArrows,
        EndPoint = EndOnlyArrow,
        MidPointToEnd = EndOnlyArrow,
        MidPointToStart = StartOnlyArrow
    }
}
