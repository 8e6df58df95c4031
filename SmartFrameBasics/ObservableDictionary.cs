/*
 * Wraps a Dictionary. Reads go straight to it, while each change is made on it first and then
 * reported by OnChanged. OnChanged raises CollectionChanged with the affected KeyValuePairs and
 * then four PropertyChanged notifications. The events are not serialized, so a deserialized copy
 * starts with no handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;

namespace SmartFrame.Basic
{
    /// <summary>
    /// A dictionary that raises CollectionChanged (items are KeyValuePairs) and PropertyChanged on
    /// every change.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Count = {Count}")]
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> internalDictionary = new Dictionary<TKey, TValue>();
        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get
            {
                return internalDictionary[key];
            }
            // An existing key raises Replace with the new and old pairs: d["a"] = 1 then d["a"] =
            // 2 reports ("a", 2) replacing ("a", 1). A new key takes the Add path and raises Add.
            set
            {
                TValue oldValue;
                if (internalDictionary.TryGetValue(key, out oldValue))
                {
                    internalDictionary[key] = value;
                    OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// The inner dictionary's live key and value collections. They change with it but raise no
        /// events of their own.
        /// </summary>
        public ICollection<TKey> Keys => internalDictionary.Keys;

        public ICollection<TValue> Values => internalDictionary.Values;

        public int Count => internalDictionary.Count;

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => false;

        /// <summary>
        /// A duplicate or null key throws from the inner Add before any event is raised.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            internalDictionary.Add(key, value);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            TValue oldValue;
            // The old value is read first so the Remove event can carry the removed pair. A
            // missing key returns false with no event.
            if (!internalDictionary.TryGetValue(key, out oldValue))
                return false;
            internalDictionary.Remove(key);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, oldValue)));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both the key and the value match, comparing the value by its
            // default equality.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            internalDictionary.Clear();
            // Reset is raised even when the dictionary was already empty.
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key)
        {
            return internalDictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)internalDictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return internalDictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)internalDictionary).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// A snapshot of the values; later changes of the dictionary are not reflected in it.
        /// </summary>
        public ObservableList<TValue> GetValuesAsObservableList()
        {
            return new ObservableList<TValue>(internalDictionary.Values);
        }

        /// <summary>
        /// Enumerates the inner dictionary, so changing this dictionary during a foreach throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return internalDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
            // All four names are raised after every change, including a Replace that leaves Count
            // as it was. CollectionChanged handlers run before them.
            foreach (var name in new[] { PropertyName.CountString, PropertyName.IndexerName, PropertyName.KeysName, PropertyName.ValuesName })
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
