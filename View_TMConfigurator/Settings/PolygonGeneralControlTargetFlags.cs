/*
 * Target options for a polygon's general control.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    public enum PolygonGeneralControlTargetFlags
    {
        /// <summary>
        /// Values run in order from 0 to 10 with no bit-mask values, so ignore_targets is 0 and
        /// stationary_target_can_update_track is 10.
        /// </summary>
        ignore_targets,
        dont_init_tracks,
        dont_associate_with_track,
        stationary_target_can_init_track,
        hypo_0_inactive,
        hypo_1_inactive,
        hypo_2_inactive,
        hypo_3_inactive,
        no_init_tracks_hypo_axes,
        no_init_tracks_spline,
        stationary_target_can_update_track
    }
}
