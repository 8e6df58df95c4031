/*
 * Holds 1200 inline FFT2D peak slots and a peak count, then three 3-slot arrays labelled per
 * spectrum type (type, peak count, start index), then mode, sub mode and transmit beam. The peak
 * array alone is 1200 × 72 = 86,400 bytes, so every later field sits past that offset.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_FFT2D_PEAK_LIST
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1200)]
        [System.ComponentModel.Description("Peaks")]
        public PC_FFT2D_PEAK[] as_peaks;
        [System.ComponentModel.Description("Nof Peaks")]
        public ushort u16_nof_peaks;
        [System.ComponentModel.Description("Nof Spec Types")]
        public ushort u16_nof_spectrum_types;
        /// <summary>
        /// The three per-spectrum arrays share the same 3-slot size, so an index from 0 to 2 is
        /// valid in all three.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        [System.ComponentModel.Description("Spec Type")]
        public ushort[] au16_spectrum_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        [System.ComponentModel.Description("Spec Nof Peaks")]
        public ushort[] au16_spec_nof_peaks;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        [System.ComponentModel.Description("Spec Start Index")]
        public ushort[] au16_spec_start_index;
        [System.ComponentModel.Description("Mode")]
        public ushort u16_mode;
        [System.ComponentModel.Description("Sub Mode")]
        public ushort u16_sub_mode;
        [System.ComponentModel.Description("TX-Beam")]
        public ushort u16_txBeam;
    }
}
