/*
 * Helpers that check folders and drives before files are written, and that create scratch folders
 * under a shared temp root. Each check returns false for null or empty input and turns any
 * exception into false, so callers only get a yes or no.
 */
using System;

namespace SmartFrame.Basic
{
    public static class DirUtil
    {

        /// <summary>
        /// Rebuilt on each read from the user's temp path plus a SmartFramework subfolder; the
        /// trailing backslash lets names be appended directly.
        /// </summary>
        public static string SFTempDirectory { get { return System.IO.Path.GetTempPath() + "SmartFramework\\"; } }


        /// <summary>
        /// Tests whether the folder that would hold path exists, not the drive root itself; input
        /// that makes FileInfo or DirectoryInfo throw gives false.
        /// </summary>
        public static bool CheckIfDriveIsThere(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(new System.IO.FileInfo(path).DirectoryName);
                return info.Exists;
            }
            catch { }

            return false;
        }

        public static bool CheckIfDirectoryExists(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return false;

            try
            {
                return System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filename));
            }
            catch
            {
            }

            return false;

        }

        /// <summary>
        /// UNC paths starting with two backslashes only need their parent folder to exist, with no
        /// free-space check. Local paths are matched by their first three characters, e.g.
        /// "d:\rec\a.dat" gives "d:\", against each drive name without regard to case, and need a
        /// ready drive with more than minSizeMB whole megabytes free.
        /// </summary>
        public static bool CheckIfDriveIsOKForRecord(string path, int minSizeMB)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                if (path.StartsWith(@"\\"))
                    return System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path));

                if (path.Length < 3)
                    return false;

                string pathRoot = path.Substring(0, 3);
                foreach (System.IO.DriveInfo item in System.IO.DriveInfo.GetDrives())
                {
                    if (item.Name.ToLower() == pathRoot.ToLower() &&
                        item.IsReady &&
                        (item.TotalFreeSpace / (1024 * 1024)) > minSizeMB
                        )
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }

            return false;
        }



        /// <summary>
        /// Each call makes a new GUID-named folder under SFTempDirectory; CreateDirectory also
        /// creates the SmartFramework root if it is missing. Nothing here deletes the folder later.
        /// </summary>
        public static string CreateUniqueTempDirectory()
        {
            string tempPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(DirUtil.SFTempDirectory ,
                Guid.NewGuid().ToString() ));
            System.IO.Directory.CreateDirectory(tempPath);
            return tempPath;
        }





    }

}
