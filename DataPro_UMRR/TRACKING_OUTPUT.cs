using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Tracking result of one processing cycle (TrackingData area): the tracked objects and the
    /// targets handed to the tracker, one buffer per sensor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TRACKING_OUTPUT
    {
        public PC_TR_OBJECT_LIST s_objects_tracking_pc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_TR_TARGETBUFFER[] as_target_buffer_pc;
    }
}
