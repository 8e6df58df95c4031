using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PC_DET_EXT_TARGET_LIST
    {
        /// <summary>
        /// The array is null in a default instance, and its length is set by whoever creates it.
        /// </summary>
        [Description("Extended Targets")]
        public PC_DET_EXT_TARGET[] as_ext_target;
    }
}
