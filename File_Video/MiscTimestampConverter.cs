/*
 * Converts an NTP timestamp, given as seconds since 1900 plus a 32-bit fraction, into microseconds
 * since 1970. Times before 1970 are clamped to 0.
 */
using System;

namespace SmartFrame.Modules.File.Video
{
    public static class MiscTimestampConverter
    {
        private static ulong _ntp_delta_in_us = 0;
        private static ulong ntp_delta
        {
            get
            {
                if (_ntp_delta_in_us == 0)
                {
                    System.DateTime NtpDate = new System.DateTime(1900, 1, 1);
                    System.DateTime UnixDate = new System.DateTime(1970, 1, 1);
                    // Ticks are 100 ns, so dividing by 10 gives microseconds: 25,567 days, or
                    // 2,208,988,800,000,000 µs.
                    _ntp_delta_in_us = (ulong)(UnixDate.Ticks - NtpDate.Ticks) / 10;
                }
                return _ntp_delta_in_us;
            }
        }
        private static ulong ntp_to_system_time(ulong ntp_time)
        {
            if (ntp_time < ntp_delta)
                return 0;
            return ntp_time - ntp_delta;
        }

        public static ulong ntp_timestamp_to_system_time(uint seconds, uint fraction)
        {
            // For seconds 2,208,988,801 with a half fraction, the result is about
            // 2,208,988,801,500,000 µs, which the delta reduces to about 1,500,000.
            var x = System.Convert.ToUInt64((ulong)((seconds + fraction / (System.Math.Pow(2, 32) - 1)) * 1000 * 1000));
            return ntp_to_system_time(x);
        }
    }
}
