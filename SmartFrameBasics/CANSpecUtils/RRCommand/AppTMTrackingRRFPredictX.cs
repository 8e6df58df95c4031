namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2046 AppTMTrackingRRFPredictX
    /// </summary>
    public static class AppTMTrackingRRFPredictX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2046;      // 2046 main type or section id

        /// <summary>Configuration data (Standard deviation of velocity process noise)</summary>
        public const int StandardDeviationAbsoluteVelocityProcessNoise = 0;    // 0

        /// <summary>Configuration data (Standard deviation of heading process noise)</summary>
        public const int StandardDeviationHeadingProcessNoise = 1;    // 1

        /// <summary>Configuration data (Threshold for VRU motion type probability)</summary>
        public const int VRUProbThreshold = 2;    // 2

        /// <summary>Configuration data (Standard deviation of velocity process noise in longitudinal direction for VRU tracks)</summary>
        public const int VRUStandardDeviationAbsoluteVelocityProcessNoise = 3;    // 3

        /// <summary>Configuration data (Standard deviation of heading process noise for VRU tracks)</summary>
        public const int VRUStandardDeviationHeadingProcessNoise = 4;    // 4

        /// <summary>Configuration data (Standard deviation of xPos process noise)</summary>
        public const int StandardDeviationXPosProcessNoise = 5;    // 5

        /// <summary>Configuration data (Standard deviation of yPos process noise)</summary>
        public const int StandardDeviationYPosProcessNoise = 6;    // 6

        /// <summary>Configuration data (Standard deviation of velocity process noise for vru tracks)</summary>
        public const int VRUStandardDeviationXPosProcessNoise = 7;    // 7

        /// <summary>Configuration data (Standard deviation of heading process noise for vru tracks)</summary>
        public const int VRUStandardDeviationYPosProcessNoise = 8;    // 8
    }
}
