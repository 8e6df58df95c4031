namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Unknown is set to -1 so it stays outside the numbered range.
    /// </summary>
    public enum UMRROutputTargetListTypes : int
    {
        Unknown = -1,
        /// <summary>
        /// Numbering restarts at 0 here, which makes TrackingGenCycle equal 8.
        /// </summary>
        DET_RawTargets = 0,
        DET_ExtTargets,
        DET_SpcTargets,
        TR_TTargets,
        TR_TObjects,
        DET_2DFFTPeaks,
        DET_2DFFTSCPeaks,
        STG_Targets,
        TrackingGenCycle
    };
}
