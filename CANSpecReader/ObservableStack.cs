/*
 * A Stack<T> that raises CollectionChanged after Clear, Push and Pop. It does this by hiding the
 * base methods with new rather than overriding them, so calls made through a plain Stack<T>
 * reference change the stack without raising the event.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CANSpecReader
{
    public class ObservableStack<T> : Stack<T>, INotifyCollectionChanged
    {
        public new void Clear()
        {
            // The Reset is raised after the stack is empty, so listeners that re-read the stack
            // see zero items.
            base.Clear();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public new T Pop()
        {
            T result = base.Pop();
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            handler?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this));
            return result;
        }

        public new void Push(T item)
        {
            base.Push(item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this));
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
