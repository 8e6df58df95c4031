using System;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Each value is one bit, so flags combine, e.g. dont_init_tracks | dont_associate = 0x0A.
    /// </summary>
    [Flags]
    public enum GeneralRadarDetFlagsSMv3 : int
    {
        /// <summary>
        /// is the detection ignored in radar processing?
        /// </summary>
        ignore_radar_detection = 0x0001,
        /// <summary>
        /// detection cannot initiate new track
        /// </summary>
        dont_init_tracks = 0x2,
        /// <summary>
        /// if set, ignore stationary detections
        /// </summary>
        ignore_stat_detection = 0x04,
        /// <summary>
        /// detection cannot associate with existing tracks
        /// </summary>
        dont_associate = 0x08,
        /// <summary>
        /// Use this detection  for olc
        /// </summary>
        use_for_object_clutter_suppression = 0x10,

        /// <summary>
        /// Bit 5 (0x20), the highest flag defined here.
        /// </summary>
        ignore_in_candidate_creation = 0x20
    }
}
