/*
 * Shows the status of a single sensor wrapper supplied through the Wrapper dependency property,
 * which the XAML can bind to.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for SensorWrapperStatusView.xaml
    /// </summary>
    public partial class SensorWrapperStatusView : UserControl
    {
        #region Wrapper

        /// <summary>
        /// Wrapper whose status is shown; it has no change callback, so replacing it runs no code
        /// in this class.
        /// </summary>
        public SensorTestProtocolWrapper Wrapper
        {
            get { return (SensorTestProtocolWrapper)GetValue(WrapperProperty); }
            set { SetValue(WrapperProperty, value); }
        }

        public readonly static DependencyProperty WrapperProperty =
             DependencyProperty.Register("Wrapper", typeof(SensorTestProtocolWrapper), typeof(SensorWrapperStatusView), 
             new PropertyMetadata() {PropertyChangedCallback = null } );

        #endregion


        public SensorWrapperStatusView()
        {
            this.InitializeComponent();
        }
    }
}
