/*
 * Track options for a polygon's general control.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    public enum PolygonGeneralControlTrackFlags
    {
        /// <summary>
        /// Values run in order from 0 to 8, so delete_tracks is 0 and hypo_track_spacing_active is
        /// 8.
        /// </summary>
        delete_tracks,
        dont_transmit_tracks,
        deactivate_tracks,
        slow_moving_track,
        can_hold,
        use_apriori_heading_from_ego_lane_hist,
        use_apriori_heading_from_hypo_axes,
        use_apriori_heading_from_spline,
        hypo_track_spacing_active
    }
}
