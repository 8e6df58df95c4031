/*
 * A WPF user control that holds a device's connection details, such as state, bus, network
 * address, port, message rate, IDs, path, unit type and detected serial number, each as a
 * dependency property that XAML can bind to. Each value lives in the WPF property system. The CLR
 * properties only call GetValue and SetValue on the registered identifier, and the constructor
 * loads the markup. Nothing in the class reads or changes these values; callers or bindings fill
 * them and the markup shows them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using SmartFrame.WPF.Controls;
using System.Windows.Forms;
using SmartFrame.Basic;
using System.IO;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Modules.HW.REST.Properties;

namespace SmartFrame.Modules.HW.REST
{
    /// <summary>
    /// Interaktionslogik für DeviceStatusControl.xaml
    /// </summary>
    public partial class DeviceStatusControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The registered name must match the CLR property name so that XAML bindings resolve to
        /// it. Until a value is set, State reads as ConnectionState.NONE.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(ConnectionState), typeof(DeviceStatusControl), new PropertyMetadata(ConnectionState.NONE));
                
        public static readonly DependencyProperty BusProperty =
            DependencyProperty.Register("Bus", typeof(int), typeof(DeviceStatusControl), new PropertyMetadata(0));


        public static readonly DependencyProperty NetworkAddressProperty =
            DependencyProperty.Register("NetworkAddress", typeof(NetworkAddress), typeof(DeviceStatusControl), new PropertyMetadata(NetworkAddress.None));

        /// <summary>
        /// Defaults to -1, a value no TCP or UDP port can take, so an unset port can be told apart
        /// from a real one.
        /// </summary>
        public static readonly DependencyProperty PortProperty =
            DependencyProperty.Register("Port", typeof(int), typeof(DeviceStatusControl), new PropertyMetadata(-1));
 

        /// <summary>
        /// The default is written as 0.0f because the metadata default must be exactly the
        /// registered type; a double 0.0 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty MessageRateProperty =
            DependencyProperty.Register("MessageRate", typeof(float), typeof(DeviceStatusControl), new PropertyMetadata(0.0f));


        public static readonly DependencyProperty DeviceIDProperty =
            DependencyProperty.Register("DeviceID", typeof(int), typeof(DeviceStatusControl), new PropertyMetadata(0));

        /// <summary>
        /// The (uint) cast is needed for the same reason: a plain 0 is boxed as int and would not
        /// match typeof(uint).
        /// </summary>
        public static readonly DependencyProperty ClientIDProperty =
            DependencyProperty.Register("ClientID", typeof(uint), typeof(DeviceStatusControl), new PropertyMetadata((uint)0));

        public static readonly DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(DeviceStatusControl), new PropertyMetadata(String.Empty));

        public static readonly DependencyProperty UnitTypeProperty =
            DependencyProperty.Register("UnitType", typeof(string), typeof(DeviceStatusControl), new PropertyMetadata(String.Empty));

        public static readonly DependencyProperty DetectedSerialNumberProperty =
            DependencyProperty.Register("DetectedSerialNumber", typeof(uint), typeof(DeviceStatusControl), new PropertyMetadata((uint)0));

 

        /// <summary>
        /// XAML and bindings call GetValue and SetValue directly and bypass this wrapper, so any
        /// logic added to these accessors would be skipped for them.
        /// </summary>
        public ConnectionState State
        {
            get { return (ConnectionState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public int Bus
        {
            get { return (int)GetValue(BusProperty); }
            set { SetValue(BusProperty, value); }
        }


        public NetworkAddress NetworkAddress
        {
            get { return (NetworkAddress)GetValue(NetworkAddressProperty); }
            set { SetValue(NetworkAddressProperty, value); }
        }

        public int Port
        {
            get { return (int)GetValue(PortProperty); }
            set { SetValue(PortProperty, value); }
        }


        public float MessageRate
        {
            get { return (float)GetValue(MessageRateProperty); }
            set { SetValue(MessageRateProperty, value); }
        }


        public int DeviceID
        {
            get { return (int)GetValue(DeviceIDProperty); }
            set { SetValue(DeviceIDProperty, value); }
        }

        public uint ClientID
        {
            get { return (uint)GetValue(ClientIDProperty); }
            set { SetValue(ClientIDProperty, value); }
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public string UnitType
        {
            get { return (string)GetValue(UnitTypeProperty); }
            set { SetValue(UnitTypeProperty, value); }
        }

        public uint DetectedSerialNumber
        {
            get { return (uint)GetValue(DetectedSerialNumberProperty); }
            set { SetValue(DetectedSerialNumberProperty, value); }
        }

    

        /// <summary>
        /// InitializeComponent loads the control's XAML and connects its named elements.
        /// </summary>
        public DeviceStatusControl()
        {
            InitializeComponent();
 
        }
 

    }

 

}
