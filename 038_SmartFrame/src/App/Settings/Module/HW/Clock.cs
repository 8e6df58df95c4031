using System.Threading;
using System.Windows.Forms;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// Waiting that keeps the window responsive.
    /// </summary>
    public static class Clock
    {
        /// <summary>
        /// Waits the given milliseconds; on the window thread, window messages are handled meanwhile.
        /// </summary>
        public static void NoBlockingWaitFor(int milliseconds)
        {
            int end = System.Environment.TickCount + milliseconds;
            while (!ThreadUtils.TimeoutReached(end))
            {
                if (Application.MessageLoop)
                {
                    Application.DoEvents();
                }
                Thread.Sleep(10);
            }
        }
    }
}
