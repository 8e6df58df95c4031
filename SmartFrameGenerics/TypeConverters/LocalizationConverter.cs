/*
 * Translates display values for bindings. Strings are looked up in one static table shared by
 * every instance and filled through AddLocalizableString, and enums go to LocalizationUtil.
 * Unknown keys and all other values pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Generic.TypeConverters
{
  public class LocalizationConverter : IValueConverter
  {
    private static Dictionary<string, string> LocalizableValues = new Dictionary<string, string>();

    public static bool AddLocalizableString(string key, string value)
    {
      // The first value registered for a key wins; a second add returns false and does not
      // overwrite.
      if (LocalizableValues.ContainsKey(key)) return false;
      LocalizableValues[key] = value;
      return true;
    }

    public static bool RemoveLocalizableString(string key)
    {
      return LocalizableValues.Remove(key);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is string strVal)
      {
        string key = value as string;
        if (LocalizableValues.ContainsKey(key))
          return LocalizableValues[key];
      }
      else if (value is Enum en)
      {
        return LocalizationUtil.GetLocalizedString(value as Enum);
      }
      
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A two-way binding therefore writes the shown value back unchanged.
      return value;
    }
  }
}
