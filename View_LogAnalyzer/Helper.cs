/*
 * Shared read-only constants for the log viewer: timestamp and duration format strings, plus the
 * fixed sets of filter types and switch levels that are offered.
 */
using SmartFrame.App.Manager;
using System.Collections.Generic;

namespace SmartFrame.Modules.View.LogAnalyzer
{
    public static class Helper
    {
        /// <summary>
        /// Backslashes make each colon and dot a literal character, rather than a culture-dependent
        /// separator.
        /// </summary>
        public static readonly string DateTimeFormat = @"dd.MM.yyyy HH\:mm\:ss\.fff";
        public static readonly string ShortDateTimeFormat = @"HH\:mm\:ss\.fff";
        /// <summary>
        /// The TimeSpan "hh" specifier shows only the hours part, so 1 day 2 h 3 min prints as
        /// 02:03:00.000.
        /// </summary>
        public static readonly string TimeSpanFormat = @"hh\:mm\:ss\.fff";

        public static readonly List<FilterTypes> SuportedFilterTypes = new List<FilterTypes>
        {
            FilterTypes.Maximum,
            FilterTypes.Minimum,
            FilterTypes.Only,
            FilterTypes.Exclusive,
        };

        public static readonly List<SwitchLevel> SupportedSwitchLevel = new List<SwitchLevel>
        {
            SwitchLevel.Info,
            SwitchLevel.Warning,
            SwitchLevel.Error,
            SwitchLevel.StopError,
            SwitchLevel.Verbose,
        };
    }
}
