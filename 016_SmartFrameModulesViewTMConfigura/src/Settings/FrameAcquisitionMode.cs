namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Values run 0 to 3 in declaration order, with CancelGettingFrames last.
    /// </summary>
    public enum FrameAcquisitionMode
    {
        GetLastFrame,
        GetFrameAtGivenTime,
        GetFramesAtGivenInterval,
        CancelGettingFrames,
        // Names the statistics page and its panel use.
        LatestFrame = GetLastFrame,
        LastStatisticFrame = GetLastFrame,
        FrameAtGivenTime = GetFrameAtGivenTime,
        StatFrameAtGivenTime = GetFrameAtGivenTime,
        FrameAtGivenTimeInterval = GetFramesAtGivenInterval,
        StatFramesForInterval = GetFramesAtGivenInterval,
        FrameAtGivenTimeInterval_Cancel = CancelGettingFrames,
        CancelLastAcquisition = CancelGettingFrames
    }
}
