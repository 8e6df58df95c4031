/*
 * Section 211 constants, Dim 0, naming ninety-seven entry indices that run from 0 to 96 with no
 * gaps or repeats. They are public const values, so callers embed the numbers at compile time.
 * Renumbering an entry therefore means rebuilding every assembly that reads it. Related names sit
 * next to each other, such as the HypoHeading entries, gate factors, init limits, mileage
 * thresholds, HeadingCorr limits and the Safety values.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class TrackingProcessParam
  {
    public const int Section = 211;
    public const uint Dim = 0;
    public const int Flags = 0;
    public const int ValidiyRangeMinZ = 1;
    public const int ValidiyRangeMaxZ = 2;
    public const int HypoHeading0 = 3;
    public const int HypoHeading1 = 4;
    public const int HypoHeading2 = 5;
    public const int HypoHeading3 = 6;
    /// <summary>
    /// HypoHeadingSigmaN is HypoHeadingN plus 4, so sigma 2 is at 9 and heading 2 at 5.
    /// </summary>
    public const int HypoHeadingSigma0 = 7;
    public const int HypoHeadingSigma1 = 8;
    public const int HypoHeadingSigma2 = 9;
    public const int HypoHeadingSigma3 = 10;
    public const int GateFactorRange = 11;
    public const int GateFactorSpeed = 12;
    public const int TrackTransmitUnconfirmed = 13;
    public const int UsageMinAge = 14;
    /// <summary>
    /// The PT and VT init limits each pair a stationary count with a moving count, at 15–16 and
    /// 17–18.
    /// </summary>
    public const int PTInitMaxNofStatTargets = 15;
    public const int PTInitMaxNofMovingTargets = 16;
    public const int VTInitMaxNofStatTargets = 17;
    public const int VTInitMaxNofMovingTargets = 18;
    public const int StatContoursMaxNof = 19;
    public const int UseDummyHypoForStat = 20;
    public const int InnoMaxHeadingChange = 21;
    public const int MileageFilterValue = 22;
    public const int MileageRatioThreshold = 23;
    public const int MileageQuerThreshold = 24;
    public const int HoldMaxSpeed = 25;
    public const int PushSpeedFront = 26;
    public const int PushSpeedWithin = 27;
    /// <summary>
    /// The TPReserve entries occupy 28–30, 50–53 and 58, so every index from 0 to 96 carries a
    /// name. TPReserve7 sits between MirroredTrackSpeedGate and MirroredTrackAngleGate.
    /// </summary>
    public const int TPReserve0 = 28;
    public const int TPReserve1 = 29;
    public const int TPReserve2 = 30;
    public const int HeadingDiffThrEgoLaneHist = 31;
    public const int HeadingDiffThrHypoAxes = 32;
    public const int HeadingDiffThrSpline = 33;
    public const int RangeSFactorDistUncertainty = 34;
    public const int SpeedSFactorDistUncertainty = 35;
    public const int AzSFactorDistUncertainty = 36;
    public const int ParallelTracksMaxAngleDiff = 37;
    /// <summary>
    /// NeighborTracksMaxDistSquare at 38 is separate from the NeighborMaxDistCross and
    /// NeighborMaxDistLong pair at 43–44.
    /// </summary>
    public const int NeighborTracksMaxDistSquare = 38;
    public const int HeadingCorrMaxDiff = 39;
    public const int HeadingCorrMaxDistLong = 40;
    public const int HeadingCorrMaxDistCross = 41;
    public const int HeadingCorrMaxSpeedDiff = 42;
    public const int NeighborMaxDistCross = 43;
    public const int NeighborMaxDistLong = 44;
    public const int ExclusionThr = 45;
    public const int CurveRadiusInvMin = 46;
    public const int StatTargetMaxRange = 47;
    public const int TotalScoreMin = 48;
    public const int SensorScoreMin = 49;
    public const int TPReserve3 = 50;
    public const int TPReserve4 = 51;
    public const int TPReserve5 = 52;
    public const int TPReserve6 = 53;
    public const int StatObjectTransmitMaxRange = 54;
    public const int StatObjectSpeedThr = 55;
    public const int Time2LeaveArea = 56;
    public const int MirroredTrackSpeedGate = 57;
    public const int TPReserve7 = 58;
    public const int MirroredTrackAngleGate = 59;
    public const int HeadingEgoVMinEgoSpeed = 60;
    public const int HeadingEgoVMinSpeed = 61;
    public const int HeadingEgoVMaxX = 62;
    public const int HeadingEgoVMaxY = 63;
    public const int HeadingEgoVMaxTrackHeading = 64;
    public const int LowTrafficInconsideration = 65;
    public const int SpeedGateRangeKalman = 66;
    public const int SpeedGateLengthEst = 67;
    public const int TrackTransmitFlags = 68;
    public const int HeadingCorrSplineDistThr = 69;
    public const int HeadingSigmaSpline = 70;
    public const int HeadingSigmaRadial = 71;
    public const int TrackGRMaxDistance = 72;
    public const int TargetProMeasLine = 73;
    public const int ConfirmedMinSpeed = 74;
    public const int NoMatchMinSensorScore = 75;
    public const int TruckMaxSpeed = 76;
    public const int BicyclePedRangeGateFactor = 77;
    public const int SafetyDistOn = 78;
    public const int PedMaxSpeed = 79;
    public const int BicycleMaxSpeed = 80;
    public const int BicycleSplineDistThr = 81;
    public const int MultiTracksMaxNof = 82;
    public const int TrackInitDSplineDistThr = 83;
    public const int InitCheckTimePredictBack = 84;
    public const int InitCheckTimePredictForward = 85;
    public const int InitMaxDetP = 86;
    /// <summary>
    /// The Safety distances and speeds occupy 87–91, while SafetyDistOn stands apart at 78.
    /// </summary>
    public const int SafetyEndDist = 87;
    public const int SafetyInitDist = 88;
    public const int SafetyDistInbetween = 89;
    public const int SafetySpeedInbetween = 90;
    public const int SafetyEndSpeed = 91;
    public const int BeamLeavingDist = 92;
    public const int BeamLeavingDetP = 93;
    public const int MinAgeSpeedGateFactor = 94;
    public const int MirroredTrackMaxHeading = 95;
    public const int LowPassFilterZ = 96;
  }
}
