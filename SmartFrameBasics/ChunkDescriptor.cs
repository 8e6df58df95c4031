using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Uses bit comparison to determine whether two structures are the same. This can cause false matches (effectively "==" that returns true when the objects are not equal) when some of the structure's members are private.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Pack =1)]
    public struct ChunkDescriptor
    {
        public const byte MagicSyncByteDef = (byte)'~'; //0x7E
        public const byte ChunkTypeDef_CAN = 1;
        public const byte ChunkTypeDef_CANFD = 2;
        public const byte ChunkTypeDef_SMSPort = 3;
        public const byte VersionDef_CAN = 1;
        public const byte VersionDef_CANFD = 1;
        public const byte VersionDef_SMSPort = 1;

        /// <summary>
        /// With Pack=1 the fields lie back to back: 4+1+1+1+1+4+2+2 = 16 bytes. Reordering or
        /// resizing any field changes the binary chunk layout.
        /// </summary>
        public int OffsetPreviousChunk; //offset of previous chunk, First chunk has to be 0.
        public byte MagicSyncByte; //  = '~'; //0x7E
        public byte ChunkType;
        public byte Version;   
        public byte Res0;
        public int PayloadSize;
        public ushort Reserve;
        public ushort PayloadOffset;

        /// <summary>
        /// Computed once from the packed layout and comes to 16.
        /// </summary>
        public static readonly int SizeOf = Marshal.SizeOf(typeof(ChunkDescriptor));

    }

}
