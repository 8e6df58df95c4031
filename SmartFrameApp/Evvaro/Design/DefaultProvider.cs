using System;

namespace Evvaro.Design
{
    /// <summary>
    /// Base implementation of default provider class, capable of creating
    /// default instances of type T.
    /// </summary>
    public class DefaultProvider<T>
    {
        /// <summary>
        /// Gets new instance of a type <c>T</c>.
        /// This is also normally called when adding new
        /// Item to a collection in <see cref="GenericDictionaryEditor&lt;TKey, TValue&gt;"/>.
        /// </summary>
        /// <param name="usage">Describes how type is used (<see cref="DefaultUsage"/>).</param>
        /// <returns>Instance of type <c>T</c>.</returns>
        public virtual T GetDefault(DefaultUsage usage)
        {
            Type type = typeof(T);
            // Primitives and enums get default(T): 0, false, or the enum value 0 even when the
            // enum defines no member with that value. The usage argument is ignored here.
            if (type.IsPrimitive || type.IsEnum)
            {
                return default(T);
            }
            else if (type == typeof(string))
            {
                // Strings start empty rather than null.
                return (T)(object)string.Empty;
            }
            else
            {
                // Other types need a public parameterless constructor, otherwise Activator throws.
                // Non-primitive structs such as decimal come back zeroed.
                return Activator.CreateInstance<T>();
            }
        }
    }
}
