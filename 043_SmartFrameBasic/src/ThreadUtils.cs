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
        /// True once Environment.TickCount has reached timeoutTime.
        /// </summary>
        public static bool TimeoutReached(int timeoutTime)
        {
            return unchecked(Environment.TickCount - timeoutTime) >= 0;
        }

        public static void Report<T>(IProgress<T> progress, T value)
        {
            progress?.Report(value);
        }

        /// <exception cref="TimeoutException">The task did not finish within timeout ms.</exception>
        public static async Task<T> WithTimeout<T>(Task<T> task, int timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task)
                throw new TimeoutException();
            return await task;
        }
    }
}
