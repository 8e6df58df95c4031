/*
 * Lists an enum type's members as name/value pairs sorted by name. GetEnum pairs each name with
 * its value and wraps both in z, whose properties only its constructor sets.
 */
using System.Collections.Generic;
using System.Linq;
namespace SmartFrame.Basic
{
    
    public class EnumUtil
    {

        public static IEnumerable<object> GetEnum<T>()
        {
            var enumerationType = typeof(T);
            var names = System.Enum.GetNames(enumerationType);
            var values = System.Enum.GetValues(enumerationType);

            // Enum.GetNames and Enum.GetValues share one order, so index i pairs a name with its
            // own value. The pairs are then sorted by name text, so Blue comes before Red whatever
            // their numbers.
            return Enumerable.Range(0, names.Length)
                .Select(i => new z<object, object>(names.GetValue(i), values.GetValue(i)))
                .OrderBy(pair => pair.Name);
        }
    }

    /// <summary>
    /// A name/value pair of GetEnum.
    /// </summary>
    public class z<TName, TValue>
    {
        public TName Name { get; private set; }
        public TValue Value { get; private set; }

        public z(TName name, TValue value)
        {
            Name = name;
            Value = value;
        }
    }
}
