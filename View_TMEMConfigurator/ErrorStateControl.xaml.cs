/*
 * Code-behind for a user control that exposes two bindable dependency properties: an error state
 * that defaults to None and a display mode that defaults to Text. The constructor only loads the
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for ErrorStateControl.xaml
    /// </summary>
    public partial class ErrorStateControl : UserControl
    {
        public static readonly DependencyProperty ErrorStateProperty = DependencyProperty.Register("ErrorState", typeof(DeviceErrorStates), typeof(ErrorStateControl), new PropertyMetadata(DeviceErrorStates.None));
        public DeviceErrorStates ErrorState 
        { 
            get { return (DeviceErrorStates)GetValue(ErrorStateProperty); }
            set { SetValue(ErrorStateProperty, value); } 
        }

        /// <summary>
        /// The property is registered under the name "DisplayMode", so bindings and styles use that
        /// name, while C# code goes through the DipslayMode wrapper.
        /// </summary>
        public static readonly DependencyProperty DipslayModeProperty = DependencyProperty.Register("DisplayMode", typeof(DisplayMode), typeof(ErrorStateControl), new PropertyMetadata(DisplayMode.Text));
        public DisplayMode DipslayMode 
        {
            get { return (DisplayMode)GetValue(DipslayModeProperty); }
            set { SetValue(DipslayModeProperty, value); } 
        }

        public ErrorStateControl()
        {
            this.InitializeComponent();
        }
    }
}
