/*
 * WPF user control that exposes one RS485SerialPortStatusData object as the PortData dependency
 * property so its XAML can bind to the port's status values.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.HW.RS485.StatusControls
{
    /// <summary>
    /// Interaction logic for RS485HWSerialPort.xaml
    /// </summary>
    public partial class RS485HWSerialPort : UserControl
    {
        /// <summary>
        /// Default value is null, so bindings through PortData have no source until it is assigned.
        /// </summary>
        public static readonly DependencyProperty PortDataproperty = DependencyProperty.Register(nameof(PortData), typeof(RS485SerialPortStatusData), typeof(RS485HWSerialPort),new PropertyMetadata(null));
        public RS485SerialPortStatusData PortData
        {
            get { return (RS485SerialPortStatusData)GetValue(PortDataproperty); }
            set { SetValue(PortDataproperty, value); }
        }
        public RS485HWSerialPort()
        {
            InitializeComponent();
        }
    }
}
