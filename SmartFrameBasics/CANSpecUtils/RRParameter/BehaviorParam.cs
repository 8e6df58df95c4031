/*
 * Section 99 constants, Dim 0, naming twenty entry indices that run from 0 to 19 without gaps.
 */
namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class BehaviorParam
  {
    /// <summary>
    /// These are public const values, so each assembly that uses them copies the number in at
    /// compile time. A changed number takes effect in a caller only after that caller is rebuilt.
    /// </summary>
    public const int Section = 99;
    public const uint Dim = 0;
    public const int Active = 0;
    public const int CheckInterval_Drone = 1;
    public const int CheckInterval_Track = 2;
    public const int Drone_MaxDist_ToBecome = 3;
    public const int Drone_MaxDist = 4;
    public const int Drone_MaxDist_ToSpline = 5;
    public const int Drone_MinSplineRadius = 6;
    public const int UseStopLine = 7;
    public const int Drone_MinMileage = 8;
    public const int Drone_MinSpeed = 9;
    public const int Drone_MinAge = 10;
    public const int Drone_MinSpeedForSpline = 11;
    public const int FollowerDrone_MinDist = 12;
    public const int Follower_TimeDiff = 13;
    public const int Follower_MaxAcc = 14;
    public const int Track_MaxHoldTime = 15;
    public const int ActiveModels = 16;
    public const int StopObjInFOV_ROffset = 17;
    public const int DroneInFOV_ElCorr = 18;
    public const int StrictHoldConditions = 19;
  }
}
