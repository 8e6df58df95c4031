/*
 * Section 3049 constants with Max0 of 6, Enable at 0 and Priority at 1.
 */
using System;

namespace SmartFrame.Basic.CANSpecUtils.RRParameter
{
  /// <summary>
  /// Each reference to this class raises a compiler obsolete warning that carries the given
  /// message.
  /// </summary>
  [Obsolete("used intern only")]
  public static class DataStreamManager
  {
    public const int Section = 3049;
    public const uint Dim = 1;
    public const uint Max0 = 6;
    public const int Enable = 0;
    public const int Priority = 1;
  }
}
