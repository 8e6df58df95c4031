using System.Windows;
using System.Windows.Controls;

using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;

using Res = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    public partial class AutoDetectSensorControl : UserControl
    {
    }
}
