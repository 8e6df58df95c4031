/*
 * Holds a timestamp as separate second and microsecond counts plus a date-time string.
 */
namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    public struct TimeStampData
    {
        public uint MicroSeconds { get; set; }
        public uint Seconds { get; set; }
        public string DateTimeStamp { get; set; }
    }
}
