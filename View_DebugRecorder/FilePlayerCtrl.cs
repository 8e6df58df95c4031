/*
 * View model for the file player control that mirrors a file-source module and its settings object
 * and raises change notifications for binding. SyncWithSource pulls length, size, name, replay
 * state, current time and data flags from the module, then subscribes to the settings'
 * PropertyChanged and the module's FileNameChanged events. The Activated and FileName setters push
 * values back into the source. They detach these subscriptions first and reattach them only if
 * they were attached before, so changes they cause in the source are not handled again here.
 * Visibility depends on whether the file exists and whether the player is activated.
 */
using SmartFrame.App.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.DebugRecorder
{
    /// <summary>
    /// Control class for FilePlayer WPF Control
    /// </summary>
    public class FilePlayerCtrl : INotifyPropertyChangedImpl, IFilePlayer2
    {
        // event which notifies that user wants to open a settings dialog
        public event EventHandler OpenSettingsButtonPressed;

        // event which notifies that user wants to open a file
        public event EventHandler OpenFileButtonPressed;

        // event which notifies that user wants to activate/deactivate module
        public event EventHandler ActivationButtonPressed;

        /// <summary>
        /// Writing Activated copies the value into FileSourceSettings.PlayerActivated and
        /// recomputes visibility, so FileSourceSettings must be set before it changes.
        /// </summary>
        private bool _Activated;
        public bool Activated
        {
            get { return _Activated; }
            set
            {
                if (_Activated != value)
                {
                    _Activated = value;

                    // reenable is true only when the subscriptions were attached before. A setter
                    // called while SyncWithSource has them detached therefore leaves them
                    // detached, and SyncWithSource reattaches them once at its end.
                    bool reenable = DisableSourceUpdateEvents();
                    FileSourceSettings.PlayerActivated = _Activated;
                    HandleVisibility();
                    NotifyPropertyChanged("Activated");
                    if (reenable)
                    {
                        EnableSourceUpdateEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Holds either "Visible" or an empty string. While IsFileEmpty is true, any value assigned
        /// is replaced by the empty string. Unlike the other setters, it notifies even when the
        /// value is unchanged.
        /// </summary>
        private string _FileModuleVisible = "Visible";
        public string FileModuleVisible
        {
            get { return _FileModuleVisible; }
            set
            {
                if (IsFileEmpty)
                {
                    _FileModuleVisible = string.Empty;
                }
                else
                {
                    _FileModuleVisible = value;
                }
                NotifyPropertyChanged("FileModuleVisible");
            }
        }

        private string _ModuleName = null;
        public string ModuleName
        {
            get { return _ModuleName; }
            set
            {
                if (_ModuleName != value)
                {
                    _ModuleName = value;
                    NotifyPropertyChanged("ModuleName");
                }
            }
        }

        /// <summary>
        /// Writing FileName forwards it to the module's IFileModule.FileName, so FileSourceModule
        /// must implement IFileModule. It also derives FileNameWithExtension and reevaluates
        /// visibility.
        /// </summary>
        private string _FileName;
        public string FileName
        {
            get { return _FileName; }
            set
            {
                if (_FileName != value)
                {
                    _FileName = value;
                    bool reenable = DisableSourceUpdateEvents();
                    (FileSourceModule as IFileModule).FileName = _FileName;
                    // Keeps only the last path segment, e.g. C:\rec\run1.dat gives run1.dat.
                    FileNameWithExtension = System.IO.Path.GetFileName(FileName);
                    HandleVisibility();
                    NotifyPropertyChanged("FileName");
                    if (reenable)
                    {
                        EnableSourceUpdateEvents();
                    }
                }
            }
        }

        private string _FileNameWithExtension;
        public string FileNameWithExtension
        {
            get { return _FileNameWithExtension; }
            set
            {
                if (_FileNameWithExtension != value)
                {
                    _FileNameWithExtension = value;
                    NotifyPropertyChanged("FileNameWithExtension");
                }
            }
        }

        /// <summary>
        /// IsFileEmpty is recomputed first because the FileModuleVisible setter reads it.
        /// Visibility becomes "Visible" only when the file exists and the player is activated, and
        /// is the empty string otherwise.
        /// </summary>
        private void HandleVisibility()
        {
            // a FilePlayer is visible if
            // - it has a valid filename
            //   - the file exists
            // - _activated is true 
            IsFileEmpty = !FileUtil.CheckIfFileExists(FileName);
            if (IsFileEmpty || (Activated == false))
            {
                FileModuleVisible = string.Empty;
                return;
            }

            if (!IsFileEmpty && Activated)
            {
                FileModuleVisible = "Visible";
                return;
            }
        }

        public SmartFrameModule SFModule { get; set; }

        /// <summary>
        /// FileLengthTime, FileSize, ReplayState, DataPTU, DataDoppler and FileCurrentTime are
        /// filled from the source module by SyncWithSource and notify only on a real change.
        /// </summary>
        private int _FileLengthTime;
        public int FileLengthTime
        {
            get { return _FileLengthTime; }
            set
            {
                if (_FileLengthTime != value)
                {
                    _FileLengthTime = value;
                    NotifyPropertyChanged("FileLengthTime");
                }
            }
        }

        private long _FileSize;
        public long FileSize
        {
            get { return _FileSize; }
            set
            {
                if (_FileSize != value)
                {
                    _FileSize = value;
                    NotifyPropertyChanged("FileSize");
                }
            }
        }

        private ReplayStates _ReplayState;
        public ReplayStates ReplayState
        {
            get { return _ReplayState; }
            set
            {
                if (_ReplayState != value)
                {
                    _ReplayState = value;
                    NotifyPropertyChanged("ReplayState");
                }
            }
        }

        /// <summary>
        /// True when FileUtil.CheckIfFileExists reports false for the current FileName. It is set
        /// by HandleVisibility and SyncWithSource.
        /// </summary>
        private bool _IsFileEmpty;
        public bool IsFileEmpty
        {
            get { return _IsFileEmpty; }
            set
            {
                if (_IsFileEmpty != value)
                {
                    _IsFileEmpty = value;
                    NotifyPropertyChanged("IsFileEmpty");
                }
            }
        }

        private bool _DataPTU;
        public bool DataPTU
        {
            get { return _DataPTU; }
            set
            {
                if (_DataPTU != value)
                {
                    _DataPTU = value;
                    NotifyPropertyChanged("DataPTU");
                }
            }
        }

        private bool _DataDoppler;
        public bool DataDoppler
        {
            get { return _DataDoppler; }
            set
            {
                if (_DataDoppler != value)
                {
                    _DataDoppler = value;
                    NotifyPropertyChanged("DataDoppler");
                }
            }
        }

        private int _FileCurrentTime;
        public int FileCurrentTime
        {
            get { return _FileCurrentTime; }
            set
            {
                if (_FileCurrentTime != value)
                {
                    _FileCurrentTime = value;
                    NotifyPropertyChanged("FileCurrentTime");
                }
            }
        }

        /// <summary>
        /// Several members cast this to FileModule, IFileModule or IFileSource and use the result
        /// directly, so it must support those types for them to work.
        /// </summary>
        public SmartFrameModule FileSourceModule { get; set; }
        /// <summary>
        /// DisableSourceUpdateEvents unhooks from whatever FileSourceSettings currently returns. It
        /// therefore runs before the field changes, so the old object loses the handler and the new
        /// one gains it. Assigning null leaves the controller unsubscribed.
        /// </summary>
        public FileSourceSettings FileSourceSettings
        {
            get { return _FileSourceSettings; }
            set
            {
                if (_FileSourceSettings != null)
                {
                    DisableSourceUpdateEvents();
                }
                _FileSourceSettings = value;
                if (_FileSourceSettings != null)
                {
                    EnableSourceUpdateEvents();
                }
            }
        }
        private FileSourceSettings _FileSourceSettings = null;

        /// <summary>
        /// Records whether both handlers are subscribed. The enable and disable methods check it so
        /// a handler is not added twice or removed when absent.
        /// </summary>
        private bool _FileSourceEventsAttached = false;


        public void UpdateFilePlayerButton(bool browsable)
        {
        }
        #region IModuleCtrl

        public void Init()
        {
        }

        /// <summary>
        /// Unsubscribes from the settings and module events so the controller stops reacting to the
        /// source.
        /// </summary>
        public void Deinit()
        {
            DisableSourceUpdateEvents();
        }
        #endregion

        /// <summary>
        /// Read from the source module, which must be a FileModule here; FileExtensions below needs
        /// the same.
        /// </summary>
        public string FileExtension
        {
            get
            {
                return (FileSourceModule as FileModule).FileExtension;
            }
        }

        public string[] FileExtensions
        {
            get { return (FileSourceModule as FileModule).FileExtensions; }
        }

        /// <summary>
        /// Returns without change when the module is not an IFileModule. Otherwise it copies the
        /// source state with the subscriptions detached, so events raised while values are written
        /// back into the module are not handled here.
        /// </summary>
        public void SyncWithSource()
        {
            IFileModule FileModule = FileSourceModule as IFileModule;
            if (FileModule == null)
            {
                return;
            }

            // Because the subscriptions are detached here, the setters below get false from
            // DisableSourceUpdateEvents and do not reattach. The single EnableSourceUpdateEvents
            // call at the end leaves them attached even if they were not attached before.
            DisableSourceUpdateEvents();

            FileLengthTime = FileModule.FileLengthTime;
            FileSize = FileModule.FileSize;
            FileName = FileModule.FileName;
            // Recomputed here because the FileName setter only refreshes visibility when the name
            // actually changes.
            IsFileEmpty = !FileUtil.CheckIfFileExists(FileName);
            IFileSource FileSource = FileSourceModule as IFileSource;
            ReplayState = FileSource.ReplayState;
            FileCurrentTime = FileSource.FileCurrentTime;
            FileModule fm = FileSourceModule as FileModule;
            DataPTU = fm.DataPTU;
            DataDoppler = fm.DataDoppler;


            EnableSourceUpdateEvents();
        }

        /// <summary>
        /// Returns whether the handlers were attached before the call, so a caller can restore the
        /// earlier state by re-enabling only on true.
        /// </summary>
        private bool DisableSourceUpdateEvents()
        {
            bool ret = _FileSourceEventsAttached;
            if (_FileSourceEventsAttached)
            {
                _FileSourceEventsAttached = false;
                
                FileSourceSettings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(FileSourceSettings_PropertyChanged);

				if (FileSourceModule is FileModule)
				{
					(FileSourceModule as FileModule).FileNameChanged -= new System.EventHandler(FilePlayer_FileNameChanged);
				}
			}

			return ret;
        }

        /// <summary>
        /// Also returns the previous state; the flag is set before subscribing, and callers here
        /// ignore the result.
        /// </summary>
        private bool EnableSourceUpdateEvents()
        {
			bool ret = _FileSourceEventsAttached;
			if (!_FileSourceEventsAttached)
            {
                _FileSourceEventsAttached = true;

                FileSourceSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FileSourceSettings_PropertyChanged);

				if (FileSourceModule is FileModule)
				{
					(FileSourceModule as FileModule).FileNameChanged += new System.EventHandler(FilePlayer_FileNameChanged);
				}
			}

			return ret;
		}


        /// <summary>
        /// PlayerActivated is mirrored into Activated. A change to AutoRouter or RouteDefinitions
        /// is only re-raised under the same name. Any other property returns without a
        /// notification.
        /// </summary>
        private void FileSourceSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PlayerActivated":
                    // The events are attached while this handler runs, so the Activated setter
                    // detaches and reattaches them around its write back into PlayerActivated.
                    Activated = FileSourceSettings.PlayerActivated;
                    break;

                case "AutoRouter":
                case "RouteDefinitions":
                    break;

                default:
                    return;
            }

            // Re-raises the source's property name on this controller. For PlayerActivated this
            // follows the "Activated" notification already raised by the setter.
            NotifyPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Only subscribed when the module is a FileModule. It goes through the FileName setter,
        /// which writes the name back to the module and refreshes visibility. The extra
        /// notification fires even when the name was unchanged.
        /// </summary>
        private void FilePlayer_FileNameChanged(object sender, System.EventArgs e)
        {
            IFileModule FileModule = FileSourceModule as IFileModule;

            FileName = FileModule.FileName;
            NotifyPropertyChanged("FileName");
        }
    }
}
