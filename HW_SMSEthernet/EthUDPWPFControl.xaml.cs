/*
 * A WPF user control for Ethernet UDP status that keeps its data in a StatusData dependency
 * property, which is null until a caller such as the Forms wrapper assigns it.
 */
using SmartFrame.Basic;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.HW.SMSEthernet
{
    /// <summary>
    /// Interaction logic for EthUDPWPFControl.xaml
    /// </summary>
    public partial class EthUDPWPFControl : UserControl
    {
        public static readonly DependencyProperty StatusDataProperty = DependencyProperty.Register("StatusData", typeof(EthUDPHWStatus.Data), typeof(EthUDPWPFControl), new PropertyMetadata(null));

        public EthUDPHWStatus.Data StatusData
        {
            get { return (EthUDPHWStatus.Data)this.GetValue(StatusDataProperty); }
            set { this.SetValue(StatusDataProperty, value); }
        }


        public EthUDPWPFControl()
        {
            // Runs before InitializeComponent, so whatever it sets up is already in place when the
            // XAML loads.
            SmartFrame.App.Forms.Helper.WPFIntegration.EnsureApplication();
            this.InitializeComponent();
        }
    }
}
