using SmartFrame.App.Settings;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Reads the values of IGetSetParam keys.
    /// </summary>
    public static class GetSetParmUtil
    {
        /// <summary>
        /// "controller.mode" carries the Controller's AppModes; every mode but Replay records.
        /// </summary>
        public static bool IsControllerInRecordMode(int mode)
        {
            return (SmartFrameAppSettings.AppModes)mode != SmartFrameAppSettings.AppModes.Replay;
        }
    }
}
