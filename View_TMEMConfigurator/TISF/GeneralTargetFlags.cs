using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Each flag is one bit. The shifted values chain onto the one before, so changing an earlier
    /// value moves every later one.
    /// </summary>
    [Flags]
    public enum GeneralTargetFlags : int
    {
        /// <summary>
        /// is the target ignored in radar processing?
        /// </summary>        
        ignore_targets = 0x0001,
        /// <summary>
        /// target cannot initiate new track
        /// </summary>
        dont_init_tracks = 0x2,
        /// <summary>
        /// target (ghost) cannot associate with existing tracks
        /// </summary>
        dont_associate_with_track = 0x04,
        /// <summary>
        /// if set, the target may initiate a track. unless no 2nd hypo or other detection available.
        /// @note: if not set, a new target may be available, but the newly initialized track is directed to the second hypothesis 
        /// an not to the first one! will the filter choose the wrong hypothesis, the track may be lost in case of high 
        /// closing speeds!
        /// </summary>
        stationary_target_can_init_track = 0x4 << 1,
        /// <summary>
        /// if set, an pseudo measurement from direct association or a newtarget (i.e. if not dont_init_track) 
        /// is assigned to 1st hypo, if not deactivate the measurement update 
        /// </summary>
        hypo_0_inactive = 0x4 << 2,
        /// <summary>
        /// same as hypo_0_inactive but for second hypo
        /// </summary>
        hypo_1_inactive = 0x4 << 3,
        /// <summary>
        /// same as hypo_0_inactive but for third hypo
        /// </summary>
        hypo_2_inactive = hypo_0_inactive << 2,
        /// <summary>
        /// same as hypo_0_inactive but for fourth hypo
        /// </summary>
        hypo_3_inactive = hypo_0_inactive << 3,
        /// <summary>
        /// if set, no tracks can be initialized using axes information provided with the target
        /// </summary>
        no_init_tracks_hypo_axes = hypo_0_inactive << 4, // 256
        /// <summary>
        /// if set, no new spline is started at this target
        /// </summary>
        no_init_tracks_spline = no_init_tracks_hypo_axes << 1, // 512
        /// <summary>
        /// if set, the target can update an existing track (moving or stationary)
        /// </summary>
        stationary_target_can_update_track = no_init_tracks_spline << 1, //1024

        /// <summary>
        /// if set, the special targets are generated from points in blind spot x and z 0  and 
        /// cluster width and height &lt;1 
        /// </summary>
        hypo_blindspot_special_tgts = stationary_target_can_update_track << 1,
        /// <summary>
        /// if set, Target can force track usage for BSDTrackback tests.
        /// </summary>
        use_for_bsd = hypo_blindspot_special_tgts << 1,//4096
        /// <summary>
        /// 4096 &lt;&lt; 1 = 8192. This is the highest bit defined here.
        /// </summary>
        init_tracks_radial = use_for_bsd << 1,
    }
}
