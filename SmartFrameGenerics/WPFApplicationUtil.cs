/*
 * Processes pending dispatcher work synchronously: PushFrame runs a nested loop until the
 * Background-priority callback clears Continue, so higher-priority queued items run first.
 */
using System.Windows.Threading;

namespace SmartFrame.Generic
{
	public static class WPFApplicationUtil
	{
		public static void DoEvents()
		{
			DispatcherFrame frame = new();
			Dispatcher.CurrentDispatcher.BeginInvoke
			(
				DispatcherPriority.Background,
				new DispatcherOperationCallback(ExitFrame), frame
			);
			Dispatcher.PushFrame(frame);
		}
		public static object ExitFrame(object f)
		{
			((DispatcherFrame)f).Continue = false;

			return null;
		}
	}
}
