using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Helpers for tolerance comparison, bit and mask handling, bit counting, range checks and the
    /// FloatSMS fixed-point format. All members are static and hold no state.
    /// </summary>
    public static class CalcUtil
    {
        #region FloatUtils
        /// <summary>
        /// Default tolerance for positions in metres (a height change of the beam view counts beyond it).
        /// </summary>
        public const double Tolerance = 0.1;

        public static bool IsEqual(this double value, double other, double eps = 1e-6)
        {
            return isEqual(value, other, eps);
        }

        /// <summary>
        /// The tolerance is typed double, so this forwards to the double overload of isEqual, and
        /// both floats are widened before they are compared.
        /// </summary>
        public static bool IsEqual(this float value, float other, double eps = 1e-4f)
        {
            return isEqual(value, other, eps);
        }

        public static bool IsEqual(this decimal value, decimal other, decimal eps = 0.000001M)
        {
            return isEqual(value, other, eps);
        }

        /// <summary>
        /// compares two floats if equal on specified precision
        /// </summary>
        public static bool isEqual(double v, double vref, double eps = 1e-6)
        {
            try
            {
                // Subtracting doubles does not throw, so for NaN or infinite inputs the difference
                // is NaN or infinity, the comparison is false, and execution never reaches the
                // fallback below.
                return Math.Abs(v - vref) < Math.Abs(eps);
            }
            catch { }
            // Reached only if the subtraction throws, which floating-point arithmetic does not do.
            return isEqualInfinite(v, vref);
        }
        
        /// <summary>
        /// compares two floats if equal on specified precision
        /// </summary>
        public static bool isEqual(float v, float vref, float eps = 1e-4f)
        {
            try
            {
                return Math.Abs(v - vref) < Math.Abs(eps);
            }
            catch { }
            return isEqualInfinite(v, vref);
        }

        /// <summary>
        /// compares two decimals if equal on specified precision
        /// </summary>
        public static bool isEqual(decimal v, decimal vref, decimal eps = 0.000001M)
        {
            try
            {
                // Decimal subtraction throws OverflowException when the difference is out of
                // range, for example MaxValue minus MinValue. That exception is caught and the
                // values are reported as unequal.
                return Math.Abs(v - vref) < Math.Abs(eps);
            }
            catch { }
            return false;
        }

        private static bool isEqualInfinite(double v, double vref)
        {
            // The terms are joined with OR, so two finite values make every term true and the
            // result is true.
            return double.IsNaN(v) == double.IsNaN(vref) /* Not a number */
                || double.IsNegativeInfinity(v) == double.IsNegativeInfinity(vref) /* Infinite values */
                || double.IsPositiveInfinity(v) == double.IsPositiveInfinity(vref);
        }

        private static bool isEqualInfinite(float v, float vref)
        {
            return float.IsNaN(v) == float.IsNaN(vref) /* Not a number */
                || float.IsNegativeInfinity(v) == float.IsNegativeInfinity(vref) /* Infinite values */
                || float.IsPositiveInfinity(v) == float.IsPositiveInfinity(vref);
        }

        public static float RoundTo2Decimals(float value)
        {
            // Math.Round defaults to banker's rounding (MidpointRounding.ToEven). Before rounding,
            // the float is widened to double, so a value such as 2.675f may not lie exactly on a
            // midpoint.
            return (float)Math.Round(value, 2);
        }

        public static double RoundTo2Decimals(double value)
        {
            return Math.Round(value, 2);
        }

        public static string FormatWithDecimals(double value, int numberDecimals)
        {
            // The "F" specifier uses NumberDecimalDigits from the supplied NumberFormatInfo. Value
            // 3.14159 with 2 decimals gives "3.14". The fresh NumberFormatInfo uses invariant
            // symbols, so the separator is always '.' whatever the current culture.
            string res = string.Format(new NumberFormatInfo() { NumberDecimalDigits = numberDecimals }, "{0:F}", value);
            return res;
        }
        #endregion

        #region ComplexNumber
        public static float Magnitude(float Re, float Im)
        {
            // Complex works in double precision. The float result is narrowed back only at the
            // end.
            return Convert.ToSingle(new Complex(Re, Im).Magnitude);
        }

        public static double Magnitude(double Re, double Im)
        {
            return new Complex(Re, Im).Magnitude;
        }

        public static float Phase(float Re, float Im)
        {
            // Phase is in radians within -π..π. It is the value of Math.Atan2(Im, Re).
            return Convert.ToSingle(new Complex(Re, Im).Phase);
        }

        public static double Phase(double Re, double Im)
        {
            return new Complex(Re, Im).Phase;
        }
        #endregion

        #region Masking and Setting values / bits        
        /// <summary>
        /// C# masks the shift count of an int to its low 5 bits, so pos 32 tests bit 0 again. Valid
        /// positions are 0..31.
        /// </summary>
        public static bool IsBitSet(this uint value, int pos)
        {
            // create mask
            uint mask = (uint)(1 << pos);
            // checks if bit is set
            return ((value & mask) == mask);
        }

        public static bool IsBitSet(this int value, int pos)
        {
            // create mask
            int mask = (int)(1 << pos);
            // checks if bit is set
            return ((value & mask) == mask);
        }

        public static bool IsBitSet(this ulong value, int pos)
        {
            // create mask
            ulong mask = (ulong)(1UL << pos);
            // checks if bit is set
            return ((value & mask) == mask);
        }

        public static bool IsBitSet(this ushort value, int pos)
        {
            // create mask
            uint mask = (uint)(1 << pos);
            // checks if bit is set
            return ((value & mask) == mask);
        }

        /// <summary>
        /// Unlike IsMaskSet, this returns true when every bit of value lies inside mask, not when
        /// every mask bit is set in value. Example: value 0x01, mask 0x03 gives true. A value of 0
        /// always gives true.
        /// </summary>
        public static bool IsSet(byte value, byte mask)
        {
            return (value == (mask & value));
        }

        /// <summary>
        /// Check if bits are set
        /// </summary>
        public static bool IsMaskSet(int value, int mask)
        {
            // True when all mask bits are set in value. An empty mask (0) always gives true.
            return (mask == (mask & value));
        }
        /// <summary>
        /// Check if bits are set
        /// </summary>
        public static bool IsMaskSet(this ulong value, ulong mask)
        {
            return (mask == (mask & value));
        }
        public static bool IsMaskSet(ushort value, ushort mask)
        {
            return (mask == (mask & value));
        }

        /// <summary>
        /// Check if bits are resetted
        /// </summary>
        public static bool IsMaskReset(int value, int mask)
        {
            // True when no mask bit is set in value. An empty mask (0) always gives true.
            return ((mask & value) == 0);
        }
        /// <summary>
        /// Check if bits are resetted
        /// </summary>
        public static bool IsMaskReset(ulong value, ulong mask)
        {
            return ((mask & value) == 0);
        }
        public static bool IsMaskReset(ushort value, ushort mask)
        {
            return ((mask & value) == 0);
        }
        #endregion

        #region Bit operations
        /// <summary>
        /// Sets or resets a bit at a specified position
        /// </summary>
        public static void UpdateBit(ref int value, int index, bool set)
        {
            value = set ? SetBit(value, index) : ResetBit(value, index);
        }
        /// <summary>
        /// Sets or resets a bit at a specified position
        /// </summary>
        public static int UpdateBit(int value, int index, bool set)
        {
            return set ? SetBit(value, index) : ResetBit(value, index);
        }

        /// <summary>
        /// Sets a bit at a specified position
        /// </summary>
        public static int SetBit(int value, int index)
        {
            // As with IsBitSet, the shift count wraps modulo 32, so index 32 changes bit 0.
            return value | (1 << index);
        }
        /// <summary>
        /// Resets a bit at a specified position
        /// </summary>
        public static int ResetBit(int value, int index)
        {
            return value & ~(1 << index);
        }

        /// <summary>
        /// Sets or resets a bit at a specified position
        /// </summary>
        public static void UpdateBit(ref ulong value, int index, bool set)
        {
            value = set ? SetBit(value, index) : ResetBit(value, index);
        }
        /// <summary>
        /// Sets or resets a bit at a specified position
        /// </summary>
        public static ulong UpdateBit(this ulong value, int index, bool set)
        {
            return set ? SetBit(value, index) : ResetBit(value, index);
        }

        /// <summary>
        /// Sets a bit at a specified position
        /// </summary>
        public static ulong SetBit(this ulong value, int index)
        {
            return value | (1UL << index);
        }
        /// <summary>
        /// Resets a bit at a specified position
        /// </summary>
        public static ulong ResetBit(this ulong value, int index)
        {
            return value & ~(1UL << index);
        }

        /// <summary>
        /// Sets or resets a bit at a specified position
        /// </summary>
        public static void UpdateBit(ref ushort value, int index, bool set)
        {
            value = set ? SetBit(value, index) : ResetBit(value, index);
        }
        /// <summary>
        /// Sets or resets a bit at a specified position
        /// </summary>
        public static ushort UpdateBit(ushort value, int index, bool set)
        {
            return set ? SetBit(value, index) : ResetBit(value, index);
        }

        /// <summary>
        /// Sets a bit at a specified position
        /// </summary>
        public static ushort SetBit(ushort value, int index)
        {
            // Convert.ToUInt16 is checked: for index 16..31 the result exceeds 0xFFFF and throws
            // OverflowException instead of being truncated.
            return Convert.ToUInt16(value | (1U << index));
        }

        /// <summary>
        /// Resets a bit at a specified position
        /// </summary>
        public static ushort ResetBit(ushort value, int index)
        {
            // The mask is kept as uint, so ~ also sets the upper bits. The AND with a ushort value
            // clears them again, and the conversion cannot overflow.
            return Convert.ToUInt16(value & ~((uint)(1 << index)));
        }
        #endregion

        #region Mask operations
        /// <summary>
        /// Fills a variable with all bits set or reset
        /// </summary>
        public static int FillMask(ref int value, bool set)
        {
            // -1 has all 32 bits set in two's complement.
            value = set ? unchecked((int)-1) : 0;
            return value;
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static void UpdateMask(ref int value, int mask, bool set)
        {
            value = set ? SetMask(value, mask) : ResetMask(value, mask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static void UpdateMask(ref int value, int setMask, int resetMask)
        {
            // The reset is applied after the set, so any bit in both setMask and resetMask ends up
            // cleared.
            value = ResetMask(SetMask(value, setMask), resetMask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static int UpdateMask(int value, int setMask, int resetMask)
        {
            return ResetMask(SetMask(value, setMask), resetMask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static int UpdateMask(int value, int mask, bool set)
        {
            return set ? SetMask(value, mask) : ResetMask(value, mask);
        }

        /// <summary>
        /// Sets a set of bits according to a given mask
        /// </summary>
        public static int SetMask(int value, int mask)
        {
            return value | mask;
        }
        /// <summary>
        /// Resets a set of bits according to a given mask
        /// </summary>
        public static int ResetMask(int value, int mask)
        {
            return value & ~mask;
        }

        /// <summary>
        /// Fills a variable with all bits set or reset
        /// </summary>
        public static uint FillMask(ref uint value, bool set)
        {
            // (uint)-1 is 0xFFFFFFFF. The unchecked context allows the constant conversion.
            value = unchecked((uint)(set ? -1 : 0));
            return value;
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static void UpdateMask(ref uint value, uint mask, bool set)
        {
            value = set ? SetMask(value, mask) : ResetMask(value, mask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static void UpdateMask(ref uint value, uint setMask, uint resetMask)
        {
            value = ResetMask(SetMask(value, setMask), resetMask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static uint UpdateMask(uint value, uint setMask, uint resetMask)
        {
            return ResetMask(SetMask(value, setMask), resetMask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static uint UpdateMask(uint value, uint mask, bool set)
        {
            return set ? SetMask(value, mask) : ResetMask(value, mask);
        }

        /// <summary>
        /// Fills a variable with all bits set or reset
        /// </summary>
        public static ulong FillMask(ref ulong value, bool set)
        {
            value = unchecked((ulong)(set ? -1L : 0L));
            return value;
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static void UpdateMask(ref ulong value, ulong mask, bool set)
        {
            value = set ? SetMask(value, mask) : ResetMask(value, mask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static void UpdateMask(ref ulong value, ulong setMask, ulong resetMask)
        {
            value = ResetMask(SetMask(value, setMask), resetMask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static ulong UpdateMask(this ulong value, ulong setMask, ulong resetMask)
        {
            return ResetMask(SetMask(value, setMask), resetMask);	
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static ulong UpdateMask(ulong value, ulong mask, bool set)
        {
            return set ? SetMask(value, mask) : ResetMask(value, mask);
        }

        /// <summary>
        /// Sets a set of bits according to a given mask
        /// </summary>
        public static uint SetMask(uint value, uint mask)
        {
            return value | mask;
        }
        /// <summary>
        /// Resets a set of bits according to a given mask
        /// </summary>
        public static uint ResetMask(uint value, uint mask)
        {
            return value & ~mask;
        }

        /// <summary>
        /// Sets a set of bits according to a given mask
        /// </summary>
        public static ulong SetMask(this ulong value, ulong mask)
        {
            return value | mask;
        }
        /// <summary>
        /// Resets a set of bits according to a given mask
        /// </summary>
        public static ulong ResetMask(this ulong value, ulong mask)
        {
            return value & ~mask;
        }

        /// <summary>
        /// Fills a variable with all bits set or reset
        /// </summary>
        public static ushort FillMask(ref ushort value, bool set)
        {
            // Within 0..0xFFFF, so the checked conversion cannot throw.
            value = Convert.ToUInt16((uint)(set ? 0xFFFF : 0));
            return value;
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static void UpdateMask(ref ushort value, ushort mask, bool set)
        {
            value = set ? SetMask(value, mask) : ResetMask(value, mask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static void UpdateMask(ref ushort value, ushort setMask, ushort resetMask)
        {
            value = ResetMask(SetMask(value, setMask), resetMask);            
        }
        /// <summary>
        /// Sets or resets a set of bits according to given masks
        /// </summary>
        public static ushort UpdateMask(ushort value, ushort setMask, ushort resetMask)
        {
            return ResetMask(SetMask(value, setMask), resetMask);
        }
        /// <summary>
        /// Sets or resets a set of bits according to a given mask
        /// </summary>
        public static ushort UpdateMask(ushort value, ushort mask, bool set)
        {
            return set ? SetMask(value, mask) : ResetMask(value, mask);
        }

        /// <summary>
        /// Sets a set of bits according to a given mask
        /// </summary>
        public static ushort SetMask(ushort value, ushort mask)
        {
            return Convert.ToUInt16(value | mask);
        }
        /// <summary>
        /// Resets a set of bits according to a given mask
        /// </summary>
        public static ushort ResetMask(ushort value, ushort mask)
        {
            // The ushort is promoted to int, and ~mask sets bits 16..31. ANDing them with value
            // clears those bits again, so the result fits in 16 bits.
            return Convert.ToUInt16(value & ~mask);
        }
        #endregion

        /// <summary>
        /// Counts nb of bits of the given value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int CountBits(byte value)
        {
            // A byte converts to ulong with zero extension, so only its 8 bits are counted.
            return CountBits((ulong)value);
        }

        /// <summary>
        /// Counts nb of bits of the given value
        /// </summary>
        public static int CountBits(short value)
        {
            // The value is reinterpreted as ushort first, so no sign extension occurs. For example,
            // (short)-1 gives 16.
            return CountBits((ulong)(ushort)value);
        }

        /// <summary>
        /// Counts nb of bits of the given value
        /// </summary>
        public static int CountBits(ushort value)
        {
            return CountBits((ulong)value);
        }

        /// <summary>
        /// Counts nb of bits of the given value
        /// </summary>
        public static int CountBits(int value)
        {
            // Negative ints are reinterpreted as uint in the same way. For example, -1 gives 32.
            return CountBits((ulong)(uint)value);
        }

        /// <summary>
        /// Counts nb of bits of the given value
        /// </summary>
        public static int CountBits(uint value)
        {
            return CountBits((ulong)value);
        }

        /// <summary>
        /// Counts nb of bits of the given value
        /// </summary>
        public static int CountBits(long value)
        {
            return CountBits((ulong)value);
        }
        /// <summary>
        /// Counts nb of bits of the given value
        /// </summary>
        public static int CountBits(ulong value)
        {
            // value & (value - 1) clears the lowest set bit, so the recursion depth equals the
            // number of set bits, at most 64. Example: 0b1011 → 0b1010 → 0b1000 → 0, giving 3.
            if (value != 0)
            {
                return 1 + CountBits(value & (value - 1));
            }
            return 0;
        }

        /// <summary>
        /// Calculates the sum over all bytes within the array
        /// </summary>
        public static int CalcSumOfByteArray(this byte[] array)
        {
            // A null or empty array gives 0. The sum is an int, so only arrays above about 8.4
            // million bytes of 0xFF could overflow it, and then it wraps silently.
            int result = 0;
            if (array != null && array.Length > 0)
            {
                foreach (byte v in array)
                    result += v;
            }
            return result;
        }

        #region IsInRange and Equals any overloads
        public static bool EqualsAny<T>(this T t, params T[] values)
        {
            // A null t returns false even if values contains null. Matching uses t.Equals, so for
            // reference types the type's own Equals rules apply.
            if (t == null || values == null)
            {
                return false;
            }

            for (int i = 0; i < values.Length; ++i)
            {
                if (t.Equals(values[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Simpler way to check if value is within a range.
        /// </summary>
        public static bool IsInRange<T>(this T t, T lower, T upper) where T : IComparable<T>
        {
            // Both bounds are inclusive. If lower > upper the range is empty and every value
            // returns false.
            return t.CompareTo(lower) >= 0 && t.CompareTo(upper) <= 0;
        }

        /// <summary>
        /// Simpler way to check if value is NOT within a range.
        /// </summary>
        public static bool IsNotInRange<T>(this T t, T lower, T upper) where T : IComparable<T>
        {
            return t.CompareTo(lower) < 0 || t.CompareTo(upper) > 0;
        }
        #endregion

        #region combine and count bytes
        /// <summary>
        /// Combines two objects to one long. Using the lower byte(s) of the high and low objects to create a long.
        /// </summary>
        /// <returns>The member combined to long.</returns>
        public static long CombineToLong(object high, object low)
        {
            // Convert.ToUInt32 throws for negative values, values above uint.MaxValue, or
            // unconvertible types. A null argument converts to 0.
            return CombineToLong(Convert.ToUInt32(high), Convert.ToUInt32(low));
        }

        /// <summary>
        /// Combines two uints to one long.
        /// </summary>
        /// <returns>The long.</returns>
        public static long CombineToLong(uint high, uint low)
        {
            // The shift is done on long, so high occupies bits 32..63. A high above 0x7FFFFFFF
            // makes the result negative.
            return ((long)high << 32 | low);
        }
        #endregion

        #region Array / Linq helpers
        /// <summary>
        /// Returns the next possible value, which is not already in the cut-off list
        /// If no value is found, initial value is returned.
        /// </summary>
        public static int GetNextFree(int start, IEnumerable<int> list)
        {
            // The list is returned unchanged when start is not in it. Otherwise the list may be
            // enumerated once per candidate, so each call is O(n²).
            if (list != null && list.Any() && list.Contains(start))
            {
                // If the n list entries that are ≥ start are all distinct, they cannot fill the
                // range start..start+n, so a free value lies within it. Example: start 5 in
                // {5,6,7} gives n = 3, and the loop finds 8.
                int higherValues = list.Where(a => a >= start).Count();
                for (int v = start + 1; v <= start + higherValues; ++v)
                {
                    if (!list.Contains(v))
                    {
                        return v;
                    }
                }
            }
            // Also returned if no gap is found, which can happen when the list contains
            // duplicates.
            return start;
        }

        public static T Min<T>(params T[] values)
        {
            // This is the LINQ Min. For value types an empty array throws
            // InvalidOperationException. For reference types it returns null.
            return values.Min();
        }

        public static T Max<T>(params T[] values)
        {
            return values.Max();
        }
        #endregion

        #region conversion to/from FloatSMS format

        /// <summary>
        /// Converts a double to a FloatSMS
        /// </summary>
        /// <param name="fValue">input double value</param>
        /// <returns>output int value in format FloatSMS</returns>
        public static int Float2FloatSMS(float fValue)
        {
            // Limits the input to ±2048. The largest result is 2048 × 1e6 = 2,048,000,000, still
            // below int.MaxValue (2,147,483,647).
            if (Math.Abs(fValue) > 2048)
            {
                throw new OverflowException();
            }
            else
            {
                // The product is computed in double, which avoids float rounding at this scale.
                double fValueTemp1 = fValue * 1e6;

                if (fValue < 0)
                {
                    // Adds or subtracts 0.5 away from zero and then truncates, so halves round
                    // away from zero. Example: -1.0000005 gives -1000001.
                    return (Int32)(fValueTemp1 - 0.5);
                }
                else
                {
                    return (Int32)(fValueTemp1 + 0.5);
                }
            }
        }

        /// <summary>
        /// Converts a FloatSMS to a Double
        /// </summary>
        /// <param name="i64Value">input float value in format FloatSMS</param>
        /// <returns>output double value</returns>
        public static float FloatSMS2Float(long i64Value)
        {
            return Convert.ToSingle(FloatSMS2Double(i64Value));
        }

        /// <summary>
        /// Converts a FloatSMS to a Double
        /// </summary>
        /// <param name="i64Value">input double value in format FloatSMS</param>
        /// <returns>output double value</returns>
        public static double FloatSMS2Double(long i64Value)
        {
            // Scale factor 1e6: the integer 1500000 means 1.5.
            return i64Value / 1e6;
        }
        #endregion
    }
}
