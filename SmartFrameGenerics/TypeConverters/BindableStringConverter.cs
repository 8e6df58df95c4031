/*
 * Turns a bound value into an identifier-shaped string. It takes the key of a KeyValuePair<string,
 * MutableData<IInterpretedSignal>>, or otherwise the value's ToString, replaces every non-word
 * character with an underscore, and adds a leading underscore when the result starts with a digit;
 * ConvertBack throws.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Generic.TypeConverters
{
    public class BindableStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string resultString = String.Empty;

            // A pair whose key is null or empty falls through to KeyValuePair.ToString, which has
            // the form "[key, value]".
            if (value is KeyValuePair<string, MutableData<IInterpretedSignal>>)
                resultString = ((KeyValuePair<string, MutableData<IInterpretedSignal>>)value).Key;

            // A null value yields an empty string, since Regex.Replace throws ArgumentNullException
            // on null input.
            if (string.IsNullOrEmpty(resultString))
                resultString = value?.ToString() ?? String.Empty;

            // For example "2nd Speed-km/h" becomes "2nd_Speed_km_h", and the digit check below
            // turns it into "_2nd_Speed_km_h".
            resultString = Regex.Replace(resultString, "[^\\w]", "_");

            if (Regex.IsMatch(resultString, "^\\d"))
                resultString = "_" + resultString;

            return resultString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
