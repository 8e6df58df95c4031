/*
 * Checks whether text can be parsed as one of ten numeric data types and, when it cannot, picks an
 * error message that says why. IsValid and GetError each switch on DataTypes and hand off to a
 * per-type helper; their UATDataTypes overloads first map the type through SMSInterfaceUtils. Each
 * GetError helper calls its IsValid helper and, on failure, retries with a wider type to tell an
 * out-of-range number from a malformed one or, for unsigned types, from a negative one. Success is
 * reported as an empty string, not null.
 */
using System;
using System.Globalization;
using SmartFrame.Basic.Properties;
using static SmartFrame.Basic.SMSInterfaceUtils; 

namespace SmartFrame.Basic
{
    public static class StringValidationUtils
    {

        public static bool IsValid(string s, UATDataTypes type)
        { return IsValid(s, SMSInterfaceUtils.UATDataTypes2DataTypes(type)); }
        
        public static bool IsValid(string s, DataTypes type)
        {
            // Types outside the ten listed cases fall to the default branch, so every string
            // counts as invalid for them.
            switch (type)
            {
                case DataTypes.INSTR_F32: return IsValid_F32(s);
                case DataTypes.INSTR_I8: return IsValid_I8(s);
                case DataTypes.INSTR_U8: return IsValid_U8(s);
                case DataTypes.INSTR_I16: return IsValid_I16(s);
                case DataTypes.INSTR_U16: return IsValid_U16(s);
                case DataTypes.INSTR_U32: return IsValid_U32(s);
                case DataTypes.INSTR_I32: return IsValid_I32(s);
                case DataTypes.INSTR_I64: return IsValid_I64(s);
                case DataTypes.INSTR_U64: return IsValid_U64(s);
                case DataTypes.INSTR_F64: return IsValid_F64(s);    
                default: return false;
            }
        }

        /// <summary>
        /// Signed helpers parse with the current culture's default integer style and take no hex
        /// prefix, so "0x10" fails here and in the other signed checks.
        /// </summary>
        public static bool IsValid_I8(string s)
        {
            sbyte tmp;
            return sbyte.TryParse(s, out tmp);
        }

        public static bool IsValid_I16(string s)
        {
            short tmp;
            return short.TryParse(s, out tmp);
        }

        public static bool IsValid_I32(string s)
        {
            int tmp;
            return int.TryParse(s, out tmp);
        }

        public static bool IsValid_I64(string s)
        {
            long tmp;
            return long.TryParse(s, out tmp);
        }
        /// <summary>
        /// Parses the digits after a "0x" prefix as hexadecimal in the invariant culture and
        /// anything else as decimal in the current culture, so " 0xFF " gives 255 and passes while
        /// "0x100" overflows a byte and fails.
        /// </summary>
        public static bool IsValid_U8(string s)
        {
            // The string itself must be trimmed, not only inside HasHexPrefix, because
            // Substring(2) has to cut the prefix from the trimmed text; with leading spaces it
            // would cut the wrong characters.
            s = s.Trim();
            byte tmp;
            if (HasHexPrefix(s))
                return byte.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tmp);
            return byte.TryParse(s, out tmp);
        }
        public static bool IsValid_U16(string s)
        {
            s = s.Trim();
            ushort tmp;
            if (HasHexPrefix(s))
                return ushort.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tmp);
            return ushort.TryParse(s, out tmp);
        }

        public static bool IsValid_U32(string s)
        {
            s = s.Trim();
            uint tmp;
            if (HasHexPrefix(s))
                return uint.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tmp);
            return uint.TryParse(s, out tmp);
        }

        public static bool IsValid_U64(string s)
        {
            s = s.Trim();
            ulong tmp;
            if (HasHexPrefix(s))
                return ulong.TryParse(s.Substring(2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out tmp);
            return ulong.TryParse(s, out tmp);
        }

        /// <summary>
        /// Commas become dots before parsing in the invariant culture, so "1,5" and "1.5" are both
        /// accepted; NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding
        /// whitespace, but no thousands separators.
        /// </summary>
        public static bool IsValid_F32(string s)
        {
            float tmp;
            return float.TryParse((s.Replace(',', '.')), System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out tmp);
        }

        public static bool IsValid_F64(string s)
        {
            double tmp;
            return double.TryParse((s.Replace(',', '.')), System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out tmp);
        }

        /// <summary>
        /// Only a lowercase "0x" is matched after trimming, so "0X1F" is not read as hex and then
        /// fails the decimal parse.
        /// </summary>
        public static bool HasHexPrefix(string s) { return s.Trim().StartsWith("0x"); }

        public static string GetError(string s, UATDataTypes type)
        { return GetError(s, SMSInterfaceUtils.UATDataTypes2DataTypes(type)); }

        public static string GetError(string s, DataTypes type)
        {
            switch (type)
            {
                case DataTypes.INSTR_F32: return GetError_F32(s);
                case DataTypes.INSTR_I8: return GetError_I8(s);
                case DataTypes.INSTR_U8: return GetError_U8(s);
                case DataTypes.INSTR_I16: return GetError_I16(s);
                case DataTypes.INSTR_U16: return GetError_U16(s);
                case DataTypes.INSTR_U32: return GetError_U32(s);
                case DataTypes.INSTR_I32: return GetError_I32(s);
                case DataTypes.INSTR_I64: return GetError_I64(s);
                case DataTypes.INSTR_U64: return GetError_U64(s);
                case DataTypes.INSTR_F64: return GetError_F64(s);
                // Unlike IsValid, which only answers false, an unlisted type gets its own
                // invalid-type message here.
                default: return Resources.err_InvalidType;
            }
        }

        /// <summary>
        /// Reparsing as long chooses between two messages: "200" fails sbyte but parses as long, so
        /// it gets the limits message with the I8 type name, while "abc" fails both and gets the
        /// format message.
        /// </summary>
        public static string GetError_I8(string s)
        {
            if (!StringValidationUtils.IsValid_I8(s))
            {
                if (StringValidationUtils.IsValid_I64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_I8));
                else
                    return Resources.err_InvalidFormat;
            }
            return string.Empty;
        }

        public static string GetError_I16(string s)
        {
            if (!StringValidationUtils.IsValid_I16(s))
            {
                if (StringValidationUtils.IsValid_I64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_I16));
                else
                    return Resources.err_InvalidFormat;
            }
            return string.Empty;
        }

        public static string GetError_I32(string s)
        {
            if (!StringValidationUtils.IsValid_I32(s))
            {
                if (StringValidationUtils.IsValid_I64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_I32));
                else
                    return Resources.err_InvalidFormat;
            }
            return string.Empty;
        }
        /// <summary>
        /// The limits check widens to ulong: "9223372036854775808" overflows long but fits ulong,
        /// so it breaks the limits, while a value too big for ulong, or too negative for long, is
        /// reported as a format error.
        /// </summary>
        public static string GetError_I64(string s)
        {
            if (!StringValidationUtils.IsValid_I64(s))
            {
                if (StringValidationUtils.IsValid_U64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_I64));
                else
                    return Resources.err_InvalidFormat;
            }
            return string.Empty;
        }

        /// <summary>
        /// Three outcomes: a value that fits ulong but not byte, such as "300" or "0x1FF", breaks
        /// the limits; one that fails ulong but parses as long, such as "-5", gets the
        /// signed/unsigned message; anything else is a format error.
        /// </summary>
        public static string GetError_U8(string s)
        {
            if (!StringValidationUtils.IsValid_U8(s))
            {
                if (StringValidationUtils.IsValid_U64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_U8));
                else
                {
                    if (StringValidationUtils.IsValid_I64(s))
                        return string.Format(Resources.err_SignedUnsigned, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_U8));
                    else
                        return Resources.err_InvalidFormat;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Runs the same checks in the same order as GetError_U8, with ushort as the narrow type.
        /// </summary>
        public static string GetError_U16(string s)
        {
            if (!StringValidationUtils.IsValid_U16(s))
            {
                if (StringValidationUtils.IsValid_U64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_U16));
                else
                {
                    if (StringValidationUtils.IsValid_I64(s))
                        return string.Format(Resources.err_SignedUnsigned, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_U16));
                    else
                        return Resources.err_InvalidFormat;
                }
            }
            return string.Empty;
        }
        public static string GetError_U32(string s)
        {
            if (!StringValidationUtils.IsValid_U32(s))
            {
                if (StringValidationUtils.IsValid_U64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_U32));
                else
                {
                    if (StringValidationUtils.IsValid_I64(s))
                        return string.Format(Resources.err_SignedUnsigned, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_U32));
                    else
                        return Resources.err_InvalidFormat;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// No type wider than ulong is tried, so a failure that parses as long, such as "-1", gets
        /// the signed/unsigned message, and every other failure, too-large values included, is
        /// reported as a format error.
        /// </summary>
        public static string GetError_U64(string s)
        {
            if (!StringValidationUtils.IsValid_U64(s))
            {
                if (StringValidationUtils.IsValid_I64(s))
                    return string.Format(Resources.err_SignedUnsigned, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_U64));
                else
                    return Resources.err_InvalidFormat;
            }
            return string.Empty;
        }

        /// <summary>
        /// When float parsing fails but double parsing succeeds with the same comma handling, the
        /// limits message is filled with the F32 type name.
        /// </summary>
        public static string GetError_F32(string s)
        {
            if (!StringValidationUtils.IsValid_F32(s))
            {
                if (StringValidationUtils.IsValid_F64(s))
                    return string.Format(Resources.err_LimitsBroken, SMSInterfaceUtils.GetTypeString(DataTypes.INSTR_F32));
                else
                    return Resources.err_InvalidFormat;
            }
            return string.Empty;
        }
        /// <summary>
        /// Only two outcomes are possible, because no wider type is tried to tell an out-of-range
        /// value from a malformed one.
        /// </summary>
        public static string GetError_F64(string s)
        {
            if (!StringValidationUtils.IsValid_F64(s))
                return Resources.err_InvalidFormat;
            return string.Empty;
        }
    }
}
