using System;
using System.Threading;
using System.Threading.Tasks;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Lets one owner at a time run a batch of actions; the owner that holds it may enter again.
    /// </summary>
    public class ActionSynchronizer : IDisposable
    {
        /// <summary>
        /// Milliseconds to wait for the synchronizer before giving up.
        /// </summary>
        public const int DefaultActionTimeout = 30000;

        private readonly object gate = new object();
        private object owner;
        private int depth;

        /// <summary>
        /// Takes the synchronizer for the caller; false when another owner keeps it longer than timeout (-1 waits for ever).
        /// </summary>
        public bool Enter(object caller, int timeout = DefaultActionTimeout, string callerName = null)
        {
            var start = Environment.TickCount;
            lock (gate)
            {
                while (owner != null && !ReferenceEquals(owner, caller))
                {
                    var left = timeout < 0 ? Timeout.Infinite : timeout - (Environment.TickCount - start);
                    if (timeout >= 0 && left <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(gate, left);
                }
                owner = caller;
                if (depth++ == 0)
                {
                    StopWatch.Restart();
                }
                return true;
            }
        }

        public void Exit(object caller)
        {
            lock (gate)
            {
                if (!ReferenceEquals(owner, caller))
                {
                    return;
                }
                if (--depth == 0)
                {
                    owner = null;
                    Monitor.PulseAll(gate);
                }
            }
        }

        /// <summary>
        /// How long the current owner has held the synchronizer.
        /// </summary>
        public System.Diagnostics.Stopwatch StopWatch { get; } = new System.Diagnostics.Stopwatch();

        public bool HoldsLock(object caller)
        {
            lock (gate)
            {
                return owner != null && ReferenceEquals(owner, caller);
            }
        }

        public Task<bool> EnterAsync(object caller, int timeout, CancellationToken cancelToken = default(CancellationToken), string callerName = null)
        {
            return Task.Run(() => Enter(caller, timeout, callerName), cancelToken);
        }

        /// <summary>
        /// Frees the synchronizer whoever holds it and wakes the waiting callers.
        /// </summary>
        public void Dispose()
        {
            lock (gate)
            {
                owner = null;
                depth = 0;
                Monitor.PulseAll(gate);
            }
        }

        public bool DoAction(object caller, Action action, int timeout = -1, string callerName = null)
        {
            if (!Enter(caller, timeout, callerName))
            {
                return false;
            }
            try
            {
                action?.Invoke();
                return true;
            }
            finally
            {
                Exit(caller);
            }
        }

        public Task<bool> DoActionAsync(object caller, Action action, int timeout = -1, CancellationToken cancelToken = default(CancellationToken), string callerName = null)
        {
            return Task.Run(() => DoAction(caller, action, timeout, callerName), cancelToken);
        }
    }
}
