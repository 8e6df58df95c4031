/*
 * Code-behind for the replay panel and the view model it binds to. The view keeps the file
 * selector's text and ReplayCtrl.SourceFilename in step both ways: typing raises
 * Input_TextChanged, which pushes a changed name into the model, while InternalSetInputFilename
 * writes a name into the text box with that handler detached so the write does not loop back.
 * ReplayCtrl exposes state, routing and speed values with change notification for bindings, and
 * the converter formats a float speed factor as a percentage. The settings click is forwarded to
 * the model only when the DataContext is a ReplayCtrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using SmartFrame.Basic;
using SmartFrame.Generic;


namespace SmartFrame.Modules.View.DebugRecorder
{
    /// <summary>
    /// Interaktionslogik für ReplayController.xaml
    /// </summary>
    public partial class ReplayController : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind the camera checkbox state; it
        /// defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsCameraCheckedProperty =
            DependencyProperty.Register("IsCameraChecked", typeof (bool), typeof(ReplayController), new PropertyMetadata(false));
        /// <summary>
        /// set the camera checkbox if Camera is active
        /// </summary>
        public bool IsCameraChecked {
            get {
                return (bool) GetValue(IsCameraCheckedProperty);
            }
            set {
                SetValue(IsCameraCheckedProperty, value);
            }
        }

        public ReplayController()
        {
            InitializeComponent();

            // The prefix label and the TextChanged subscription are set on the file selector's
            // parts after InitializeComponent, because those parts exist only once the XAML is
            // loaded.
            fsReplayFile.Prefix.Content = Properties.Resources.str_DestFilename;
            fsReplayFile.Input.TextChanged += Input_TextChanged;
                        
            Camera.Content = Properties.Resources.btnCameraStateOff;
        }

        /// <summary>
        /// Allows to change filename indirect through AnalyserCtrl
        /// </summary>
        /// Workaround for Replay SourceFilename changed, but Widevine cookie saving aborted by Send_1,2,3.cmd
        public void InternalSetInputFilename(string filename)
        {
            string tmp = filename;

            // Only differing text is written. The handler is removed first so that the assignment
            // doesn't run Input_TextChanged and push the same name back into
            // ReplayCtrl.SourceFilename.
            if ( fsReplayFile.Input.Text != tmp )
            {
                fsReplayFile.Input.TextChanged -= Input_TextChanged;
                // The caret position is saved and restored around the Text assignment so the
                // user's cursor stays where it was.
                int i = fsReplayFile.Input.CaretIndex;
                
                fsReplayFile.Input.Text = tmp;
                fsReplayFile.Input.CaretIndex = i;
                
                fsReplayFile.Input.TextChanged += Input_TextChanged;
            }
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Expects the DataContext to be a ReplayCtrl. The model's name comes back with ".*"
            // appended, and both names go through the same FileUtil helper so they compare like
            // for like; only a differing result is assigned.
            ReplayCtrl ctrl = DataContext as ReplayCtrl;
            string _SourceFilename = FileUtil.GetCompleteFileNameWithoutExtension(ctrl.SourceFilename);
            string _ReplayFilename = FileUtil.GetCompleteFileNameWithoutExtension((e.Source as TextBox).Text);
            if ( _SourceFilename != _ReplayFilename )
            {
                ctrl.SourceFilename = _ReplayFilename;
            }
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var c = DataContext as ReplayCtrl;
            if (c!= null)
                c.btnSettings_Click(sender, e);
        }

        private void ckbActiv_Clicked(object sender, RoutedEventArgs e)
        {
            // Switches the camera button's label between the on and off resource strings on each
            // click of the checkbox.
            Camera.Content = (ckbCamera.IsChecked.Value) ? Properties.Resources.btnCameraStateOn : Properties.Resources.btnCameraStateOff;
        }
    }

    /// <summary>
    /// View model for ReplayController; most settable properties raise PropertyChanged only when
    /// the value actually changes, with the exceptions noted below.
    /// </summary>
    public class ReplayCtrl : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Enable controls if some player is activated
        /// </summary>
        bool _AnyPlayerActivated;
        public bool AnyPlayerActivated
        {
            get { return _AnyPlayerActivated; }
            set
            {
                if (_AnyPlayerActivated != value)
                {
                    _AnyPlayerActivated = value;
                    NotifyPropertyChanged("AnyPlayerActivated");
                }
            }
        }

        string _SourceFilename;
        /// <summary>
        /// Provide simple binding to fsReplayFile (Replay directory and filename) e.g. For Widevine UI
        /// </summary>
        public string SourceFilename
        {
            // The stored name is returned with ".*" appended, so a bound text shows a wildcard
            // over every extension; the setter stores names without it, after passing them through
            // FileUtil.ValidateFileName.
            get { return _SourceFilename + ".*"; }
            set
            {
                // The comparison ignores case, so "Run1" and "run1" count as equal and nothing is
                // stored. When the name is equal and FileList is null, PropertyChanged is still
                // raised so bindings re-read the name.
                if (string.Compare(_SourceFilename, value, true) != 0)
                {
                    _SourceFilename = FileUtil.ValidateFileName(value, "_", "_");
                    NotifyPropertyChanged("SourceFilename");
                }
                else
                {
                    // Workaround for Replay SourceFilename changed, but Widevine cookie saving aborted by (failing) send_1,2,3.cmd
                    if ( FileList == null )
                        NotifyPropertyChanged("SourceFilename");

                }
            }
        }

        string _ReplayState;
        public string ReplayState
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

        List<string> _FileList;
        /// <summary>
        /// List of files which is displayed in File List text box
        /// </summary>
        public List<string> FileList
        {
            get { return _FileList; }
            set
            {
                if (_FileList != value)
                {
                    _FileList = value;
                    // Assigning true only raises the FileListNotEmpty notification; the getter
                    // recomputes from FileList, so a new empty list still reads false.
                    FileListNotEmpty = true;
                }
            }
        }
        public bool FileListNotEmpty
        {
            get { return FileList != null && 0 < FileList.Count; }
            set
            {
                NotifyPropertyChanged("FileListNotEmpty");
            }
        }
        public object ccState
        {
            // Always reads 1; a set ignores its value and only raises PropertyChanged, making
            // bindings re-read it.
            get { return 1; }
            set
            {
                NotifyPropertyChanged("ccState");
            }
        }

        private Brush _RoutingStateColor = Brushes.Gray;
        public Brush RoutingStateColor
        {
            get { return _RoutingStateColor; }
            set
            {
                if (_RoutingStateColor != value)
                {
                    _RoutingStateColor = value;
                    NotifyPropertyChanged("RoutingStateColor");
                }
            }
        }
        private string _RoutingStateTxt = "";
        /// <summary>
        /// Provice summery about State
        /// </summary>
        public string RoutingStateTxt
        {
            get { return _RoutingStateTxt; }
            set
            {
                if (_RoutingStateTxt != value)
                {
                    _RoutingStateTxt = value;
                    NotifyPropertyChanged("RoutingStateTxt");
                }
            }
        }
        private string _RoutingStateTT = "";
        /// <summary>
        /// Provice more details (errors) about State
        /// </summary>
        public string RoutingStateTT
        {
            get { return _RoutingStateTT; }
            set
            {
                if (_RoutingStateTT != value)
                {
                    _RoutingStateTT = value;
                    NotifyPropertyChanged("RoutingStateTT");
                }
            }
        }

        private string _ReplaySpeedRate = "";
        /// <summary>
        /// Controll Replay Speed. 
        ///  1.0 Realtime
        ///  Percent: >1.0 Faster; <1.0 Slower
        /// </summary>
        public string ReplaySpeedRate
        {
            get { return _ReplaySpeedRate; }
            set
            {
                if (_ReplaySpeedRate != value)
                {
                    _ReplaySpeedRate = value;
                    NotifyPropertyChanged("ReplaySpeedRate");
                }
            }
        }

        public ReplayCtrl()
        {

        }

        /// <summary>
        /// Service routine
        /// Callback from UI (ReplayController.xaml) to show Settings Dialog
        /// </summary>
        public void btnSettings_Click(object sender, RoutedEventArgs e)
        {
        }
    }

    public class ccReplaySpeedToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A float is scaled to a percentage with one decimal place, e.g. 0.5f gives "50.0%";
            // any other value type is treated as 1.0 and gives "100.0%". Formatting uses the
            // current thread culture, not the culture argument.
            return (((value is float) ? (float)value : 1.0f) * 100.0f).ToString("F1") + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values can't flow back; the binding receives null.
            return null;
        }
    }
}
