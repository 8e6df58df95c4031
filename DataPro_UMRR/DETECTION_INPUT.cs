using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// One raw radar data block: its descriptor and the block's bytes as 16-bit words
    /// (s_datablock_descriptor.blocksize bytes are in use).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DETECTION_INPUT : ICloneable
    {
        /// <summary>
        /// How far the block has been received.
        /// </summary>
        public enum MessageReceiveState
        {
            Empty = 0,
            RECEIVED_DATAGRAMM,
            DataReceived,
            MessageEnded,
            DataFinishedSuccess
        }

        public _DATABLOCK_DESCRIPTOR s_datablock_descriptor;

        /// <summary>
        /// Marshalled size: the UDP debug data's default block buffer (6294672 bytes).
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3147336)]
        public ushort[] u16_datablock;

        public MessageReceiveState CurrentMessageReceiveState { get; set; }

        /// <summary>
        /// Number of holders that still use the block; every holder that took it calls Unlock
        /// once when done with it.
        /// </summary>
        private int lockCount;

        public void Lock()
        {
            System.Threading.Interlocked.Increment(ref lockCount);
        }

        public void Unlock()
        {
            System.Threading.Interlocked.Decrement(ref lockCount);
        }

        /// <summary>
        /// Makes the block ready for reuse: clears the descriptor and the receive state; the
        /// data array is kept.
        /// </summary>
        public void ResetState()
        {
            s_datablock_descriptor = new _DATABLOCK_DESCRIPTOR();
            CurrentMessageReceiveState = MessageReceiveState.Empty;
        }

        /// <summary>
        /// Copy with its own data array holding the words in use (blocksize bytes, at most the
        /// whole array).
        /// </summary>
        public object Clone()
        {
            DETECTION_INPUT copy = (DETECTION_INPUT)MemberwiseClone();
            if (u16_datablock != null)
            {
                int words = (int)Math.Min((long)u16_datablock.Length, ((long)s_datablock_descriptor.blocksize + 1) / 2);
                copy.u16_datablock = new ushort[words];
                Array.Copy(u16_datablock, copy.u16_datablock, words);
            }
            return copy;
        }
    }
}
