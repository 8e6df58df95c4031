/*
 * Section 3017's parameter numbers are held as constants, so callers pair the section id with one
 * of these indices rather than a raw number. The indices run 0 to 37 with no gaps. Each one equals
 * the index of the same-named constant in AppTMParamInterface minus 300; for example, PollingMode
 * is 36 here and 336 there. The one exception is index 23, where that class has ResetOnError
 * instead of Reserve2.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 3017 AppTMGeneral
    /// </summary>
    public static class AppTMGeneral
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 3017;      // 3017 main type or section id

        /// <summary>
        /// Unlike AppTMZones, which pairs Dim 1 with a Max0 element count of 32, this section
        /// declares Dim 0 and no Max0.
        /// </summary>
        public const uint Dim = 0;            // Dimension of the parameter
        public const int NofZones = 0;	      // 0
        public const int UseStatistics = 1;	  // 1
        public const int UseTriggers = 2;	  // 2
        public const int IntervalTime = 4;	  // 4
        public const int StatisticsFlags = 5;  // 5
        public const int ExclusiveCount = 6;  // 6
        public const int CountMode = 7;       // 7
        public const int OccupancyMode = 8;   // 8
        public const int AVSpeedMode = 9;     // 9
        public const int Percent85Mode = 10;  // 10
        public const int SimulationNofObjectsLane = 11;  // 11
        public const int SimulationNofLanes = 12;  // 12
        public const int SimulationLaneWidth = 13;  // 13
        public const int SimulationLaneLength = 14;  // 14
        public const int SimulationSpeed = 15;  // 15
        public const int SimulationHeading = 16;  // 16
        public const int SimulationStartX = 17;  // 17
        public const int SimulationStartY = 18;  // 18
        /// <summary>
        /// SimulationMode takes index 3, declared out of order here; it still falls between
        /// UseTriggers (2) and IntervalTime (4), so no index is reused.
        /// </summary>
        public const int SimulationMode = 3;  // 3
        /// <summary>
        /// The relay masks are split into _Low and _High halves on adjacent indices, 19/20 here and
        /// 24/25 for the failsafe pair.
        /// </summary>
        public const int ActiveRelays_Low = 19;  // 19
        public const int ActiveRelays_High = 20;  // 20
        public const int NofSimulationRelays = 21;  // 21
        public const int FailsafeMode = 22;  // 22
        /// <summary>
        /// Reserve2 holds index 23, which keeps FailsafeRelays_Low at 24.
        /// </summary>
        public const int Reserve2 = 23;  // 23
        public const int FailsafeRelays_Low = 24;  // 24
        public const int FailsafeRelays_High = 25;  // 25
        public const int TriggerOutput = 26;  // 26
        public const int StatisticsOutput = 27;  // 27
        public const int PVROutput = 28;  // 28
        public const int SyncStatistics = 29;  // 29
        public const int InterferenceThreshold = 30;  // 30
        public const int FailsafeHysteresis = 31;  // 31
        public const int InterferenceDelay = 32;  // 32
        public const int BlindDelay = 33;  // 33
        public const int QueueDistanceBetween = 34;  // 34
        public const int QueueDistanceFirst = 35;  // 35
        public const int PollingMode = 36;  // 36
        public const int Percent85ModeClasses = 37;  // 37
    }
}
