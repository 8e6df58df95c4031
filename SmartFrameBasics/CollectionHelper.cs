using System.Collections.Generic;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Lookups and key handling shared by dictionaries across the parts.
    /// </summary>
    public static class CollectionHelper
    {
        /// <summary>
        /// The lowest key from 1 up that is not yet used, e.g. { 1, 2, 4 } gives 3 and an empty
        /// collection gives 1.
        /// </summary>
        public static int GetNextKeyValue(ICollection<int> keys)
        {
            for (int i = 1; i <= keys.Count; i++)
            {
                if (!keys.Contains(i))
                    return i;
            }
            return keys.Count + 1;
        }

        /// <summary>
        /// Like TryGetValue, but a key stored with a null value counts as not found.
        /// </summary>
        public static bool TryGetValueNotNull<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, out TValue value)
        {
            return dictionary.TryGetValue(key, out value) && value != null;
        }

        /// <summary>
        /// True when the collection holds at least one of the items.
        /// </summary>
        public static bool ContainsAny<T>(IEnumerable<T> collection, IEnumerable<T> items)
        {
            HashSet<T> set = new HashSet<T>(collection);
            foreach (T item in items)
            {
                if (set.Contains(item))
                    return true;
            }
            return false;
        }
    }
}
