/*
 * Collects integer numbers for reading and writing sensor parameters. Top-level constants name
 * parameter numbers and command codes, the nested Action class groups further numbers by feature,
 * Values holds fixed payload values, Limits holds capacity figures and PolygonStatusType names the
 * polygon states. All are const, so a consuming assembly keeps the value it was built with until
 * it is rebuilt. Many names share a number, such as 0, 8, 68 or 69, so a number read back cannot
 * be mapped to one name on its own.
 */
namespace SmartFrame.Basic.CANSpec
{
    public static class SensorParameter
    {
        #region global

        /// <summary>
        /// PureAction, GetMaxNofSplines_V1, Spline_X_Off, SMVersion, PolygonValidPolygons,
        /// PolygonPointX and PolygonDefaultFlagsTrack all equal 0. A 0 read back cannot tell them
        /// apart.
        /// </summary>
        public const int PureAction = 0;
        public const int GetMaxNofSplines_V1 = 0;
        public const int GetMaxNofNodes_V1 = 1;

        public const int ActivateRawTargets = 18;
        public const int ActivateTracking = 47;

        public const int MaxHoldTime = 15;

        /// <summary>
        /// The SplineV0 numbers run 100 to 102 and stay clear of the V1 numbers 0 and 1 above.
        /// </summary>
        public const int SplineV0_NofNodes = 100;
        public const int SplineV0_Order = 101;
        public const int SplineV0_NoOfDots = 102;

        public const int Spline_X_Off = 0;
        public const int Spline_Y_Off = 1;

        public const int Predecessor = 12;
        public const int Successor = 13;

        public const int RelayMapMLine0 = 80;               // V5.0
        public const int RelayAssignment = 86;              // V5.0
        public const int RelayType = 87;                    // V5.0
        public const int RelayHoldTime = 88;                // V5.0
        public const int RelayMeaspointActive = 89;         // V5.0

        /// <summary>
        /// The relay pulse numbers are written in hex: 0x01 to 0x04 are 1 to 4, while 0xF1, 0xF2
        /// and 0xFA are 241, 242 and 250.
        /// </summary>
        public const int RelayPulseType = 0x01;
        public const int RelayPulseDuration = 0x02;
        public const int RelayPulsePeriod = 0x03;
        public const int RelayPulse2ndPulseDelay = 0x04;

        public const int RelayPulseDelayBeginning = 0xF1;
        public const int RelayPulseExtension = 0xF2;

        public const int RelayTestModeOverwrite = 0xFA;

        public const int TriggerUsedClassesTriggerApp = 0x05; // V5.0
        /// <summary>
        /// The six min and max numbers are 32 apart (37, 69, 101, 133, 165, 197). TriggerStoreMode
        /// at 229 continues that step, and TriggerLineMode at 232 does not.
        /// </summary>
        public const int TriggerTimeMin = 37;                 // V5.0
        public const int TriggerTimeMax = 69;                 // V5.0
        public const int TriggerRangeMin = 101;               // V5.0
        public const int TriggerRangeMax = 133;               // V5.0
        public const int TriggerSpeedMin = 165;               // V5.0
        public const int TriggerSpeedMax = 197;               // V5.0

        // V5.0
        public const int TriggerStoreMode = 229;
        public const int TriggerLineMode = 232;

        /// <summary>
        /// LaneYPos to LaneDir step by 8 (15, 23, 31, 39, 47), the same as Limits.MaxNofLanes.
        /// LaneNofLanes and LanesCount are also both 8.
        /// </summary>
        public const int LaneNofLanes = 8;              // V5.0
        public const int LaneYPos = 15;                 // V5.0
        public const int LaneWidth = 23;                // V5.0
        public const int LaneXOffset = 31;              // V5.0
        public const int LaneLength = 39;               // V5.0
        public const int LaneDir = 47;                  // V5.0

        public const int DirReversed = 99;              // V5.0

        public const int UseSplines = 131;              // V5.1

        public const int LanesCount = 8;
        public const int MLinesCount = 9;

        public const int MLineXPos = 11;                // V5.0
        public const int MLineCountingZone = 90;        // V5.0
        public const int MLineStatisticsOffset = 134;   // V5.1

        public const int SMVersion = 0;
        public const int TrackingVersion = 16;

        public const int WPSSetActive = 40;
        public const int WPSOutputActive = 42;

        public const int TrackingPosition = 14;

        /// <summary>
        /// PolygonNodeCount to PolygonVelocityYMax step by 16 (2, 18, 34, 50, 66, 82), the value of
        /// Limits.MaxNofPolygons.
        /// </summary>
        public const int PolygonValidPolygons = 0;
        public const int PolygonReinit = 1;
        public const int PolygonNodeCount = 2;
        public const int PolygonPrio = 18;
        public const int PolygonVelocityXMin = 34;
        public const int PolygonVelocityXMax = 50;
        public const int PolygonVelocityYMin = 66;
        public const int PolygonVelocityYMax = 82;

        public const int PolygonPointX = 0;
        /// <summary>
        /// 128 equals Limits.MaxNofPolygons times Limits.MaxNofPolygonNodes (16 x 8).
        /// </summary>
        public const int PolygonPointY = 128;

        public const int PolygonDefaultFlagsTrack = 0;
        public const int PolygonDefaultFlagsTarget = 1;
        /// <summary>
        /// The flag numbers use the same step of 16: 2, 18 and 34.
        /// </summary>
        public const int PolygonInSpeedFlagsTrack = 2;
        public const int PolygonOutSpeedFlagsTrack = 18;
        public const int PolygonFlagsTarget = 34;

        public const int StatisticsReset = 1;
        public const int StatisticsFeatures = 4;
        public const int StatisticsReportInterval = 5;
        public const int StatisticsSpeedUnit = 7;
        public const int StatisticsSyncSeconds = 77;
        public const int StatisticsSyncMicroseconds  = 78;
        public const int StatisticsGetFrameByIndex = 124;
        public const int StatisticsGetFrameByTimeStamp = 125;
        public const int StatisticsGetFrameByDataID = 126;

        // Radar Control
        public const int FrequencyBand = 36;            // V6.2
        /// <summary>
        /// FrequencyIDDependency shares 8 with LaneNofLanes and LanesCount, so the radar control
        /// numbers do not form a separate range.
        /// </summary>
        public const int FrequencyIDDependency = 8;     // V6.2
        public const int DBM = 14;                      // V6.2
        public const int TargetsMode = 61;              // V6.2

        public const int FrequencyBandUMRRR0C = 42;     // V7.0
        public const int PRFSetUMRR0C = 41;             // V7.0

        public const int BandwidthUMRR0C = 1;           // V8.x

        public const int MinCycleDuration = 3;           // V8.x
        #endregion global

        #region Commands

        /// <summary>
        /// Command_Jump2SmartCore (6) equals Action.JumpToSmartCore. The commands 300 to 302 stand
        /// apart from Command_TrackingOnSplines at 54.
        /// </summary>
        public const int Command_Jump2SmartCore = 6;    // V6.2
        public const int Command_ClearSplines = 300;    // V6.2
        public const int Command_ActivateSplinesInfoMessage = 301;  // V6.2
        public const int Command_ActivePolygonStatusMessage = 302;  // V6.2
        public const int Command_TrackingOnSplines = 54;            // V7.0

        /// <summary>
        /// There are two restart values here, 1 and 11. Values.pureActionValueForRestart (12) is a
        /// different constant with a similar name.
        /// </summary>
        public const int CommandValue_Restart = 1;
        public const int CommandValue_RestartDefault = 11;
        #endregion Commands

        #region Action

        public static class Action
        {
            /// <summary>
            /// Commands at 1000 and the UMRR0C entries at 1100 and 1110 are the only four-digit
            /// values in Action.
            /// </summary>
            public const int Commands = 1000;                   // V6.2
            public const int TrackingBehaviour = 99;            // V6.2
            public const int Splines = 100;                     // V6.2
            public const int Tracking = 201;                    // V6.2

            /// <summary>
            /// SMCommon, RelayCommon, Lanes, MLines and Statistic all equal 69, and RelayPulse and
            /// Trigger both equal 68. They cannot appear as separate case labels in one switch, and
            /// a 69 read back does not say which group was meant.
            /// </summary>
            public const int SMCommon = 69;                     // V6.2
            public const int RXTXCommon = 65;                   // V6.2

            public const int RelayCommon = 69;                  // V6.2
            public const int RelayPulse = 68;

            public const int Trigger = 68;                      // V6.2

            public const int Lanes = 69;                        // V6.2

            public const int MLines = 69;                       // V6.2

            public const int Statistic = 69;                    // V6.2

            public const int PolygonCommon = 70;                // V6.2
            public const int PolygonPoints = 71;                // V6.2
            public const int PolygonFlags = 72;                 // V6.2

            /// <summary>
            /// WPS and Targets both equal 0.
            /// </summary>
            public const int WPS = 0;                           // V6.2

            /// <summary>
            /// RestartApp (130) and RestartSensor (129) are different numbers from
            /// RestartApplication (5) below. The names alone do not show which one a caller needs.
            /// </summary>
            public const int RestartApp = 130;
            public const int RestartSensor = 129;
            public const int SaveToEEPROM = 136;
            public const int TrackingAnchor = 213;
            public const int TrackingOnSplines = 214;           // V7.0

            public const int Targets = 0;                       // V6.2
            public const int RestartApplication = 5;            // V6.2
            public const int JumpToSmartCore = 6;               // V6.2
            public const int StayInSmartCore = 16;              // V6.2
            public const int IDConfig = 20;                     // V6.2

            public const int FrequencyUMRR0C = 1100;            // V7.0

            public const int BandwidthUMRR0C = 1110;            // V8.x
        }
        #endregion Action

        #region Values

        public static class Values
        {
            /// <summary>
            /// 1 &lt;&lt; 13 is 8192 (0x2000), a single bit, so OR-ing it into a word leaves the
            /// other bits unchanged.
            /// </summary>
            public const int enableSendSerial = 1 << 13;        // V6.2
            public const int rawTargetsNative = 255;            // V6.2
            public const int rawTargetsAuto = 200;              // V6.2

            public const int pureActionValueForRestart = 12;               // V6.2
            public const int pureActionValueForRestartSensor = 0;          // V6.2
        }
        #endregion Values

        #region defines

        public static class Limits
        {
            /// <summary>
            /// MaxNofZoneNodes and MaxNofZoneNodesPerZone are both 128.
            /// </summary>
            public const int MaxNofLanes = 8;                   // V6.2
            public const int MaxNofSplineNodes = 6;             // V6.2
            public const int MaxNofSplines = 22;                // V6.2
            public const int MaxNofMLines = 4;                  // V6.2
            public const int MaxNofZones = 32;                  // V6.2
            public const int MaxNofZoneNodes = 128;             // V6.2
            public const int MaxNofZoneNodesPerZone = 128;      // V6.2
            public const int MaxNofPolygons = 16;               // V6.2
            public const int MaxNofPolygonNodes = 8;            // V6.2
            public const int MaxNofVehicleClasses = 16;         // V6.2
            public const int MaxNofStatisticItems = 8;          // V6.2
            public const int MaxNofSensors = 32;                // V6.2
            public const int MaxNofSensorsPerBus = 4;           // V6.2
            public const int MaxNofRelaysPerSensor = 16;        // V6.2
            /// <summary>
            /// The V7.0 pair reverses the V6.2 figures: zones go from 32 to 128, and zone nodes
            /// from 128 to 8.
            /// </summary>
            public const int MaxNofZoneNodesV3 = 8;             // V7.0
            public const int MaxNofZonesV3 = 128;               // V7.0
        }
        #endregion defines
        #region Enums

        /// <summary>
        /// Polygon status information as defined in "Signal Interpretation Spreadsheet, v6.1, 03.10.2019"
        /// paragraph Polygones.
        /// The Active status is the established status of the polygon.
        /// <para>
        /// Important: The Valid status is not established as an possible status because in any valid polygon this bit
        /// is always set.
        /// </para>
        /// </summary>
        public enum PolygonStatusType : uint
        {
            /// <summary>
            /// The underlying type is uint and the enum has no Flags attribute. Active is 0xF, all
            /// four low bits, so a raw value such as 0x3 or 0x7 maps to no named member.
            /// </summary>
            Inactive = 0x0,
            Invalid = 0x1,
            TempInactive = 0x2,
            Active = 0xF,
        }
        #endregion Enums
    }

    //=============================================================================
}
