using System.IO;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Helpers for the names of record files.
    /// </summary>
    public static class FileSinkFileName
    {
        /// <summary>
        /// The record folder when it exists, else the alternative folder when that exists, else
        /// the record folder.
        /// </summary>
        public static string SelectRecordFolder(string recordFolder, string alternativeFolder)
        {
            if (!Directory.Exists(recordFolder) && !string.IsNullOrEmpty(alternativeFolder) && Directory.Exists(alternativeFolder))
            {
                return alternativeFolder;
            }
            return recordFolder;
        }
    }
}
