/*
 * Formats an interpreted signal as display text from a multi-binding where values[0] is the signal
 * and values[1] a label. String values pass through unchanged. A label containing "time" or "zeit"
 * turns the number into a duration. Other values go to the hex converter or plain ToString,
 * depending on IsHexConversionEnabled, and any other input or target yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Util;

namespace SmartFrame.Generic.TypeConverters
{
  public class InterpretedDataConverter : IMultiValueConverter
  {
    public bool IsHexConversionEnabled { get; set; } = true;

    private static readonly string TimeWithDaysWithMilliseconds = @"d\:hh\:mm\:ss\.fff";
    private static readonly string TimeWithoutDaysWithMilliseconds = @"hh\:mm\:ss\.fff";
    private static readonly string TimeWithDaysWithoutMilliseconds = @"d\:hh\:mm\:ss";
    private static readonly string TimeWithoutDaysWithoutMilliseconds = @"hh\:mm\:ss";

    private HexTypeConverter HexConverter { get; set; } = new HexTypeConverter();

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values.Length < 2)
        return null;

      if (values[0] is IInterpretedSignal inter && targetType == typeof(string))
      {
        if (inter.Value is string)
          return inter.Value;
        
        string label = values[1]?.ToString();
        // The match ignores case because the label is lowered before the check.
        if (label != null && ParseUtil.ContainsAny(label.ToLower(), new string[] { "time", "zeit" }))
        {
          float t = System.Convert.ToSingle(inter.Value);
          long interpretation = 0;
          switch(inter.DataUnit)
          {
            // Seconds are scaled to milliseconds so that both units end as a millisecond count;
            // any other unit is taken as milliseconds unchanged.
            case DataUnit._s:
              t *= 1000;
              break;
            case DataUnit._ms:
              interpretation = System.Convert.ToInt64(t);
              break;
          }
          
          if (t <= 0x7fffffffffffffff && t >= -0x7fffffffffffffff)
            interpretation = System.Convert.ToInt64(t);
          
          // One millisecond is 10000 ticks, so 90 s becomes 90000 ms and prints "00:01:30". The
          // ".fff" part appears only for _ms, and the day part only when Days is above 0.
          var time = new TimeSpan(10000 * interpretation);
          
          return time.ToString(time.Days > 0 ?
            (inter.DataUnit == DataUnit._ms ? TimeWithDaysWithMilliseconds : TimeWithDaysWithoutMilliseconds)
            : (inter.DataUnit == DataUnit._ms ? TimeWithoutDaysWithMilliseconds : TimeWithoutDaysWithoutMilliseconds));
        }
        if (IsHexConversionEnabled)
        {
          return HexConverter.Convert(inter.Value, targetType, parameter, culture);
        }
        return inter.Value.ToString();
      }
      return null;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      return null;
    }
  }
}
