/*
 * Keeps one shared set of program settings and moves it to and from a file as a binary-serialized
 * object graph. Loading reads the file through a binder that maps stored type names onto
 * assemblies already loaded, replaces the whole settings object and records the file's full path.
 * Saving first has the view modules and each module settings entry push their current state into
 * the settings, then writes the graph. Exceptions in either direction go to the error manager, and
 * the method returns false instead of throwing.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.Basic;

namespace SmartFrame.App.Manager
{
    /// <summary>
    /// Holds the settings of the running program and loads and saves them as desktop files
    /// (BinaryFormatter, SFDeserializationBinder on loading).
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// The leading ".\" makes this relative to the current working directory, not to the
        /// program's folder.
        /// </summary>
        public const string DefaultDesktopFilename = @".\Default" + SMSFiles.EXT_DESKTOP;

        private static SettingsManager instance;

        public static SettingsManager Instance
        {
            get
            {
                // Created on first access and reused after that.
                if (instance == null)
                {
                    instance = new SettingsManager();
                }
                return instance;
            }
        }

        public SmartFrameAppSettings AppSettings { get; private set; } = new SmartFrameAppSettings();

        /// <summary>
        /// Full path of the desktop file last loaded or saved; empty before.
        /// </summary>
        public string LoadDesktopFilePath { get; private set; } = string.Empty;

        /// <summary>
        /// Replaces AppSettings by the desktop in fileName. A missing or unreadable file leaves
        /// AppSettings as it is and returns false.
        /// </summary>
        public bool LoadDesktop(string fileName)
        {
            try
            {
                // A missing file returns false without reporting anything to the error manager.
                if (!File.Exists(fileName))
                {
                    return false;
                }
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new SFDeserializationBinder();
                    // A stream whose root is not a SmartFrameAppSettings throws on this cast; the
                    // exception is caught below.
                    AppSettings = (SmartFrameAppSettings)formatter.Deserialize(fs);
                }
                LoadDesktopFilePath = Path.GetFullPath(fileName);
                return true;
            }
            catch (Exception exc)
            {
                ErrorManager.Instance.HandleException(string.Format(Resources.err_LoadingFile, fileName), exc, SwitchLevel.Error);
            }
            return false;
        }

        public bool SaveDesktop(string fileName)
        {
            try
            {
                // This runs before serializing so that the saved window layout matches the screen;
                // modules that are not ViewModules are skipped.
                foreach (var module in ModuleManager.Instance.Modules)
                {
                    (module as Module.ViewModule)?.UpdateWindowSettings();
                }
                foreach (var moduleSettings in AppSettings.ModuleManagerSettings.ModuleSettingsList)
                {
                    moduleSettings.SettingsPersistance();
                }
                // FileMode.Create truncates an existing file of that name.
                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    new BinaryFormatter().Serialize(fs, AppSettings);
                }
                LoadDesktopFilePath = Path.GetFullPath(fileName);
                return true;
            }
            catch (Exception exc)
            {
                ErrorManager.Instance.HandleException(string.Format(Resources.err_SavingFile, fileName), exc, SwitchLevel.Error);
            }
            return false;
        }
    }
}
