using System;
using System.Globalization;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Dezimales NumericUpDown control, das den Wert als hexadezimales int anzeigt.
    /// </summary>
    public class HexNumericUpDown : NumericUpDown
    {
        protected override bool ParseValue(string input, out int value)
        {
            // AllowHexSpecifier accepts bare hex digits without a "0x" prefix. For example, "FF"
            // gives 255 and "1a" gives 26.
            return Int32.TryParse(input, NumberStyles.AllowHexSpecifier, default(IFormatProvider), out value);
        }

        protected override string GetValueAsString()
        {
            // Uppercase hex with no prefix or padding. For example, 255 shows as "FF".
            return String.Format("{0:X}", this.Value);
        }

        public HexNumericUpDown()
        {
            } 
    }
}
