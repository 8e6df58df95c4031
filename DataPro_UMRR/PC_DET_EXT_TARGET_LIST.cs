using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET_LIST
    {
        /// <summary>
        /// Always 800 entries, the targets of one chirp. The array is null in a default instance
        /// until it is filled by marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 800)]
        [Description("Extended Targets")]
        public PC_DET_EXT_TARGET[] as_ext_target;
    }
}
