/*
 * Bindable state for the recording controls: whether any recorder is active, the destination file
 * name and a recording state text. Each property raises PropertyChanged only on a real change. The
 * settings button is routed to the ControllerCore singleton, which edits the record settings.
 */
namespace SmartFrame.Modules.View.DebugRecorder
{
    using System.Windows;

    using SmartFrame.App.Forms.Controller;
    using SmartFrame.Basic;

    public class RecordCtrl : INotifyPropertyChangedImpl
    {
        #region Constructor

        public RecordCtrl()
        {
        }

        #endregion

        private bool _AnyRecorderActivated = false;
        public bool AnyRecorderActivated
        {
            get
            {
                return _AnyRecorderActivated;
            }
            set
            {
                if (_AnyRecorderActivated != value)
                {
                    _AnyRecorderActivated = value;
                    NotifyPropertyChanged("AnyRecorderActivated");
                }
            }
        }

        /// <summary>
        /// The stored name has characters replaced by FileUtil.ValidateFileName. Reads return it
        /// with ".*" appended, so a stored run1 reads as run1.* and a null store reads as ".*".
        /// </summary>
        private string _DestinationFilename = null;
        public string DestinationFilename
        {
            get { return _DestinationFilename + ".*"; }
            set
            {
                // The raw value is compared before validation, so a value that validates to the
                // stored name still raises a notification.
                if (_DestinationFilename != value)
                {
                    // check whether the new value is valid
                    string validName = FileUtil.ValidateFileName(value, "_", "_");
                    _DestinationFilename = validName;

                    NotifyPropertyChanged("DestinationFilename");
                }
            }
        }

        private string _RecordingState;
        public string RecordingState
        {
            get
            {
                return _RecordingState;
            }
            set
            {
                if (_RecordingState != value)
                {
                    _RecordingState = value;
                    NotifyPropertyChanged("RecordingState");
                }
            }
        }

        /// <summary>
        /// Always reads as 1. Assigning any value only raises PropertyChanged for ccState, which
        /// makes bindings on it re-evaluate and lets converters recompute from the current
        /// controller state.
        /// </summary>
        public object ccState
        {
            get
            {
                return 1;
            }
            set
            {
                NotifyPropertyChanged("ccState");
            }
        }

        /// <summary>
        /// Opens the record settings through the ControllerCore singleton; sender and event
        /// arguments are not used.
        /// </summary>
        public void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            ControllerCore ctrl = ControllerCore.Instance;
            ctrl.EditRecordSettings();
        }
    }
}
