/*
 * WPF view of overall RS485 status that exposes an RS485StatusData object through the StatusData
 * dependency property for its XAML bindings; RS485HWStatusControl hosts it inside Windows Forms.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.HW.RS485.StatusControls
{
    /// <summary>
    /// Interaction logic for RS485HWStatusWPF.xaml
    /// </summary>
    public partial class RS485HWStatusWPF : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the default value is null.
        /// </summary>
        public static readonly DependencyProperty StatusDataProperty = DependencyProperty.Register(nameof(StatusData), typeof(RS485StatusData), typeof(RS485HWStatusWPF));
        public RS485StatusData StatusData
        {
            get { return (RS485StatusData)GetValue(StatusDataProperty); }
            set { SetValue(StatusDataProperty, value); }
        }

        public RS485HWStatusWPF()
        {
            InitializeComponent();
        }
    }
}
