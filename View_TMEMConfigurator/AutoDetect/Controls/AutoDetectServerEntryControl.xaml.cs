using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;

using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

using Res = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    /// <summary>
    /// AutoDetectServerEntryControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AutoDetectServerEntryControl : UserControl
    {
    }
}
