namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2045 AppTMTrackingRRFHypoTrackSpacingX
    /// </summary>
    public static class AppTMTrackingRRFHypoTrackSpacingX
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2045;      // 2045 main type or section id

        /// <summary>Configuration data (Function to calculate the sensor space (1 or -1))</summary>
        public const int Control = 0;    // 0

        /// <summary>Configuration data (Sensor width offset for vehicle speed bins)</summary>
        public const int VTSensWidthOffset = 1;    // 1

        /// <summary>Configuration data (Minimum sensor length for vehicle speed bins)</summary>
        public const int VTSensLengthMin = 2;    // 2

        /// <summary>Configuration data (Maximum sensor length for vehicle speed bins)</summary>
        public const int VTSensLengthMax = 3;    // 3

        /// <summary>Configuration data (Ground truth sensor width)</summary>
        public const int GTSensWidth = 4;    // 4

        /// <summary>Configuration data (Speed threshold for sensor area )</summary>
        public const int HoldSpeed = 5;    // 5

        /// <summary>Configuration data (Factor for resizing the sensor space based on sensor overlap (length))</summary>
        public const int OverlapFactorLength = 6;    // 6

        /// <summary>Configuration data (Factor for resizing the sensor space based on sensor overlap (width))</summary>
        public const int OverlapFactorWidth = 7;    // 7

        /// <summary>Configuration data (Min innovation for weighted factor calculation)</summary>
        public const int MinInnovation = 8;    // 8

        /// <summary>Configuration data (Max innovation for weighted factor calculation)</summary>
        public const int MaxInnovation = 9;    // 9

        /// <summary>Configuration data (Threshold for heading difference between front and end hypothesis)</summary>
        public const int HeadingDiffCrossing = 10;    // 10

        /// <summary>Configuration data (Threshold for heading difference between front and end hypothesis)</summary>
        public const int HeadingDiffOncoming = 11;    // 11

        /// <summary>Configuration data (Threshold for speed difference between front and end hypothesis)</summary>
        public const int SpeedDiff = 12;    // 12

        /// <summary>Configuration data (Min variance for calculation)</summary>
        public const int MinVariance = 13;    // 13

        /// <summary>Configuration data (Factor for calculation)</summary>
        public const int VarianceFactor = 14;    // 14

        /// <summary>Configuration data (Speed threshold for continuous resize between front and rear hypoaxis)</summary>
        public const int SpeedForMaxSensArea = 15;    // 15

        /// <summary>Configuration data (Threshold for removing other tracks from sensor space)</summary>
        public const int EgoVehicleFrontPosX = 16;    // 16

        /// <summary>Configuration data (Threshold for removing other tracks from sensor space)</summary>
        public const int EgoVehicleFrontPosY = 17;    // 17

        /// <summary>Configuration data (Threshold for removing other tracks from sensor space)</summary>
        public const int EgoVehicleLength = 18;    // 18

        /// <summary>Configuration data (Threshold for removing other tracks from sensor space)</summary>
        public const int EgoVehicleWidth = 19;    // 19

        /// <summary>Configuration data (Threshold for removing other tracks from sensor space)</summary>
        public const int MinSpeedForDeleteOtherTracks = 20;    // 20

        /// <summary>Configuration data (Threshold for removing other tracks from sensor space)</summary>
        public const int MaxDistanceBetweenNeighbourTracksSquare = 21;    // 21

        /// <summary>Configuration data (Min age of usage)</summary>
        public const int MinAgeForUsage = 22;    // 22

        /// <summary>Configuration data (Min velocity to hold tracks)</summary>
        public const int MinVelocityToHeldDeletion = 23;    // 23

        /// <summary>Configuration data (Max age to hold tracks)</summary>
        public const int MaxAgeToAvoidHeldDeletion = 24;    // 24

        /// <summary>Configuration data (Function to calculate the sensor space (1 or -1))</summary>
        public const int HypoWithOverlap = 25;    // 25

        /// <summary>Configuration data (Max spline curvature for allowing spline usage for sensor area calculation)</summary>
        public const int MaxSplineCurveRadius = 26;    // 26
    }
}
