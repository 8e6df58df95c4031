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
        /// Whether this thread handles the window's messages (it holds the window's context; under
        /// Mono Application.MessageLoop turns false once a modal dialog has closed).
        /// </summary>
        public static bool OnWindowThread => SynchronizationContext.Current is WindowsFormsSynchronizationContext;

        /// <summary>
        /// Waits the given milliseconds; on the window thread, window messages are handled meanwhile.
        /// </summary>
        public static void NoBlockingWaitFor(int milliseconds)
        {
            int end = System.Environment.TickCount + milliseconds;
            while (!ThreadUtils.TimeoutReached(end))
            {
                if (OnWindowThread)
                {
                    Application.DoEvents();
                }
                Thread.Sleep(10);
            }
        }
    }
}
