using System.Collections;
using System.Collections.Generic;

namespace SmartFrame.Basic
{
    /// <summary>
    /// A stack that holds at most Size items; pushing onto a full stack drops the oldest item.
    /// Enumerates from the top (newest) down.
    /// </summary>
    public class SizedStack<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> items = new LinkedList<T>();
        private int size;

        public SizedStack(int size)
        {
            Size = size;
        }

        public int Size
        {
            get { return size; }
            set
            {
                size = value;
                while (items.Count > size)
                    items.RemoveLast();
            }
        }

        public int Count { get { return items.Count; } }

        /// <summary>
        /// Returns the item dropped from the bottom of a full stack, else default(T).
        /// </summary>
        public T Push(T item)
        {
            items.AddFirst(item);
            if (items.Count <= size)
                return default(T);
            T dropped = items.Last.Value;
            items.RemoveLast();
            return dropped;
        }

        public T Pop()
        {
            T item = Peek();
            items.RemoveFirst();
            return item;
        }

        public T Peek()
        {
            if (items.Count == 0)
                throw new System.InvalidOperationException("Stack empty.");
            return items.First.Value;
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
