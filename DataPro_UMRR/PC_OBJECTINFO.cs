/*
 * Named object record: an active field, two ints, fixed-size name and description character
 * arrays, and 40 floats. Under the default ANSI character set each char marshals as one byte, so
 * name and descr take 20 and 800 bytes.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_OBJECTINFO
    {
        public short active;
        public int objNum;
        public int actCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public char[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 800)]
        public char[] descr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public float[] values;
    }
}
