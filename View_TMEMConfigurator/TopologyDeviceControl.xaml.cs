/*
 * Displays one TopologyDevice and hands user actions to a TopologyManager, both supplied through
 * dependency properties. Pressing and moving the mouse on a sensor's text starts a drag through
 * the manager. The port shifter button steps the device's port on, keeping it inside a four-port
 * block for some TMIB unit types.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.App.Manager.Helper;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for TopologyDeviceControl.xaml
    /// </summary>
    public partial class TopologyDeviceControl : UserControl
    {
        /// <summary>
        /// Static read-only copies of two enum values, reachable as fields of the control.
        /// </summary>
        public static readonly CommunicationHelper.DeviceType EthernetRef = CommunicationHelper.DeviceType.ETHERNET;
        public static readonly UnitType MoxaRef = UnitType.MOXA_ONCELL;

        public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(TopologyDevice), typeof(TopologyDeviceControl));
        public TopologyDevice Device
        {
            get { return (TopologyDevice)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }

        public static readonly DependencyProperty ManagerProperty = DependencyProperty.Register("Manager", typeof(TopologyManager), typeof(TopologyDeviceControl));

        public TopologyManager Manager
        {
            get { return (TopologyManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        public TopologyDeviceControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts a drag only while the left button is held, the sender is a TextBlock and Device
        /// is a TopologySensor. TMIBs and Moxa units never start a drag from here.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                TopologySensor sensor = Device as TopologySensor;
                TextBlock textBlock = sender as TextBlock;

                if (sensor != null && textBlock != null)
                {
                    // Builds a Typeface from the text block's font so the manager gets the dragged
                    // text's font and size.
                    Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                    Manager.DoDragDrop(sensor, this, typeface, textBlock.FontSize);
                }
            }
        }

        private void PortShifter_Click(object sender, RoutedEventArgs e)
        {
            // A null Manager, or a lookup result that is not a TopologyTMIB, makes the click do
            // nothing.
            TopologyTMIB tmib = Manager?.getTMIB(Device) as TopologyTMIB;
            if (tmib != null)
            {
                switch (tmib.UnitType)
                {
                case UnitType.MOXA_NPORT:
                case UnitType.MOXA_NE4110A:
                case UnitType.MOXA_ONCELL:
                case UnitType.ALIVESTICK:
                    // For these unit types the port stays in the block [P, P+4] around the TMIB
                    // port P. With P = 4001, a device at 4004 moves to 4005. On the next click
                    // 4005 is out of range, so it resets to 4001 and then becomes 4002.
                    if (Device.Port < tmib.Port || Device.Port >= tmib.Port + 4)
                        Device.Port = tmib.Port;
                    break;
                }
                Device.Port += 1;
            }
        }

        /// <summary>
        /// Queried again on every read. The control raises no change notification for it.
        /// </summary>
        public bool IsSyvilinClient
        {
            get { return ProtectionHelper.Instance.IsSyvilinCustomer(); }
        }
    }
}
