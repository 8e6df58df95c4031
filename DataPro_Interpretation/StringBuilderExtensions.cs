/*
 * Appends one line per dictionary entry and returns the same builder so calls can be chained.
 */
using System.Collections.Generic;
using System.Text;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    internal static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends one line "key: value" per entry.
        /// </summary>
        public static StringBuilder AppendDictionary<TKey, TValue>(this StringBuilder str, IDictionary<TKey, TValue> dictionary)
        {
            foreach (KeyValuePair<TKey, TValue> entry in dictionary)
            {
                // A null key or value adds nothing to its side of the line, because string
                // concatenation treats null as empty.
                str.AppendLine(entry.Key + ": " + entry.Value);
            }
            return str;
        }
    }
}
