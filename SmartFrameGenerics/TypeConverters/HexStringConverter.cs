/*
 * Converts between values and hex text grouped in character pairs, for bindings. Convert writes
 * byte arrays and non-negative integers as uppercase hex and regroups strings as given. It inserts
 * the delimiter from the binding parameter, or a space, after every second character. ConvertBack
 * removes that delimiter and checks that the rest is hex. It then builds a string, a byte array,
 * or an integer through an embedded HexTypeConverter. Unsupported inputs or target types give
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace SmartFrame.Generic.TypeConverters
{
    public class HexStringConverter : IValueConverter
    {
        public static readonly string DefaultDelimiter = " ";
        /// <summary>
        /// Used by ConvertBack for the integer targets.
        /// </summary>
        HexTypeConverter HexConverter = new HexTypeConverter();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = null;
            if (value != null && targetType == typeof(string))
            {
                if (value is String)
                {
                    // String input is regrouped without any check or change of case: "A1B2C"
                    // becomes "A1 B2 C".
                    result = ToSeparatedHexString(value as String, parameter as String);

                }
                else if (value is byte[])
                {
                    byte[] data = value as byte[];
                    StringBuilder builder = new StringBuilder();
                    foreach (byte t in data)
                    {
                        // Each byte gives exactly two digits, so { 0x0A, 0xFF } becomes "0A FF".
                        builder.AppendFormat("{0:X2}", t);
                    }
                    return ToSeparatedHexString(builder.ToString(), parameter as String);
                }
                else if (value is byte || value is UInt16 || value is UInt32 || value is UInt64)
                {
                    // No padding is added and pairing starts at the left, so 0xABC gives "AB C".
                    return ToSeparatedHexString(string.Format("{0:X}", value), parameter as String);
                }
                else if (value is Int32 || value is Int16 || value is Int64)
                {
                    // convert only positive values
                    if (0 <= System.Convert.ToInt64(value))
                    {
                        return ToSeparatedHexString(string.Format("{0:X}", value), parameter as String);
                    }
                }
            }
            // Only the string branch stores into result; every other branch returns directly, so
            // negative or unsupported input ends here as null.
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object result = null;
            if (value != null && value is String)
            {
                if (targetType == typeof(string))
                {
                    return FromSeparatedHexString(value as String, parameter as String);
                }
                else if (targetType == typeof(byte[]))
                {
                    String hexLine = FromSeparatedHexString(value as String, parameter as String);
                    // An odd-length line leaves a one-digit last part, so "ABC" yields { 0xAB,
                    // 0x0C }. If the text was not hex, the line is null, and Count() makes the
                    // iterator throw ArgumentNullException.
                    IEnumerable<String> aLine = SplitInParts(hexLine, 2);
                    byte[] data = new byte[aLine.Count()];
                    int i = 0;
                    foreach (String line in aLine)
                    {
                        data[i++] = System.Convert.ToByte(line, 16);
                    }
                    return data;
                }
                else if (targetType == typeof(byte) || targetType == typeof(ushort) || targetType == typeof(uint) || targetType == typeof(ulong)) // unsigned
                {
                    String hexLine = FromSeparatedHexString(value as String, parameter as String);
                    return HexConverter.ConvertTo(hexLine, targetType);
                }
                else if (targetType == typeof(int) || targetType == typeof(long)) // signed
                {
                    String hexLine = FromSeparatedHexString(value as String, parameter as String);
                    // Signed targets are read as unsigned, so no minus sign is possible and the
                    // range is checked by hand: "80000000" is 2147483648, fine for long but too
                    // large for int.
                    UInt64 tmp = (UInt64)HexConverter.ConvertTo(hexLine, typeof(UInt64));
                    // cheking for overflow overflow
                    if (tmp > Int64.MaxValue)
                    {
                        throw new FormatException("too large");
                    }
                    if (targetType == typeof(Int64)) return (Int64)tmp;
                    if (tmp > Int32.MaxValue)
                    {
                        throw new FormatException("too large");
                    }
                    return (Int32)tmp;
                }
            }
            return result;
        }

        private string FromSeparatedHexString(string source, string delimiter)
        {
            if (source == null)
            {
                return null;
            }
            if (delimiter == null)
            {
                delimiter = DefaultDelimiter;
            }

            // An empty delimiter leaves the text as typed, including lower case, which IsHex also
            // accepts; otherwise every occurrence of the delimiter is removed and the rest is
            // uppercased.
            string result = delimiter == string.Empty ? source : source.Replace(delimiter, string.Empty).ToUpper();
            // Empty or non-hex input returns null.
            return IsHex(result) ? result : null;
        }

        private string ToSeparatedHexString(string source, string delimiter)
        {
            if (source == null)
            {
                return null;
            }
            IEnumerable<string> splitted = source.ToCharArray().Select((p, i) =>
           {
               // i is the zero-based index, so i + 1 being even marks the second character of each
               // pair.
               if ((i += 1) % 2 == 0) return p.ToString() + (delimiter == null ? DefaultDelimiter : delimiter);
               else return p.ToString();
           });
            // Trim strips only whitespace, so a delimiter such as "-" stays after the last full
            // pair: "A1B2" becomes "A1-B2-".
            return string.Join(string.Empty, splitted).Trim();
        }

        private IEnumerable<String> SplitInParts(String s, Int32 partLength)
        {
            if (s == null)
                throw new ArgumentNullException("s");
            if (partLength <= 0)
                throw new ArgumentException("Part length has to be positive.", "partLength");

            for (var i = 0; i < s.Length; i += partLength)
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
        }

        public static bool IsHex(string text)
        {
            // The regex alone would match an empty string, hence the explicit check.
            if (String.IsNullOrEmpty(text)) return false;
            Regex reg = new Regex("^[0-9A-Fa-f]*$");
            return reg.IsMatch(text);
        }
    }
}
