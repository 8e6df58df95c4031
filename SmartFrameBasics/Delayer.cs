using System;
using System.Timers;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Class Delayer.
    /// </summary>
    public class Delayer
    {
        /// <summary>
        /// Debounces calls: every Start pushes the single timer run back by the delay, while
        /// maxDelay caps how long a steady stream of Start calls can hold it off.
        /// </summary>
        System.Timers.Timer dataUpdateTimer;
        int msMaxDelay;
        DateTime? nextExecution;
        private Action<object> _method;
        private object _tag;

        /// <summary>
        /// Initializes a new instance of the <see cref="Delayer"/> class.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="maxDelay">The maximum delay.</param>
        public Delayer(int delay, int maxDelay)
        {
            msMaxDelay = maxDelay;
            dataUpdateTimer = new System.Timers.Timer();
            dataUpdateTimer.Interval = delay;
            // Fires once per Start; another run needs another Start.
            dataUpdateTimer.AutoReset = false;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Delayer"/> class.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="maxDelay">The maximum delay.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="method">The method.</param>
        public Delayer(int delay, int maxDelay, object tag, Action<object> method)
            : this(delay, maxDelay)
        {
            _method = method;
            _tag = tag;
            lock (dataUpdateTimer)
            {
                dataUpdateTimer.Elapsed += OnDelaytorWithTag;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Delayer"/> class.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="method">The method.</param>
        public Delayer(int delay, object tag, Action<object> method)
            : this(delay, -1, tag, method) { }

        /// <summary>
        /// Clears the deadline first so the next Start opens a new maxDelay window; exceptions from
        /// the callback are swallowed.
        /// </summary>
        private void OnDelaytorWithTag(object sender = null, ElapsedEventArgs e = null)
        {
            try
            {
                lock (dataUpdateTimer)
                {
                    nextExecution = null;
                }
                _method(_tag);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            lock (dataUpdateTimer)
            {
                dataUpdateTimer.Stop();
                if (!nextExecution.HasValue)
                {
                    // A negative maxDelay, such as the -1 the three-argument constructor passes,
                    // sets no deadline, so only the delay applies.
                    if (0 <= msMaxDelay)
                        nextExecution = DateTime.Now.AddMilliseconds(msMaxDelay);
                }
                else if (nextExecution.Value < DateTime.Now)
                {
                    // Runs on the caller's thread, and the timer is still restarted below.
                    // Example: delay 100, maxDelay 500, Start every 50 ms: the first Start sets a
                    // deadline 500 ms ahead, the first Start past it calls back at once.
                    OnDelaytorWithTag();
                }
                dataUpdateTimer.Start();
            }
        }
    }
}
