using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

using Res = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    public partial class AutoDetectServerControl : UserControl
    {
    }
}
