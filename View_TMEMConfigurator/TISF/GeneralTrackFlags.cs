using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Bits 12 to 23 are unused here; bsd_area sits alone at bit 24 (16777216).
    /// </summary>
    [Flags]
    public enum GeneralTrackFlags
    {
        delete_tracks = 1,
        dont_transmit_tracks = 2,
        deactivate_tracks = 4,
        slow_moving_track = 8,
        can_hold = 16, //should only be used in the lower layers.
        use_apriori_heading_from_ego_lane_hist = 32, //use before Acp
        use_apriori_heading_from_hypo_axes = 64, //use before Tracker
        use_apriori_heading_from_spline = 128, //use before Tracker
        hypo_track_spacing_active = 256, // Used in the lower layers
        hypo_blindspot_active = 512,
        show_vru = 1024,
        advanced_behavior = 2048,
        bsd_area = 1 << 24
    }

}
