/*
 * Forms the base for modules that record data to a file. It keeps the target file name paired with
 * a FileSinkSettings object, offers a save dialog, builds time-stamped continuous file names, and
 * opens and closes the FileStream that subclasses write through. Assigning Settings seeds fileName
 * from NextRecordFileName, and each FileNameChanged event writes the name back while settings are
 * present. Subclasses supply the dialog filter, data polling and stop handling through the
 * abstract members. A RealTimeIO helper is created in the constructor and released in Dispose.
 */
using System;
using System.ComponentModel;
using System.IO;
using SmartFrame.App.IO;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.App.Forms.Controller;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Properties;
using System.Net;

namespace SmartFrame.App.Module
{
    public abstract class FileSinkModuleBase : FileModule
    {
        /// <summary>
        /// Created in the constructor and set to null in Dispose, so subclasses must not use it
        /// after disposal.
        /// </summary>
        protected RealTimeIO timingHelper = null;
        private RecordStates _RecordState = RecordStates.Closed;
        /// <summary>
        /// Decimal text of the last octet of this host's first IPv4 address, or empty if it has
        /// none; used as the IP suffix of continuous file names.
        /// </summary>
        protected string ipAdressLastByte = string.Empty;
        public bool fileCreate = false;

        public FileSinkModuleBase()
        {
            // Until settings are assigned, the name is "unnamed." followed by the subclass's
            // FileExtension.
            fileName = "unnamed." + FileExtension;
            timingHelper = new RealTimeIO(false);
            FileNameChanged += File_FileNameChanged;
            var hostEntry = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            for (int i = 0; i < hostEntry.AddressList.Length; ++i)
            {
                if (hostEntry.AddressList[i].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ipAdressLastByte = hostEntry.AddressList[i].GetAddressBytes()[3].ToString();
                    break;
                }
            }
        }

        public override void Dispose()
        {
            // The name handler is unhooked before the timing helper and the base are released.
            FileNameChanged -= File_FileNameChanged;
            timingHelper?.Dispose();
            timingHelper = null;
            base.Dispose();
        }

        protected void File_FileNameChanged(object sender, EventArgs e)
        {
            // With no settings assigned, the name change is not stored anywhere.
            if (FSSettings != null)
                FSSettings.NextRecordFileName = fileName;
        }

        public virtual RecordStates RecordState
        {
            get
            {
                return _RecordState;
            }
            set
            {
                _RecordState = value;
            }
        }

        protected FileSinkSettings FSSettings
        {
            get;
            set;
        }

        public override object Settings
        {
            set
            {
                // The cast throws InvalidCastException for any type other than FileSinkSettings;
                // null is accepted and leaves fileName unchanged.
                FSSettings = (FileSinkSettings)value;
                if (FSSettings != null)
                {
                    fileName = FSSettings.NextRecordFileName;
                }
            }

            get
            {
                return FSSettings;
            }

        }

        protected override void settings_InvisiblePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("Invisible" == e.PropertyName)
            {
                ((FileSinkSettings)this.Settings).ShowRecorder = !((FileSinkSettings)this.Settings).Invisible;
                Controller.Instance.UpdateForm();
            }
            base.settings_InvisiblePropertyChanged(sender, e);
        }

        /// <summary>
        /// The dialog starts in the folder of NextRecordFileName when that folder exists. OK
        /// assigns the FileName property and returns true; Cancel returns false, and any exception
        /// is reported to ErrorManager and also returns false.
        /// </summary>
        public virtual bool ChooseFileToSave(String filter)
        {
            try
            {
                SaveFileDialog fileDialog = new SaveFileDialog();

                fileDialog.Filter = filter;
                fileDialog.DefaultExt = FileExtension;
                if (FSSettings.NextRecordFileName != "")
                {
                    string directory = System.IO.Path.GetDirectoryName(FSSettings.NextRecordFileName);
                    if (System.IO.Directory.Exists(directory))
                    {
                        fileDialog.InitialDirectory = directory;
                    }
                }

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FileName = fileDialog.FileName;
                    return (true);
                }
                return (false);
            }
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Error);
                return (false);
            }
        }

        public abstract bool ChooseFileToSave();

        protected abstract bool StoppedCustom(FileStream fs);

        public void InitPreBuffer()
        {
            // Every call throws.
            throw new System.Exception("InitPreBuffer obsolete call, handled internal during monitoring.");
        }

        protected abstract bool GetNewData();

        public bool OverwriteExisting
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true if none of the files exists, if all existing ones may be replaced, or if
        /// the list is empty.
        /// </summary>
        protected virtual bool ShowFileAlreadyExistsDialog(params string[] files)
        {
            foreach (string file in files)
            {
                if (System.IO.File.Exists(file))
                {
                    // Without OverwriteExisting the user is asked per file; answering anything but
                    // Yes aborts and leaves all files untouched.
                    if (!OverwriteExisting)
                    {
                        if (DialogResult.Yes != MainForm.Instance.ShowMessageBox(string.Format(Resources.str_FileAlreadyExists, file), Resources.str_FileExists, MessageBoxButtons.YesNo, System.Windows.MessageBoxImage.Question))
                            return false;
                    }
                }
            }
            // Existing files are deleted up front, before recording opens them, and only after
            // every prompt has been confirmed.
            foreach (string file in files)
            {
                if (System.IO.File.Exists(file))
                    System.IO.File.Delete(file);
            }
            return true;
        }

        protected string CreateContinuousFileName()
        {
            // Stamps the name with the controller's RecordingStartAt rather than the current time.
            return CreateContinuousFileName(Controller.Instance.RecordingStartAt);
        }
        protected string CreateContinuousFileName(DateTime dt)
        {
            // The name is folder, backslash, ContinuousRecordFileName, date-time extension,
            // optional IP suffix, then "." and FileExtension; SelectRecordFolder picks between the
            // continuous and alternative folders.
            string tmpName = FileSinkFileName.SelectRecordFolder(FSSettings.ContinuousRecordFileFolder, FSSettings.AlternativeRecordFileFolder);
            tmpName += "\\";
            tmpName += FSSettings.ContinuousRecordFileName;
            tmpName += FileSinkFileName.GetDateTimeExtension(dt);
            if (FSSettings.EnableIPAddressSuffix)
                tmpName += FileSinkFileName.GetIPExtension(ipAdressLastByte);
            return tmpName + "." + FileExtension;
        }

        protected bool OpenFile(ref FileStream fs, string name)
        {
            // A stream that is already writable is kept as is, and only a null or non-writable one
            // is replaced.
            if (fs == null || !fs.CanWrite)
            {
                try
                {
                    // File.OpenWrite creates a missing file and writes from offset 0 without
                    // truncating, so bytes of a longer existing file remain unless it was deleted
                    // first.
                    fs = System.IO.File.OpenWrite(name);
                }
                catch (Exception ex)
                {
                    // On failure the error goes to ErrorManager, fs is left unchanged and false is
                    // returned.
                    ErrorManager.Instance.HandleException(ex, SwitchLevel.Error, false);
                    return (false);
                }
            }
            return (true);
        }

        protected bool CloseFile(ref FileStream fs)
        {
            // Nulling the caller's reference lets a later OpenFile open a new stream; a null
            // stream is a no-op, and the result is always true.
            if (fs != null)
            {
                fs.Close();
                fs = null;
            }
            return true;
        }

    }
}
