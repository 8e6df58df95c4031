namespace SmartFrame.Basic
{
    public class BeginInvokeOptimizer
    {
        /// <summary>
        /// The wait2 t m statistics viewer update lock
        /// </summary>
        private object Wait2TMStatisticsViewerUpdateLock = new object();
        /// <summary>
        /// The wait2 t m statistics viewer update count
        /// </summary>
        private int _Wait2TMStatisticsViewerUpdateCount;
        /// <summary>
        /// Called when [begin invoke].
        /// </summary>
        public void OnBeginInvoke()
        {
            lock (Wait2TMStatisticsViewerUpdateLock)
            {
                ++_Wait2TMStatisticsViewerUpdateCount;
            }
        }

        /// <summary>
        /// Called when [run begin invoke].
        /// </summary>
        /// <returns><c>true</c> if no further invocations are pending; otherwise, <c>false</c>.</returns>
        public bool OnRunBeginInvoke()
        {
            lock (Wait2TMStatisticsViewerUpdateLock)
            {
                --_Wait2TMStatisticsViewerUpdateCount;
                return _Wait2TMStatisticsViewerUpdateCount == 0;
            }
        }
    }

}
