/*
 * Holds the replay options of a file-reading module in the inherited settings store; each property
 * returns its default through GetValue until SetValue stores a value.
 */
using System.ComponentModel;

namespace SmartFrame.App.Settings.Module.File
{
    /// <summary>
    /// Settings of a module that replays files.
    /// </summary>
    public abstract class FileSourceSettings : IOModuleSettings
    {
        /// <summary>
        /// FileName while no file is chosen.
        /// </summary>
        public readonly string noFileChoosenString = Properties.Resources.string_ChooseFile;

        [Browsable(false)]
        public string FileName
        {
            // Until a file is set, this returns noFileChoosenString, so "no file" reads as that
            // text rather than as an empty string.
            get { return GetValue(noFileChoosenString); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool PlayerActivated
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool ShowPlayer
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        public bool RealTimeReplay
        {
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        public FileSourceSettings() : base()
        {
        }
    }
}
