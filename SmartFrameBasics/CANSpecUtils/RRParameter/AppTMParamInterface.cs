namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2000 AppTMParamInterface
    /// </summary>
    public static class AppTMParamInterface
    {
        /// <summary>Main type (dimension) of the Info</summary>
        public const int Section = 2000;      // 2000 main type or section id

        /// <summary>
        /// Dimension 0; the indices below address single values.
        /// </summary>
        public const uint Dim = 0;            // Dimension of the parameter
        /// <summary>
        /// Kept so older callers still compile; the major number is read from AppTMStatus.Major
        /// instead.
        /// </summary>
        [System.Obsolete("Use AppTMStatus.Major")]
        public const int TMParamMajor = 0;	// 0

        /// <summary>
        /// Kept so older callers still compile; the minor number is read from AppTMStatus.Minor
        /// instead.
        /// </summary>
        [System.Obsolete("Use AppTMStatus.Minor")]
        public const int TMParamMinor = 1;	// 1

        /// <summary>Activate CAN Bus interface</summary>
        public const int CANActive = 10;

        /// <summary>Activate RS-485 Bus interface</summary>
        public const int RS485Active = 11;

        /// <summary>Activate Ethernet data stream</summary>
        public const int EthernetActive = 12;

        /// <summary>Select RS-485 baud rate</summary>
        public const int RS485Baudrate = 13;

        /// <summary>
        /// X, Y and Z at 50 to 52 are the mounting position; the orientations follow at 53 to 55.
        /// </summary>
        public const int X = 50; // 50

        /// <summary>
        /// Y position index of the mounting group.
        /// </summary>
        public const int Y = 51; // 51

        /// <summary>
        /// Z position index of the mounting group.
        /// </summary>
        public const int Z = 52; // 52

        /// <summary>Value is + 2048 </summary>
        public const int xyOrientation = 53;

        /// <summary>
        /// xz orientation index in the mounting group.
        /// </summary>
        public const int xzOrientation = 54; // 54

        /// <summary>
        /// yz orientation index in the mounting group.
        /// </summary>
        public const int yzOrientation = 55; // 55

        /// <summary>The WGS84 Latitude Grad with a valid range from 0..255</summary>
        public const int WGS84LatGrad = 56;

        /// <summary>The WGS84 Latitude Frac part with a valid range from 0..16777215</summary>
        public const int WGS84LatFracPart = 57;

        /// <summary>The WGS84 Longitude Grad with a valid range from 0..255</summary>
        public const int WGS84LonGrad = 58;

        /// <summary>The WGS84 Longitude Frac part with a valid range from 0..16777215</summary>
        public const int WGS84LonFracPart = 59;

        /// <summary>Value is + 2048 </summary>
        public const int Azimuth = 60;

        /// <summary>
        /// Radar front-end settings begin at 100.
        /// </summary>
        public const int FBSelect4X = 100; // 100

        /// <summary>
        /// When this PRF set selection equals 6, the manual PRF indices 102 and 103 take effect.
        /// </summary>
        public const int PRFSetSelect = 101; // 101

        /// <summary>If PRF Manual (2000:101 = 6) - Select the number of PRFs for the active PRF set, and set the frequency values.</summary>
        public const int PRFSelectManual = 102;

        /// <summary>If PRF Manual (2000:101 = 6) - Select the number of PRFs for the active PRF set, and set the frequency values.</summary>
        public const int PRFManualValue = 103;

        /// <summary>
        /// Transmit power selection; TXPowerOff at 105 switches transmission off.
        /// </summary>
        public const int TXPowerSelect = 104; // 104

        /// <summary>
        /// Transmit power off switch.
        /// </summary>
        public const int TXPowerOff = 105; // 105

        /// <summary>
        /// Minimum cycle duration index.
        /// </summary>
        public const int MinCycleDuration = 106; // 106

        /// <summary>
        /// Shares index 107 with CycleExtensionMode, so both names address the same setting.
        /// </summary>
        public const int EnableInterferenceBlanking = 107; // 107

        /// <summary>
        /// Same index as EnableInterferenceBlanking.
        /// </summary>
        public const int CycleExtensionMode = 107; // 107

        /// <summary>
        /// Enables sensor blind detection.
        /// </summary>
        public const int EnableSBD = 108; // 108

        /// <summary>
        /// Enables rain detection.
        /// </summary>
        public const int EnableRainDetection = 109; // 109

        /// <summary>
        /// Selects the cycle timing type.
        /// </summary>
        public const int CycleTimingType = 110; // 110

        /// <summary>
        /// Integrated device index.
        /// </summary>
        public const int IntegratedDevice = 111; // 111

        /// <summary>
        /// Selects the sensor blind detection mode.
        /// </summary>
        public const int SensorBlindDetectionMode = 112; // 112

        /// <summary>
        /// Diagnostics settings begin at 120.
        /// </summary>
        public const int DiagnosticSensorBlindDetection = 120; // 120

        /// <summary>
        /// Percentage threshold for sensor blind detection diagnostics.
        /// </summary>
        public const int DiagnosticSbdPercentageThreshold = 121; // 121

        /// <summary>
        /// Interference detection diagnostics.
        /// </summary>
        public const int DiagnosticInterferenceDetection = 122; // 122

        /// <summary>
        /// Rain detection diagnostics.
        /// </summary>
        public const int DiagnosticRainDetection = 123; // 123

        /// <summary>
        /// Output control settings begin at 200. Several names from 208 upward share an index, so
        /// one value can stand for more than one name.
        /// </summary>
        public const int OutputControlTargetList = 200; // 200

        /// <summary>
        /// Output control for the object list.
        /// </summary>
        public const int OutputControlObjectList = 201; // 201

        /// <summary>
        /// Output control for triggers.
        /// </summary>
        public const int OutputControlTriggers = 202; // 202

        /// <summary>
        /// Output control for statistics.
        /// </summary>
        public const int OutputControlStatistics = 203; // 203

        /// <summary>
        /// Output control for PVR.
        /// </summary>
        public const int OutputControlPVR = 204; // 204

        /// <summary>
        /// Output control for queue length.
        /// </summary>
        public const int OutputControlQueueLength = 205; // 205

        /// <summary>
        /// Output control for the object uncertainty list.
        /// </summary>
        public const int OutputObjectUncertaintyList = 206; // 206

        /// <summary>
        /// Output control for diagnostics.
        /// </summary>
        public const int OutputControlDiagnostic = 207; // 207

        /// <summary>
        /// Index 208 is shared with OutputControl_WGS84 and OutputControlTrackingControl.
        /// </summary>
        public const int OutputControlAlignment = 208; // 208

        /// <summary>
        /// Index 209 is shared with OutputControlPeakFeatureList.
        /// </summary>
        public const int OutputControlWGS84 = 209; // 209

        /// <summary>
        /// Same index 208 as OutputControlAlignment, not 209 like OutputControlWGS84.
        /// </summary>
        public const int OutputControl_WGS84 = 208; // 208

        /// <summary>
        /// Also 208; it addresses the same setting as OutputControlAlignment.
        /// </summary>
        public const int OutputControlTrackingControl = 208; // 208

        /// <summary>Output control for PeakFeatureList (PFL) message (CAN ONLY!) Note: This message requires an increased CAN baud rate!</summary>
        public const int OutputControlPeakFeatureList = 209; // 209

        /// <summary>
        /// Index 210 is shared with OutputControlTracking.
        /// </summary>
        public const int MaxNofTargets = 210; // 210

        /// <summary>
        /// Index 211 is shared with OutputControlPeakFeat.
        /// </summary>
        public const int MaxNofObjects = 211; // 211

        /// <summary>
        /// Same index as MaxNofTargets.
        /// </summary>
        public const int OutputControlTracking = 210; // 210

        /// <summary>
        /// Same index as MaxNofObjects.
        /// </summary>
        public const int OutputControlPeakFeat = 211; // 211

        /// <summary>
        /// Index 212 is shared with TriggerOutputMode.
        /// </summary>
        public const int OutputControlBlnTargetsOut = 212; // 212

        /// <summary>
        /// Index 213 is shared with StatisticsOutputMode.
        /// </summary>
        public const int OutputControlMounting = 213; // 213

        /// <summary>
        /// Same index as OutputControlBlnTargetsOut.
        /// </summary>
        public const int TriggerOutputMode = 212; // 212

        /// <summary>
        /// Same index as OutputControlMounting.
        /// </summary>
        public const int StatisticsOutputMode = 213; // 213

        /// <summary>
        /// PVR output mode index.
        /// </summary>
        public const int PVROutputMode = 214; // 214

        /// <summary>
        /// Output control for statistics over CAN.
        /// </summary>
        public const int OutputControlStatisticsCAN = 215; // 215

        /// <summary>
        /// Output control for the basic object list.
        /// </summary>
        public const int OutputControlBasicTMObjectList = 216; // 216

        /// <summary>
        /// The trailing underscore tells this 220 apart from MaxNofObjects at 211; it shares 220
        /// with SMSEthernetTarget.
        /// </summary>
        public const int MaxNofObjects_ = 220; // 220

        /// <summary>
        /// Same index as MaxNofObjects_.
        /// </summary>
        public const int SMSEthernetTarget = 220; // 220

        /// <summary>
        /// Mapping of the advanced data stream.
        /// </summary>
        public const int AdvancedDataStreamMapping = 221; // 221

        /// <summary>
        /// Network settings run from 230 to 234.
        /// </summary>
        public const int DHCP_Enabled = 230; // 230

        /// <summary>
        /// Source IP address index.
        /// </summary>
        public const int Source_IP = 231; // 231

        /// <summary>
        /// Source input port index.
        /// </summary>
        public const int Source_InPort = 232; // 232

        /// <summary>
        /// Subnet mask index.
        /// </summary>
        public const int SubnetMask = 233; // 233

        /// <summary>
        /// Gateway index.
        /// </summary>
        public const int Gateway = 234; // 234

        /// <summary>
        /// Index 300 is shared with NofZones; the values are listed in FaultBehaviorModes.
        /// </summary>
        public const int FaultBehaviorMode = 300; // 300

        /// <summary>
        /// Index 310 is shared with Percent85Mode.
        /// </summary>
        public const int SDBThrOffset = 310; // 310

        /// <summary>
        /// Index 311 is shared with SimulationNofObjectsLane.
        /// </summary>
        public const int TargetValidationMinRCS = 311; // 311

        /// <summary>
        /// Indices 300 to 337 are AppTMGeneral indices 0 to 37 plus 300, except that 323 here is
        /// ResetOnError where AppTMGeneral has Reserve2.
        /// </summary>
        public const int NofZones = 300; // 300

        /// <summary>
        /// AppTMGeneral UseStatistics plus 300.
        /// </summary>
        public const int UseStatistics = 301; // 301

        /// <summary>
        /// AppTMGeneral UseTriggers plus 300.
        /// </summary>
        public const int UseTriggers = 302; // 302

        /// <summary>
        /// Also offset by 300: AppTMGeneral SimulationMode is 3, giving 303.
        /// </summary>
        public const int SimulationMode = 303; // 303

        /// <summary>
        /// AppTMGeneral IntervalTime 4 plus 300.
        /// </summary>
        public const int IntervalTime = 304; // 304

        /// <summary>
        /// AppTMGeneral StatisticsFlags plus 300.
        /// </summary>
        public const int StatisticsFlags = 305; // 305

        /// <summary>
        /// AppTMGeneral ExclusiveCount plus 300.
        /// </summary>
        public const int ExclusiveCount = 306; // 306

        /// <summary>
        /// AppTMGeneral CountMode plus 300.
        /// </summary>
        public const int CountMode = 307; // 307

        /// <summary>
        /// AppTMGeneral OccupancyMode plus 300.
        /// </summary>
        public const int OccupancyMode = 308; // 308

        /// <summary>
        /// AppTMGeneral AVSpeedMode plus 300.
        /// </summary>
        public const int AVSpeedMode = 309; // 309

        /// <summary>
        /// AppTMGeneral Percent85Mode plus 300.
        /// </summary>
        public const int Percent85Mode = 310; // 310

        /// <summary>
        /// AppTMGeneral SimulationNofObjectsLane plus 300.
        /// </summary>
        public const int SimulationNofObjectsLane = 311; // 311

        /// <summary>
        /// AppTMGeneral SimulationNofLanes plus 300.
        /// </summary>
        public const int SimulationNofLanes = 312; // 312

        /// <summary>
        /// AppTMGeneral SimulationLaneWidth plus 300.
        /// </summary>
        public const int SimulationLaneWidth = 313; // 313

        /// <summary>
        /// AppTMGeneral SimulationLaneLength plus 300.
        /// </summary>
        public const int SimulationLaneLength = 314; // 314

        /// <summary>
        /// AppTMGeneral SimulationSpeed plus 300.
        /// </summary>
        public const int SimulationSpeed = 315; // 315

        /// <summary>
        /// AppTMGeneral SimulationHeading plus 300.
        /// </summary>
        public const int SimulationHeading = 316; // 316

        /// <summary>
        /// AppTMGeneral SimulationStartX plus 300.
        /// </summary>
        public const int SimulationStartX = 317; // 317

        /// <summary>
        /// AppTMGeneral SimulationStartY plus 300.
        /// </summary>
        public const int SimulationStartY = 318; // 318

        /// <summary>
        /// Lower half of the active relay set; the upper half is at 320.
        /// </summary>
        public const int ActiveRelays_Low = 319; // 319

        /// <summary>
        /// Upper half of the active relay set.
        /// </summary>
        public const int ActiveRelays_High = 320; // 320

        /// <summary>
        /// AppTMGeneral NofSimulationRelays plus 300.
        /// </summary>
        public const int NofSimulationRelays = 321; // 321

        /// <summary>
        /// AppTMGeneral FailsafeMode plus 300.
        /// </summary>
        public const int FailsafeMode = 322; // 322

        /// <summary>
        /// At 323, where AppTMGeneral keeps Reserve2.
        /// </summary>
        public const int ResetOnError = 323; // 323

        /// <summary>
        /// Lower half of the failsafe relay set; the upper half is at 325.
        /// </summary>
        public const int FailsafeRelays_Low = 324; // 324

        /// <summary>
        /// Upper half of the failsafe relay set.
        /// </summary>
        public const int FailsafeRelays_High = 325; // 325

        /// <summary>
        /// AppTMGeneral TriggerOutput plus 300.
        /// </summary>
        public const int TriggerOutput = 326; // 326

        /// <summary>
        /// AppTMGeneral StatisticsOutput plus 300.
        /// </summary>
        public const int StatisticsOutput = 327; // 327

        /// <summary>
        /// AppTMGeneral PVROutput plus 300.
        /// </summary>
        public const int PVROutput = 328; // 328

        /// <summary>
        /// AppTMGeneral SyncStatistics plus 300.
        /// </summary>
        public const int SyncStatistics = 329;         // 329

        /// <summary>
        /// AppTMGeneral InterferenceThreshold plus 300.
        /// </summary>
        public const int InterferenceThreshold = 330;  // 330

        /// <summary>
        /// AppTMGeneral FailsafeHysteresis plus 300.
        /// </summary>
        public const int FailsafeHysteresis = 331;     // 331

        /// <summary>
        /// AppTMGeneral InterferenceDelay plus 300.
        /// </summary>
        public const int InterferenceDelay = 332;      // 332

        /// <summary>
        /// AppTMGeneral BlindDelay plus 300.
        /// </summary>
        public const int BlindDelay = 333;      // 333

        /// <summary>
        /// AppTMGeneral QueueDistanceBetween plus 300.
        /// </summary>
        public const int QueueDistanceBetween = 334;      // 334

        /// <summary>
        /// AppTMGeneral QueueDistanceFirst plus 300.
        /// </summary>
        public const int QueueDistanceFirst = 335;      // 335

        /// <summary>
        /// AppTMGeneral PollingMode plus 300.
        /// </summary>
        public const int PollingMode = 336;      // 336

        /// <summary>
        /// AppTMGeneral Percent85ModeClasses plus 300, the last of the mirrored block.
        /// </summary>
        public const int Percent85ModeClasses = 337;      // 337

        /// <summary>
        /// Log filter settings run from 338 to 342 and have no counterpart in AppTMGeneral.
        /// </summary>
        public const int LogFilterLevels = 338;      // 338

        /// <summary>
        /// Log filter by core.
        /// </summary>
        public const int LogFilterCore = 339;      // 339

        /// <summary>
        /// Log filter by time.
        /// </summary>
        public const int LogFilterTime = 340;      // 340

        /// <summary>
        /// Log filter time range.
        /// </summary>
        public const int LogFilterTimeRange = 341;      // 341

        /// <summary>
        /// Log filter by service.
        /// </summary>
        public const int LogFilterService = 342;      // 342

        /// <summary>
        /// Speed range filters come in lower and upper pairs for ranges 0 to 4, from 343 to 352.
        /// </summary>
        public const int SpeedRangesFilterLowerLimit0 = 343;      // 343

        /// <summary>
        /// Upper limit of speed range 0.
        /// </summary>
        public const int SpeedRangesFilterUpperLimit0 = 344;      // 344

        /// <summary>
        /// Lower limit of speed range 1.
        /// </summary>
        public const int SpeedRangesFilterLowerLimit1 = 345;      // 345

        /// <summary>
        /// Upper limit of speed range 1.
        /// </summary>
        public const int SpeedRangesFilterUpperLimit1 = 346;      // 346

        /// <summary>
        /// Lower limit of speed range 2.
        /// </summary>
        public const int SpeedRangesFilterLowerLimit2 = 347;      // 347

        /// <summary>
        /// Upper limit of speed range 2.
        /// </summary>
        public const int SpeedRangesFilterUpperLimit2 = 348;      // 348

        /// <summary>
        /// Lower limit of speed range 3.
        /// </summary>
        public const int SpeedRangesFilterLowerLimit3 = 349;      // 349

        /// <summary>
        /// Upper limit of speed range 3.
        /// </summary>
        public const int SpeedRangesFilterUpperLimit3 = 350;      // 350

        /// <summary>
        /// Lower limit of speed range 4.
        /// </summary>
        public const int SpeedRangesFilterLowerLimit4 = 351;      // 351

        /// <summary>
        /// Upper limit of speed range 4.
        /// </summary>
        public const int SpeedRangesFilterUpperLimit4 = 352;      // 352

        /// <summary>
        /// Operation mode index; it replaces RCubeSimulationOn.
        /// </summary>
        public const int OperationMode = 353;      // 353

        /// <summary>
        /// Index 354 is shared with the obsolete RCubeSimulationOn.
        /// </summary>
        public const int SatelliteMode = 354;      // 354

        /// <summary>
        /// Kept for older callers; OperationMode at 353 replaces it.
        /// </summary>
        [System.Obsolete("Use OperationMode(PNo==353) instead")]
        public const int RCubeSimulationOn = 354;      // 354

        /// <summary>
        /// RCube simulation settings run from 355 to 361.
        /// </summary>
        public const int RCubeSimulationMovingTarget = 355;      // 355

        /// <summary>
        /// Position of the static target in the RCube simulation.
        /// </summary>
        public const int RCubeSimulationStatTargetPos = 356;      // 356

        /// <summary>
        /// First border of the moving target in the RCube simulation.
        /// </summary>
        public const int RCubeSimulationMovTargetBorder1 = 357;      // 357

        /// <summary>
        /// Second border of the moving target in the RCube simulation.
        /// </summary>
        public const int RCubeSimulationMovTargetBorder2 = 358;      // 358

        /// <summary>
        /// Target speed in the RCube simulation.
        /// </summary>
        public const int RCubeSimulationTargetSpeed = 359;      // 359

        /// <summary>
        /// Target level in the RCube simulation.
        /// </summary>
        public const int RCubeSimulationTargetLevel = 360;      // 360

        /// <summary>
        /// Noise level in the RCube simulation.
        /// </summary>
        public const int RCubeSimulationNoiseLevel = 361;      // 361

        /// <summary>
        /// Target simulation settings run from 362 to 378.
        /// </summary>
        public const int TargetSimulationNofLanes = 362;      // 362

        /// <summary>
        /// Number of targets per lane in the target simulation.
        /// </summary>
        public const int TargetSimulationTargetsPerLane = 363;      // 363

        /// <summary>
        /// Lane index, position and speed in the target simulation.
        /// </summary>
        public const int TargetSimulationLaneIndexPosSpeed = 364;      // 364

        /// <summary>
        /// Port index of the target list in the target simulation.
        /// </summary>
        public const int TargetSimulationTargetListPortIndex = 365;      // 365

        /// <summary>
        /// Position of the first lane.
        /// </summary>
        public const int TargetSimulationFirstLanePos = 366;      // 366

        /// <summary>
        /// Lane width in the target simulation.
        /// </summary>
        public const int TargetSimulationLaneWitdh = 367;      // 367

        /// <summary>
        /// Lane length in the target simulation.
        /// </summary>
        public const int TargetSimulationLaneLength = 368;      // 368

        /// <summary>
        /// Speed on the outer lane.
        /// </summary>
        public const int TargetSimulationSpeedOuterLane = 369;      // 369

        /// <summary>
        /// Speed change from lane to lane.
        /// </summary>
        public const int TargetSimulationSpeedDeltaLane = 370;      // 370

        /// <summary>
        /// Noise in the target simulation.
        /// </summary>
        public const int TargetSimulationNoise = 371;      // 371

        /// <summary>
        /// Power in dB in the target simulation.
        /// </summary>
        public const int TargetSimulationPower_dB = 372;      // 372

        /// <summary>
        /// RCS in the target simulation.
        /// </summary>
        public const int TargetSimulationRCS = 373;      // 373

        /// <summary>
        /// Azimuth angle variance in the target simulation.
        /// </summary>
        public const int TargetSimulationVarAzAngle = 374;      // 374

        /// <summary>
        /// Elevation angle variance in the target simulation.
        /// </summary>
        public const int TargetSimulationVarElAngle = 375;      // 375

        /// <summary>
        /// Range variance in the target simulation.
        /// </summary>
        public const int TargetSimulationVarRange = 376;      // 376

        /// <summary>
        /// Speed variance in the target simulation.
        /// </summary>
        public const int TargetSimulationVarSpeed = 377;      // 377

        /// <summary>
        /// Flags of the target simulation, the last of the 362 to 378 block.
        /// </summary>
        public const int TargetSimulationFlags = 378;      // 378

        // EyeQ 1.7 Parameter

        public const int InterferenceBlankedRampsRatio = 379; // 379

        // EyeQ 1.8 Parameter

        public const int AcquisitionSyncActive = 380; // 380

        /// <summary>
        /// Indices 380 to 384 cover the same settings as AcquisitionSyncParameter 0 to 4 plus 380.
        /// </summary>
        public const int DurationOfTimeslot = 381; // 381

        /// <summary>
        /// AcquisitionSyncParameter SchedulingLength plus 380.
        /// </summary>
        public const int SchedulingLength = 382; // 382

        /// <summary>
        /// AcquisitionSyncParameter WaveformConfigActive plus 380.
        /// </summary>
        public const int WaveformConfigActive = 383; // 383

        /// <summary>
        /// AcquisitionSyncParameter NofTimeslots plus 380.
        /// </summary>
        public const int NOFConfiguredTimeslots = 384; // 384

        // EyeQ 1.7 Parameter

        public const int MaxNofTargetsV701 = 385; // 385

        /// <summary>
        /// Minimum RCS for target validation at 386, not TargetValidationMinRCS at 311.
        /// </summary>
        public const int TargetValMinRCS = 386; // 386

        /// <summary>
        /// Maximum range index at 387.
        /// </summary>
        public const int MaxRangeSTG = 387; // 387

        /// <summary>
        /// Ratio of interference-blanked data at 388, not InterferenceBlankedRampsRatio at 379.
        /// </summary>
        public const int InterferenceBlankedRatio = 388;

        /// <summary>
        /// Rain threshold index.
        /// </summary>
        public const int RainThreshold = 389;

        /// <summary>
        /// Static IP or DHCP switch; DHCP_Enabled at 230 also covers DHCP.
        /// </summary>
        public const int UseStaticIP = 390; // Use static IP address (if zero use DHCP)

        /// <summary>
        /// Maximum target range index.
        /// </summary>
        public const int TGTValMaxRange = 391; // Maximum Target Range [m]

        /// <summary>OBSOLETE</summary>
        public const int SimulationObjectOn = 400; // 400
        /// <summary>OBSOLETE</summary>
        public const int SimObjectNofLanes = 401; // 401
        /// <summary>OBSOLETE</summary>
        public const int SimNofObjectsPerLane = 402; // 402

        /// <summary>OBSOLETE</summary>
        public const int SimulationTargetOn = 410; // 410
        /// <summary>OBSOLETE</summary>
        public const int SimTargetNofLanes = 411; // 411
        /// <summary>OBSOLETE</summary>
        public const int SimTargetsPerLane = 412; // 412

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_On = 430; // 430

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_MovingTarget = 431;// 431

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_StatTargetPos = 432;// 432

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_MovTargetBorder1 = 433;// 433

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_MovTargetBorder2 = 434;// 434

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_TargetSpeed = 435;// 435

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_TargetLevel = 436;// 436

        /// <summary>OBSOLETE</summary>
        public const int RCubeSimulation11_NoiseLevel = 437;// 437

        /// <summary>OBSOLETE</summary>
        public const int RelaySimulationMode = 440;// 440

        /// <summary>OBSOLETE</summary>
        public const int RelaySim1_1_32 = 441;// 441

        /// <summary>OBSOLETE</summary>
        public const int RelaySim1_33_64 = 442;// 442

        /// <summary>OBSOLETE</summary>
        public const int RelaySim2_NofRelays = 443;// 443

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_Active = 450;// 450

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_LowerLimit1 = 451;// 451

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_UpperLimit1 = 452;// 452

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_LowerLimit2 = 453;// 453

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_UpperLimit2 = 454;// 454

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_LowerLimit3 = 455;// 455

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_UpperLimit3 = 456;// 456

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_LowerLimit4 = 457;// 457

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_UpperLimit4 = 458;// 458

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_LowerLimit5 = 459;// 459

        /// <summary>OBSOLETE</summary>
        public const int SpeedRangesFilter11_UpperLimit5 = 460;// 460

        /// <summary>OBSOLETE</summary>
        public const int OrientationDetectPitchThreshould = 461;

        /// <summary>OBSOLETE</summary>
        public const int OrientationDetectRollThreshould = 462;

        /// <summary>Enable TOM Streaming on Backdoor Interface (Debug functionality)</summary>
        public const int ADCDebugStreamEnable = 463;

        /// <summary>
        /// Index 463 is shared with ADCDebugStreamEnable.
        /// </summary>
        public const int OrientationFaultDetActive = 463;

        /// <summary>Reference elevation for orientation fault detection </summary>
        public const int OrientationFaultElevationReference = 464;

        /// <summary>Reference roll angle for orientation fault detection</summary>
        public const int OrientationFaultRollReference = 465;

        /// <summary> Offset for Detection Threshold (opt 1=>-60dB; opt 2=>-65dB; opt 3=>-70dB; opt 4=>-75dB) </summary>
        public const int SBDThresholdOffset_ = 466;

        /// <summary> Offset for Detection Threshold (opt 1=>-60dB; opt 2=>-65dB; opt 3=>-70dB; opt 4=>-75dB) </summary>
        public const int SBDThresholdOffset = 464;

        /// <summary>Reference elevation for orientation fault detection </summary>
        public const int OrientationCheckReferenceElevation = 464;

        /// <summary>Reference roll angle for orientation fault detection</summary>
        public const int OrientationCheckReferenceRoll = 465;

        /// <summary>Range Gate Selector, 0 = Extended, 1 = Normal</summary>
        public const int RangeGateSelector = 466;

        // EyeQ 3 Parameter Filter Parameter

        /// <summary>Activate Ghost filter, off for now in evaluation phase</summary>
        public const int GhostFilterEnable = 500;

        /// <summary>Activate ignoring of uncertainty for counting phantoms, off for now in evaluation phase</summary>
        public const int GhostFilterIgnoreCounting = 501;

        /// <summary>Max number of tracks with phantom status </summary>
        public const int GhostFilterMaxNofGhosts = 502;

        /// <summary>Width and height add on of bounding box for test in/out Zone </summary>
        public const int GhostFilterExtendObjLength = 503;

        /// <summary>min. speed for ghost filtering </summary>
        public const int GhostFilterMinSpeed = 504;

        /// <summary>max speed tolerance for ghost filtering (in %)</summary>
        public const int GhostFilterMaxSpeedTolerance = 505;

        /// <summary>max safety dist factor for dual-lane-ghost-filtering </summary>
        public const int GhostFilterMaxSafetyDistFactor = 506;

        /// <summary>max distance between Ghost car and dual-lane ghost </summary>
        public const int GhostFilterAdjacentDistanceFactor = 507;

        /// <summary>min. truck length for ghost filtering and truck &lt;-&gt; car door corner filtering</summary>
        public const int GhostFilterMinTruckLength = 508;

        /// <summary>
        /// Fault Behavior Modes,
        /// stop: No transmission of detection data,
        /// reset: Automatic restart of sensor after a certain delay.
        /// </summary>
        public enum FaultBehaviorModes
        {
            /// <summary>
            /// Value of FaultBehaviorMode that stops the sending of detection data.
            /// </summary>
            Stop = 0,
            /// <summary>
            /// Value of FaultBehaviorMode that restarts the sensor after a delay.
            /// </summary>
            Reset = 1
        };
    }
}
