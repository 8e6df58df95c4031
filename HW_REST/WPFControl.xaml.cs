/*
 * A WPF user control that carries one RESTHWStatus.Data object in its StatusData dependency
 * property, which is null until set. RESTHWControl reads and writes this property through its own
 * StatusData.
 */
using System.Windows;
using System.Windows.Controls;
using SmartFrame.WPF.Controls;
using System.Windows.Forms;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.REST.Properties;
using SmartFrame.App.Forms.Helper;


namespace SmartFrame.Modules.HW.REST
{
    /// <summary>
    /// Interaktionslogik für WPFControl.xaml
    /// </summary>
    public partial class WPFControl : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty StatusDataProperty =
            DependencyProperty.Register("StatusData", typeof(RESTHWStatus.Data), typeof(WPFControl), new PropertyMetadata(null));



        public RESTHWStatus.Data StatusData
        {
            get { return (RESTHWStatus.Data)GetValue(StatusDataProperty); }
            set { SetValue(StatusDataProperty, value); }
        }
 


        public WPFControl()
        {
            // Called before InitializeComponent, so it runs before the XAML is loaded.
            WPFIntegration.EnsureApplication();
            InitializeComponent();
        }

    }

}
