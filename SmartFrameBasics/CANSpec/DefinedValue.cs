using System;

namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Indicates that the underlying value is defined
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{value} - {isDefined}")]
    public class DefinedValue<TValue>
        where TValue : IConvertible
    {
        /// <summary>
        /// The value
        /// </summary>
        public TValue value = default(TValue);
        /// <summary>
        /// If true, value is defined
        /// </summary>
        public bool isDefined = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefinedValue{TValue}"/> class.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <param name="isDef">if set to <c>true</c> [is defined].</param>
        public DefinedValue(TValue v, bool isDef)
        {
            value = v;
            isDefined = isDef;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="DefinedValue{TValue}"/> to the underlying value.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">Value is not defined.</exception>
        public static implicit operator TValue(DefinedValue<TValue> source)
        {
            // An undefined value throws instead of yielding default(TValue), so a real zero or
            // false stays distinct from "not set".
            if (!source.isDefined)
                throw new InvalidOperationException("Value is not defined.");

            return (source.value);
        }

        /// <summary>
        /// Creates the specified source.
        /// </summary>
        /// <typeparam name="TSource">The type of the source.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public static DefinedValue<TSource> Create<TSource>(Nullable<TSource> source) where TSource : struct, IConvertible
        {
            // A null input gives default(TSource) marked undefined. For example, (int?)null gives
            // value 0 with isDefined false, and 5 gives 5 with isDefined true.
            return new DefinedValue<TSource>(source ?? default(TSource), source.HasValue);
        }
    }
}
