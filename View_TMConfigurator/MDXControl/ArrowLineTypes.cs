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
        // Zone crossing mark of the TMEM configurator.
        Crossing1,
    }
}
