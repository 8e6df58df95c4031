using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SmartFrame.Basic
{
    /// <summary>
    /// Provides various utility funcs and datatypes concerning date and time handling.
    /// </summary>
    public class DateTimeUtil
    {
        public static DateTime UTCStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        public static DateTime startDate = new DateTime(1970, 1, 1);

        [DllImport("ntdll.dll")]
        public static extern void NtSetTimerResolution(uint DesiredResolution, bool SetResolution, ref uint CurrentResolution);

        [DllImport("ntdll.dll")]
        public static extern void NtQueryTimerResolution(ref uint MinimumResolution, ref uint MaximumResolution, ref uint CurrentResolution);

        /// <summary>
        /// Gets the current system timer resolution.
        /// </summary>
        public static uint GetCurrentTimerResolution()
        {
            uint CurrentResolution = 0, min = 0, max = 0;
            NtQueryTimerResolution(ref min, ref max, ref CurrentResolution);
            return CurrentResolution;
        }

        /// <summary>
        /// Sets the maximum possible timer resolution to the system timer.
        /// </summary>
        public static uint SetMaxTimerResolution()
        {
            uint CurrentResolution = 0, min = 0, max = 0;
            // The query fills min and max before the set call, so max passed on the next line is
            // the value the system reported.
            NtQueryTimerResolution(ref min, ref max, ref CurrentResolution);
            // CurrentResolution is overwritten by the set call and returned, so the caller sees
            // the resolution actually in effect, not the one requested.
            NtSetTimerResolution(max, true, ref CurrentResolution);
            return CurrentResolution;
        }

        /// <summary>
        /// Sets the minimal possible timer resolution to the system timer.
        /// </summary>
        public static uint SetMinTimerResolution()
        {
            uint CurrentResolution = 0, min = 0, max = 0;
            NtQueryTimerResolution(ref min, ref max, ref CurrentResolution);
            // Same sequence as SetMaxTimerResolution, but requests the reported minimum.
            NtSetTimerResolution(min, true, ref CurrentResolution);
            return CurrentResolution;
        }

        /// <summary>
        /// Gets a string from a DateTime containing date and time
        /// </summary>
        public static string GetDateTimeString(DateTime date)
        {
            return date.ToShortDateString() + " " + date.ToLongTimeString();
        }

        /// <summary>
        /// Gets a DateTime from seconds, milliseconds and microseconds.
        /// </summary>
        public static DateTime GetDateTime(uint seconds, uint milliseconds, uint microseconds)
        {
            // Ticks are counted from 1970-01-01 and the result is marked UTC, so seconds are
            // Unix-style; for example 1 s, 500 ms, 250 us gives 10,000,000 + 5,000,000 + 2,500
            // ticks after that start.
            return new DateTime(ToTicks(seconds, milliseconds, microseconds) + startDate.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Gets timespan in ticks from seconds, milliseconds and microseconds.
        /// </summary>
        public static long ToTicks(uint seconds, uint milliseconds, uint microseconds)
        {
            // The seconds are widened to UInt64 before multiplying, because a uint seconds value
            // times 10,000,000 does not fit in 32 bits.
            UInt64 s1 = seconds * Convert.ToUInt64(TimeSpan.TicksPerSecond);
            long ms = milliseconds * Convert.ToInt64(TimeSpan.TicksPerMillisecond);
            // One microsecond is 10 ticks (TicksPerMillisecond 10,000 divided by 1000), so
            // microseconds below 1 tick cannot occur and none are lost.
            long us = microseconds * (Convert.ToInt64(TimeSpan.TicksPerMillisecond) / 1000);
            // Convert.ToInt64 throws OverflowException if s1 exceeds long.MaxValue, but uint
            // seconds times 10,000,000 always stays far below that.
            return Convert.ToInt64(s1) + ms + us;
        }
    }

    /// <summary>
    /// Stores a timestamp as ticks and provides functions to work with that timestamp.
    /// </summary>
    public class TimedTickedObject
    {
        public long Ticks;

        /// <summary>
        /// Gets the DateTime in local time.
        /// </summary>
        /// <value>
        /// The Ticks converted to Local time.
        /// </value>
        public DateTime dateTime
        {
            get
            {
                // Ticks are treated as UTC and converted to local time; ToLocalTime applies the
                // machine's current time zone rules.
                return new DateTime(Ticks, DateTimeKind.Utc).ToLocalTime();
            }
        }

        /// <summary>
        /// Gets the DateTime in UTC.
        /// </summary>
        /// <value>
        /// The DateTime in UTC
        /// </value>
        public DateTime dateTimeUTC
        {
            get
            {
                return new DateTime(Ticks, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Gets the date time string in local time.
        /// </summary>
        public string DateTimeString
        {
            get
            {
                return dateTime.ToShortDateString() + " " + dateTime.ToLongTimeString();
            }
        }

        /// <summary>
        /// Takes seconds, milliseconds and microseconds to set the DateTime. Returns the DateTime in local time.
        /// </summary>
        public DateTime SetGetDateTime(uint seconds, uint milliseconds, uint microseconds)
        {
            // Uses the same 1970-based epoch as DateTimeUtil.GetDateTime, so both give identical
            // ticks for the same input.
            Ticks = DateTimeUtil.ToTicks(seconds, milliseconds, microseconds) + DateTimeUtil.startDate.Ticks;
            return dateTime;
        }
    }
}
