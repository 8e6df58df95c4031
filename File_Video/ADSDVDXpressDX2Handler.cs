using System;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Handler for the ADS DVD Xpress DX2 analog capture device; it captures through the capture
    /// filter graph with the device's own pins and formats.
    /// </summary>
    public class ADSDVDXpressDX2Handler : CaptureFilterGraphHandler
    {
        public static new VideoCaptureHandler CreateInstance()
        {
            return System.Activator.CreateInstance(typeof(ADSDVDXpressDX2Handler)) as VideoCaptureHandler;
        }
    }
}
