/*
 * Code-behind for the recording controls that keeps the destination file name text box and the
 * bound RecordCtrl in step in both directions. User edits flow through Input_TextChanged into
 * RecordCtrl.DestinationFilename. InternalSetInputFilename writes a name into the text box with
 * that handler unhooked, so the write does not come back as an edit. It also exposes an
 * IsCameraChecked dependency property that defaults to false, and swaps the camera label text when
 * the checkbox is clicked.
 */
using System.Windows;
using System.Windows.Controls;

using SmartFrame.Basic;
using SmartFrame.Modules.View.DebugRecorder.Properties;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.DebugRecorder
{
    /// <summary>
    /// Interaction logic for RecordController.xaml
    /// </summary>
    public partial class RecordController : UserControl
    {
        public static readonly DependencyProperty IsCameraCheckedProperty = DependencyProperty.Register("IsCameraChecked", typeof(bool), typeof(RecordController), new PropertyMetadata(false));
        
        public bool IsCameraChecked
        {
            get => (bool)GetValue(IsCameraCheckedProperty);
            set => SetValue(IsCameraCheckedProperty, value);
        }
        #region Constructor

        public RecordController()
        {
            this.InitializeComponent();
            this.fsDestFile.Prefix.Content = Properties.Resources.str_DestFilename;
            this.fsDestFile.Input.TextChanged += Input_TextChanged;
        }

        #endregion

        /// <summary>
        /// Can be called from any thread. Off the UI thread it queues itself asynchronously on the
        /// Dispatcher and returns at once.
        /// </summary>
        public void InternalSetInputFilename(string filename)
        {
            if (!this.CheckAccess())
            {
                // marshal this to the UI thread
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    this.InternalSetInputFilename(filename);
                }));

                return;
            }

            string nfn = filename;
            if (this.fsDestFile.Input.Text != nfn)
            {
                // The handler is removed during the assignment so this programmatic change is not
                // sent back to RecordCtrl. The caret position is saved and restored so the cursor
                // stays where the user had it.
                this.fsDestFile.Input.TextChanged -= Input_TextChanged;
                int pos = this.fsDestFile.Input.CaretIndex;
                this.fsDestFile.Input.Text = nfn;
                this.fsDestFile.Input.CaretIndex = pos;
                this.fsDestFile.Input.TextChanged += Input_TextChanged;
            }
        }

        /// <summary>
        /// Requires the DataContext to be a RecordCtrl. Both names pass through
        /// FileUtil.GetCompleteFileNameWithoutExtension before they are compared, because the
        /// controller's getter appends ".*". Only a difference is written to the controller.
        /// </summary>
        private void Input_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var ctrl = this.DataContext as RecordCtrl;

            // only care for terminal changes.
            var ofn = FileUtil.GetCompleteFileNameWithoutExtension(ctrl.DestinationFilename);
            var nfn = FileUtil.GetCompleteFileNameWithoutExtension((e.Source as TextBox).Text);

            if (ofn != nfn)
            {
                ctrl.DestinationFilename = nfn;
            }
        }

        /// <summary>
        /// Does nothing when no RecordCtrl is bound.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // lookup, if matching data is bound.
            var ctrl = this.DataContext as RecordCtrl;
            ctrl?.btnSettings_Click(sender, e);
        }

        private void ckbActiv_Clicked(object sender, RoutedEventArgs e)
        {
            // The label follows IsChecked.Value, which requires the checkbox to be true or false
            // rather than null.
            Camera.Content = ckbCamera.IsChecked.Value ? Properties.Resources.btnCameraStateOn : Properties.Resources.btnCameraStateOff;
        }
    }
}
