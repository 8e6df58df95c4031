/*
 * Holds the file extensions, dotted extensions and file dialog filters of the application's file
 * types as constants, and swaps one file ending for another in a path.
 */
namespace SmartFrame.Basic
{
    /// <summary>
    /// File types of SmartFrame: ENDING_ is the bare extension, EXT_ the extension with its dot, FILTER_ a file dialog filter.
    /// </summary>
    public static class SMSFiles
    {
        public const string ENDING_DESKTOP = "dtsf";
        public const string ENDING_SET = "set";
        public const string ENDING_TISF = "tisf";
        public const string ENDING_NORVOLIN = "norvolin";
        public const string ENDING_DR = "dr";
        public const string ENDING_DR2 = "dr2";
        public const string ENDING_DRX = "drx";
        public const string ENDING_UMRR = "umrr";
        public const string ENDING_UMRR2 = "umrr2";

        /// <summary>
        /// Each EXT_ built from an ENDING_ is a compile-time constant too, so it stays in step when
        /// the ending changes; EXT_TISF_TEMPLATE and EXT_BACKUP have no bare ending.
        /// </summary>
        public const string EXT_DESKTOP = "." + ENDING_DESKTOP;
        public const string EXT_SET = "." + ENDING_SET;
        public const string EXT_TISF = "." + ENDING_TISF;
        public const string EXT_TISF_TEMPLATE = ".tisft";
        public const string EXT_NORVOLIN = "." + ENDING_NORVOLIN;
        public const string EXT_DR = "." + ENDING_DR;
        public const string EXT_DR2 = "." + ENDING_DR2;
        public const string EXT_BACKUP = ".bak";

        public const string FILTER_NORVOLIN = "|CAN specification files (*.norvolin)|*.norvolin";
        public const string FILTER_DR = "CAN data files (*.dr)|*.dr";
        public const string FILTER_DR2 = "CAN data files (*.dr2)|*.dr2";
        public const string FILTER_DRX = "CAN data files (*.drx)|*.drx";
        public const string FILTER_DR2_DRX = "CAN data files (*.dr2;*.drx)|*.dr2;*.drx";
        public const string FILTER_UMRR = "UMRR raw data files (*.umrr)|*.umrr";
        public const string FILTER_UMRR2 = "UMRR raw data files (*.umrr2)|*.umrr2";
        public const string FILTER_SaveTISFAs = "TISF files (*.tisf)|*.tisf";

        /// <summary>
        /// path with its ending oldEnding replaced by newEnding; path itself when it does not end so.
        /// </summary>
        public static string ReplaceEnding(string path, string oldEnding, string newEnding)
        {
            // The ending is matched as plain text without regard to case, so passing an EXT_ value
            // also checks the dot; a null or empty path or ending returns path unchanged.
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(oldEnding) || !path.EndsWith(oldEnding, System.StringComparison.OrdinalIgnoreCase))
                return path;
            // Only the matched length is cut: ("run.DR", ".dr", ".dr2") keeps "run" and gives
            // "run.dr2".
            return path.Substring(0, path.Length - oldEnding.Length) + newEnding;
        }
    }
}
