/*
 * Path and file-name helpers: making paths relative to or absolute from the entry assembly's
 * folder, finding a file by name, deleting and copying without throwing, replacing invalid
 * characters, and tagging names with bus and device numbers. Most methods catch exceptions and
 * fall back to their input, null or false. RelativePath(this) builds on GetAbsolutePath, and
 * GetExistingFileName on GetExistingFileNameIfAny and CheckIfFileExists, which also guards
 * SaveDelete and SaveCopyIfNotExist. AdjustFileNameWithString adds the BusNo and DeviceID tags,
 * and GetBaseFileNameForBusNoDevice strips them again.
 */
using System;
using System.Linq;
using System.Text;

namespace SmartFrame.Basic
{
    public static class FileUtil
    {

        #region File Name


        /*** Contents: 
         * RelativePath
         * RelativePath
         * GetAbsolutePath
         * GetAbsolutePath
         * GetExistingFileNameIfAny
         * CheckIfFileExists
         * GetCompleteFileNameWithoutExtension
         * GetExtensionWithoutDot
         * ValidateFileName
         * ValidateFileNameWithoutPath
         * ValidateDirectory
         * GetBaseFileNameForBusNoDevice
         * AdjustFileNameForBusNo
         * AdjustFileNameForDeviceId
         * AdjustFileNameWithString
         * SaveDelete
         * SaveCopyIfNotExist
         */

        /// <summary> Relative path from InputFolder to the entire path </summary>
        public static string RelativePath(string absolutePath, string relativeTo)
        {
            // Returns the path that leads from the folder absolutePath to relativeTo, comparing
            // backslash-separated segments without regard to case. Example: absolutePath "C:\A\B"
            // and relativeTo "C:\A\C\d.txt" share "C:" and "A", so one "..\" is added for "B",
            // then "C\" and finally "d.txt", giving "..\C\d.txt". Equal inputs or an empty
            // relativeTo give an empty string.
            if (absolutePath == relativeTo || string.IsNullOrEmpty(relativeTo))
                return string.Empty;

            try
            {
                try
                {
                    // If absolutePath names a file, either an existing one or, when nothing exists
                    // there, a path with an extension, its folder is used as the start; failures
                    // in this probe are ignored.
                    bool isfile = false;
                    if (System.IO.File.Exists(absolutePath))
                    {
                        isfile = ((System.IO.File.GetAttributes(absolutePath) & System.IO.FileAttributes.Directory) != System.IO.FileAttributes.Directory);
                    }
                    else if (!System.IO.Directory.Exists(absolutePath))//the string maybe a file which does not exist
                    {
                        isfile = System.IO.Path.HasExtension(absolutePath);
                    }
                    if (isfile)
                        absolutePath = System.IO.Path.GetDirectoryName(absolutePath);
                }
                catch
                {
                }


                // Only backslashes split segments, so a path written with forward slashes is
                // compared as one long segment.
                string[] absoluteDirectories = absolutePath.Split('\\');
                string[] relativeDirectories = relativeTo.Split('\\');

                //Get the shortest of the two paths
                int length = absoluteDirectories.Length < relativeDirectories.Length ? absoluteDirectories.Length : relativeDirectories.Length;

                //Use to determine where in the loop we exited
                int lastCommonRoot = -1; int index;

                //Find common root
                for (index = 0; index < length; index++)
                    if (absoluteDirectories[index].ToLowerInvariant() == relativeDirectories[index].ToLowerInvariant())
                        lastCommonRoot = index;
                    else
                        break;

                //If we didn't find a common prefix then return the path unchanged
                if (lastCommonRoot == -1)
                    return relativeTo;

                //Build up the relative path
                StringBuilder relativePath = new StringBuilder();

                //Add on the ..
                for (index = lastCommonRoot + 1; index < absoluteDirectories.Length; index++)
                    if (absoluteDirectories[index].Length > 0)
                        relativePath.Append("..\\");

                //Add on the folders
                for (index = lastCommonRoot + 1; index < relativeDirectories.Length - 1; index++)
                    relativePath.Append(relativeDirectories[index] + "\\");
                // The last segment gets no trailing backslash and is added only when relativeTo
                // goes deeper than the common root; empty segments from a trailing backslash add
                // no "..".
                if (lastCommonRoot < relativeDirectories.Length - 1)
                    relativePath.Append(relativeDirectories[relativeDirectories.Length - 1]);

                return relativePath.ToString();
            }
            catch (ArgumentException )
            {
                // ArgumentException reaches the caller; any other failure returns relativeTo
                // unchanged.
                throw;
            }
            catch { }

            return relativeTo;
        }

        /** Relative To MainApplicationPath */
        public static string RelativePath(this string path)
        {
            // Makes path absolute with GetAbsolutePath, then relative to the entry assembly's
            // folder; if that second step throws, the absolute form is returned.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string str = GetAbsolutePath(path);

            try
            {
                return FileUtil.RelativePath(
                    System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                    str);
            }
            catch { }
            return str;
        }

        /// <summary>
        /// Resolves only when isRelative is set; otherwise path is returned untouched. The folder
        /// part is normalized by GetFullPath and the last segment is appended as given. Example:
        /// entry folder "C:\App\bin" and "..\cfg\x.ini" give "C:\App\cfg" plus "\x.ini", that is
        /// "C:\App\cfg\x.ini". A name with no backslash is just combined with the entry folder. On
        /// any exception the input is returned.
        /// </summary>
        public static string GetAbsolutePath(string path, bool isRelative)
        {
            string s = path;
            try
            {
                if (isRelative)
                {
                    int pos = path.LastIndexOf(@"\");
                    if (pos < 0)
                    {
                        s = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                          path);
                    }
                    else
                    {
                        s = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                                    path.Substring(0, pos)));

                        s += path.Substring(pos);
                    }
                }
            }
            catch
            {
            }
            return s;
        }

        /// <summary>
        /// GetFullPath resolves against the current directory. If the input already starts with the
        /// first three characters of that result, such as "C:\", it counts as absolute and the
        /// normalized form is returned; otherwise it is resolved against the entry assembly's
        /// folder. Example: "data\a.txt" with current directory "C:\work" yields
        /// "C:\work\data\a.txt"; the input lacks "C:\", so the entry folder is used instead.
        /// </summary>
        public static string GetAbsolutePath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            try
            {
                string str = System.IO.Path.GetFullPath(path);
                if (path.StartsWith(str.Substring(0, 3)))
                {
                    return str;
                }
                return GetAbsolutePath(path, true);
            }
            catch
            { }
            return path;
        }

        /// <summary>
        /// Falls back to the given name when no existing file is found.
        /// </summary>
        public static string GetExistingFileName(this string fileName, string refFile)
        {
            string s = GetExistingFileNameIfAny(fileName, refFile);
            return s == null ? fileName : s;
        }


        /**
         * First check if file exists or rel to reference
         * If reference path is not empty the reference path will be first checked
         * If file name exists, it will be used first
         * **/
        public static string GetExistingFileNameIfAny(string fileName, string refFile = null)
        {

            // Searches in order: the name as given, then every folder below refFile's folder, then
            // every folder below the entry assembly's folder, matching only the file-name part.
            // The first element GetFiles returns wins. Any exception ends the whole search, so
            // null means either no match or a failure.
            try
            {
                if (CheckIfFileExists(fileName)) //found existing absolute or rel. file name
                    return fileName;

                if (!string.IsNullOrEmpty(refFile))
                {
                    string[] files = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(GetAbsolutePath(refFile)),
                        System.IO.Path.GetFileName(fileName), System.IO.SearchOption.AllDirectories);
                    if (files.Length > 0)
                        return files[0];
                }

                string[] f = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location),
                    System.IO.Path.GetFileName(fileName), System.IO.SearchOption.AllDirectories);
                if (f.Length > 0)
                    return f[0];
            }
            catch { }
            return null;
        }
        /// <summary>
        /// True only when both the file's folder and the file exist; empty or malformed names give
        /// false instead of throwing.
        /// </summary>
        public static bool CheckIfFileExists(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                return false;

            try
            {
                return System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filename)) && System.IO.File.Exists(filename);
            }
            catch
            {
            }

            return false;

        }


        /// <summary>
        /// A missing file already counts as deleted, so true means the file is gone; false comes
        /// only when File.Delete threw, e.g. for a locked file.
        /// </summary>
        public static bool SaveDelete(string filename)
        {
            if (!CheckIfFileExists(filename))
                return true;

            try
            {
                System.IO.File.Delete(filename);
                return true;
            }
            catch
            { }
            return false;
        }

        /// <summary>
        /// An existing dst counts as success and is never overwritten, and a missing src gives
        /// false. After copying, dst gets dstFileAttributes, Normal by default, which replaces the
        /// attributes the copy carried over.
        /// </summary>
        public static bool SaveCopyIfNotExist(string src, string dst, System.IO.FileAttributes dstFileAttributes = System.IO.FileAttributes.Normal)
        {
            if (CheckIfFileExists(dst))
                return true;

            if (!CheckIfFileExists(src))
                return false;

            try
            {
                System.IO.File.Copy(src, dst);
                System.IO.File.SetAttributes(dst, dstFileAttributes);
                return true;
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Drops only the extension and keeps the folder, e.g. "C:\d\f.txt" gives "C:\d\f"; blank
        /// input gives an empty string. If the Path calls throw, the text is cut at its last dot
        /// instead.
        /// </summary>
        public static string GetCompleteFileNameWithoutExtension(string filename)
        {
            try
            {
                return string.IsNullOrWhiteSpace(filename) ? string.Empty :
                System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filename), System.IO.Path.GetFileNameWithoutExtension(filename));
            }
            catch
            {
                int i = filename.LastIndexOf('.');
                return filename.Substring(0, (i < 0 ? filename.Length : i));
            }
        }

        /// <summary>
        /// Takes the text after the last dot, e.g. "a.tar.gz" gives "gz"; with no dot the result is
        /// empty.
        /// </summary>
        public static string GetExtensionWithoutDot(string filename)
        {
            int i = filename.LastIndexOf('.');
            if (i < 0)
            {
                return "";
            }
            return filename.Substring(i + 1);
        }
        public const string DefaultFileNameReplacement = "_";
        public const string DefaultDirectoryReplacement = "_";
        /** validate a complete filename, e.g. with a name and a directory */
        public static string ValidateFileName(string fileName, string dirReplacement = DefaultDirectoryReplacement, string fileReplacement = DefaultFileNameReplacement)
        {
            // Splits at the last directory separator and cleans each part by its own rule: the
            // folder part, trailing separator included, against invalid path characters and the
            // name against invalid file-name characters. Example on Windows: "C:\x\a?b.txt" keeps
            // "C:\x\" and turns the name into "a_b.txt". With no separator i is -1, then becomes
            // 0, and the whole input is treated as the name.
            string s = string.Empty;
            int i = fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if (0 <= i)
            {
                s = fileName.Substring(0, i + 1);
                s = ValidateDirectory(s, dirReplacement);
            }
            i++;
            string name = fileName.Substring(i);
            name = ValidateFileNameWithoutPath(name, fileReplacement);
            return System.IO.Path.Combine(s, name);
        }

        /** validates the file name without a directory */
        public static string ValidateFileNameWithoutPath(string fileName, string replacement = DefaultFileNameReplacement)
        {
            // Each invalid character is replaced by the whole replacement string, so a longer
            // replacement lengthens the name and an empty one just deletes the character.
            string strName = fileName;
            var invalidChars = System.IO.Path.GetInvalidFileNameChars();

            for (int i = 0; i < invalidChars.Length; i++)
                strName = strName.Replace(invalidChars[i].ToString(), replacement);

            return strName;
        }

        public static string ValidateDirectory(string dirName, string replacement = DefaultDirectoryReplacement)
        {
            string strName = dirName;
            // Directory separators are not in this set, so they stay in place.
            char[] invalidChars = System.IO.Path.GetInvalidPathChars();
            for (int i = 0; i < invalidChars.Length; i++)
            {
                strName = strName.Replace(invalidChars[i].ToString(), replacement);
            }

            return strName;
        }

        #endregion


        #region file name for BusNo/DeviceID

        /// <summary>
        /// Tags that mark bus and device numbers inside a file name.
        /// </summary>
        private const string BusNoPrefix = "_BusNo_";
        private const string DeviceIDPrefix = "_DeviceID_";


        /** Get the base file name without any Id for Bus and Device */
        public static string GetBaseFileNameForBusNoDevice(string fileName)
        {
            // Cuts the name at the earliest tag and adds the extension back. Example:
            // "log_BusNo_2_DeviceID_5.txt" has BusNo at index 3 and DeviceID at 12, so it becomes
            // "log" + ".txt" = "log.txt". A name with neither tag is returned as is.
            if (string.IsNullOrWhiteSpace(fileName))
                return fileName;

            int pd = fileName.IndexOf(BusNoPrefix);
            int pt = fileName.IndexOf(DeviceIDPrefix);
            if (0 > pd)
            {
                if (0 > pt)
                    return fileName;
            }
            else
            {
                pt = 0 > pt ? pd : Math.Min(pt, pd);
            }
            return fileName.Substring(0, pt) + System.IO.Path.GetExtension(fileName);
        }
        /// <summary>
        /// Example: "C:\r\log.txt" with BusNo 2 becomes "C:\r\log_BusNo_2.txt".
        /// </summary>
        public static string AdjustFileNameForBusNo(string fileName, int BusNo)
        {
            return FileUtil.AdjustFileNameWithString(fileName, BusNoPrefix + BusNo.ToString());
        }

        public static string AdjustFileNameForDeviceId(string fileName, int ID)
        {
            return FileUtil.AdjustFileNameWithString(fileName, DeviceIDPrefix + ID.ToString());
        }


        public static string AdjustFileNameWithString(string fileName, string adjustString)
        {
            // A name already holding the tag anywhere is left unchanged, so repeated calls add it
            // only once.
            if (fileName.Contains(adjustString))
                return fileName;

            // The tag is inserted after the file's base name, just before its extension; folder
            // parts stay as they are.
            return fileName.Insert(fileName.Length - System.IO.Path.GetExtension(fileName).Length, adjustString);
        }
        #endregion


        /// <summary>
        /// GetExtension returns the extension with its leading dot, e.g. ".txt", and that value is
        /// what gets matched; an empty filename or a null array gives false.
        /// </summary>
        public static bool IsExtension(string filename, params string[] extension)
        {
            if (string.IsNullOrEmpty(filename))
                return false;

            return extension != null && CalcUtil.EqualsAny(System.IO.Path.GetExtension(filename), extension);

        }

    }
}
