/*
 * Multiplies the boxed double values of a multi-binding and skips values of every other type, so
 * [2.0, "x", 3.0] gives 6.0 and a boxed int 3 is ignored. If no double is present, the result is
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.Generic.TypeConverters
{
  public class MathMultiplyMultiConverter : IMultiValueConverter
  {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
      double? retVal = null;
      foreach (object value in values)
      {
        if (value is double numDouble)
        {
          if (!retVal.HasValue)
            retVal = numDouble;
          else
            retVal *= numDouble;
        }
      }
      return retVal;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
