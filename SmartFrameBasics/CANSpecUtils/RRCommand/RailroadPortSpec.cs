//-----------------------------------------------------------------------------

namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Section 0x007F3 is 2035; the leading zero changes nothing. The five parameter indices run 0
    /// to 4.
    /// </summary>
    public static class AppTMAcqSyncX
    {
        public const int Section = 0x007F3;                  // V6.1
        public const int AcquisitionSyncActive = 0;
        public const int DurationOfTimeslot = 1;
        public const int SchedulingLength = 2;
        public const int WaveformConfigActive = 3;
        public const int NOFConfiguredTimeslots = 4;
    }

    /// <summary>
    /// This class shares Section 0x7E4 (2020) with AppTMCommandsX, yet the same command names carry
    /// different indices in the two. A command must take both its section and its index from the
    /// same class.
    /// </summary>
    public static class AppTMCommands
    {
        public const int Section = 0x007E4;                  // V6.1
        /// <summary>
        /// Codes here are not contiguous: 0x0000, 0x0001, 0x0004 to 0x0007, 0x0009 and 0x0019 to
        /// 0x001D have no name.
        /// </summary>
        public const int EEPROM_FactoryReset = 0x0002;       // V2
        public const int SensorReset = 0x0003;               // V3
        public const int SetUnixTime = 0x0008;
        public const int ResetTMStatistic = 0x000A;
        public const int SetOperationalMode = 0x000B;
        public const int SetConfigMode = 0x000C;
        public const int ActivateResetOnError = 0x000D;      // V13
        public const int DeactivateResetOnError = 0x000E;    // V14
        public const int ClearDataSysLog = 0x000F;           // V15
        public const int ClearSysLog = 0x0010;               // V16
        public const int ClearLogFilters = 0x0011;           // V17
        public const int LogDump = 0x0012;
        public const int ParamWriteAccess = 0x0013;          // V19
        public const int StartRecordData = 0x0014;
        public const int RestartCommunication = 0x0015;
        public const int StopRecordData = 0x0016;            // V22
        public const int PollStatistics = 0x0017;            // V23
        public const int ParamWriteEnable = 0x0018;          // V24
        public const int StaticDataExportStart = 0x001E;
        public const int SoftwareCRCCheck = 0x001F;
        public const int PDIRequestorCAN = 0x0020;
        public const int EEPROMSaveParam = 0x0021;           // V33
        public const int EEPROMResetParam = 0x0022;          // V34
        public const int EEPROMDefaultParam = 0x0023;        // V35
        /// <summary>
        /// OrientationFaultDetect and SetOrientationCheckRef both equal 0x0024, so either name
        /// gives the same code.
        /// </summary>
        public const int OrientationFaultDetect = 0x0024;    // V36
        public const int SetOrientationCheckRef = 0x0024;
        /// <summary>
        /// 0x0025 is 37, the highest index in this class.
        /// </summary>
        public const int EepromDefaultTrafficParams = 0x0025;// V37
    }

    /// <summary>
    /// This variant numbers its 18 commands without gaps from 0x0000 to 0x0011. It has no names for
    /// ParamWriteEnable, SoftwareCRCCheck, PDIRequestorCAN or the EEPROM parameter commands, and
    /// SetOrientCheckRollElevation exists only here.
    /// </summary>
    public static class AppTMCommandsX
    {
        public const int Section = 0x007E4;                           // V6.1
        public const int EEPROM_FactoryReset = 0x0000;                // V2
        /// <summary>
        /// Worked example: SensorReset is 0x0001 here but 0x0003 in AppTMCommands. In this class 3
        /// is ResetTMStatistic, so the two numberings are not interchangeable.
        /// </summary>
        public const int SensorReset = 0x0001;                        // V3
        public const int SetUnixTime = 0x0002;
        public const int ResetTMStatistic = 0x0003;
        public const int SetOperationalMode = 0x0004;
        public const int SetConfigMode = 0x0005;
        public const int ActivateResetOnError = 0x0006;               // V13
        public const int DeactivateResetOnError = 0x0007;             // V14
        public const int ClearDataSysLog = 0x0008;                    // V15
        public const int ClearSysLog = 0x0009;                        // V16
        public const int ClearLogFilters = 0x000A;                    // V17
        public const int LogDump = 0x000B;
        public const int ParamWriteAccess = 0x000C;                   // V12
        public const int StartRecordData = 0x000D;
        public const int RestartCommunication = 0x000E;
        public const int StopRecordData = 0x000F;                     // V15
        public const int PollStatistics = 0x0010;
        public const int SetOrientCheckRollElevation = 0x0011;        // V17
    }

    public static class AppTMMountingX
    {
        /// <summary>
        /// Section 0x7ED is 2029. The six indices run 0 to 5 without gaps, positions first and
        /// orientations after.
        /// </summary>
        public const int Section = 0x007ED;                  // V6.1
        public const int X = 0;                              // V
        public const int Y = 1;                              // V6.1
        public const int Z = 2;                              // V6.1
        public const int xyOrientation = 3;                  // V6.1
        public const int xzOrientation = 4;                  // V6.1
        public const int yzOrientation = 5;                  // V6.1
    }

    public static class AppTMOrientationCheckStatusX
    {
        /// <summary>
        /// Section 0x7F7 is 2039, nine above AppTMOrientationCheckX's 0x7EE. Indices 0 and 1 are
        /// the bool flags, and 2 and 3 the float deviations, for elevation and roll in the same
        /// order.
        /// </summary>
        public const int Section = 0x007F7;
        public const int OrientationCheckFaultElevation = 0;       // bool
        public const int OrientationCheckFaultRoll = 1;            // bool
        public const int OrientationFaultElevationDeviation = 2;   // float
        public const int OrientationFaultRollDeviation = 3;        // float
    }

    public static class AppTMOrientationCheckX
    {
        /// <summary>
        /// Section 0x7EE is 2030, with five indices from 0 to 4.
        /// </summary>
        public const int Section = 0x007EE;
        public const int OrientationDetectPitchThreshould = 0;
        public const int OrientationDetectRollThreshould = 1;
        public const int ADCDebugStreamEnable = 2;
        public const int OrientationCheckReferenceElevation = 3;
        public const int OrientationCheckReferenceRoll = 4;
    }

    public static class AppTMOutputPortsX
    {
        /// <summary>
        /// Section 0x7EF is 2031. Indices run 0 to 15 without gaps, and the next free one is 16.
        /// </summary>
        public const int Section = 0x007EF;                                                   // V6.1
        public const int OutputControlTargetList = 0;                                        // V4.0
        public const int OutputControlObjectList = 1;                                         // V4.0
        public const int OutputControlTriggers = 2;                                           // V4.0
        public const int OutputControlStatistics = 3;                                         // V4.0
        public const int OutputControlPVR = 4;                                                // V4.2
        public const int OutputControlQueueLength = 5;                                        // V4.2
        public const int OutputObjectUncertaintyList = 6;                                     // V4.3  - added UncertaintyOutput 
        public const int OutputControlDiagnostic = 7;                                         // V5.1
        public const int OutputControlAlignment = 8;                                          // V5.1
        public const int OutputControlWGS84 = 9;                                              // V5.2
        public const int OutputControlPeakFeatureList = 10;                                   // V5.2
        public const int OutputControlBlnTargetOut = 11;                                      // V6.0
        public const int OutputControlMounting = 12;                                          // V6.0
        public const int OutputControlTriggersCAN = 13;                                       // V6.0
        public const int OutputControlStatisticsCAN = 14;                                     // V6.0
        public const int OutputControlBasicTmObjectList = 15;                                 // V6.1        
    }

    public static class AppTMParamInterfaceX
    {
        /// <summary>
        /// Section 0x7D0 is 2000. Index 0x000B has no name between PRFSetSelect (0x000A) and
        /// TXPowerSelect (0x000C), so an index is not simply a position in this list.
        /// </summary>
        public const int Section = 0x007D0;                     // V6.1
        public const int CANActive = 0x0000;                    // byte: 0 - no; 1 - yes
        public const int RS485Active = 0x0001;                  // byte: 0 - no; 1 - yes
        public const int EthernetActive = 0x0002;               // byte: 0 - no; 1 - yes
        public const int RS485Baudrate = 0x0003;
        /// <summary>
        /// LatGrad with LatFracPart and LonGrad with LonFracPart split each coordinate over two
        /// adjacent indices, 0x0004/0x0005 and 0x0006/0x0007.
        /// </summary>
        public const int WGS84LatGrad = 0x0004;                 // V5.2
        public const int WGS84LatFracPart = 0x0005;             // V5.2
        public const int WGS84LonGrad = 0x0006;                 // V5.2
        public const int WGS84LonFracPart = 0x0007;             // V5.2
        public const int Azimuth = 0x0008;                      // V5.2
        public const int FBSelect4X = 0x0009;                   // V5.0
        public const int PRFSetSelect = 0x000A;                 // V5.0
        public const int TXPowerSelect = 0x000C;                // V5.0
        /// <summary>
        /// This MinCycleDuration is 0x000D (13), while SensorParameter.MinCycleDuration is 3. The
        /// name is the same but the numbering scheme differs.
        /// </summary>
        public const int MinCycleDuration = 0x000D;             // V5.0
        public const int CycleExtensionMode = 0x000E;           // V5.0
        public const int ResetOnError = 0x000F;                 // V5.0
        public const int LogFilterLevels = 0x0010;              // V5.0
        public const int LogFilterCore = 0x0011;                // V5.0
        public const int LogFilterTime = 0x0012;                // V5.0
        public const int LogFilterTimeRange = 0x0013;           // V5.0
        public const int LogFilterService = 0x0014;             // V5.0
        public const int MaxNofTargets = 0x0015;                // V5.0
        public const int TargetValMinRCS = 0x0016;              // V5.0
        public const int MaxRangeSTG = 0x0017;                  // V5.1
        public const int InterferenceBlankedRatio = 0x0018;     // V5.1
        public const int RainThreshold = 0x0019;                // V5.1
        public const int UseStaticIP = 0x001A;                  // V5.1
        public const int TGTValMaxRange = 0x001B;               // V5.1
        public const int RangeGateSelector = 0x001C;            // V5.2
        public const int SideLobeSuppression = 0x001D;          // V5.2
    }

    public static class AppTMParamRDFFilterX
    {
        /// <summary>
        /// Section 0x7EC is 2028. After RDFFilterEnabled at 0, speed range k has its lower limit at
        /// 1 + 2k and its upper limit at 2 + 2k. So range 2 is 5 and 6, and range 4, the last, is 9
        /// and 10.
        /// </summary>
        public const int Section = 0x007EC;                    // V6.1
        public const int RDFFilterEnabled = 0;
        public const int SpeedRangesFilterLowerLimit0 = 1;
        public const int SpeedRangesFilterUpperLimit0 = 2;
        public const int SpeedRangesFilterLowerLimit1 = 3;
        public const int SpeedRangesFilterUpperLimit1 = 4;
        public const int SpeedRangesFilterLowerLimit2 = 5;
        public const int SpeedRangesFilterUpperLimit2 = 6;
        public const int SpeedRangesFilterLowerLimit3 = 7;
        public const int SpeedRangesFilterUpperLimit3 = 8;
        public const int SpeedRangesFilterLowerLimit4 = 9;
        public const int SpeedRangesFilterUpperLimit4 = 10;
    }

    public static class AppTMParamStatisticsX
    {
        /// <summary>
        /// Section 0x7D4 is 2004. Indices run 0x0000 to 0x0029 (0 to 41) without gaps, so the next
        /// free index is 0x002A.
        /// </summary>
        public const int Section = 0x007D4;                   // V7.0
        public const int NofZones = 0x0000;                   // V6.2
        public const int UseStatistics = 0x0001;              // V6.2
        public const int UseTriggers = 0x0002;                // V6.2
        public const int SimulationMode = 0x0003;             // V6.2
        public const int IntervalTime = 0x0004;               // V6.2
        public const int StatisticsFlags = 0x0005;            // V6.2
        public const int ExclusiveCount = 0x0006;             // V6.2
        public const int CountMode = 0x0007;                  // V6.2
        public const int OccupancyMode = 0x0008;              // V6.2
        public const int AVSpeedMode = 0x0009;                // V6.2
        public const int Percent85Mode = 0x000A;              // V6.2
        public const int SimulationNofObjectsLane = 0x000B;   // V6.2
        public const int SimulationNofLanes = 0x000C;         // V6.2
        public const int SimulationLaneWidth = 0x000D;        // V6.2
        public const int SimulationLaneLength = 0x000E;       // V6.2
        public const int SimulationSpeed = 0x000F;            // V6.2
        public const int SimulationHeading = 0x0010;          // V6.2
        public const int SimulationStartX = 0x0011;           // V6.2
        public const int SimulationStartY = 0x0012;           // V6.2
        /// <summary>
        /// Active and failsafe relays each span four consecutive parts: ActiveRelays 0x0013 to
        /// 0x0016 and FailsafeRelays 0x0019 to 0x001C, with FailsafeMode between them at 0x0018.
        /// </summary>
        public const int ActiveRelays_Part1 = 0x0013;         // V6.2
        public const int ActiveRelays_Part2 = 0x0014;         // V6.2
        public const int ActiveRelays_Part3 = 0x0015;         // V6.2
        public const int ActiveRelays_Part4 = 0x0016;         // V6.2
        public const int NofSimulationRelays = 0x0017;        // V6.2
        public const int FailsafeMode = 0x0018;               // V6.2
        public const int FailsafeRelays_Part1 = 0x0019;       // V6.2
        public const int FailsafeRelays_Part2 = 0x001A;       // V6.2
        public const int FailsafeRelays_Part3 = 0x001B;       // V6.2
        public const int FailsafeRelays_Part4 = 0x001C;       // V6.2
        public const int TriggerOutput = 0x001D;              // V6.2
        public const int StatisticsOutput = 0x001E;           // V6.2
        public const int PVROutput = 0x001F;                  // V6.2
        public const int SyncStatistics = 0x0020;             // V7.0
        public const int InterferenceThreshold = 0x0021;      // V8.0
        public const int FailsafeHysteresis = 0x0022;         // V8.0
        public const int InterferenceDelay = 0x0023;          // V8.0
        public const int BlindDelay = 0x0024;                 // V8.0
        public const int QueueDistanceBetween = 0x0025;       // V8.0
        public const int QueueDistanceFirst = 0x0026;         // V8.0
        public const int PollingMode = 0x0027;                // V8.0
        public const int Percent85ModeClasses = 0x0028;       // V8.2
        public const int MaxNofObjInBasicObjList = 0x0029;    // V8.2
    }

    public static class AppTMSimulationX
    {
        /// <summary>
        /// Section 0x7F0 is 2032. Indices run 0x0000 to 0x0030 (0 to 48) without gaps.
        /// </summary>
        public const int Section = 0x007F0;                     // V6.1
        public const int SimulationMode = 0x0000;
        public const int RCubeSimulationMovingTarget = 0x0001;
        public const int RCubeSimulationStatTargetPos = 0x0002;
        public const int RCubeSimulationMovTargetBorder1 = 0x0003;
        public const int RCubeSimulationMovTargetBorder2 = 0x0004;
        public const int RCubeSimulationTargetSpeed = 0x0005;
        public const int RCubeSimulationTargetLevel = 0x0006;
        public const int RCubeSimulationNoiseLevel = 0x0007;
        public const int TargetSimulationNofLanes = 0x0008;
        public const int TargetSimulationTargetsPerLane = 0x0009;
        public const int TargetSimulationLaneIndexPosSpeed = 0x000A;
        public const int TargetSimulationTargetListPortIndex = 0x000B;
        public const int TargetSimulationFirstLanePos = 0x000C;
        public const int TargetSimulationLaneWitdh = 0x000D;
        public const int TargetSimulationLaneLength = 0x000E;
        public const int TargetSimulationSpeedOuterLane = 0x000F;
        public const int TargetSimulationSpeedDeltaLane = 0x0010;
        public const int TargetSimulationNoise = 0x0011;
        public const int TargetSimulationPower_dB = 0x0012;
        public const int TargetSimulationRCS = 0x0013;
        public const int TargetSimulationVarAzAngle = 0x0014;
        public const int TargetSimulationVarElAngle = 0x0015;
        public const int TargetSimulationVarRange = 0x0016;
        public const int TargetSimulationVarSpeed = 0x0017;
        public const int TargetSimulationFlags = 0x0018;
        public const int SimNofLanes = 0x0019;
        public const int SimObjectsPerLane = 0x001A;
        /// <summary>
        /// Per-lane speeds sit at 0x001B + lane for lanes 0 to 7, so lane 3 is 0x001E. Per-lane
        /// classes follow at 0x0023 + lane, so lane 3 is 0x0026. That gives eight lanes, the same
        /// count as SensorParameter.Limits.MaxNofLanes.
        /// </summary>
        public const int SimObjectSpeed_Lane0 = 0x001B;
        public const int SimObjectSpeed_Lane1 = 0x001C;
        public const int SimObjectSpeed_Lane2 = 0x001D;
        public const int SimObjectSpeed_Lane3 = 0x001E;
        public const int SimObjectSpeed_Lane4 = 0x001F;
        public const int SimObjectSpeed_Lane5 = 0x0020;
        public const int SimObjectSpeed_Lane6 = 0x0021;
        public const int SimObjectSpeed_Lane7 = 0x0022;
        public const int SimObjectClass_Lane0 = 0x0023;
        public const int SimObjectClass_Lane1 = 0x0024;
        public const int SimObjectClass_Lane2 = 0x0025;
        public const int SimObjectClass_Lane3 = 0x0026;
        public const int SimObjectClass_Lane4 = 0x0027;
        public const int SimObjectClass_Lane5 = 0x0028;
        public const int SimObjectClass_Lane6 = 0x0029;
        public const int SimObjectClass_Lane7 = 0x002A;
        public const int RelaySimulationMode = 0x002B;
        /// <summary>
        /// ActiveRelays_Part1 to Part4 and NofSimulationRelays reuse names from
        /// AppTMParamStatisticsX, but here they are 0x002C to 0x0030, not 0x0013 to 0x0017.
        /// </summary>
        public const int ActiveRelays_Part1 = 0x002C;
        public const int ActiveRelays_Part2 = 0x002D;
        public const int ActiveRelays_Part3 = 0x002E;
        public const int ActiveRelays_Part4 = 0x002F;
        public const int NofSimulationRelays = 0x0030;
    }

    public static class AppTMStatisticsBinCountX
    {
        /// <summary>
        /// Section 0x7F2 is 2034. Max0 is 128, beside the two indices MinSpeed 0 and MaxSpeed 1,
        /// and AppTMStatisticsCombinedX uses the same Max0 value.
        /// </summary>
        public const int Section = 0x007F2;    // V6.1
        public const int Max0 = 128;
        public const int MinSpeed = 0;
        public const int MaxSpeed = 1;
    }

    public static class AppTMStatisticsCombinedX
    {
        /// <summary>
        /// Section 0x7F1 is 2033, between the simulation section (0x7F0) and the bin count section
        /// (0x7F2). Max0 is 128, and the _A4 and _A7 variants are 32.
        /// </summary>
        public const int Section = 0x007F1;             // V6.1
        public const int Max0 = 128;
        public const int Max0_A4 = 32;
        public const int Max0_A7 = 32;
        /// <summary>
        /// There are eight class codes from 0 to 7. 0 is CombinedClassUndefined, the value an int
        /// field holds before it is assigned.
        /// </summary>
        public const int CombinedClassUndefined = 0;
        public const int CombinedClassPedestrian = 1;
        public const int CombinedClassBike = 2;
        public const int CombinedClassMotorbike = 3;
        public const int CombinedClassCar = 4;
        public const int CombinedClassTransporter = 5;
        public const int CombinedClassShortTruck = 6;
        public const int CombinedClassLongTruck = 7;
    }
}
