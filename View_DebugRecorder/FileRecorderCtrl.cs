/*
 * Presents a file sink module's state to a WPF recorder view as change-notifying properties, and
 * writes edits from the view back to the sink and its settings. SyncWithSink copies length, size,
 * record state and file name from the module. After that, the settings' PropertyChanged and the
 * module's FileNameChanged push later changes in. Both subscriptions share one flag that
 * DisableSinkUpdateEvents and EnableSinkUpdateEvents toggle, and setters that write to the sink
 * detach them first so the events don't re-enter. FileSinkSettings must be assigned before either
 * helper runs with events to move, since both dereference it.
 */
namespace SmartFrame.Modules.View.DebugRecorder
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    using SmartFrame.App.Controls;
    using SmartFrame.App.Manager;
    using SmartFrame.App.Module;
    using SmartFrame.App.Settings.Module.File;
    using SmartFrame.Basic;
    using SmartFrame.Modules.View.DebugRecorder.Properties;
    using SmartFrame.WPF.Controls;

    using ModuleManager = SmartFrame.App.Manager.ModuleManager;

    /// <summary>
    /// No events are attached at construction; the first SyncWithSink attaches them, and they stay
    /// attached until Deinit or a temporary detach inside a setter.
    /// </summary>
    public class FileRecorderCtrl : INotifyPropertyChangedImpl, IFileRecorder2
    {
        public FileRecorderCtrl()
        {
        }

        /// <summary>
        /// The only record of whether both handlers are subscribed, so subscribing and
        /// unsubscribing must go through the two helper methods to keep it accurate.
        /// </summary>
        private bool _FileSinkEventsAttached = false;

        public event EventHandler ActivationButtonPressed;

        public event EventHandler OpenSettingsButtonPressed;

        #region Properties

        private int _FileLengthTime;
        public int FileLengthTime
        {
            get
            {
                return _FileLengthTime;
            }
            set
            {
                if (_FileLengthTime != value)
                {
                    _FileLengthTime = value;
                    this.NotifyPropertyChanged("FileLengthTime");
                    // FileTime is computed from FileLengthTime; the assignment only raises its
                    // change notification.
                    this.FileTime = null;
                }
            }
        }

        /// <summary>
        /// FileLengthTime is in milliseconds. With an hour or more the format is
        /// hours:minutes:seconds, e.g. 3725000 gives 01:02:05, with days folded into hours; under
        /// an hour it is minutes:seconds.hundredths, e.g. 65430 gives 01:05.43.
        /// </summary>
        public string FileTime
        {
            get
            {
                TimeSpan time = new TimeSpan(0, 0, 0, 0, this.FileLengthTime);
                // Days is checked too because Hours wraps at 24. For example, 86400000 ms has
                // Hours 0 and Days 1 and gives 24:00:00.
                if (time.Hours > 0 || time.Days > 0)
                {
                    return (time.Days * 24 + time.Hours).ToString("D2") + ":" + time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
                }
                else
                {
                    // Dividing by 10 truncates to hundredths, so 437 ms shows as 43 and 5 ms as
                    // 00.
                    return time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2") + "." + (time.Milliseconds / 10).ToString("D2");
                }
            }
            // The assigned value is discarded; only the notification matters.
            private set
            {
                this.NotifyPropertyChanged("FileTime");
            }
        }

        private long _FileSize;
        public long FileSize
        {
            get
            {
                return _FileSize;
            }
            set
            {
                if (_FileSize != value)
                {
                    _FileSize = value;
                    this.NotifyPropertyChanged("FileSize");
                }
            }
        }

        private bool _UseExtendedPortRecording;
        /// <summary>
        /// The getter re-reads the sink's recording format on every access; any format above 0
        /// counts as extended.
        /// </summary>
        public bool UseExtendedPortRecording
        {
            get
            {
                // For any other sink the cached field is returned as last stored, because the
                // setter refuses to store without this interface.
                if (this.FileSinkModule is IFileCANDataSink)
                {
                    int format = (this.FileSinkModule as IFileCANDataSink).getRecordingFormat();
                    if (format > 0)
                    {
                        this._UseExtendedPortRecording = true;
                    }
                    else
                    {
                        this._UseExtendedPortRecording = false;
                    }
                }

                return this._UseExtendedPortRecording;
            }

            set
            {
                if (this.FileSinkModule is IFileCANDataSink)
                {
                    // Convert.ToInt32 stores true as format 1 and false as 0.
                    this._UseExtendedPortRecording = value;
                    (this.FileSinkModule as IFileCANDataSink).setRecordingFormat(Convert.ToInt32(value));
                    // Notifies even when the value is unchanged.
                    this.NotifyPropertyChanged("UseExtendedPortRecording");
                }
            }
        }

        public bool IsExtendedPortRecordingSelectable
        {
            get
            {
                // Same test as the getter and setter, so the option is selectable exactly when
                // setting it has an effect.
                return this.FileSinkModule is IFileCANDataSink;
            }
        }

        public string FileExtension
        {
            get
            {
                return (FileSinkModule as FileModule).FileExtension;
            }
        }

        public string[] FileExtensions
        {
            get { return (FileSinkModule as FileModule).FileExtensions; }
        }


        /// <summary>
        /// Property which stores the active flag.
        /// </summary>
        private bool _Activated;
        public bool Activated
        {
            get
            {
                return _Activated;
            }
            set
            {
                // Visibility is set even when the value is unchanged, so assigning the same value
                // still refreshes the view.
                if (value)
                {
                    this.FileModuleVisible = "Visible";
                }
                else
                {
                    this.FileModuleVisible = string.Empty;
                }
                // Visibility has already been updated above, so this check only guards the write
                // to the settings and the notification.
                if (_Activated != value)
                {
                    _Activated = value;
                    // Throws NullReferenceException if FileSinkSettings has not been assigned.
                    this.FileSinkSettings.RecorderActivated = _Activated;
                    this.NotifyPropertyChanged("Activated");
                }
            }
        }

        /// <summary>
        /// Unlike the player's, this visibility follows Activated alone, with no check that the
        /// file exists.
        /// </summary>
        private string _FileModuleVisible = "Visible";
        public string FileModuleVisible
        {
            get
            {
                return _FileModuleVisible;
            }
            set
            {
                _FileModuleVisible = value;
                this.NotifyPropertyChanged("FileModuleVisible");
            }
        }


        private string _ModuleName = null;
        /// <summary>
        /// Property which stores the module name.
        /// </summary>
        public string ModuleName
        {
            get
            {
                return _ModuleName;
            }
            set
            {
                if (_ModuleName != value)
                {
                    _ModuleName = value;
                    this.NotifyPropertyChanged("ModuleName");
                }
            }
        }

        private string _FileName = null;
        /// <summary>
        /// Property which stores the (absolute) file name.
        /// </summary>
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                if (_FileName != value)
                {
                    _FileName = value;
                    // Detached so a FileNameChanged from the module during the assignment does not
                    // re-enter this setter; they are restored only if they were attached before.
                    bool reenable = this.DisableSinkUpdateEvents();
                    (this.FileSinkModule as IFileModule).FileName = _FileName;
                    this.NotifyPropertyChanged("FileName");
                    if (reenable)
                    {
                        this.EnableSinkUpdateEvents();
                    }
                }
            }
        }

        public event EventHandler SaveAsButtonPressed;

        private RecordStates _RecordState;
        public RecordStates RecordState
        {
            get
            {
                return _RecordState;
            }
            set
            {
                if (_RecordState != value)
                {
                    _RecordState = value;
                    this.NotifyPropertyChanged("RecordState");
                    // NotRecording is derived from RecordState; the assignment only raises its
                    // notification.
                    this.NotRecording = false;
                }
            }
        }

        public bool NotRecording
        {
            get
            {
                // Computed on every read from RecordState, with no stored field.
                return !RecordStateHelper.IsRecording(this.RecordState);
            }
            set
            {
                this.NotifyPropertyChanged("NotRecording");
            }
        }

        public SmartFrameModule SFModule { get; set; }

        public SmartFrameModule FileSinkModule { get; set; }

        // the file sink settings
        public FileSinkSettings FileSinkSettings { get; set; }

        #endregion

        #region Method IModuleCtrl

        /// <inheritdoc />
        public void Init()
        {
        }

        /// <inheritdoc />
        public void Deinit()
        {
            // Only detaches events; the module and settings references stay assigned.
            this.DisableSinkUpdateEvents();
        }
        #endregion

        public void OnBtnSettingsClick()
        {
            // Only FileModule sinks get a dialog; any other sink makes the click do nothing.
            if (!(this.FileSinkModule is FileModule fileModule))
            {
                return;
            }

            // Errors from the dialog are swallowed so a failing settings dialog does not reach the
            // button handler.
            try
            {
                ModuleManager.Instance.ShowPropertyGridDialog(fileModule);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Pulls the sink's current values into this controller, so the view reflects the module.
        /// Does nothing when the sink is not an IFileModule.
        /// </summary>
        public void SyncWithSink()
        {
            IFileModule fileModule = this.FileSinkModule as IFileModule;
            if (fileModule == null)
            {
                return;
            }

            // Because events are detached here, the FileName setter below sees them detached and
            // does not reattach. They come back only at the final EnableSinkUpdateEvents.
            this.DisableSinkUpdateEvents();

            this.FileLengthTime = fileModule.FileLengthTime;
            this.FileSize = fileModule.FileSize;
            // Assumes the module also implements IFileSink, otherwise fileSink is null and the
            // next line throws.
            IFileSink fileSink = this.FileSinkModule as IFileSink;
            this.RecordState = fileSink.RecordState;
            // For .vid sink names only the part before the last dot is compared, and a change is
            // stored with .avi; other names are copied when they differ.
            if (this.FileName != fileModule.FileName && !fileModule.FileName.EndsWith(".vid"))
            {
                this.FileName = fileModule.FileName;
            }
            else if (fileModule.FileName.EndsWith(".vid"))
            {
                // Nothing is copied while the current name is null or has no dot.
                if (this.FileName != null && this.FileName.Contains("."))
                {
                    // Example: the current name C:\rec\run1.avi and the sink's C:\rec\run1.vid
                    // both reduce to C:\rec\run1, so nothing is copied. A sink name of
                    // C:\rec\run2.vid differs, so the name ends as C:\rec\run2.avi.
                    string sfn = this.FileName.Substring(0, this.FileName.LastIndexOf("."));
                    // A dot is always found here because this branch requires the name to end with
                    // .vid.
                    string nfn = fileModule.FileName.Substring(0, fileModule.FileName.LastIndexOf("."));
                    if(sfn != nfn)
                    {
                        // Both assignments go through the setter, so the module's FileName is
                        // first set to the .vid name and then to the .avi name.
                        this.FileName = fileModule.FileName;
                        if (fileModule.FileName.EndsWith("vid"))
                        {
                            this.FileName = fileModule.FileName.Replace(".vid", ".avi");
                        }
                    }
                }
            }
            // Attaches the handlers even if they were detached before this call, for example on
            // the first sync.
            this.EnableSinkUpdateEvents();
        }

        private bool DisableSinkUpdateEvents()
        {
            // Reports the previous state, so callers reattach only what they found attached.
            bool ret = this._FileSinkEventsAttached;
            if (_FileSinkEventsAttached)
            {
                _FileSinkEventsAttached = false;
                                
                FileSinkSettings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(FileSinkSettings_PropertyChanged);

				// The settings handler is always detached, but FileNameChanged only when the sink
				// is a FileModule, matching how Enable subscribed it.
				if (FileSinkModule is FileModule)
				{
					(FileSinkModule as FileModule).FileNameChanged -= new System.EventHandler(FileRecorder_FileNameChanged);
				}
			}

			return ret;
		}

		private bool EnableSinkUpdateEvents()
		{
			bool ret = this._FileSinkEventsAttached;
			// Without this flag check, a second call would add the handlers again and each event
			// would run them twice.
			if (!_FileSinkEventsAttached)
            {
                _FileSinkEventsAttached = true;

                FileSinkSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FileSinkSettings_PropertyChanged);

				if (FileSinkModule is FileModule)
				{
					(FileSinkModule as FileModule).FileNameChanged += new System.EventHandler(FileRecorder_FileNameChanged);
				}
			}

			return ret;
		}

		/// <summary>
		/// RecorderActivated is mirrored into Activated, NextRecordFileName is ignored, the format
		/// is re-read into UseExtendedPortRecording, and anything else is passed on unchanged.
		/// </summary>
		private void FileSinkSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RecorderActivated")
            {
                // Goes through the Activated setter, which refreshes visibility and writes the
                // value it just read back into RecorderActivated when it differs from the cached
                // one.
                this.Activated = this.FileSinkSettings.RecorderActivated;
            }
            else if (e.PropertyName == "NextRecordFileName")
            {
                return;
            }
            else if (e.PropertyName == "RecordingDataFormat")
            {
                if (this.FileSinkModule is IFileCANDataSink)
                {
                    // The format is re-read from the sink rather than the settings and passed
                    // through the setter, which writes 1 or 0 back to the sink and notifies.
                    if ((this.FileSinkModule as IFileCANDataSink).getRecordingFormat() > 0)
                    {
                        this.UseExtendedPortRecording = true;
                    }
                    else
                    {
                        this.UseExtendedPortRecording = false;
                    }
                }
            }
            else
            {
                // Forwarded under the same name, so view bindings to a property of that name on
                // this controller refresh.
                this.NotifyPropertyChanged(e.PropertyName);
            }
        }

        private void FileRecorder_FileNameChanged(object sender, EventArgs e)
        {
            IFileModule fileModule = (this.FileSinkModule as IFileModule);

            // The setter skips an unchanged name, so the explicit notify below still makes the
            // view refresh.
            this.FileName = fileModule.FileName;
            this.NotifyPropertyChanged("FileName");
        }

        public void ActivateSettings(bool activate)
        {
        }

        /// <summary>
        /// Has no body, so the browsable flag has no effect.
        /// </summary>
        public void UpdateFileRecorderButton(bool browsable)
        {
        }
    }
}
