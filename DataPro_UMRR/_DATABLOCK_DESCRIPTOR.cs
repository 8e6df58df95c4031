using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Sequential layout is stated explicitly; reordering fields changes the block header seen by
    /// other code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _DATABLOCK_DESCRIPTOR
    {
        public Int64 timestamp_value;       // SF Performance Counter
        public Int64 timestamp_frequency;      // deprecated
        public UInt32 blocksize;            // Blocksize will be set by FrameClient
        /// <summary>
        /// Four bytes packed into a UInt32, as the format comment shows.
        /// </summary>
        public UInt32 sensorID;             // format: 0x01020304
    }
}
