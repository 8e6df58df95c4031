using System;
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

        /// <summary>
        /// "_yyyyMMdd_HHmmss" of the given time, e.g. "_20240131_235959".
        /// </summary>
        public static string GetDateTimeExtension(DateTime dt)
        {
            return dt.ToString("_yyyyMMdd_HHmmss");
        }

        /// <summary>
        /// "_" and the last byte of the host's IP address, e.g. "_17".
        /// </summary>
        public static string GetIPExtension(string ipAddressLastByte)
        {
            return "_" + ipAddressLastByte;
        }
    }
}
