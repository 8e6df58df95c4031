/*
 * Holds the sequence flag bits for the native waveform sequence layout.
 */
using System;

namespace SmartFrame.Modules.DataPro.UMRR
{
    public struct PC_WGTRS_SEQUENCE_BITFLAGS
    {
        /// <summary>
        /// All flags share one UInt16, so single bits must be read and set with masks and shifts.
        /// </summary>
        public UInt16 bu1_save_actual_samplesbu1_save_pre_samplesbu1_save_post_samplesbu1_save_cf_pre_samplesbu1_save_cf_post_samplesbu1_shortest_possible_durationbu1_main_sequencebu9_reserve;
    };
}
