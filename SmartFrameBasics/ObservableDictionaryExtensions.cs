using System;
using System.Collections.Generic;

namespace SmartFrame.Basic
{
    /// <summary>
    /// ToDictionary for an ObservableDictionary: one entry per element (a later element with the
    /// same key replaces the earlier one).
    /// </summary>
    public static class ObservableDictionaryExtensions
    {
        public static ObservableDictionary<TKey, TValue> ToObservableDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            var result = new ObservableDictionary<TKey, TValue>();
            foreach (TSource element in source)
            {
                result[keySelector(element)] = valueSelector(element);
            }
            return result;
        }
    }
}
