/*
 * Defines the settings passed when processing is set up, together with the trigger that caused the
 * setup.
 */
using System;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Implicit numbering gives these values 0, 1 and 2 in declared order.
    /// </summary>
    public enum SETUP_PROCESSING_TRIGGER
    {
        SETUP_PROCESSING_TRIGGER_NETWORKID_CHANGED,
        SETUP_PROCESSING_TRIGGER_NEW_FILE_EVENT,
        SETUP_PROCESSING_TRIGGER_HEATMAPTYPE_CHANGED
    };

    public struct SETUP_PROCESSING
    {
        public Int16 i16_network_id;
        public Int16 i16_heatmap_type;
        /// <summary>
        /// Typed as the enum, which has int as its underlying type, so it takes four bytes
        /// regardless of its prefix.
        /// </summary>
        public SETUP_PROCESSING_TRIGGER i16_calling_trigger;
        public UInt32 ui32_reset_bits;
    };
}
