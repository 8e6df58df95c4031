/*
 * Keeps five separate recent-file lists, one FileHistorySettings per file kind, and stores them
 * together in one file with BinaryFormatter. Each getter gives GetValue a factory for an empty
 * history, and each setter replaces null with an empty one, so reading a property yields an object
 * rather than null. The static Load and Save work on a file path. By default that path is
 * History.set in the current directory, and the instance Save forwards to the static one. Errors
 * in either direction go to ErrorManager and become a false result instead of an exception.
 */
using System;
using SmartFrame.Generic;

namespace SmartFrame.App.Settings
{
    using SmartFrame.App.Manager;
    using SmartFrame.App.Module;
    using SmartFrame.App.Properties;
    using SmartFrame.App.Settings.Module.App;
    using SmartFrame.Basic;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows.Forms;

    [Serializable]
    public class AppHistorySettings : BaseSettingsSerializable
    {
        #region Properties
        [Browsable(false)]
        public FileHistorySettings RecentDSKFiles
        {
            get { return GetValue(() => { return new FileHistorySettings(); }); }
            // Assigning null stores a fresh empty history instead, so this setter never leaves the
            // property holding null.
            set { SetValue(value ?? new FileHistorySettings()); }
        }
        [Browsable(false)]
        public FileHistorySettings RecentTISFFiles
        {
            get { return GetValue(() => { return new FileHistorySettings(); }); }
            set { SetValue(value ?? new FileHistorySettings()); }
        }
        [Browsable(false)]
        public FileHistorySettings RecentDRXFiles
        {
            get { return GetValue(() => { return new FileHistorySettings(); }); }
            set { SetValue(value ?? new FileHistorySettings()); }
        }

        [Browsable(false)]
        public FileHistorySettings RecentUMRRFiles
        {
            get { return GetValue(() => { return new FileHistorySettings(); }); }
            set { SetValue(value ?? new FileHistorySettings()); }
        }

        [Browsable(false)]
        public FileHistorySettings RecentVideoFiles
        {
            get { return GetValue(() => { return new FileHistorySettings(); }); }
            set { SetValue(value ?? new FileHistorySettings()); }
        }
        #endregion Properties
        #region Methods
        #region Constructors

        public AppHistorySettings() : base()
        {
        }

        public AppHistorySettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion Constructors
        #region Public Methods
        /// <summary>
        /// A relative path, so it resolves against the process's current directory at the time of
        /// the call, not against the executable's folder.
        /// </summary>
        public const string DesktopHistoryFilename = @".\History.set";
        /// <summary>
        /// Returns true only when the file existed and was read without error; whatever the
        /// outcome, toSettings is non-null on return.
        /// </summary>
        public static bool Load(ref AppHistorySettings toSettings, string fileName = DesktopHistoryFilename)
        {
            try
            {
                // A missing file is the normal first-run case: no error is reported, and the
                // finally block still supplies an empty instance if the caller passed null.
                if (!File.Exists(fileName))
                {
                    return false;
                }
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The binder decides which types the stored type names resolve to while the
                    // stream is read.
                    formatter.Binder = new Manager.SFDeserializationBinder();
                    toSettings = (AppHistorySettings)formatter.Deserialize(fs);
                    // Called explicitly on the finished object after Deserialize returns, with the
                    // object itself as sender.
                    toSettings.OnDeserialization(toSettings);
                    return true;
                }
            }
            catch (Exception exc)
            {
                ErrorManager.Instance.HandleException(string.Format(Resources.err_LoadingFile, fileName), exc, SwitchLevel.Error);
            }
            finally
            {
                // Runs on the early missing-file return as well as after an exception, so callers
                // can use toSettings without a null check.
                if (toSettings == null) toSettings = new AppHistorySettings();
            }
            return false;
        }

        public static bool Save(AppHistorySettings fromSettings, string toFile)
        {
            // A null object or an empty target path is rejected up front, without touching the
            // file system or reporting an error.
            if (fromSettings == null || string.IsNullOrEmpty(toFile)) return false;
            try
            {
                // Open a file and serialize the passed object
                using (FileStream fs = new FileStream(toFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // FileMode.Create has already truncated any existing file, so a failure from
                    // here on leaves only a partial file behind.
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fs, fromSettings);
                    return true;
                }
            }
            catch (Exception exc)
            {
                // Any file now at toFile is deleted, so a later Load sees a missing file rather
                // than a truncated stream.
                if (File.Exists(toFile))
                {
                    File.Delete(toFile);
                }
                ErrorManager.Instance.HandleException(string.Format(Resources.err_SavingFile, toFile), exc, SwitchLevel.Error);
            }
            return false;
        }

        /// <summary>
        /// Instance shortcut that saves this object, by default to the same relative path Load
        /// reads from.
        /// </summary>
        public bool Save(string fileName = DesktopHistoryFilename)
        {
            return Save(this, fileName);
        }
        #endregion Public Methods
        #endregion Methods
    }
}
