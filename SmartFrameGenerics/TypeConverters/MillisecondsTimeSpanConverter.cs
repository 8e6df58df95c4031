/*
 * Formats a signed millisecond count for display as an optional minus, then hours (only when there
 * is at least one), then minutes, seconds and hundredths.
 */
using System;
using System.Windows.Data;

namespace SmartFrame.Generic.TypeConverters
{
    public class MillisecondsTimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed Int32; the cast fails on anything else.
            Int32 ms = (Int32)value;
            String result = "";
            TimeSpan timespan;
            if(ms >= 0)
            {
                timespan = new TimeSpan(0, 0, 0, 0, ms);
            }
            else
            {
                result += "-";
                timespan = new TimeSpan(0, 0, 0, 0, -ms);
            }

            if(timespan.Hours > 0 || timespan.Days > 0)
            {
                // Days fold into the hour count, so 3723456 ms gives "01:02:03.45", with the
                // hundredths truncated.
                result += (timespan.Days * 24 + timespan.Hours).ToString("D2") + ":";
            }
            return result
                + timespan.Minutes.ToString("D2") + ":"
                + timespan.Seconds.ToString("D2") + "."
                + (timespan.Milliseconds / 10).ToString("D2");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
