/*
 * Builds expander header text by wrapping the given header in fixed leading and trailing spaces.
 */
namespace SmartFrame.WPF.Controls
{
    public class DialogLayoutHelpers
    {
        public const string ExpanderHeaderPrefix = "  ";
        public const string ExpanderHeaderPostfix = " ";

        public static string ExpanderHeader(string header)
        {
            return ExpanderHeaderPrefix + header + ExpanderHeaderPostfix;
        }
    }
}
