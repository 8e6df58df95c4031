using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Flags given by DataServer. Flags are written as a user signal to the sensor
    /// once every cycle. The TISF code is potentially expecting out of box usage.
    /// References used: ref_100_5881 (Upload TISF compatible firmware through DataServer), ref_100_5638
    /// </summary>
    [Flags]
    public enum GeneralTrackFlagsSMv3
    {
        /// <summary>
        /// Bit positions differ from GeneralTrackFlags (can_hold is 4 here, 16 there), so values of
        /// one enum cannot be cast to the other.
        /// </summary>
        delete_tracks = 1,
        dont_transmit_tracks = 2,
        can_hold = 4,
        dont_show_stat_objects = 1 << 3,
        dont_merge = 1 << 4,
        dont_extend = 1 << 5,
        /// <summary>
        /// Bits 6, 7 and 16 are unassigned.
        /// </summary>
        use_hypo_heading_in_trk_init_and_heading_corr_module = 1 << 8,
        use_spline_heading_in_trk_init_and_heading_corr_module = 1 << 9,
        hypo_0_active = 1 << 10,
        hypo_1_active = 1 << 11,
        hypo_2_active = 1 << 12,
        hypo_3_active = 1 << 13,
        hypo_track_spacing_active = 1 << 14,
        use_spline_direction_in_assoc = 1 << 15,
        polygon_is_for_u_turn = 1 << 17
    }

}
