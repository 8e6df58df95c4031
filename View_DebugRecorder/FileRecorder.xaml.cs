/*
 * Code-behind for the file recorder view that loads its XAML content and forwards settings button
 * clicks to the bound FileRecorderCtrl.
 */
namespace SmartFrame.Modules.View.DebugRecorder
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for FileRecorder.xaml
    /// </summary>
    public partial class FileRecorder : UserControl
    {
        #region Constructor

        public FileRecorder()
        {
            this.InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Does nothing when the DataContext is not a FileRecorderCtrl.
        /// </summary>
        public void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var ctrl = this.DataContext as FileRecorderCtrl;
            ctrl?.OnBtnSettingsClick();
        }
    }
}
