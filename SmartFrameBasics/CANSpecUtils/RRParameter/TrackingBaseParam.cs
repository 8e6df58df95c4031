/*
 * Section 201 constants naming entry indices 0 to 24 without gaps, plus an internal bit-flag enum
 * with four single-bit members.
 */
using System;

namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class TrackingBaseParam
  {
    public const int Section = 201;
    public const uint Dim = 0;
    /// <summary>
    /// The MR_ entries form a block at 0–6, with MR_MinSpeed apart at 20.
    /// </summary>
    public const int MR_ActiveFlags = 0;
    public const int MR_Nof = 1;
    public const int MR_MinRange = 2;
    public const int MR_MaxRange = 3;
    public const int MR_RangeFactor = 4;
    public const int MR_SpeedFactor = 5;
    public const int MR_Action = 6;
    public const int ExpectedHPHeight = 7;
    public const int RTI_RCS_Min_Ingate = 8;
    public const int RTI_RCS_Min_Outgate = 9;
    public const int RTI_RCS_Min_Direct = 10;
    public const int RTI_RCS_Min = 11;
    public const int RCS_Reserve = 12;
    public const int EnvReflection_T1 = 13;
    public const int EnvReflection_T2 = 14;
    public const int EnvReflection_T3 = 15;
    public const int TR_Version = 16;
    public const int TR_Execute = 17;
    public const int Reflection_DV_Threshold = 18;
    public const int IgnoreMRTargets = 19;
    public const int MR_MinSpeed = 20;
    public const int StationaryDet_MaxSpeed = 21;
    public const int ExtReflection_MinRCS = 22;
    public const int ExtReflection_MinRFFTPotential = 23;
    public const int ExtReflection_MinVFFTPotential = 24;

    /// <summary>
    /// The values 1, 2, 4 and 8 are distinct bits, so any combination fits in the low four bits.
    /// For example, MR_SENSOR_TARGET | IGNORE_RFMR gives 9. Being internal, the enum is not visible
    /// outside this assembly.
    /// </summary>
    [Flags]
    internal enum ActiveFlags : uint
    {
      MR_SENSOR_TARGET = 1,
      MR_SENSOR_SURROUNDING_TARGET = 2,
      MR_SENSOR_TRUCK_TARGET = 4,
      IGNORE_RFMR = 8,
    }
  }
}
