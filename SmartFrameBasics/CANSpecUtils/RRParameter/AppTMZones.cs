/*
 * Parameter indices for section 3018 sit here, with SectionTMIfc 2002 declared alongside as a
 * second section id. Max0 allows 32 entries, and the per-entry indices run 0 to 24 without gaps.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 3018 AppTMZones
    /// </summary>
    public static class AppTMZones
    {
        public const int Section = 3018; // 3018
        public const int SectionTMIfc = 2002; // 2002

        public const uint Dim = 1; // 32 - 1
        public const uint Max0 = 32; // 32
        /// <summary>
        /// Max0X is Max0 times four (32 × 4 = 128), so a change to the entry count has to be made
        /// in both constants.
        /// </summary>
        public const uint Max0X = 128; // 32*4 (byte)
        /// <summary>
        /// NofSegments takes index 0, and the trigger, pulse, statistics, wrong-direction and queue
        /// settings follow at 1 to 24.
        /// </summary>
        public const int NofSegments = 0; // 0

        public const int TriggerApp = 1; // 1

        public const int Relay = 2; // 2

        public const int TriggerFlags = 3; // 3

        public const int Width = 4; // 4

        public const int ETA_XCoord = 5; // 5

        public const int ETA_YCoord = 6; // 6

        public const int ETAMinTime = 7; // 7

        public const int ETAMaxTime = 8; // 8

        public const int SpeedMin = 9; // 9

        public const int SpeedMax = 10; // 10

        public const int TriggerClasses = 11; // 11

        public const int StatisticsClasses = 12; // 12

        public const int StatisticsFeatures = 13; // 13

        public const int PulseType = 14; // 14

        public const int PulseDuration = 15; // 15

        public const int PulseExtension = 16; // 16

        public const int PulseDelay = 17; // 17

        public const int MinMileageWrongDir = 18; // 18

        public const int MaxHeadingDifferenceWrongDir = 19; // 19

        public const int MinQueueLenghtRange = 20; // 20

        public const int IgnoreZoneGhostFilter = 21; // 21

        public const int IgnoreHeldObjectsTrigger = 22; // 22

        public const int NOFUsedMergedClasses = 23; // 23

        public const int NOFUsedBinCounts = 24; // 24
    }
}
