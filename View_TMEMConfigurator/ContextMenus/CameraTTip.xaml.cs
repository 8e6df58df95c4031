/*
 * Builds a fixed tooltip for a camera from its settings: the label shows ToString, the text line
 * shows HMIName only when it differs, and the serial number goes below; nothing updates
 * afterwards.
 */
using SmartFrame.App;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ContextMenus
{
    /// <summary>
    /// Interaktionslogik für CameraTTip.xaml
    /// </summary>
    public partial class CameraTTip : UserControl
    {
        public CameraTTip(CameraSettings cs)
        {
            InitializeComponent();

            lbName.Content = cs.ToString();
            if (cs.ToString() != cs.HMIName)
                txtName.Text = cs.HMIName;
            else
                txtName.Visibility = Visibility.Hidden;
            txtSerialNb.Text = cs.SerialNumber;
        }
    }
}
