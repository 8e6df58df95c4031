using System;
using System.Threading.Tasks;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Timeouts measured with Environment.TickCount (wrap-safe) and small task helpers.
    /// </summary>
    public static class ThreadUtils
    {
        /// <summary>
        /// True when more than timeout ms have passed since tick.
        /// </summary>
        public static bool TimeoutOccured(int tick, int timeout)
        {
            return unchecked((uint)(Environment.TickCount - tick)) > (uint)timeout;
        }

        /// <summary>
        /// As above; on a timeout tick is set to now, so the next timeout is counted from here.
        /// </summary>
        public static bool TimeoutOccured(ref int tick, int timeout)
        {
            if (!TimeoutOccured(tick, timeout))
                return false;
            tick = Environment.TickCount;
            return true;
        }

        /// <summary>
        /// For ticks kept as long: true when more than timeout ms have passed since tick. A tick
        /// still ahead (long.MaxValue: nothing seen yet) never times out.
        /// </summary>
        public static bool TimeoutOccured(this long tick, int timeout)
        {
            return Environment.TickCount - tick > timeout;
        }

        /// <summary>
        /// As above, reading the current value of a field other threads set; tick is not changed.
        /// </summary>
        public static bool TimeoutOccured(ref long tick, int timeout)
        {
            return TimeoutOccured(System.Threading.Interlocked.Read(ref tick), timeout);
        }

        /// <summary>
        /// True once Environment.TickCount has reached timeoutTime.
        /// </summary>
        public static bool TimeoutReached(int timeoutTime)
        {
            return unchecked(Environment.TickCount - timeoutTime) >= 0;
        }

        /// <summary>
        /// As above for a time computed as long from TickCount.
        /// </summary>
        public static bool TimeoutReached(long timeoutTime)
        {
            return TimeoutReached(unchecked((int)timeoutTime));
        }

        public static void Report<T>(this IProgress<T> progress, T value)
        {
            progress?.Report(value);
        }

        /// <exception cref="TimeoutException">The task did not finish within timeout ms.</exception>
        public static async Task<T> WithTimeout<T>(this Task<T> task, int timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task)
                throw new TimeoutException();
            return await task;
        }
    }
}
