using System.Windows;

namespace SmartFrame.Modules.View.DataRecorder
{
    /// <summary>
    /// Routed event data of a device panel's recorder command: what to do and with which device.
    /// </summary>
    public class DataRecorderCommandEventArgs : RoutedEventArgs
    {
        public enum EventType
        {
            RECORD,
            PLAY,
            STOP,
            DELETE,
            FILTER_STATEVENT,
            FILTER_CONTROL,
            FILTER_OBJECT,
            FILTER_CUSTOM,
            RECORDTIMESTAMP,
            ENDLESSLOOP,
            AUTOSTART
        }

        public EventType Type { get; set; }

        public DataRecorderDevice Device { get; set; }

        public DataRecorderCommandEventArgs()
        {
        }

        public DataRecorderCommandEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
