/*
 * Converts between byte arrays and hex, ASCII and BCD text, and reads little-endian values of
 * fixed-width types out of received data. It also pulls the first number out of names and tidies
 * strings and StringBuilders for display. TryParse relies on ByteParser.GetSize for the width of
 * each type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SmartFrame.Basic
{
    /// <summary>
    /// String and byte conversions shared by the modules.
    /// </summary>
    public static class ParseUtil
    {
        public static string ByteArrayToHexString(byte[] data, string separator = "")
        {
            if (data == null)
                return string.Empty;
            // For example, { 0x0A, 0xFF } with separator "-" gives "0A-FF", and null gives an
            // empty string.
            return string.Join(separator, data.Select(b => b.ToString("X2")));
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            // Non-hex characters are dropped first, so "0a-FF" gives { 0x0A, 0xFF }. An odd digit
            // count makes the last digit its own byte: "ABC" gives { 0xAB, 0x0C }.
            hex = new string((hex ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
            return SplitInParts(hex, 2).Select(a => Convert.ToByte(a, 16)).ToArray();
        }

        public static string ByteArrayToACIIString(byte[] data)
        {
            // Trailing NUL padding is cut, but NULs inside the text stay, and bytes above 0x7F
            // decode as '?'.
            return Encoding.ASCII.GetString(data ?? new byte[0]).TrimEnd('\0');
        }

        /// <summary>
        /// Two decimal digits a byte, high nibble first.
        /// </summary>
        public static string ByteArrayToBCDString(byte[] data)
        {
            // A nibble above 9 still prints as a decimal number, so 0x1A gives "110" rather than
            // two digits.
            return string.Concat((data ?? new byte[0]).Select(b => string.Format("{0}{1}", b >> 4, b & 0x0F)));
        }

        public static IEnumerable<string> SplitInParts(this string s, int partLength)
        {
            // Yields parts lazily, and the last part may be shorter. partLength must be positive,
            // or the loop never advances.
            for (int i = 0; i < s.Length; i += partLength)
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
        }

        /// <summary>
        /// Reads a value of type T from the little-endian bytes at startIndex; missing high bytes count as zero.
        /// </summary>
        public static bool TryParse<T>(byte[] data, int startIndex, ref T result)
        {
            if (data == null || startIndex < 0)
                return false;
            // Uses at least 8 zero-filled bytes, so BitConverter never reads past the buffer and
            // bytes beyond the data read as zero. For example, { 0x34, 0x12 } read as int gives
            // 0x1234 = 4660.
            byte[] bytes = new byte[Math.Max(ByteParser.GetSize(typeof(T)), 8)];
            // A startIndex past the end makes the count negative and BlockCopy throws. A
            // startIndex equal to the length reads zero.
            Buffer.BlockCopy(data, startIndex, bytes, 0, Math.Min(data.Length - startIndex, bytes.Length));
            object value;
            Type type = typeof(T);
            if (type == typeof(byte)) value = bytes[0];
            else if (type == typeof(sbyte)) value = (sbyte)bytes[0];
            else if (type == typeof(short)) value = BitConverter.ToInt16(bytes, 0);
            else if (type == typeof(ushort)) value = BitConverter.ToUInt16(bytes, 0);
            else if (type == typeof(int)) value = BitConverter.ToInt32(bytes, 0);
            else if (type == typeof(uint)) value = BitConverter.ToUInt32(bytes, 0);
            else if (type == typeof(long)) value = BitConverter.ToInt64(bytes, 0);
            else if (type == typeof(ulong)) value = BitConverter.ToUInt64(bytes, 0);
            else if (type == typeof(float)) value = BitConverter.ToSingle(bytes, 0);
            else if (type == typeof(double)) value = BitConverter.ToDouble(bytes, 0);
            else if (type == typeof(bool)) value = bytes[0] != 0;
            else if (type == typeof(SP_FLOAT)) value = new SP_FLOAT(bytes, 0);
            else if (type == typeof(SP_STRING)) value = new SP_STRING(bytes, 0);
            else return false;
            // Types not listed above, such as char or decimal, return false and leave result
            // unchanged.
            result = (T)value;
            return true;
        }

        /// <summary>
        /// The number in a definition such as "CAN2" or "TMIB3"; -1 when it holds no digits.
        /// </summary>
        public static int getNo(string text)
        {
            // Only the first run of digits counts: "CAN2" gives 2, "A1B2" gives 1, and a run too
            // long for int gives -1.
            string digits = new string((text ?? string.Empty).SkipWhile(c => !char.IsDigit(c)).TakeWhile(char.IsDigit).ToArray());
            int no;
            return int.TryParse(digits, out no) ? no : -1;
        }

        public static bool StringOnList(string value, IEnumerable<string> list)
        {
            return value != null && list != null && list.Contains(value);
        }

        public static bool StartsWithAny(string value, IEnumerable<string> prefixes)
        {
            // prefixes must not be null, and StartsWith here compares using the current culture.
            return value != null && prefixes.Any(p => value.StartsWith(p));
        }

        public static bool ContainsAny(this string value, params string[] parts)
        {
            return value != null && parts.Any(p => value.Contains(p));
        }

        /// <summary>
        /// Removes trailing line breaks and blanks.
        /// </summary>
        public static StringBuilder TrimEnd(this StringBuilder sb)
        {
            // Any whitespace counts, so "\r\n" pairs and tabs are removed too.
            while (sb.Length > 0 && char.IsWhiteSpace(sb[sb.Length - 1]))
                sb.Length--;
            return sb;
        }

        public static StringBuilder AppendIfNotEmpty(StringBuilder sb, string text)
        {
            return string.IsNullOrEmpty(text) ? sb : sb.Append(text);
        }

        public static StringBuilder AppendLineIfNotEmpty(this StringBuilder sb, string text)
        {
            // Null or empty text adds nothing, not even a bare line break.
            return string.IsNullOrEmpty(text) ? sb : sb.AppendLine(text);
        }

        /// <summary>
        /// Shortens text to maxLength characters (ending in "...") and doubles underscores so a WPF header shows them.
        /// </summary>
        public static string ToVisibleString(string text, int maxLength)
        {
            text = text ?? string.Empty;
            // "ABCDEFGH" with maxLength 5 gives "AB...". A maxLength below 3 still yields "...",
            // and doubled underscores can push the result past maxLength.
            if (text.Length > maxLength)
                text = text.Substring(0, Math.Max(0, maxLength - 3)) + "...";
            return text.Replace("_", "__");
        }
    }
}
