/*
 * Code-behind for the file player view; its constructor only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace SmartFrame.Modules.View.DebugRecorder
{
    /// <summary>
    /// Interaction logic for FilePlayer.xaml
    /// </summary>
    public partial class FilePlayer : UserControl
    {
        #region Constructor

        public FilePlayer()
        {
            InitializeComponent();
        }

        #endregion
    }
}
