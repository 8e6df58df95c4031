/*
 * Gives access to three user32 functions for the mouse cursor and the foreground window, and
 * reports the high-resolution timer frequency through Stopwatch.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SmartFrame.Basic
{
    public static class SystemInterops
    {
        /// <summary>
        /// Sequential layout keeps X then Y as two ints, the order the native cursor functions read
        /// and write.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Win32Point
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// The frequency of the high-resolution counter (Stopwatch uses the performance counter where there is one).
        /// </summary>
        public static bool QueryPerformanceFrequency(out long frequency)
        {
            frequency = Stopwatch.Frequency;
            // False when Stopwatch has no high-resolution counter; frequency is set in both cases.
            return Stopwatch.IsHighResolution;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref Win32Point point);

        [DllImport("user32.dll")]
        public static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
