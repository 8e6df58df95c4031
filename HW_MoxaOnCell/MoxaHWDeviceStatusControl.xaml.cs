/*
 * Code-behind for a WPF control that shows one device's connection status: its state, bus, network
 * address and port, data and message rates, ID, detected serial number, server flag and the list
 * of its sensors. Every value lives in a dependency property so the XAML can bind to it, and each
 * CLR property only casts the stored value back to its registered type.
 */
using System.Windows;
using SmartFrame.Basic;
using SmartFrame.App.Forms.Connection;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    /// <summary>
    /// Interaction logic for MoxaHWDeviceStatusControl.xaml
    /// </summary>
    public partial class MoxaHWDeviceStatusControl
    {
        /// <summary>
        /// Each default in PropertyMetadata must have exactly the registered type, which is why the
        /// float and uint defaults below are cast; a plain 0 would be boxed as int and registration
        /// would throw when the type initializer runs.
        /// </summary>
        public static readonly DependencyProperty IsServerProperty = DependencyProperty.Register("IsServer", typeof(bool), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata(false));
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(ConnectionState), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata(default(ConnectionState)));
        public static readonly DependencyProperty BusProperty = DependencyProperty.Register("Bus", typeof(int), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata(0));
        /// <summary>
        /// With no device assigned, the address shows NetworkAddress.None and the port shows -1
        /// rather than zero.
        /// </summary>
        public static readonly DependencyProperty NetworkAddressProperty = DependencyProperty.Register("NetworkAddress", typeof(NetworkAddress), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata(NetworkAddress.None));
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(int), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata(-1));
        public static readonly DependencyProperty DataRateProperty = DependencyProperty.Register("DataRate", typeof(float), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata((float)0));
        public static readonly DependencyProperty MessageRateProperty = DependencyProperty.Register("MessageRate", typeof(float), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata((float)0));
        public static readonly DependencyProperty DeviceIDProperty = DependencyProperty.Register("DeviceID", typeof(int), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata(0));
        /// <summary>
        /// Registered without metadata, so SensorStates is null until a list is set or bound.
        /// </summary>
        public static readonly DependencyProperty SensorStatesProperty = DependencyProperty.Register("SensorStates", typeof(ObservableList<MoxaHWSensorState>), typeof(MoxaHWDeviceStatusControl));
        public static readonly DependencyProperty DetectedSerialNumberProperty = DependencyProperty.Register("DetectedSerialNumber", typeof(uint), typeof(MoxaHWDeviceStatusControl), new PropertyMetadata((uint)0));

        /// <summary>
        /// WPF bindings and styles call SetValue directly and skip these setters, so logic added
        /// here would not run for bound values.
        /// </summary>
        public ConnectionState State { get => (ConnectionState)GetValue(StateProperty); set { SetValue(StateProperty, value); } }
        public int Bus { get => (int)GetValue(BusProperty); set { SetValue(BusProperty, value); } }
        public NetworkAddress NetworkAddress { get => (NetworkAddress)GetValue(NetworkAddressProperty); set { SetValue(NetworkAddressProperty, value); } }
        public int Port { get => (int)GetValue(PortProperty); set { SetValue(PortProperty, value); } }
        public float DataRate { get => (float)GetValue(DataRateProperty); set { SetValue(DataRateProperty, value); } }
        public float MessageRate { get => (float)GetValue(MessageRateProperty); set { SetValue(MessageRateProperty, value); } }
        public int DeviceID { get => (int)GetValue(DeviceIDProperty); set { SetValue(DeviceIDProperty, value); } }
        public uint DetectedSerialNumber { get => (uint)GetValue(DetectedSerialNumberProperty); set { SetValue(DetectedSerialNumberProperty, value); } }
        public ObservableList<MoxaHWSensorState> SensorStates { get => (ObservableList<MoxaHWSensorState>)GetValue(SensorStatesProperty); set { SetValue(SensorStatesProperty, value); } }
        public bool IsServer { get => (bool)GetValue(IsServerProperty); set { SetValue(IsServerProperty, value); } }

        /// <summary>
        /// InitializeComponent loads the XAML content that binds to these properties.
        /// </summary>
        public MoxaHWDeviceStatusControl()
        {
            InitializeComponent();
        }
    }
}
