/*
 * Describes one waveform sequence as a sequential blittable-style layout for exchange with native
 * code, ending with the embedded flag word.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_WGTRS_SEQUENCE_CONFIG
    {
        public UInt16 u16_nof_it_freqs;
        public UInt16 u16_nof_actual_samples;
        public UInt16 u16_nof_pre_samples;
        public UInt16 u16_nof_post_samples;
        public UInt16 u16_nof_const_freq_pre_samples;
        public UInt16 u16_nof_const_freq_post_samples;
        /// <summary>
        /// The mix of Single and Double fields sets the native offsets, so reordering them would
        /// shift every later field.
        /// </summary>
        public Single f32_sampling_frequency;
        public Double f64_center_freq;
        public Double f64_freq_sweep;
        public Single f32_start_delay_duration;
        public Single f32_duration;
        /// <summary>
        /// The managed array must be allocated before marshalling; natively it occupies exactly one
        /// inline Double.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public Double[] af64_diff_freq;
        /// <summary>
        /// The flag struct is embedded by value as the final member.
        /// </summary>
        public PC_WGTRS_SEQUENCE_BITFLAGS s_flags;
    };
}
