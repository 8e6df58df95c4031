using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Uses bit comparison to determine whether two structures are the same. This can cause false matches (effectively "==" that returns true when the objects are not equal) when some of the structure's members are private.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Pack =1)]
    public struct FileDescriptor
    {
        public const UInt32 FileTypeDef = 0x20585244;
        public const byte MajorVersionDef = 1;
        public const byte MinorVersionDef = 0;

        /// <summary>
        /// With Pack=1 there is no padding: 4+1+1+2, then four 8-byte longs, then 4+2+2, for 48
        /// bytes in all. Any field change shifts every later offset.
        /// </summary>
        public UInt32 FileType;
        public byte MajorVersion;
        public byte MinorVersion;
        public ushort Reserve;
        public long FileTime;//File create time
        public long TimeStamp;
        public long TimeStampFrequency;
        public long FilePositionOfLastChunk;
        public UInt32 Reserve2;//reserved
        public ushort Reserve3;//reserved
        public ushort OffsetFirstChunk;

        /// <summary>
        /// Computed once from the packed layout and comes to 48.
        /// </summary>
        public static readonly int SizeOf = Marshal.SizeOf(typeof(FileDescriptor));

    }

}
