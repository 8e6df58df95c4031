using SmartFrame.Basic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.HW.UDPDebugData
{
    /// <summary>
    /// Interaction logic for HWWPFControl.xaml
    /// </summary>
    public partial class HWWPFControl : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public HWWPFControl()
        {
            // Makes sure a WPF Application exists before the XAML loads; the status data's
            // dispatcher calls rely on Application.Current.
            App.Forms.Helper.WPFIntegration.EnsureApplication();
            InitializeComponent();
        }
        /// <summary>
        /// Holds the status data displayed in the control
        /// </summary>
        public UDPDebugDataHWStatusData StatusData
        {
            // Cast needs the stored value to be null or UDPDebugDataHWStatusData, which
            // registration enforces.
            get { return (UDPDebugDataHWStatusData)GetValue(StatusDataProperty); }
            set { SetValue(StatusDataProperty, value); }
        }
        // Using a DependencyProperty as the backing store for StatusData.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StatusDataProperty =
            DependencyProperty.Register("StatusData", typeof(UDPDebugDataHWStatusData), typeof(HWWPFControl), new PropertyMetadata(null));


    }
}
