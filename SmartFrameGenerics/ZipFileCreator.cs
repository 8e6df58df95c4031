/*
 * Builds a zip archive from a list of file paths, either replacing any existing archive or adding
 * to it. Both paths go through CreateOrAppendZipFile, which stores each file under its bare file
 * name at optimal compression.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SmartFrame.Generic
{
    public static class ZipFileCreator
    {
        public static void CreateZipFile(string fileName, IEnumerable<string> files)
        {
            // ZipArchiveMode.Create opens with FileMode.CreateNew, which throws if the file
            // exists, so the old archive is deleted first.
            if (File.Exists(fileName)) File.Delete(fileName);
            CreateOrAppendZipFile(fileName, files, ZipArchiveMode.Create);
        }

        public static void AppendZipFile(string fileName, IEnumerable<string> files)
        {
            // Update mode opens with OpenOrCreate, so a missing archive is created.
            CreateOrAppendZipFile(fileName, files, ZipArchiveMode.Update);
        }

        private static void CreateOrAppendZipFile(string fileName, IEnumerable<string> files, ZipArchiveMode mode)
        {
            ZipArchive zip = null;
            try
            {
                zip = ZipFile.Open(fileName, mode);
                foreach (var file in files)
                {
                    // Only the file name is kept, so two paths with the same name from different
                    // folders give two entries with one name; Update mode also adds a duplicate
                    // rather than replacing an entry.
                    zip.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
                }
            }
            finally
            {
                // Disposing writes the archive out, so it runs even when an entry fails, and
                // entries added before the failure are kept.
                zip?.Dispose();
            }
        }
    }
}
