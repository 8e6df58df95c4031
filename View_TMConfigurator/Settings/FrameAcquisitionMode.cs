/*
 * Ways to fetch frames: the latest one, one at a time, at intervals, or cancel.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    public enum FrameAcquisitionMode
    {
        GetLastFrame,
        GetFrameAtGivenTime,
        GetFramesAtGivenInterval,
        CancelGettingFrames
    }
}
