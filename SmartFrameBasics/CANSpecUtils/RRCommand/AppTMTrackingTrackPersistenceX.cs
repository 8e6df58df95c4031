namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of PSection 2054 AppTMTrackingTrackPersistenceX.
    /// </summary>
    public static class AppTMTrackingTrackPersistenceX
    {
        /// <summary>
        /// Section id 2054. Indices 2 to 4 are not defined here, so the index list is not
        /// contiguous.
        /// </summary>
        public const int Section = 2054;      // 2054 main type or section id

        /// <summary>Configuration data (for unassigned starting track)</summary>
        public const int CostUnassignedStartingTrack = 0;    // 0

        /// <summary>Configuration data (for unassigned stopped track)</summary>
        public const int CostUnassignedStoppedTrack = 1;    // 1

        /// <summary>Configuration data (Minimum speed for track allocation in scene)</summary>
        public const int MinSpeedThresholdStartingTrack = 5;    // 5

        /// <summary>Configuration data (Minimum distance for track allocation in scene)</summary>
        public const int MinDistanceThresholdStartingTrack = 6;    // 6

        /// <summary>
        /// Cycle-age threshold on existence probability for a stopping track.
        /// </summary>
        public const int MinExistProbCycleAgeThresholdStoppingTrack = 7;    // 7

        /// <summary>
        /// Cycle-age threshold on existence probability for a deleted track; pairs with index 7.
        /// </summary>
        public const int MinExistProbCycleAgeThresholdDeletedTrack = 8;    // 8

        /// <summary>Configuration data (Minimum speed for track allocation in scene)</summary>
        public const int MinMeanSpeedThresholdStoppingTrack = 9;    // 9

        /// <summary>Configuration data (Minimum distance for track allocation in scene)</summary>
        public const int MinMeanSpeedThresholdDeletedTrack = 10;    // 10

        /// <summary>
        /// Fraction of the maximum speed applied to a stopping track.
        /// </summary>
        public const int FractionOfMaxSpeedStoppingTrack = 11;    // 11

        /// <summary>
        /// Fraction of the maximum speed applied to a deleted track; pairs with index 11.
        /// </summary>
        public const int FractionOfMaxSpeedDeletedTrack = 12;    // 12

        /// <summary>
        /// Number of deceleration cycles that marks a stopping track.
        /// </summary>
        public const int ThresholdNOFDecelCyclesStoppingTrack = 13;    // 13

        /// <summary>
        /// Index of the speed value given to a stopped track.
        /// </summary>
        public const int SpeedOfStoppedTrack = 14;    // 14

        /// <summary>Configuration data (Determines the maximum cycle age of stopping track to delete track)</summary>
        public const int MaxCycleAgeToDeleteStoppedTrack = 15;    // 15

        /// <summary>Configuration data (Minimum cycle age of overrunning track to delete track if stopout position near to ego car )</summary>
        public const int MinCycleAgeOverrunningTrack = 16;    // 16

        /// <summary>Configuration data (Minimum distance of overrunning track from the ego car to delete track if stopout position near to ego car )</summary>
        public const int DistanceThresholdOverrunningTrack = 17;    // 17

        /// <summary>Configuration data (Maximum cycle age to delete overrunning track if stopout position near to ego car )</summary>
        public const int MaxOverrunCycleAgeToDeleteStoppedTrack = 18;    // 18

        /// <summary>Configuration data (Speed threshold to delete overrunning track if stopout position near to ego car )</summary>
        public const int MinSpeedOverrunningTrack = 19;    // 19

        /// <summary>Configuration data (Minimum ideal cycle age of stopped overrunning track if stopout position near to ego car)</summary>
        public const int MinStopCycleAgeOverunnedTrack = 20;    // 20

        /// <summary>Configuration data (Number of cycles in which track is stored as starting track)</summary>
        public const int StoreEveryXthCycleStartingTrack = 21;    // 21

        /// <summary>Configuration data (Minimum distance for starting track allocation in scene)</summary>
        public const int DistanceThresholdStartingTrack = 22;    // 22

        /// <summary>Configuration data (Threshold on track speed to stop the track)</summary>
        public const int MinSpeedThresholdStoppingTrack = 23;    // 23

        /// <summary>Configuration data (Upper threshold of distance between a stopped track and a starting track in the minimum x extension of the track to delete the stopped track if the starting track is too close in front of it.)</summary>
        public const int XDistStopAndDeleteTrackMaxThreshold = 24;    // 24

        /// <summary>Configuration data (Lower threshold of distance between a stopped track and a starting track in the longitudinal direction of the track to delete the stopped track if the starting track is too close in front of it.)</summary>
        public const int XDistStopAndDeleteTrackMinThreshold = 25;    // 25

        /// <summary>Configuration data (Threshold of difference of y-component of position between a stopped track and a starting track to delete the stopped track if the starting track is too close in front of it.)</summary>
        public const int YDistStopAndDeleteTrackThreshold = 26;    // 26

        /// <summary>Configuration data (Threshold of distance between a stopped track and a starting track to start new track with starting track values if the stopped track is too close in front of it.)</summary>
        public const int DistStopAndStartTrackThreshold = 27;    // 27

        /// <summary>Configuration data (Weighting factor of distance between the stopped track and the starting track in x-direction for the evaluation cost function for starting and stopping track association)</summary>
        public const int NormFactXInnovation = 28;    // 28

        /// <summary>Configuration data (Weighting factor of distance between the stopped track and the starting track in y-direction for the evaluation cost function for starting and stopping track association)</summary>
        public const int NormFactYInnovation = 29;    // 29

        /// <summary>Configuration data (Weighting factor of difference of heading between the stopped track and the starting track for the evaluation cost function for starting and stopping track association)</summary>
        public const int NormFactHeadingInnovation = 30;    // 30

        /// <summary>Configuration data (Factor to scale the distance between stopped track and starting tracks instead of the Boolean value to evaluate and select the best matching starting track to merge)</summary>
        public const int CostMultiFactStopTrackInfrontStartTrack = 31;    // 31
    }
}
