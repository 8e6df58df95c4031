using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_CHANNEL_DATA
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public short[] i16_i;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public short[] i16_q;
    }

    /// <summary>
    /// Three sequences of five frequencies of twelve antennas make 180 antenna buffers inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_CHANNEL_DATA_STRUCT
    {
        /// <summary>
        /// Sequence
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PC_CHANNEL_SEQ[] as_Seq;
    }
}
