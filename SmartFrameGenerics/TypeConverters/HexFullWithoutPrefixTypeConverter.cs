/*
 * Pads each integer to the full hex digit count of its width with no prefix, so byte 10 gives "0A"
 * and Int32 10 gives "0000000A"; every other type uses the base format.
 */
using System;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Util;

namespace SmartFrame.Generic.TypeConverters
{
  public class HexFullWithoutPrefixTypeConverter : HexTypeConverter
  {
    protected override string hexFormat(Type t)
    {
      if (t == typeof(byte))
        return "{0:X02}";
      else if (t == typeof(UInt16) || t == typeof(Int16))
        return "{0:X04}";
      else if (t == typeof(UInt32) || t == typeof(Int32))
        return "{0:X08}";
      else if (t == typeof(UInt64) || t == typeof(Int64))
        return "{0:X016}";
      else return base.hexFormat(t);
    }
  }
}
