using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Detection result of one processing cycle, as the library's DetectionData area holds it
    /// (read field by field through DataBlockAPI.GetFieldData). The cycle info comes first; the
    /// arrays hold one entry per chip (3) or per sensor (16), lists the callers read at [0] one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DETECTION_OUTPUT
    {
        public OUTPUT_CYLCE_INFO s_cycle_info;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PC_DET_EXT_TARGET_LIST_DATA_ARRAY[] as_ext_target_lists_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public PC_DET_EXT_TARGET_LIST_ARRAY[] as_ext_target_lists;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_DET_RAW_TARGET_LIST_DATA[] as_raw_target_lists;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public PC_FFT2D_PEAK_LIST[] as_peak_lists;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public PC_FFT2D_PEAK_LIST[] as_sc_peak_lists;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public PC_SPEZIAL_TARGET_LIST[] as_spezial_tgt_list;
        public PC_STG_GRID s_stgGrid;
        public PC_STG_TARGET_LISTS s_stgTgtLists;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_LABDATA_PTU[] as_labdata_ptu;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_LABDATA_DOPPLERGENERATOR_T[] as_labdata_doppler;
    }
}
