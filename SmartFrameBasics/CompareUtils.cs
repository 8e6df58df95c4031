/*
 * Provides byte-array equality, reference matching against a list, a process-wide counter for ids,
 * and lookups that turn an OperatorType into comparison or boolean delegates. A caller can fetch a
 * comparison with GetCompareOperation and test values with it. The results can then be combined
 * with GetBoolOperation, starting the fold from GetIdentityValue so the first result passes
 * through unchanged.
 */
using SmartFrame.Basic.CANSpec;
using System;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Methods for comaparison like, <,>,=.
    /// </summary>
    public static class CompareUtils
    {
        #region Logical unique id
        /// <summary>
        /// This counter is shared by every caller of GetLUID; it starts at zero, so the first id
        /// handed out is 1.
        /// </summary>
        private static int ID = 0;

        /// <summary>
        /// Gets a logical unique id.
        /// </summary>
        /// <returns>The logical unique id.</returns>
        public static int GetLUID()
        {
            return ++ID;
        }

        #endregion

        #region Byte[] comparisons
        /// <summary>
        /// Compares two byte arrays by comparing all elements.
        /// </summary>
        public static bool Equals(byte[] b1, byte[] b2)
        {
            // The same reference, including both arrays being null, counts as equal before any
            // length check.
            if (b1 == b2)
            {
                return true;                
            }

            if (b1 == null || b2 == null || b1.Length != b2.Length)
            {
                return false;
            }

            // The lengths are known to be equal here, so the ranged overload compares the whole
            // arrays.
            return CompareUtils.Equals(b1, b2, 0, 0, b1.Length);
        }

        /// <summary>
        /// Compares two byte arrays based on starting indexes into these arrays
        /// </summary>
        public static bool Equals(byte[] b1, byte[] b2, int b1Start, int b2Start, int count)
        {
            if (b1 == b2)
            {
                return true;
            }

            if (b1 == null || b2 == null)
            {
                return false;
            }

            if ((b1Start < 0) || (b2Start < 0))
            {
                return false;
            }

            // Both ranges must fit in their arrays. For example, b1 of length 8 with b1Start 6 and
            // count 3 fails because 8 < 9. A count of zero passes these checks and returns true.
            if ((b1.Length < b1Start + count) || (b2.Length < b2Start + count))
            {
                return false;
            }

            for (int idx = 0; idx < count; ++idx)
            {

                if (b1[b1Start + idx] != b2[b2Start + idx])
                {
                    return false;
                }
            }
            return true;            
        }
        #endregion

        public static bool AnyReferenceEquals(object o, params object[] others)
        {
            // A null first argument returns false even when others contains null, because the loop
            // never runs.
            if (o == null || others == null)
            {
                return false;
            }

            for (int i = 0; i < others.Length; ++i)
            {
                // The operands are typed as object, so == compares references, not values; two
                // separately boxed 5s do not match.
                if (o == others[i])
                {
                    return true;
                }
            }

            return false;
        }

        #region CANOperation
        public static Func<IComparable, IComparable, bool> GetCompareOperation(OperatorType operation)
        {
            switch (operation)
            {
                case OperatorType.Equal:
                    return Equal;
                case OperatorType.NotEqual:
                    return NotEqual;
                case OperatorType.LessThan:
                    return LessThan;
                case OperatorType.GreaterThan:
                    return GreaterThan;
                case OperatorType.LessOrEqual:
                    return LessOrEqual;
                case OperatorType.GreaterOrEqual:
                    return GreaterOrEqual;
                case OperatorType.NOP:
                // Unknown operators fall back to NOP, whose comparison is always true.
                default:
                    return NOP;
            }
        }

        public static Func<bool, bool, bool> GetBoolOperation(OperatorType operation)
        {
            switch (operation)
            {
                case OperatorType.And:
                    return And;
                case OperatorType.Or:
                    return Or;
                // Any operator other than Or combines its inputs with And.
                default:
                    return And;
            }
        }

        public static bool GetIdentityValue(OperatorType operation)
        {
            switch (operation)
            {
                // Or starts from false and And starts from true, so folding a single result x
                // gives x either way.
                case OperatorType.Or:
                    return false;
                default:
                    return true;
            }
        }

        public static bool NOP(IComparable value1, IComparable value2)
        {
            return true;
        }

        public static bool Equal(IComparable value1, IComparable value2)
        {
            // CompareTo(object) on built-in types throws ArgumentException when the second value
            // has a different runtime type, such as int compared against long.
            return value1.CompareTo(value2) == 0;
        }

        public static bool NotEqual(IComparable value1, IComparable value2)
        {
            return value1.CompareTo(value2) != 0;
        }

        public static bool LessThan(IComparable value1, IComparable value2)
        {
            return value1.CompareTo(value2) < 0;
        }

        public static bool GreaterThan(IComparable value1, IComparable value2)
        {
            return value1.CompareTo(value2) > 0;
        }

        public static bool LessOrEqual(IComparable value1, IComparable value2)
        {
            return value1.CompareTo(value2) <= 0;
        }

        public static bool GreaterOrEqual(IComparable value1, IComparable value2)
        {
            return value1.CompareTo(value2) >= 0;
        }

        public static bool And(bool value1, bool value2)
        {
            return value1 && value2;
        }

        public static bool Or(bool value1, bool value2)
        {
            return value1 || value2;
        }
        #endregion
    }
}
