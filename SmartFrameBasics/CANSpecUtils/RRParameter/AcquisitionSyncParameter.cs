namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2023 AcquisitionSyncParameter
    /// </summary>
    public static class AcquisitionSyncParameter
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2023;	  // 2023 main type or section id

        /// <summary>
        /// Dimension 0; the indices below address single values and carry no per-element offset.
        /// </summary>
        public const uint Dim = 0;            // Dimension of the parameter
        /// <summary>Signal indicates whether synchroniztion is activated</summary>
        public const int AcqSyncActive = 0;	// 0

        /// <summary>Signal defines the time corresponds to one timeslot</summary>
        public const int TimeslotDuration = 1;	// 1

        /// <summary>Signal defines over how many timeslots how many nr of timeslots waveform are scheduled</summary>
        public const int SchedulingLength = 2;	// 2

        /// <summary>Signal indicates that synchronization waveform config  is active</summary>
        public const int WaveformConfigActive = 3;	// 3

        /// <summary>String indicates scheduling of each timesizes</summary>
        public const int NofTimeslots = 4;	// 4
    }
}
