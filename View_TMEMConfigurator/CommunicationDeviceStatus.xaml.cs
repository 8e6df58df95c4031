/*
 * WPF user control that carries a device name, a connection state and a compact-view flag as
 * dependency properties, so each can be set from XAML, styles or bindings. The code-behind only
 * registers these properties and loads the XAML, and no property has a change callback.
 */
using System.Windows;
using System.Windows.Controls;
using SmartFrame.App.Controls;
using SmartFrame.App.Forms.Connection;
using System.Runtime.CompilerServices;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for CommunicationDeviceStatus.xaml
    /// </summary>
    public partial class CommunicationDeviceStatus : UserControl
    {
        /// <summary>
        /// The default is the literal text "DeviceName", so an instance whose name is never set
        /// reads back that string, not null.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register(
            "DeviceName",
            typeof(string),
            typeof(CommunicationDeviceStatus),
            new PropertyMetadata("DeviceName"));

        /// <summary>
        /// The CLR wrappers only forward to GetValue/SetValue. WPF bindings and XAML set the
        /// dependency property directly, so extra logic placed in these accessors would not run for
        /// such assignments.
        /// </summary>
        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        /// <summary>
        /// Connection state of the device; it defaults to ConnectionState.NONE.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(ConnectionState),
            typeof(CommunicationDeviceStatus),
            new PropertyMetadata(ConnectionState.NONE));

        public ConnectionState State
        {
            get { return (ConnectionState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Defaults to false. Nothing in this code-behind reacts to the flag.
        /// </summary>
        public static readonly DependencyProperty IsCompactViewProperty = DependencyProperty.Register(
            "IsCompactView",
            typeof(bool),
            typeof(CommunicationDeviceStatus),
            new PropertyMetadata(false));

        public bool IsCompactView
        {
            get { return (bool)GetValue(IsCompactViewProperty); }
            set { SetValue(IsCompactViewProperty, value); }
        }

        public CommunicationDeviceStatus()
        {
            InitializeComponent();
        }
    }
}
