using SmartFrame.App.Module.IO;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Input pin for raw radar data blocks.
    /// </summary>
    public class DetectionInputSink : TDataSink<DETECTION_INPUT>
    {
    }
}
