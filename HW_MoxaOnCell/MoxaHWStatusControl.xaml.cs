/*
 * Code-behind for the WPF view that presents a MoxaHWStatusData object, held in a dependency
 * property with no default, so it is null until assigned.
 */
using SmartFrame.App.Forms.Helper;

using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    public partial class MoxaHWWPFControl : UserControl
    {
        public static readonly DependencyProperty StatusDataProperty = DependencyProperty.Register("StatusData", typeof(MoxaHWStatusData), typeof(MoxaHWWPFControl));

        public MoxaHWStatusData StatusData { get => (MoxaHWStatusData)GetValue(StatusDataProperty); set { SetValue(StatusDataProperty, value); } }

        public MoxaHWWPFControl()
        {
            // Runs before InitializeComponent, so its setup precedes loading the XAML.
            WPFIntegration.EnsureApplication();
            this.InitializeComponent();
        }
    }
}
