/*
 * Section 246 constants naming entry indices 0 to 26 without gaps. An internal bit-flag enum adds
 * twelve single-bit members, from 1 to 2048.
 */
using System;

namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  public static class HypoSpacingParam
  {
    public const int Section = 246;
    public const uint Dim = 0;
    public const int Flags = 0;
    /// <summary>
    /// PT and VT entries follow the same triple of width offset, minimum length and maximum length,
    /// at 1–3 and 4–6. GRTSensWidthOff at 7 has no length pair.
    /// </summary>
    public const int PTSensWidthOff = 1;
    public const int PTSensMinLength = 2;
    public const int PTSensMaxLength = 3;
    public const int VTSensWidthOff = 4;
    public const int VTSensMinLength = 5;
    public const int VTSensMaxLength = 6;
    public const int GRTSensWidthOff = 7;
    public const int HoldMaxSpeed = 8;
    public const int PT_MinLength = 9;
    public const int PT_MinWidth = 10; // 0x0000000A
    public const int OverrunFactorLength = 11; // 0x0000000B
    public const int OverrunFactorWidth = 12; // 0x0000000C
    public const int InnovationMin = 13; // 0x0000000D
    public const int InnovationMax = 14; // 0x0000000E
    public const int HeadingDiffCrossing = 15; // 0x0000000F
    public const int HeadingDiffOncoming = 16; // 0x00000010
    public const int MergeSpeedDiff = 17; // 0x00000011
    public const int VarianceMin = 18; // 0x00000012
    public const int VarianceFactor = 19; // 0x00000013
    public const int MinSpeedForMaxSens = 20; // 0x00000014
    public const int HSReserve = 21; // 0x00000015
    public const int EgoFrontPosX = 22; // 0x00000016
    public const int EgoFrontPosY = 23; // 0x00000017
    public const int EgoFrontLength = 24; // 0x00000018
    public const int EgoWidth = 25; // 0x00000019
    public const int MinSpeedForFastTrack = 26; // 0x0000001A

    /// <summary>
    /// Each member is a distinct power of two, so any mix fits in the uint without overlap.
    /// HTS_POINT_TRACKS | HTS_VEHICLES | HTS_GUARDRAIL gives 1 + 2 + 4 = 7. A single bit is tested
    /// with a mask such as (value &amp; MOVE_ONCOMING) != 0.
    /// </summary>
    [Flags]
    internal enum ControlFlags : uint
    {
      HTS_POINT_TRACKS = 1,
      HTS_VEHICLES = 2,
      HTS_GUARDRAIL = 4,
      HTS_EGO_TRACKS = 8,
      DELETE_UNCERTAIN_TRACKS = 16, // 0x00000010
      IGNORE_ONCOMING = 32, // 0x00000020
      DELETE_HELD_TRACKS = 64, // 0x00000040
      MOVE_ONCOMING = 128, // 0x00000080
      MOVE_CROSSING = 256, // 0x00000100
      MOVE_SAME_DIR = 512, // 0x00000200
      DELETE_SIMILAR_SPEED = 1024, // 0x00000400
      DELETE_LEADING_INTURN = 2048, // 0x00000800
    }
  }
}
