using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Thread safe FIFO of fixed capacity. When full, the oldest entry is dropped for the new one.
    /// Readers can block in WaitForNewData until a writer adds data or SignalNewData is called.
    /// </summary>
    public class RingBuffer<T> : IDisposable
    {
        private readonly T[] items;
        private int head;
        private int count;
        private readonly object gate = new object();
        private AutoResetEvent newData = new AutoResetEvent(false);

        public RingBuffer() : this(1024)
        {
        }

        public RingBuffer(int capacity)
        {
            items = new T[Math.Max(1, capacity)];
        }

        public int BufferSize => items.Length;

        public int BufferCount
        {
            get { lock (gate) { return count; } }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Adds an item; returns false when an older item had to be dropped for it.
        /// </summary>
        public bool add(T item)
        {
            bool dropped;
            lock (gate)
            {
                dropped = count == items.Length;
                if (dropped)
                {
                    head = (head + 1) % items.Length;
                    count--;
                }
                items[(head + count) % items.Length] = item;
                count++;
            }
            SignalNewData();
            return !dropped;
        }

        /// <summary>
        /// Adds the items in their order; returns false when older items had to be dropped.
        /// </summary>
        public bool add(T[] newItems)
        {
            bool kept = true;
            foreach (T item in newItems)
            {
                kept &= add(item);
            }
            return kept;
        }

        /// <summary>
        /// Removes and returns the oldest item, or default(T) when the buffer is empty.
        /// </summary>
        public T take()
        {
            lock (gate)
            {
                if (count == 0)
                {
                    return default(T);
                }
                T item = items[head];
                items[head] = default(T);
                head = (head + 1) % items.Length;
                count--;
                return item;
            }
        }

        /// <summary>
        /// Returns the item at index (0 is the oldest) without removing it, or default(T).
        /// </summary>
        public T peakAt(int index)
        {
            lock (gate)
            {
                if (index < 0 || index >= count)
                {
                    return default(T);
                }
                return items[(head + index) % items.Length];
            }
        }

        /// <summary>
        /// Removes the given number of oldest items.
        /// </summary>
        public void purge(int number)
        {
            lock (gate)
            {
                for (int i = 0; i < number && count > 0; i++)
                {
                    items[head] = default(T);
                    head = (head + 1) % items.Length;
                    count--;
                }
            }
        }

        public void clear()
        {
            purge(int.MaxValue);
        }

        public void SignalNewData()
        {
            if (!IsDisposed)
            {
                newData.Set();
            }
        }

        /// <summary>
        /// Blocks until data is added or SignalNewData is called (at most 100 ms, so callers can
        /// check for cancellation).
        /// </summary>
        public void WaitForNewData()
        {
            if (!IsDisposed)
            {
                newData.WaitOne(100);
            }
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            newData.Set();
            newData.Close();
            clear();
        }
    }
}
