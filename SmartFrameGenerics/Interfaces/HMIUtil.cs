/*
 * Polling waits that either pump Windows Forms messages or block the thread, plus caller-name,
 * text-edit and numeric range helpers. The waits count elapsed time by adding up their sleep
 * interval rather than reading a clock. Time spent in the condition or in message handling
 * therefore lengthens the real wait.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Threading;

namespace SmartFrame.Generic.Interfaces
{
    public static class HMIUtil
    {
        public static class ActionUtil
        {
            public enum Action
            {
                NotAllowed=-1,
                NoChangeNecessary =0,
                SilentChangePossible = 1,
                WarningChangePossible = 2,
                AskUserChangePossible = 3,
                // Results of the TMEM configurator's sensor set check, in rising demand.
                Ok = 4,
                SetFreq = 5,
                SetAll = 6,
                ClearAll = 7,
            }

            private static bool shallChange(Action a)
            {
                return ((a != Action.NotAllowed) && (a != Action.NoChangeNecessary));
            }

            /// <summary>
            /// Compares numerically, so NotAllowed (-1) and NoChangeNecessary (0) also count as
            /// silent.
            /// </summary>
            private static bool isSilent(Action a)
            {
                return (a <= Action.SilentChangePossible);
            }
        }

        public interface WaitConditionContext
        {
            bool Continue(double percentage);
        }

        /// <summary>
        /// Calls DoEvents between checks so the UI keeps running. The interval is timeOut/100, at
        /// least 10 ms: 1000 gives 10 ms and 5000 gives 50 ms. A negative timeOut polls every 250
        /// ms, and zero or negative waits without limit.
        /// </summary>
        public static bool FriendlyWaitFor(Func<bool> condition, int timeOut = 1000)
        {
            int mininterval = ((timeOut < 0) ? 250 : Math.Max(timeOut / 100, 10));

            if (timeOut <= 0) timeOut = int.MaxValue;

            while (0 < timeOut)
            {
                if (condition.Invoke()) return true;

                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mininterval);
                timeOut -= mininterval;
            }

            return false;
        }

        /// <summary>
        /// Blocks the thread without pumping messages. The interval divides by 1000 instead, so
        /// 1000 gives 10 ms and 20000 gives 20 ms.
        /// </summary>
        public static bool BlockingWaitFor(Func<bool> condition, int timeOut = 1000)
        {
            int mininterval = ((timeOut < 0) ? 250 : Math.Max(timeOut / 1000, 10));

            if (timeOut <= 0) timeOut = int.MaxValue;

            while (0 < timeOut)
            {
                if (condition.Invoke()) return true;

                Thread.Sleep(mininterval);

                timeOut -= mininterval;
            }

            return false;
        }
        /// <summary>
        /// Passes the elapsed fraction toNow/timeOut to Continue and returns true as soon as
        /// Continue does. A null context waits out the timeout and returns false. An unlimited
        /// timeout keeps the fraction near zero.
        /// </summary>
        public static bool FriendlyWaitFor(WaitConditionContext context, int timeOut = 1000)
        {
            int mininterval = ((timeOut < 0) ? 250 : Math.Max(timeOut / 1000, 10));

            if (timeOut <= 0) timeOut = int.MaxValue;

            int toNow = 0;

            while (toNow < timeOut)
            {
                if ((context != null) && context.Continue((double)toNow / (double)timeOut)) return true;

                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(mininterval);

                toNow += mininterval;
            }

            return false;
        }

        public static string GetCaller([CallerMemberName] string caller = null)
        {
            return caller;
        }

        /// <summary>
        /// Text after replacing the selection with new_text: "abcdef" with start 2, length 2 and
        /// "X" gives "abXef".
        /// </summary>
        public static string CombinedEditText(System.Windows.Controls.TextBox tb, string new_text)
        {
            return tb.Text.Substring(0, tb.SelectionStart) + new_text + tb.Text.Substring(tb.SelectionStart + tb.SelectionLength);
        }

        /// <summary>
        /// Takes no 0x prefix, and bounds are inclusive. "FF" gives 255, while "FFFFFFFF" gives -1
        /// because eight-digit values wrap into int.
        /// </summary>
        public static bool IsValidHex(string str, int min, int max)
        {
            return int.TryParse(str, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out int val) && val >= min && val <= max;
        }

        public static bool IsValid(string str, int min, int max)
        {
            return int.TryParse(str, out int val) && val >= min && val <= max;
        }
        public static bool IsValid(string str, float min, float max)
        {
            return float.TryParse(str, out float val) && val >= min && val <= max;
        }

        public static bool IsValid(string str, double min, double max)
        {
            return double.TryParse(str, out double val) && val >= min && val <= max;
        }
    }
}
