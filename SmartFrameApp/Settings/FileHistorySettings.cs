/*
 * Holds one most-recent-first list of file paths and its size limit, and exposes the list to the
 * file-history code through IFileListStorage.Files. AddRecentFile and RemoveRecentFile compare
 * paths by expanding both the argument and each stored entry to an absolute directory plus file
 * name. As a result, a relative spelling and an absolute spelling of the same file match. New
 * entries go to the front in the form FileUtil.RelativePath returns, and the list is then cut to
 * MaxNoOfRecentFiles. Both methods take the same lock and turn any exception into a false result.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Basic;
using SmartFrame.Generic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using static SmartFrame.Generic.FileHistoryManager;

namespace SmartFrame.App.Settings
{
    [Serializable]
    public class FileHistorySettings : BaseSettingsSerializable, IFileListStorage
    {
        #region Properties
        [Browsable(false)]
        public List<string> RecentFiles
        {
            get { return GetValue(() => { return new List<string>(); }); }
            set { SetValue(value ?? new List<string>()); }
        }

        #endregion Properties

        #region Properties

        #region FilesHistory

        [Browsable(true)]
        public byte MaxNoOfRecentFiles
        {
            // Byte range is 0 to 255. The limit is applied only when a file is added, so lowering
            // it does not shorten the list until the next AddRecentFile.
            get { return GetValue<byte>(() => { return 10; }); }
            set { SetValue(value); }
        }


        [Browsable(false)]
        public bool ShowExistingFilesOnly
        {
            get { return GetValue(() => { return true; }); }
            set { SetValue(value); }
        }

        #endregion FilesHistory

        #endregion Properties

        #region Methods

        #region Constructors

        public FileHistorySettings() : base()
        {
        }

        public FileHistorySettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion Constructors

        #region Public Methods

        public void Initialize()
        {
        }

        #endregion Public Methods

        /// <summary>
        /// Lock object shared by AddRecentFile and RemoveRecentFile, so that their
        /// read-modify-write steps on RecentFiles do not interleave.
        /// </summary>
        private object Gate = new object();

        [Browsable(false)]
        public IEnumerable<string> Files
        {
            get
            {
                return RecentFiles;
            }
            set
            {
                // The incoming sequence is copied into a new list; null is passed through, and the
                // RecentFiles setter turns it into an empty list.
                RecentFiles = value == null ? null : new List<string>(value);
            }
        }
        public bool AddRecentFile(string FilePathRelativeOrAbsolute)
        {
            try
            {
                lock (Gate)
                {
                    // Only the directory part goes through GetAbsolutePath; the file name is
                    // appended unchanged after a backslash.
                    string abs = FileUtil.GetAbsolutePath(Path.GetDirectoryName(FilePathRelativeOrAbsolute), true) + @"\" + Path.GetFileName(FilePathRelativeOrAbsolute);
                    for (int i = 0; i < RecentFiles.Count; i++)
                    {
                        string absI = FileUtil.GetAbsolutePath(Path.GetDirectoryName(RecentFiles[i]), true) + @"\" + Path.GetFileName(RecentFiles[i]);
                        // Plain string equality, so paths that differ only in letter case count as
                        // different files.
                        if (abs == absI)
                        {
                            // The file is already at the front, so nothing changes and false
                            // reports that.
                            if (i == 0) return false;
                            RecentFiles.RemoveAt(i);
                            break;
                        }
                    }
                    // Example: with the default limit of 10 and ten entries, a new file makes
                    // eleven and LimitRecentFiles drops the oldest. A file found at index 3 is
                    // removed first, so the count stays at ten.
                    RecentFiles.Insert(0, FileUtil.RelativePath(abs));
                    LimitRecentFiles();
                    return true;
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }

        /// <summary>
        /// Removes only the first entry that resolves to the same absolute path and returns true;
        /// returns false if none matches or an exception occurs.
        /// </summary>
        public bool RemoveRecentFile(string FilePathRelativeOrAbsolute)
        {
            try
            {
                lock (Gate)
                {
                    string abs = FileUtil.GetAbsolutePath(Path.GetDirectoryName(FilePathRelativeOrAbsolute), true) + @"\" + Path.GetFileName(FilePathRelativeOrAbsolute);
                    for (int i = 0; i < RecentFiles.Count; i++)
                    {
                        string absI = FileUtil.GetAbsolutePath(Path.GetDirectoryName(RecentFiles[i]), true) + @"\" + Path.GetFileName(RecentFiles[i]);
                        if (abs == absI)
                        {
                            RecentFiles.RemoveAt(i);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return false;
        }
        #endregion Methods
        #region enough recentfiles
        private void LimitRecentFiles()
        {
            if (RecentFiles.Count > MaxNoOfRecentFiles)
            {
                // Keeps indexes 0 to MaxNoOfRecentFiles-1 and drops the oldest entries. With a
                // limit of 0, the file just added is removed too, yet AddRecentFile still returns
                // true.
                RecentFiles.RemoveRange(MaxNoOfRecentFiles, RecentFiles.Count - MaxNoOfRecentFiles);
            }
        }
        #endregion
    }
}
