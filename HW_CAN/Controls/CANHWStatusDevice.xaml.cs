/*
 * WPF user control for one CAN device whose DeviceData dependency property holds the
 * CANHWStatusDeviceData, so the device model can be set or bound from XAML.
 */
using System.Windows.Controls;

namespace SmartFrame.Modules.HW.CAN.Controls
{
    public partial class CANHWStatusDevice : UserControl
    {
        public static readonly System.Windows.DependencyProperty DeviceDataProperty = System.Windows.DependencyProperty.Register(nameof(DeviceData), typeof(CANHWStatusDeviceData), typeof(CANHWStatusDevice));
        public CANHWStatusDeviceData DeviceData
        {
            get => (CANHWStatusDeviceData)GetValue(DeviceDataProperty);
            set => SetValue(DeviceDataProperty, value);
        }

        public CANHWStatusDevice()
        {
            InitializeComponent();
        }
    }
}
