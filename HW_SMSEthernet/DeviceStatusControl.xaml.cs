/*
 * A WPF user control that exposes one device connection's status as dependency properties, so XAML
 * can bind to them: state, bus, network address, port, data rate, device and client IDs, detected
 * serial number and a server flag. Each CLR property reads and writes through GetValue and
 * SetValue, so bindings, styles and direct assignments all share one stored value. Defaults come
 * from the metadata registered with each property.
 */
using SmartFrame.Basic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.HW.SMSEthernet
{
    /// <summary>
    /// Interaction logic for DeviceStatusControl.xaml
    /// </summary>
    public partial class DeviceStatusControl : UserControl
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(SmartFrame.App.Forms.Connection.ConnectionState), typeof(DeviceStatusControl), new PropertyMetadata(SmartFrame.App.Forms.Connection.ConnectionState.NONE));
        public static readonly DependencyProperty BusProperty = DependencyProperty.Register("Bus", typeof(System.Int32), typeof(DeviceStatusControl), new PropertyMetadata(0));
        public static readonly DependencyProperty NetworkAddressProperty = DependencyProperty.Register("NetworkAddress", typeof(NetworkAddress), typeof(DeviceStatusControl), new PropertyMetadata(NetworkAddress.None));
        /// <summary>
        /// Port defaults to -1, unlike the other integer properties, which default to 0.
        /// </summary>
        public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(System.Int32), typeof(DeviceStatusControl), new PropertyMetadata(-1));
        /// <summary>
        /// The default is written as 0.0f because WPF requires the default value's type to match
        /// the registered type; a double 0.0 would throw when the property is registered.
        /// </summary>
        public static readonly DependencyProperty DataRateProperty = DependencyProperty.Register("DataRate", typeof(System.Single), typeof(DeviceStatusControl), new PropertyMetadata(0.0f));
        public static readonly DependencyProperty DeviceIDProperty = DependencyProperty.Register("DeviceID", typeof(System.Int32), typeof(DeviceStatusControl), new PropertyMetadata(0));
        /// <summary>
        /// The value is stored as UInt32, so the default must be a boxed uint; a boxed int 0 would
        /// be rejected by the type check at registration.
        /// </summary>
        public static readonly DependencyProperty ClientIDProperty = DependencyProperty.Register("ClientID", typeof(System.UInt32), typeof(DeviceStatusControl), new PropertyMetadata((uint)0));
        public static readonly DependencyProperty DetectedSerialNumberProperty = DependencyProperty.Register("DetectedSerialNumber", typeof(System.UInt32), typeof(DeviceStatusControl), new PropertyMetadata((uint)0));
        public static readonly DependencyProperty IsServerProperty = DependencyProperty.Register("IsServer", typeof(System.Boolean), typeof(DeviceStatusControl), new PropertyMetadata(false));


        public SmartFrame.App.Forms.Connection.ConnectionState State
        {
            get { return (SmartFrame.App.Forms.Connection.ConnectionState)this.GetValue(StateProperty); }
            set { this.SetValue(StateProperty, value); }
        }

        public int Bus
        {
            get { return (int)this.GetValue(BusProperty); }
            set { this.SetValue(BusProperty, value); }
        }

        public NetworkAddress NetworkAddress
        {
            get { return (NetworkAddress)this.GetValue(NetworkAddressProperty); }
            set { this.SetValue(NetworkAddressProperty, value); }
        }

        public int Port
        {
            get { return (int)this.GetValue(PortProperty); }
            set { this.SetValue(PortProperty, value); }
        }

        public float DataRate
        {
            get { return (float)this.GetValue(DataRateProperty); }
            set { this.SetValue(DataRateProperty, value); }
        }

        public int DeviceID
        {
            get { return (int)this.GetValue(DeviceIDProperty); }
            set { this.SetValue(DeviceIDProperty, value); }
        }

        public int ClientID
        {
            // A boxed uint must first be unboxed as uint, because casting it straight to int
            // throws InvalidCastException; the int conversion then wraps large values, so
            // 4294967295 reads back as -1, and the setter turns -1 into 4294967295.
            get { return (int)(uint)this.GetValue(ClientIDProperty); }
            set { this.SetValue(ClientIDProperty, (uint)value); }
        }

        public uint DetectedSerialNumber
        {
            get { return (uint)this.GetValue(DetectedSerialNumberProperty); }
            set { this.SetValue(DetectedSerialNumberProperty, value); }
        }

        public bool IsServer
        {
            get { return (bool)this.GetValue(IsServerProperty); }
            set { this.SetValue(IsServerProperty, value); }
        }


        public DeviceStatusControl()
        {
            // Loads the XAML part of the control.
            this.InitializeComponent();
        }
    }
}
