using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Debug output of one processing cycle (PlotLineData area): the library's processing log,
    /// which DataBlockAPI writes to the log file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEBUG_PLOTLINES_DATA2
    {
        public DEBUG_BUFFER_PROCESSINGLOG s_debug_buffer_logmsgs;
    }
}
