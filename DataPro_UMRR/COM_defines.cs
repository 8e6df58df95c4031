using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    #region Debug structures

    /// <summary>
    /// Debug-port data
    /// Header width: 8 byte 
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DEBUG_PORT_HEADER
    {
        /// <summary>
        /// Four-byte counter plus four one- or two-byte fields makes the 8 bytes stated above; Pack
        /// = 1 keeps them without padding.
        /// </summary>
        public uint u32_frame_counter;
        public byte u8_flags;
        public byte u8_frame_delay;
        public ushort u16_reserved;
    }

    #endregion



    /// <summary>
    /// Lab data valid bit structure
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FR_LABDATA_VALID_BIT
    {
        /// <summary>
        /// Sixteen bits in one ushort; the name follows a one-bit plus fifteen-bit split, which
        /// callers must mask out themselves.
        /// </summary>
        public ushort bu1_generalbu15_reserve;
    }//End for struct FR_LABDATA_VALID_BIT
          
}
