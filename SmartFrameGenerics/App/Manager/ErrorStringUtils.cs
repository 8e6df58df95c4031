/*
 * Joins only the non-blank strings; (", ", "a", " ", "b") gives "a, b", and all-blank input gives
 * an empty string.
 */
using System.Linq;

namespace SmartFrame.App.Manager
{
    public static class ErrorStringUtils
    {
        public static string JoinErrors(string separator, params string[] errs)
        {
            var errss = errs.Where(a => !string.IsNullOrWhiteSpace(a));
            if (!errss.Any())
                return string.Empty;

            return string.Join(separator, errss);
        }
    }
}
