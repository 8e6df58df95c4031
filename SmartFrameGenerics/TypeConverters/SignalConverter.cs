/*
 * Renders an interpreted signal as display text from a three-part multi-binding: the signal, a
 * bool hex flag and a rounding place given as an int or a string. Strings pass through, time-like
 * signals become durations, hex-capable values use the hex converter when the flag is set, floats
 * and doubles can be rounded, and all others use ToString. Missing or wrongly typed inputs yield
 * ValueNotSetSubstitute.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.Generic.TypeConverters
{
  public class SignalConverter : IMultiValueConverter
  {
    public string ValueNotSetSubstitute { get; set; } = "-";

    private HexTypeConverter HexConverter { get; set; } = new HexTypeConverter();
    private static readonly string TimeWithDaysWithMilliseconds = @"d\:hh\:mm\:ss\.fff";
    private static readonly string TimeWithoutDaysWithMilliseconds = @"hh\:mm\:ss\.fff";
    private static readonly string TimeWithDaysWithoutMilliseconds = @"d\:hh\:mm\:ss";
    private static readonly string TimeWithoutDaysWithoutMilliseconds = @"hh\:mm\:ss";

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values == null || values.Length < 3)
        return ValueNotSetSubstitute;
      
      if (values[0] is IInterpretedSignal inter && values[1] is bool)
      {
        if (values[2] is int || values[2] is string) // Rounding place
        {
          IInterpretedSignal signal = values[0] as IInterpretedSignal;
          bool isHex = (bool)values[1];
          // Both branches overwrite this value. A string that fails to parse leaves 0 from
          // TryParse, which rounds to whole numbers, while a negative place turns rounding off.
          int roundingPlace = -1;
          if (values[2] is int)
          {
            roundingPlace = (int)values[2];
          }
          else
          {
            Int32.TryParse(values[2].ToString(), out roundingPlace);
          }

          if (signal.Value is string)
            return signal.Value;
          
          string name = signal.Name;

          // A signal in s or ms always counts as time, even when its name does not mention time.
          if (ConvertTimeUnit(signal.DataUnit) || (name != null && ParseUtil.ContainsAny(name.ToLower(), new string[] { "time", "zeit" })))
          {
            float t = System.Convert.ToSingle(signal.Value);
            long milliseconds = 0;
            switch (signal.DataUnit)
            {
              case DataUnit._s:
                // 3725 s becomes 3725000 ms and prints "01:02:05".
                t *= 1000;
                break;
              case DataUnit._ms:
                milliseconds = System.Convert.ToInt64(t);
                break;
            }

            if (t <= long.MaxValue && t >= -long.MaxValue)
              milliseconds = System.Convert.ToInt64(t);

            var time = new TimeSpan(TimeSpan.TicksPerMillisecond * milliseconds);

            return time.ToString(time.Days > 0 ?
              (signal.DataUnit == DataUnit._ms ? TimeWithDaysWithMilliseconds : TimeWithDaysWithoutMilliseconds)
              : (signal.DataUnit == DataUnit._ms ? TimeWithoutDaysWithMilliseconds : TimeWithoutDaysWithoutMilliseconds));
          }
          // The type check sends values the hex converter cannot take to the rounding or ToString
          // paths.
          if (isHex && HexConverter.CanConvertFrom(signal.Value.GetType()))
          {
            return HexConverter.Convert(signal.Value, targetType, parameter, culture);
          }
          // With AwayFromZero, 2.5 at place 0 gives "3" and -2.5 gives "-3", formatted in the
          // current culture.
          if ((signal.Value is float || signal.Value is double) && roundingPlace >= 0)
          {
            // only if we wanted float, double
            return Math.Round(System.Convert.ToDouble(signal.Value), roundingPlace, MidpointRounding.AwayFromZero).ToString();
          }
          return signal.Value.ToString();
        }
      }
      return ValueNotSetSubstitute;
    }

    private bool ConvertTimeUnit(DataUnit unit)
    {
      return unit == DataUnit._ms || unit == DataUnit._s;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new InvalidOperationException("Cannot convert back to IInterpretedSignal");
    }
  }
}
