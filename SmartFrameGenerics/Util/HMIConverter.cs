/*
 * Parses and formats operator-interface values. Each numeric type comes in three forms:
 * getValid... throws on bad input, get... returns a default instead, and getSafe... returns false
 * and resets its output. The numeric parsers turn commas into dots and use the invariant culture,
 * and the integer ones also read a leading "0x" as hex. ParseValue picks a parser by DataTypes,
 * and Int2Uint and Uint2Int reinterpret bits between signed and unsigned. AngleTypeConverter uses
 * getDouble to build Angle objects from text and formats them back for type descriptors and WPF
 * bindings.
 */
using SmartFrame.Basic;
using static SmartFrame.Basic.SMSInterfaceUtils;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SmartFrame.Util
{
    /// <summary>
    /// Returning itself from ProvideValue lets a derived converter be written inline as a markup
    /// extension in XAML rather than declared as a resource.
    /// </summary>
    public abstract class BaseHMIConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    public static class HMIConverter
    {
        /// <summary>
        /// Blank input returns null before any parsing. Every parse or range failure is swallowed
        /// and also yields null, as does a DataTypes value without a case.
        /// </summary>
        public static object ParseValue(string sValue, DataTypes dt)
        {
            if (string.IsNullOrWhiteSpace(sValue))
                return null;
            try
            {
                switch (dt)
                {
                    case DataTypes.INSTR_F64:
                        return getValidDouble(sValue);
                    case DataTypes.INSTR_F32:
                        return getValidFloat(sValue);
                    case DataTypes.INSTR_I16:
                    case DataTypes.INSTR_U16:
                        return getValidInt16(sValue);
                    case DataTypes.INSTR_I32:
                        return getValidInt(sValue);
                    case DataTypes.INSTR_I64:
                        return getValidInt64(sValue);
                    case DataTypes.INSTR_I8:
                    case DataTypes.INSTR_U8:
                        return getValidUInt16(sValue);
                    case DataTypes.INSTR_U32:
                        // Parsed through Int64, so the full range up to 4294967295 fits before the
                        // range check.
                        return getValidUInt32(sValue);
                    case DataTypes.INSTR_U64:
                        return getValidUInt64(sValue);
                    default:
                        break;
                }
            }
            catch
            { }
            return null;
        }

        /// <summary>
        /// Maps a single digit to its character, e.g. 7 gives '7'; anything above 9 gives '?'. The
        /// int overload also rejects negatives.
        /// </summary>
        public static char ToHMIChar(byte nb)
        {
            if (nb <= 9)
                return (char)('0' + nb);
            return '?';
        }

        public static char ToHMIChar(int nb)
        {
            if (0 <= nb && nb <= 9)
                return (char)('0' + nb);
            return '?';
        }

        public static char ToHMIChar(uint nb)
        {
            if (nb <= 9)
                return (char)('0' + nb);
            return '?';
        }

        /// <summary>
        /// Reinterprets the bits rather than converting the value: -1 gives 4294967295. Both steps
        /// use the same byte order, so the result does not depend on the machine's endianness.
        /// </summary>
        public static uint Int2Uint(int value, uint defValue = 0)
        {
            try
            {
                return BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            }
            catch { }
            return defValue;
        }
        /// <summary>
        /// Example: -2 gives 65534.
        /// </summary>
        public static ushort Int2Uint(short value, ushort defValue = 0)
        {
            try
            {
                return BitConverter.ToUInt16(BitConverter.GetBytes(value), 0);
            }
            catch { }
            return defValue;
        }
        public static ulong Int2Uint(long value, ulong defValue = 0)
        {
            try
            {
                return BitConverter.ToUInt64(BitConverter.GetBytes(value), 0);
            }
            catch { }
            return defValue;
        }

        /// <summary>
        /// Inverse of Int2Uint: 4294967295 gives -1.
        /// </summary>
        public static int Uint2Int(uint value, int defValue = 0)
        {
            try
            {
                return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            }
            catch { }
            return defValue;
        }
        /// <summary>
        /// Example: 32768 gives -32768.
        /// </summary>
        public static short Uint2Int(ushort value, short defValue = 0)
        {
            try
            {
                return BitConverter.ToInt16(BitConverter.GetBytes(value), 0);
            }
            catch { }
            return defValue;
        }
        public static long Uint2Int(ulong value, long defValue = 0)
        {
            try
            {
                return BitConverter.ToInt64(BitConverter.GetBytes(value), 0);
            }
            catch { }
            return defValue;
        }

        /// <summary>
        /// Blank input or any parse failure, including overflow, returns defValue.
        /// </summary>
        public static int getInt(string str, int defValue)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                    return getValidInt(str);
            }
            catch
            { }
            return defValue;
        }

        public static int getValidInt(string str)
        {
            // Trims the text and swaps commas for dots; integer parsing accepts no decimal point,
            // so "1,5" still fails here.
            str = str.Trim().Replace(',', '.');
            // Only a lowercase "0x" prefix switches to hex, though the digits may be either case.
            // An eight-digit value is read as a bit pattern, so "0xFFFFFFFF" gives -1 and "0x1F"
            // gives 31.
            if (str.StartsWith("0x"))
                return int.Parse(str.Substring(2), NumberStyles.AllowHexSpecifier);
            return int.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Extension form: "abc".getInt() and a null string both give 0.
        /// </summary>
        public static int getInt(this string str)
        {
            return getInt(str, 0);
        }

        /// <summary>
        /// Returns true only when parsing succeeded; on blank or bad input iOut is set to 0 rather
        /// than left unchanged.
        /// </summary>
        public static bool getSafeInt(string strIn, ref int iOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    iOut = HMIConverter.getValidInt(strIn);
                    return true;
                }
            }
            catch { }
            iOut = 0;
            return false;
        }

        /// <summary>
        /// Parses into an int first, so text outside the Int32 range also falls back to defValue;
        /// "40000" parses but exceeds 32767 and returns defValue.
        /// </summary>
        public static short getInt16(string str, short defValue)
        {
            int value = getInt(str, defValue);
            if (value < Int16.MinValue || value > Int16.MaxValue)
                return defValue;
            return Convert.ToInt16(value);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for values that fit an int but not a short, and lets
        /// parse exceptions through.
        /// </summary>
        public static short getValidInt16(string str)
        {
            int value = getValidInt(str);
            if (value < Int16.MinValue || value > Int16.MaxValue)
                throw new ArgumentOutOfRangeException();

            return Convert.ToInt16(value);
        }

        public static short getInt16(string str)
        {
            return getInt16(str, 0);
        }

        public static bool getSafeInt16(string strIn, ref short iOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    iOut = HMIConverter.getValidInt16(strIn);
                    return true;
                }
            }
            catch { }
            iOut = 0;
            return false;
        }

        /// <summary>
        /// Example: "-1" or "70000" returns defValue, while "0xFFFF" gives 65535.
        /// </summary>
        public static ushort getUInt16(string str, ushort defValue)
        {
            int value = getInt(str, defValue);
            if (value < 0 || value > System.UInt16.MaxValue)
                return defValue;
            return Convert.ToUInt16(value);
        }

        public static ushort getValidUInt16(string str)
        {
            int value = getValidInt(str);
            if (value < 0 || value > System.UInt16.MaxValue)
                throw new ArgumentOutOfRangeException();

            return Convert.ToUInt16(value);
        }


        public static ushort getUInt16(string str)
        {
            return getUInt16(str, 0);
        }

        public static bool getSafeUInt16(string strIn, ref ushort uOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    uOut = HMIConverter.getValidUInt16(strIn);
                    return true;
                }
            }
            catch { }
            uOut = 0;
            return false;
        }

        public static Int64 getInt64(string str, Int64 defValue)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                    return getValidInt64(str);
            }
            catch
            { }
            return defValue;
        }

        /// <summary>
        /// Same rules as getValidInt at 64 bits; "0xFFFFFFFFFFFFFFFF" gives -1.
        /// </summary>
        public static Int64 getValidInt64(string str)
        {
            str = str.Trim().Replace(',', '.');
            if (str.StartsWith("0x"))
                return Int64.Parse(str.Substring(2), NumberStyles.AllowHexSpecifier);
            return Int64.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static Int64 getInt64(string str)
        {
            return getInt64(str, 0);
        }

        public static bool getSafeInt64(string strIn, ref Int64 iOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    iOut = HMIConverter.getValidInt64(strIn);
                    return true;
                }
            }
            catch { }
            iOut = 0;
            return false;
        }

        public static ulong getUInt64(string str, ulong defValue)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                    return getValidUInt64(str);
            }
            catch
            { }
            return defValue;
        }

        /// <summary>
        /// Hex goes straight to UInt64, so "0xFFFFFFFFFFFFFFFF" gives 18446744073709551615, while
        /// decimal "-1" fails.
        /// </summary>
        public static ulong getValidUInt64(string str)
        {
            str = str.Trim().Replace(',', '.');
            if (str.StartsWith("0x"))
                return UInt64.Parse(str.Substring(2), NumberStyles.AllowHexSpecifier);
            return UInt64.Parse(str, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static ulong getUInt64(string str)
        {
            return getUInt64(str, 0);
        }

        /// <summary>
        /// Fills a ulong through getValidUInt64, or sets 0 and returns false on blank or bad input.
        /// </summary>
        public static bool getSafeInt16(string strIn, ref ulong ulOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    ulOut = HMIConverter.getValidUInt64(strIn);
                    return true;
                }
            }
            catch { }
            ulOut = 0;
            return false;
        }

        public static UInt32 getUInt32(string str, UInt32 defValue)
        {
            // Widens through Int64 so values from 2147483648 to 4294967295 are accepted; "-1" or
            // "4294967296" return defValue.
            Int64 value = getInt64(str, defValue);
            if (value < 0 || value > UInt32.MaxValue)
                return defValue;
            return Convert.ToUInt32(value);
        }

        public static UInt32 getValidUInt32(string str)
        {
            // "0xFFFFFFFF" reads as 4294967295 at 64 bits and passes the range check.
            Int64 value = getValidInt64(str);
            if (value < 0 || value > UInt32.MaxValue)
                throw new ArgumentOutOfRangeException();

            return Convert.ToUInt32(value);
        }

        public static UInt32 getUInt32(string str)
        {
            return getUInt32(str, 0);
        }

        /// <summary>
        /// Fills a UInt32 through getValidUInt32, or sets 0 and returns false on blank or bad
        /// input.
        /// </summary>
        public static bool getSafeUInt16(string strIn, ref UInt32 uOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    uOut = HMIConverter.getValidUInt32(strIn);
                    return true;
                }
            }
            catch { }
            uOut = 0;
            return false;
        }

        public static float getFloat(string str, float defValue)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                    return float.Parse(str.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch
            { }
            return defValue;
        }

        public static float getValidFloat(string str)
        {
            // Unlike the integer parsers this does not trim, and NumberStyles.Float already
            // accepts surrounding spaces.
            return float.Parse(str.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static float getFloat(string str)
        {
            return getFloat(str, 0);
        }

        public static bool getSafeFloat(string strIn, ref float flOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    flOut = HMIConverter.getValidFloat(strIn);
                    return true;
                }
            }
            catch { }
            flOut = 0;
            return false;
        }

        public static double getDouble(string str, double defValue)
        {
            double result;
            // Uses TryParse, so no exception is thrown or caught; blank or unparsable text returns
            // defValue.
            if (string.IsNullOrWhiteSpace(str) || !double.TryParse(str.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return defValue;
            return result;
        }

        public static double getDouble(string str)
        {
            return getDouble(str, 0.0);
        }

        public static double getValidDouble(string str)
        {
            return double.Parse(str.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static bool getSafeDouble(string strIn, ref double dblOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    dblOut = HMIConverter.getValidDouble(strIn);
                    return true;
                }
            }
            catch { }
            dblOut = 0;
            return false;
        }

        public static decimal getDecimal(string str, decimal defValue)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                    return decimal.Parse(str.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            catch
            { }
            return defValue;
        }

        public static decimal getDecimal(string str)
        {
            return getDecimal(str, decimal.Zero);
        }

        public static decimal getValidDecimal(string str)
        {
            return decimal.Parse(str.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static bool getSafeDecimal(string strIn, ref decimal decOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    decOut = HMIConverter.getValidDecimal(strIn);
                    return true;
                }
            }
            catch { }
            decOut = 0;
            return false;
        }

        /// <summary>
        /// Blank input or any exception from NetworkAddress.getIPFromString returns defValue.
        /// </summary>
        public static IPAddress getIPAddress(string str, IPAddress defValue)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                    return NetworkAddress.getIPFromString(str);
            }
            catch
            { }
            return defValue;
        }

        public static IPAddress getValidIPAddress(string str)
        {
            return NetworkAddress.getIPFromString(str);
        }

        public static IPAddress getIPAddress(string str)
        {
            // The fallback is a fixed address built from the constant 0x0100007F, created anew on
            // each call.
            return getIPAddress(str, new IPAddress(0x0100007F));
        }

        public static bool getSafeIPAddress(string strIn, ref IPAddress iOut)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(strIn))
                {
                    iOut = HMIConverter.getValidIPAddress(strIn);
                    return true;
                }
            }
            catch { }
            // On failure the output is set to that same fixed address, not null.
            iOut = new IPAddress(0x0100007F);
            return false;
        }

        /// <summary>
        /// Blank text or any exception from the NetworkAddress constructor returns defValue.
        /// </summary>
        public static NetworkAddress getNetworkAddress(string str, NetworkAddress defValue)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                    return new NetworkAddress(str);
            }
            catch
            { }
            return defValue;
        }
        /// <summary>
        /// Exposes the composite format string a converter uses for its numbers, as
        /// AngleTypeConverter.FormatString does.
        /// </summary>
        public interface IUnitFormatProvider
        {
            string FormatString { get; }
        }
    }

    /// <summary>
    /// Converts between Angle objects and text in one of two units: radians when useRadian is set,
    /// otherwise degrees. The TypeConverter and WPF IValueConverter entry points share the same
    /// CanConvert and Convert logic.
    /// </summary>
    public class AngleTypeConverter : TypeConverter, IValueConverter, HMIConverter.IUnitFormatProvider
    {
        public bool useRadian { get; set; } = false;
        public bool useCourseDeg { get; set; } = false;

        protected virtual string MathFormat => "{0:0.000}";
        /// <summary>
        /// Example: 12.6 degrees shows as "13" with useCourseDeg and as "12.6" otherwise, and 0.5
        /// radians shows as "0.500"; the decimal sign comes from the current culture.
        /// </summary>
        protected virtual string UserFormat => useCourseDeg ? "{0:0.}" : "{0:0.0}";
        protected virtual string MathUnitText => "rad";
        protected virtual string UserUnitText => "°";
        /// <summary>
        /// Wraps the unit for labels, giving "[°]" or "[rad]".
        /// </summary>
        public string UnitTextEmbraced => "[" + UnitText + "]";
        public string UnitText => useRadian ? MathUnitText : UserUnitText;

        public string FormatString => useRadian ? MathFormat : UserFormat;

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// An Angle is shown in the selected unit, while a bare float, double or decimal is
        /// formatted as is, with no unit conversion. string.Format gets no provider, so the current
        /// culture, not the culture argument, chooses the decimal sign. Any other value, including
        /// null, goes to the base class.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                var formatter = FormatString;
                if (value is Angle)
                {
                    Angle phi = value as Angle;
                    return string.Format(formatter, useRadian ? phi.Rad : phi.Deg);
                }

                Type valueType = value?.GetType();

                if (valueType == typeof(System.Single))
                    return string.Format(formatter, (float)value);
                if (valueType == typeof(System.Double))
                    return string.Format(formatter, (double)value);
                if (valueType == typeof(System.Decimal))
                    return string.Format(formatter, (decimal)value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(string))
            {
                // getDouble turns blank or unparsable text into 0, giving an Angle of 0 rather
                // than an error; "1,5" becomes 1.5 in the selected unit.
                var val = HMIConverter.getDouble(value as string);
                var res = new Angle();
                if (useRadian)
                    res.Rad = val;
                else
                    res.Deg = val;
                return res;
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Binding entry point: for a string target this formats through ConvertTo. For targets
        /// that CanConvertTo rejects, it returns DependencyProperty.UnsetValue, which the binding
        /// treats as producing no value.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!CanConvertTo(null, targetType))
                return DependencyProperty.UnsetValue;
            return ConvertTo(null, culture, value, targetType);
        }

        /// <summary>
        /// The single-argument base overloads forward to the overridden CanConvertFrom and
        /// ConvertFrom above, so a string comes back as an Angle. targetType, parameter and culture
        /// are not consulted.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!CanConvertFrom(value.GetType()))
                return DependencyProperty.UnsetValue;
            return base.ConvertFrom(value);
        }
    }
}
