/*
 * Turns lengths kept in metres into text in the views' length unit, and text back into metres. The
 * unit is read from the settings on every call, so a changed setting applies to the next
 * conversion without new converters.
 */
using System.ComponentModel;

namespace SmartFrame.Util
{
    /// <summary>
    /// Lengths and heights in metres, as text.
    /// </summary>
    public class ShortDistanceTypeConverter : DoubleConverter, HMIConverter.IUnitFormatProvider
    {
        public string FormatString => "{0:0.00}";

        /// <summary>
        /// The views' length unit (TMEM configurator): values are kept in metres and shown in this unit.
        /// </summary>
        public HMIUnitConverter.LengthUnits Unit => HMIUnitConverter.GlobalLengthUnit;

        public string UnitText => Unit == HMIUnitConverter.LengthUnits.Feet ? "ft" : "m";

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
        {
            // Only a float or double bound for a string is scaled, e.g. 3 m in feet becomes 3 /
            // 0.3048 ≈ 9.84; other values pass to the base unchanged.
            if (destinationType == typeof(string) && Unit != HMIUnitConverter.LengthUnits.Metre && (value is double || value is float))
                value = HMIUnitConverter.convertLengthValue(System.Convert.ToDouble(value), HMIUnitConverter.LengthUnits.Metre, Unit);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            object result = base.ConvertFrom(context, culture, value);
            // The base parses the text as a double in the shown unit, so in feet 10 becomes 3.048
            // m.
            return Unit == HMIUnitConverter.LengthUnits.Metre ? result : HMIUnitConverter.convertLengthValue((double)result, Unit, HMIUnitConverter.LengthUnits.Metre);
        }

        public string UnitTextEmbraced => "[" + UnitText + "]";
    }
}
