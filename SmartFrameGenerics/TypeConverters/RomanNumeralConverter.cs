using System.Text;

namespace SmartFrame.Generic.TypeConverters
{
    /// <summary>
    /// Roman numerals for numbering, e.g. the interfaces of a CAN specification (II_, III_, ...).
    /// </summary>
    public static class RomanNumeralConverter
    {
        private static readonly int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// The number as a Roman numeral followed by the separator: ("_", 2) gives "II_".
        /// </summary>
        public static string GetRomanNumeralPrefix(string separator, int number)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                while (number >= values[i])
                {
                    result.Append(numerals[i]);
                    number -= values[i];
                }
            }
            return result.Append(separator).ToString();
        }
    }
}
