/*
 * Describes a whole waveform as a fixed native layout that embeds its sequence configurations
 * inline.
 */
using System;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_WGTRS_WAVEFORM_CONFIG
    {
        public Single f32_delay_ref_waveform;
        public Single f32_waveform_duration;
        public UInt16 u16_nof_sequences;
        public UInt16 u16_nof_sigpro_sequences;
        /// <summary>
        /// Three UInt16 slots are reserved inline whatever the count field says.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public UInt16[] au16_sigpro_sequences;
        /// <summary>
        /// Six full sequence structs are embedded by value, so this struct's size grows with each
        /// sequence's own size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public PC_WGTRS_SEQUENCE_CONFIG[] as_sequences;
    };
}
