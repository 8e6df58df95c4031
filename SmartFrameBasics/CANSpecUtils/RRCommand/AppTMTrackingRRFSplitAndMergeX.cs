namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2049 AppTMTrackingRRFSplitAndMergeX
    /// </summary>
    public static class AppTMTrackingRRFSplitAndMergeX
    {
        /// <summary>
        /// Section id 2049 for split and merge settings. The Rec indices 5 to 8 mirror indices 1 to
        /// 4 for intermediate tracking.
        /// </summary>
        public const int Section = 2049;

        /// <summary>Configuration data (minimum track length for split and merge)</summary>
        public const int TrackLengthThreshold = 0;    // 0

        /// <summary>Configuration data (minimum number of associated detections per split)</summary>
        public const int MinNOFDetectionSplit = 1;    // 1

        /// <summary>Configuration data (minimum measured doppler diff for split detection)</summary>
        public const int MinMeasuredDoppDiff = 2;    // 2

        /// <summary>Configuration data (minimum expected doppler diff for split detection)</summary>
        public const int MinExpectedDoppDiff = 3;    // 3

        /// <summary>Configuration data (multiply expected doppler with factor)</summary>
        public const int MultFactorExpectedDoppDiff = 4;    // 4

        /// <summary>Configuration data (minimum number of associated detections per split)</summary>
        public const int MinNOFDetectionForSplitRec = 5;    // 5

        /// <summary>Configuration data (minimum measured doppler diff for split detection)</summary>
        public const int MinMeasuredDoppDiffRec = 6;    // 6

        /// <summary>Configuration data (minimum expected doppler diff for split detection)</summary>
        public const int MinExpectedDoppDiffRec = 7;    // 7

        /// <summary>Configuration data (multiply expected doppler with factor)</summary>
        public const int MultFactorExpectedDoppDiffRec = 8;    // 8

        /// <summary>Configuration data (minimum distance of detection from sensor to accept for split and merge)</summary>
        public const int MinDistFromSensor = 9;    // 9

        /// <summary>Configuration data (factor for min projection distance scaling depending on track length)</summary>
        public const int LengthScaleFactorForMinProjDist = 10;    // 10
    }
}
