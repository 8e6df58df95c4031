/*
 * Section 249 constants naming nineteen entry indices from 0 to 18, plus a bit-flag enum whose
 * members each take one distinct bit.
 */
using System;

namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class HypoHoldParam
  {
    public const int Section = 249;
    public const uint Dim = 0;
    public const int MaxHoldTime = 0;
    public const int MaxWaitCycles = 1;
    public const int HoldReserve = 2;
    public const int HoldSpeedUpdate = 3;
    public const int HoldMaxStartFrom = 4;
    public const int MaxDistLong = 5;
    public const int MaxDistLat = 6;
    public const int HoldMinAge = 7;
    public const int Flags = 8;
    public const int HoldMinSpeed = 9;
    public const int HoldMinDist = 10;
    public const int StopLineGuard = 11;
    public const int HoldHeadingDiff = 12;
    public const int HoldMinMileage = 13;
    public const int HoldFollowerMaxSpeed2Hold = 14;
    public const int HoldFollowerMaxDist = 15;
    public const int HoldDeceleration = 16;
    public const int HoldFollowerMaxWC2Start = 17;
    public const int HoldSideCosPhi = 18;

    /// <summary>
    /// The Flags attribute and the power-of-two values let members be combined with bitwise OR. For
    /// example, CLASS0_CAN_HOLD | CLASS1_CAN_HOLD gives 4 + 8 = 12, and ToString then lists both
    /// names.
    /// </summary>
    [Flags]
    internal enum ControlFlags : uint
    {
      HELD_TRACS_2_SUSPENDED = 1,
      UNDEF_CLASS_CAN_HOLD = 2,
      CLASS0_CAN_HOLD = 4,
      CLASS1_CAN_HOLD = 8,
      CLASS2_CAN_HOLD = 16, // 0x00000010
      CLASS3_CAN_HOLD = 32, // 0x00000020
      CLASS4_CAN_HOLD = 64, // 0x00000040
      CLASS5_CAN_HOLD = 128, // 0x00000080
      OPP_TARGET_ASS_2_HELD_TRACK = 256, // 0x00000100
    }
  }
}
