using System;

namespace SmartFrame.Basic
{
    /// <summary>
    /// CAN recordings (drive records): .dr, .dr2 and .drx files.
    /// </summary>
    public static class DriveRecFiles
    {
        private static readonly string[] Extensions = { "." + SMSFiles.ENDING_DR, "." + SMSFiles.ENDING_DR2, "." + SMSFiles.ENDING_DRX };

        /// <summary>
        /// True for a file name ending in .drx (any case).
        /// </summary>
        public static bool IsFileDRX(string fileName)
        {
            return fileName != null && fileName.EndsWith("." + SMSFiles.ENDING_DRX, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// fileName with its .dr/.dr2/.drx extension replaced by newEnding ("x.dr2", ".set" gives
        /// "x.set"); null when fileName has none of them.
        /// </summary>
        public static string ReplaceExtensionDR(string fileName, string newEnding)
        {
            if (fileName == null)
                return null;
            foreach (string ext in Extensions)
            {
                if (fileName.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                    return fileName.Substring(0, fileName.Length - ext.Length) + newEnding;
            }
            return null;
        }
    }
}
