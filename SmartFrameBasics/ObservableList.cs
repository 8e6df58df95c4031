/*
 * Wraps an IList<T> so that each change made through it raises CollectionChanged with the action
 * and index, along with PropertyChanged for the count, indexer and values names. Reads pass
 * straight to the inner list. Items that implement INotifyPropertyChanged have their own
 * PropertyChanged forwarded through the list's PropertyChanged event. The list subscribes to an
 * item when it is added, inserted or assigned, and unsubscribes when the item is removed, replaced
 * or cleared. The event fields are not serialized, so OnDeserialization subscribes to the items
 * again.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SmartFrame.Basic
{
    /// <summary>
    /// This class encapsulates and serializes a List of type T
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Count = {internalList.Count}")]
    [DataContract(Namespace = "http://schemas.vendor.example/SmartFrameServices/Types")]
    public sealed class ObservableList<T> : IList<T>, IList, INotifyCollectionChanged, INotifyPropertyChanged, IDeserializationCallback
    {
        #region IList<T> Members

        /// <summary>
        /// The only serialized state, written through data contract serialization; every member
        /// reads or changes the list through this field.
        /// </summary>
        [DataMember]
        private IList<T> internalList;
        /// <summary>
        /// The field target keeps the delegate backing fields out of serialization, so subscribers
        /// are not written with the list and are gone after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableList()
        {
            internalList = new List<T>();
        }


        public ObservableList(IList<T> list)
        {
            // The given list is wrapped as it is, not copied, so changes made through the original
            // reference raise no events here.
            internalList = list;
            RegisterForwardingPropertyNotification();
        }

        public ObservableList(IEnumerable<T> collection)
        {
            // Copies the sequence, so later changes to the source are not seen.
            internalList = new List<T>(collection);
            RegisterForwardingPropertyNotification();
        }

        public int IndexOf(T item)
        {
            return internalList.IndexOf(item);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        /// <summary>
        /// Inserts an item at the index you insert
        /// </summary>
        public void Insert(int index, T item)
        {
            // The item is inserted before its events are subscribed and before the Add
            // notification, so handlers already find it at the given index.
            internalList.Insert(index, item);
            RegisterForwardingPropertyNotification(item as INotifyPropertyChanged);
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        /// <summary>
        /// Move Items within the List from an index to an other
        /// </summary>
        public void Move(int fromIdx, int toIdx)
        {
            // An index out of range, or equal source and target, returns without changing anything
            // and without raising an event.
            if (0 > fromIdx || Count <= fromIdx || 0 > toIdx || Count <= toIdx || fromIdx == toIdx)
                return;
            var item = internalList[fromIdx];
            internalList.RemoveAt(fromIdx);
            // After the removal Count is one smaller, so a target at the old last index is
            // appended; with Count 3, Move(0, 2) leaves Count 2 and the item goes to the end.
            if (Count <= toIdx)
                internalList.Add(item);
            else
                internalList.Insert(toIdx, item);
            OnCollectionChanged(NotifyCollectionChangedAction.Move, item, fromIdx, toIdx);
        }

        public void RemoveAt(int index)
        {
            var item = internalList[index];
            // The item is unsubscribed before it leaves the list, so its later property changes
            // are no longer forwarded.
            UnregisterForwardingPropertyNotification(item as INotifyPropertyChanged);
            internalList.RemoveAt(index);
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
        }

        public T this[int index]
        {
            get
            {
                return internalList[index];
            }
            set
            {
                // The old item is read first so it can be unsubscribed and reported as the
                // replaced item in the Replace event.
                var oldItem = internalList[index];
                UnregisterForwardingPropertyNotification(oldItem as INotifyPropertyChanged);
                internalList[index] = value;
                RegisterForwardingPropertyNotification(value as INotifyPropertyChanged);
                OnCollectionChanged(NotifyCollectionChangedAction.Replace, value, oldItem, index);
            }
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (T)value;
            }
        }

        public void Add(T item)
        {
            internalList.Add(item);
            RegisterForwardingPropertyNotification(item as INotifyPropertyChanged);
            // An appended item always sits at the last index, so Count - 1 is the index in the Add
            // event.
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, internalList.Count - 1);
        }

        public void AddRange(IEnumerable<T> list)
        {
            // Each element goes through Add, so one Add event is raised for each element and no
            // single range event is raised.
            foreach (var i in list)
                Add(i);
        }

        int IList.Add(object value)
        {
            Add((T)value);

            // Returns the index where the value was appended, as the non-generic Add requires.
            return Count - 1;
        }

        public void Clear()
        {
            // Unsubscribes from all items while they are still reachable, because after Clear
            // nothing is left to unsubscribe from.
            UnregisterForwardingPropertyNotification();
            internalList.Clear();
            // Raises a Reset event, which carries no items.
            OnCollectionChanged();
        }

        void IList.Clear()
        {
            Clear();
        }

        public bool Contains(T item)
        {
            return internalList.Contains(item);
        }

        bool IList.Contains(object value)
        {
            // The type test keeps a wrong type from throwing on the cast; a null value fails the
            // test and gives false.
            return (value is T) && Contains((T)value);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            internalList.CopyTo(array, arrayIndex);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            // Copies from the start of the list until either the list or the target array runs
            // out, so a short array gets only part of the list and no exception is thrown.
            for (int i = index, j = 0; (j < Count) && (i < array.Length); j++, i++)
            {
                array.SetValue(internalList[j], i);
            }
        }

        public int Count
        {
            get { return internalList.Count; }
        }

        int ICollection.Count
        {
            get { return internalList.Count; }
        }

        public bool IsReadOnly
        {
            get { return internalList.IsReadOnly; }
        }

        bool IList.IsReadOnly
        {
            get { return internalList.IsReadOnly; }
        }

        bool IList.IsFixedSize
        {
            // Reports false when the inner list does not implement the non-generic IList.
            get { return (internalList as IList)?.IsFixedSize ?? false; }
        }

        object ICollection.SyncRoot
        {
            get { return (internalList as ICollection)?.SyncRoot ?? false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return (internalList as ICollection)?.IsSynchronized ?? false; }
        }

        public bool Remove(T item)
        {
            lock (this)
            {
                // The index is taken before removal because the item can no longer be found
                // afterwards, and the Remove event needs it.
                var origIdx = internalList.IndexOf(item);
                // The index is taken from the first equal element, which is the one the inner
                // Remove takes out.
                if (!internalList.Remove(item))
                    return false;

                UnregisterForwardingPropertyNotification(item as INotifyPropertyChanged);
                OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, origIdx);
                return true;
            }
        }

        public int RemoveAll(Predicate<T> match)
        {
            lock (this)
            {
                // The matches are copied to a new list first, so the removals do not change the
                // sequence being enumerated; each match then goes through Remove and raises its
                // own event.
                var preList = internalList.Where(a => match(a)).ToList();
                foreach (var i in preList)
                    Remove(i);
                // Returns the number of matching elements found before the removals.
                return preList.Count();
            }
        }

        void IList.Remove(object value)
        {
            Remove((T)value);
        }

        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return internalList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return internalList.GetEnumerator();
        }

        #endregion IList<T> Members

        #region CollectionChanged + PropertChanged Implementation

        private void OnPropertyChanged()
        {
            // Each change reports these three names, including Values, so bindings to the count or
            // the indexer refresh.
            OnPropertyChanged(PropertyName.CountString);
            OnPropertyChanged(PropertyName.IndexerName);
            OnPropertyChanged(PropertyName.ValuesName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnCollectionChanged()
        {
            OnPropertyChanged();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, T changedItem, int at)
        {
            OnPropertyChanged();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, changedItem, at));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, T newItem, T oldItem, int at)
        {
            OnPropertyChanged();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, newItem, oldItem, at));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, IList newItems)
        {
            OnPropertyChanged();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, newItems));
        }

        private void OnCollectionChanged(NotifyCollectionChangedAction action, T changedItem, int oldIndex, int index)
        {
            OnPropertyChanged();
            // The event constructor takes the new index before the old one, so the parameters are
            // passed in swapped order: index is the target and oldIndex is the source.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, changedItem, index, oldIndex));
        }

        /// <summary>
        /// Raises the list's PropertyChanged with the item as sender, so handlers can tell a
        /// forwarded item change from a change to the list by the sender.
        /// </summary>
        private void forwardNotification(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        private void UnregisterForwardingPropertyNotification(INotifyPropertyChanged origin)
        {
            if (origin != null)
                origin.PropertyChanged -= forwardNotification;
        }

        private void RegisterForwardingPropertyNotification(INotifyPropertyChanged origin)
        {
            if (origin != null)
            {
                // Removing the handler first means that registering one item twice still leaves
                // only one subscription, so each change is forwarded once.
                UnregisterForwardingPropertyNotification(origin);
                origin.PropertyChanged += forwardNotification;
            }
        }

        public void RegisterForwardingPropertyNotification()
        {
            // Returns early for a null inner list, which the IList<T> constructor can be given.
            if (internalList == null)
                return;
            foreach (T item in internalList)
                RegisterForwardingPropertyNotification(item as INotifyPropertyChanged);
        }

        public void UnregisterForwardingPropertyNotification()
        {
            if (internalList == null)
                return;
            foreach (T item in internalList)
                UnregisterForwardingPropertyNotification(item as INotifyPropertyChanged);
        }
        #endregion CollectionChanged + PropertChanged Implementation

        /// <summary>
        /// Passes the callback on to items that implement it, with the list as sender, then
        /// subscribes to all items again, since the forwarding handlers were not serialized.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            foreach (var s in internalList)
            {
                var d = s as IDeserializationCallback;
                if (d != null)
                    d.OnDeserialization(this);
            }
            RegisterForwardingPropertyNotification();
        }
    }
}
