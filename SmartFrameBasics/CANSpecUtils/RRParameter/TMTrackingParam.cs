/*
 * Section 2004 constants, Dim 0, naming entry indices in blocks separated by gaps. Tracking
 * control is at 0–1, class biases at 20–30, hold limits at 40–45, and conversions and simulation
 * at 60–80. Polygon usage is at 90–92, vehicle sizes and behavior start at 120, and spline and
 * state settings are at 150–154. Several names share an index, so a switch cannot use both names
 * of such a pair as case labels.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class TMTrackingParam
  {
    public const int Section = 2004;
    public const uint Dim = 0;
    public const int ExecuteTracking = 0;
    public const int TrackingVersion = 1;
    /// <summary>
    /// Shares index 1 with TrackingVersion.
    /// </summary>
    public const int TrackCanStop = 1;
    public const int ClassRestrictionBicycleLane = 20;
    /// <summary>
    /// BiasClass_N sits at 21 + N, so BiasClass_9 is 30.
    /// </summary>
    public const int BiasClass_0 = 21;
    public const int BiasClass_1 = 22;
    public const int BiasClass_2 = 23;
    public const int BiasClass_3 = 24;
    public const int BiasClass_4 = 25;
    public const int BiasClass_5 = 26;
    public const int BiasClass_6 = 27;
    public const int BiasClass_7 = 28;
    public const int BiasClass_8 = 29;
    public const int BiasClass_9 = 30;
    public const int MaxHoldTime = 40;
    public const int MinAgeForHold = 41;
    public const int MinSpeedForHold = 42;
    public const int MinDistanceForHold = 43;
    public const int MinMileageForHold = 44;
    public const int MinSpeedForDeleteOtherTracks = 45;
    public const int ConvertClassesIntoVehicleLength = 60;
    public const int ConvertInvHoldTimeIntoVehicleLength = 61;
    public const int SimulationMode = 62;
    public const int SimNofLanes = 63;
    public const int SimObjectsPerLane = 64;
    /// <summary>
    /// For lanes 0–7, lane speeds sit at 65 + N and lane classes at 73 + N. Lane 3, for example,
    /// gives speed 68 and class 76.
    /// </summary>
    public const int SimObjectSpeed_Lane0 = 65;
    public const int SimObjectSpeed_Lane1 = 66;
    public const int SimObjectSpeed_Lane2 = 67;
    public const int SimObjectSpeed_Lane3 = 68;
    public const int SimObjectSpeed_Lane4 = 69;
    public const int SimObjectSpeed_Lane5 = 70;
    public const int SimObjectSpeed_Lane6 = 71;
    public const int SimObjectSpeed_Lane7 = 72;
    public const int SimObjectClass_Lane0 = 73;
    public const int SimObjectClass_Lane1 = 74;
    public const int SimObjectClass_Lane2 = 75;
    public const int SimObjectClass_Lane3 = 76;
    public const int SimObjectClass_Lane4 = 77;
    public const int SimObjectClass_Lane5 = 78;
    public const int SimObjectClass_Lane6 = 79;
    public const int SimObjectClass_Lane7 = 80;
    public const int ActivePolygons = 90;
    public const int UsageDefaultTrack = 91;
    public const int UsageDefaultTarget = 92;
    public const int MaxVehicleWidth = 120;
    public const int CarWidth = 121;
    public const int TruckWidth = 122;
    public const int CarLength = 123;
    public const int MaxCarLength = 124;
    public const int MaxTruckLength = 125;
    public const int OutputPosition = 126;
    public const int OutputPositionOnSpline = 127;
    public const int BehaviorActive = 128;
    public const int MaxDistTrack2Drone = 129;
    public const int MaxDistActivateDrone = 130;
    /// <summary>
    /// HypoHeading0 to 3 take 131–134, and BehaviorActive through MaxDistActivateDrone take
    /// 128–130. All of these overlap the Length_Class block below.
    /// </summary>
    public const int HypoHeading0 = 131;
    public const int HypoHeading1 = 132;
    public const int HypoHeading2 = 133;
    public const int HypoHeading3 = 134;
    /// <summary>
    /// Length_Class_N is 128 + N, so Length_Class_0 to 6 reuse the indices of BehaviorActive
    /// through HypoHeading3. Length_Class_7, at 135, matches DoNotChangeVehicleLengthThroughHist.
    /// </summary>
    public const int Length_Class_0 = 128;
    public const int Length_Class_1 = 129;
    public const int Length_Class_2 = 130;
    public const int Length_Class_3 = 131;
    public const int Length_Class_4 = 132;
    public const int Length_Class_5 = 133;
    public const int Length_Class_6 = 134;
    public const int Length_Class_7 = 135;
    public const int Length_Class_8 = 136;
    public const int Length_Class_9 = 137;
    public const int DoNotChangeVehicleLengthThroughHist = 135;
    /// <summary>
    /// This second length block is 140 + N for N up to 6 and overlaps no other name.
    /// </summary>
    public const int _Length_Class_0 = 140;
    public const int _Length_Class_1 = 141;
    public const int _Length_Class_2 = 142;
    public const int _Length_Class_3 = 143;
    public const int _Length_Class_4 = 144;
    public const int _Length_Class_5 = 145;
    public const int _Length_Class_6 = 146;
    public const int SplineExtensionsActive = 150;
    public const int StateChangeValueTentativeToConfirmed = 151;
    public const int HypoTRKSpacingControl = 152;
    public const int MinVelocityToAvoidHeldDetection = 153;
    public const int MaxAgeToAvoidHeldDeletion = 154;
  }
}
