/*
 * Implements a WPF user control that shows a device's Ethernet settings in two columns, current
 * values and new values: network address, subnet, gateway, port, a hex target value, and a target
 * IP and port. Each value lives in a dependency property whose change callback pushes it into the
 * matching editor and, for current values, into a read-only label. In the other direction, change
 * handlers on the editors copy or parse the edited value back into the property. Only edits of new
 * values raise bubbling routed events, and each one fires after its property is updated. Boolean
 * properties switch rows, the header row, the label column and the current column on or off, and
 * IsCurrentSettingsEditable decides whether each current value appears in an editor or in a label.
 */
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    public partial class DeviceEthernetSettings : UserControl
    {
        /// <summary>
        /// Default -1 and no change callback, so the value is only stored; nothing in this file
        /// reads it.
        /// </summary>
        static DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(int), typeof(DeviceEthernetSettings), new PropertyMetadata(-1));
        /// <summary>
        /// As with the other properties below, WPF does not run the change callback for the
        /// registered default. Until DeviceName is set to a non-empty string, the name label keeps
        /// whatever text the markup gave it.
        /// </summary>
        static DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(DeviceEthernetSettings), new PropertyMetadata(string.Empty, OnDeviceNamePropertyChanged));
        /// <summary>
        /// Bindings and styles reach this property by its registered name, NetworkAddressCurrent;
        /// the field is only the C# handle. The default NetworkAddress.None is never pushed into
        /// the box or label, because the callback skips defaults.
        /// </summary>
        static DependencyProperty NetworkAdressCurrentProperty = DependencyProperty.Register("NetworkAddressCurrent", typeof(NetworkAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(NetworkAddress.None, OnNetworkAdressCurrentPropertyChanged));
        static DependencyProperty NetworkAddressNewProperty = DependencyProperty.Register("NetworkAddressNew", typeof(NetworkAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(NetworkAddress.None, OnNetworkAdressNewPropertyChanged));
        /// <summary>
        /// WPF compares old and new values with Equals, and IPAddress compares addresses, so
        /// assigning a different IPAddress object holding the same address does not run the
        /// callback.
        /// </summary>
        static DependencyProperty SubnetCurrentProperty = DependencyProperty.Register("SubnetCurrent", typeof(IPAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(IPAddress.None, OnSubnetCurrentPropertyChanged));
        static DependencyProperty SubnetNewProperty = DependencyProperty.Register("SubnetNew", typeof(IPAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(IPAddress.None, OnSubnetNewPropertyChanged));
        static DependencyProperty GatewayCurrentProperty = DependencyProperty.Register("GatewayCurrent", typeof(IPAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(IPAddress.None, OnGatewayCurrentPropertyChanged));
        static DependencyProperty GatewayNewProperty = DependencyProperty.Register("GatewayNew", typeof(IPAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(IPAddress.None, OnGatewayNewPropertyChanged));
        /// <summary>
        /// Port properties are uint, but the text handlers only accept what fits in ushort, so
        /// typing yields 0 to 65535. A larger value set in code is still written out as decimal
        /// text.
        /// </summary>
        static DependencyProperty PortCurrentProperty = DependencyProperty.Register("PortCurrent", typeof(uint), typeof(DeviceEthernetSettings), new PropertyMetadata(0u, OnPortCurrentPropertyChanged));
        static DependencyProperty PortNewProperty = DependencyProperty.Register("PortNew", typeof(uint), typeof(DeviceEthernetSettings), new PropertyMetadata(0u, OnPortNewPropertyChanged));
        /// <summary>
        /// Target defaults to uint.MaxValue rather than 0, and its text form is hexadecimal, not
        /// decimal; the target callbacks and OnDataTargetChanged handle the conversion.
        /// </summary>
        static DependencyProperty TargetCurrentProperty = DependencyProperty.Register("TargetCurrent", typeof(uint), typeof(DeviceEthernetSettings), new PropertyMetadata(uint.MaxValue, OnTargetCurrentPropertyChanged));
        static DependencyProperty TargetNewProperty = DependencyProperty.Register("TargetNew", typeof(uint), typeof(DeviceEthernetSettings), new PropertyMetadata(uint.MaxValue, OnTargetNewPropertyChanged));
        static DependencyProperty TargetIPCurrentProperty = DependencyProperty.Register("TargetIPCurrent", typeof(IPAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(IPAddress.None, OnTargetIPCurrentPropertyChanged));
        static DependencyProperty TargetIPNewProperty = DependencyProperty.Register("TargetIPNew", typeof(IPAddress), typeof(DeviceEthernetSettings), new PropertyMetadata(IPAddress.None, OnTargetIPNewPropertyChanged));
        static DependencyProperty TargetPortCurrentProperty = DependencyProperty.Register("TargetPortCurrent", typeof(uint), typeof(DeviceEthernetSettings), new PropertyMetadata(0u, OnTargetPortCurrentPropertyChanged));
        static DependencyProperty TargetPortNewProperty = DependencyProperty.Register("TargetPortNew", typeof(uint), typeof(DeviceEthernetSettings), new PropertyMetadata(0u, OnTargetPortNewPropertyChanged));
        /// <summary>
        /// Row switches default to true except IsTargetVisible and IsTargetIPVisible. Because
        /// callbacks skip defaults, each row's initial visibility comes from the markup until a
        /// flag actually changes, and setting a flag to its default value does nothing.
        /// </summary>
        static DependencyProperty IsNetworkAddressVisibleProperty = DependencyProperty.Register("IsNetworkAddressVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsNetworkAddressVisiblePropertyChanged));
        static DependencyProperty IsSubnetVisibleProperty = DependencyProperty.Register("IsSubnetVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsSubnetVisiblePropertyChanged));
        static DependencyProperty IsGatewayVisibleProperty = DependencyProperty.Register("IsGatewayVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsGatewayVisiblePropertyChanged));
        static DependencyProperty IsPortVisibleProperty = DependencyProperty.Register("IsPortVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsPortVisiblePropertyChanged));
        static DependencyProperty IsTargetVisibleProperty = DependencyProperty.Register("IsTargetVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(false, OnIsTargetVisiblePropertyChanged));
        static DependencyProperty IsHeaderRowVisibleProperty = DependencyProperty.Register("IsHeaderRowVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsHeaderRowVisiblePropertyChanged));
        static DependencyProperty IsLabelColumnVisibleProperty = DependencyProperty.Register("IsLabelColumnVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsLabelColumnVisiblePropertyChanged));
        /// <summary>
        /// Chooses between editor and label in each current cell. Each row callback reads it at the
        /// moment it runs, so this flag and the row flags can be changed in either order.
        /// </summary>
        static DependencyProperty IsCurrentSettingsEditableProperty = DependencyProperty.Register("IsCurrentSettingsEditable", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsCurrentSettingsEditablePropertyChanged));
        static DependencyProperty IsCurrentSettingsVisibleProperty = DependencyProperty.Register("IsCurrentSettingsVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(true, OnIsCurrentSettingsVisiblePropertyChanged));
        static DependencyProperty IsTargetIPVisibleProperty = DependencyProperty.Register("IsTargetIPVisible", typeof(bool), typeof(DeviceEthernetSettings), new PropertyMetadata(false, OnIsTargetIPVisiblePropertyChanged));

        /// <summary>
        /// All seven routed events bubble, so an ancestor can subscribe once and hear every nested
        /// instance. Only edits of new values raise them.
        /// </summary>
        public static readonly RoutedEvent NetworkAddressNewChangedEvent = EventManager.RegisterRoutedEvent("NetworkAddressNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceEthernetSettings));
        public static readonly RoutedEvent SubnetNewChangedEvent = EventManager.RegisterRoutedEvent("SubnetNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceEthernetSettings));
        public static readonly RoutedEvent GatewayNewChangedEvent = EventManager.RegisterRoutedEvent("GatwayNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceEthernetSettings));
        public static readonly RoutedEvent PortNewChangedEvent = EventManager.RegisterRoutedEvent("PortNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceEthernetSettings));
        public static readonly RoutedEvent TargetNewChangedEvent = EventManager.RegisterRoutedEvent("TargetNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceEthernetSettings));
        public static readonly RoutedEvent TargetIPNewChangedEvent = EventManager.RegisterRoutedEvent("TargetIPNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceEthernetSettings));
        public static readonly RoutedEvent TargetPortNewChangedEvent = EventManager.RegisterRoutedEvent("TargetPortNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceEthernetSettings));

        /// <summary>
        /// Builds the named child controls from markup; every callback and handler below works on
        /// those children.
        /// </summary>
        public DeviceEthernetSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers are stored with AddHandler on this element, so they receive the event when
        /// RaiseEvent fires it here and again wherever it bubbles.
        /// </summary>
        public event RoutedEventHandler NetworkAddressNewChanged
        {
            add { AddHandler(NetworkAddressNewChangedEvent, value); }
            remove { RemoveHandler(NetworkAddressNewChangedEvent, value); }
        }

        public event RoutedEventHandler SubnetNewChanged
        {
            add { AddHandler(SubnetNewChangedEvent, value); }
            remove { RemoveHandler(SubnetNewChangedEvent, value); }
        }

        public event RoutedEventHandler GatewayNewChanged
        {
            add { AddHandler(GatewayNewChangedEvent, value); }
            remove { RemoveHandler(GatewayNewChangedEvent, value); }
        }

        public event RoutedEventHandler PortNewChanged
        {
            add { AddHandler(PortNewChangedEvent, value); }
            remove { RemoveHandler(PortNewChangedEvent, value); }
        }
        public event RoutedEventHandler TargetNewChanged
        {
            add { AddHandler(TargetNewChangedEvent, value); }
            remove { RemoveHandler(TargetNewChangedEvent, value); }
        }

        public event RoutedEventHandler TargetIPNewChanged
        {
            add { AddHandler(TargetIPNewChangedEvent, value); }
            remove { RemoveHandler(TargetIPNewChangedEvent, value); }
        }

        public event RoutedEventHandler TargetPortNewChanged
        {
            add { AddHandler(TargetPortNewChangedEvent, value); }
            remove { RemoveHandler(TargetPortNewChangedEvent, value); }
        }
        public int Key
        {
            get { return (int)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }
        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        /// <summary>
        /// The wrappers only call GetValue and SetValue, and all reactions live in the static
        /// callbacks. WPF runs those callbacks even when a binding or style sets the property
        /// without going through these setters.
        /// </summary>
        public NetworkAddress NetworkAddressCurrent
        {
            get { return (NetworkAddress)GetValue(NetworkAdressCurrentProperty); }
            set { SetValue(NetworkAdressCurrentProperty, value); }
        }

        public NetworkAddress NetworkAddressNew
        {
            get { return (NetworkAddress)GetValue(NetworkAddressNewProperty); }
            set { SetValue(NetworkAddressNewProperty, value); }
        }

        public IPAddress SubnetCurrent
        {
            get { return (IPAddress)GetValue(SubnetCurrentProperty); }
            set { SetValue(SubnetCurrentProperty, value); }
        }

        public IPAddress SubnetNew
        {
            get { return (IPAddress)GetValue(SubnetNewProperty); }
            set { SetValue(SubnetNewProperty, value); }
        }

        public IPAddress GatewayCurrent
        {
            get { return (IPAddress)GetValue(GatewayCurrentProperty); }
            set { SetValue(GatewayCurrentProperty, value); }
        }

        public IPAddress GatewayNew
        {
            get { return (IPAddress)GetValue(GatewayNewProperty); }
            set { SetValue(GatewayNewProperty, value); }
        }

        public uint PortCurrent
        {
            get { return (uint)GetValue(PortCurrentProperty); }
            set { SetValue(PortCurrentProperty, value); }
        }

        public uint PortNew
        {
            get { return (uint)GetValue(PortNewProperty); }
            set { SetValue(PortNewProperty, value); }
        }

        public uint TargetCurrent
        {
            get { return (uint)GetValue(TargetCurrentProperty); }
            set { SetValue(TargetCurrentProperty, value); }
        }
        public uint TargetNew
        {
            get { return (uint)GetValue(TargetNewProperty); }
            set { SetValue(TargetNewProperty, value); }
        }

        public IPAddress TargetIPCurrent
        {
            get { return (IPAddress)GetValue(TargetIPCurrentProperty); }
            set { SetValue(TargetIPCurrentProperty, value); }
        }

        public IPAddress TargetIPNew
        {
            get { return (IPAddress)GetValue(TargetIPNewProperty); }
            set { SetValue(TargetIPNewProperty, value); }
        }

        public uint TargetPortCurrent
        {
            get { return (uint)GetValue(TargetPortCurrentProperty); }
            set { SetValue(TargetPortCurrentProperty, value); }
        }

        public uint TargetPortNew
        {
            get { return (uint)GetValue(TargetPortNewProperty); }
            set { SetValue(TargetPortNewProperty, value); }
        }

        public bool IsNetworkAddressVisible
        {
            get { return (bool)GetValue(IsNetworkAddressVisibleProperty); }
            set { SetValue(IsNetworkAddressVisibleProperty, value); }
        }

        public bool IsSubnetVisible
        {
            get { return (bool)GetValue(IsSubnetVisibleProperty); }
            set { SetValue(IsSubnetVisibleProperty, value); }
        }
        public bool IsGatewayVisible
        {
            get { return (bool)GetValue(IsGatewayVisibleProperty); }
            set { SetValue(IsGatewayVisibleProperty, value); }
        }
        public bool IsPortVisible
        {
            get { return (bool)GetValue(IsPortVisibleProperty); }
            set { SetValue(IsPortVisibleProperty, value); }
        }
        public bool IsTargetVisible
        {
            get { return (bool)GetValue(IsTargetVisibleProperty); }
            set { SetValue(IsTargetVisibleProperty, value); }
        }
        public bool IsHeaderRowVisible
        {
            get { return (bool)GetValue(IsHeaderRowVisibleProperty); }
            set { SetValue(IsHeaderRowVisibleProperty, value); }
        }
        public bool IsLabelColumnVisible
        {
            get { return (bool)GetValue(IsLabelColumnVisibleProperty); }
            set { SetValue(IsLabelColumnVisibleProperty, value); }
        }

        public bool IsCurrentSettingsEditable
        {
            get { return (bool)GetValue(IsCurrentSettingsEditableProperty); }
            set { SetValue(IsCurrentSettingsEditableProperty, value); }
        }
        public bool IsCurrentSettingsVisible
        {
            get { return (bool)GetValue(IsCurrentSettingsVisibleProperty); }
            set { SetValue(IsCurrentSettingsVisibleProperty, value); }
        }
        public bool IsTargetIPVisible
        {
            get { return (bool)GetValue(IsTargetIPVisibleProperty); }
            set { SetValue(IsTargetIPVisibleProperty, value); }
        }

        /// <summary>
        /// This getter and the next expose the inner subnet and gateway editors themselves, not
        /// only their values, to code outside the control.
        /// </summary>
        public IPAddressBox IPBoxSubnetNew
        {
            get { return ipBoxSubnetNew; }
        }
        public IPAddressBox IPBoxGatewayNew
        {
            get { return ipBoxGatewayNew; }
        }

        /// <summary>
        /// Copies the name into both the text and the tooltip of lblDeviceName. A null name is
        /// passed through unchanged.
        /// </summary>
        static void OnDeviceNamePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            string valueString = args.NewValue as string;
            des.lblDeviceName.Text = valueString;
            des.lblDeviceName.ToolTip = valueString;
        }
        /// <summary>
        /// The current address goes to two places: the editor, and the label as ToString(). The
        /// visibility callbacks decide which one is seen. A null value returns early, so both keep
        /// showing the previous address while the property itself holds null.
        /// </summary>
        static void OnNetworkAdressCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            NetworkAddress value = args.NewValue as NetworkAddress;
            if (des == null || value == null)
                return;
            des.networkBoxAddressCurrent.NetworkAddress = value;
            des.lblAddrCurrent.Content = value.ToString();
        }

        /// <summary>
        /// New values go only to the editor; there is no label form of a new value.
        /// </summary>
        static void OnNetworkAdressNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            NetworkAddress value = args.NewValue as NetworkAddress;
            if (des == null || value == null)
                return;
            des.networkBoxAddressNew.NetworkAddress = value;
        }

        /// <summary>
        /// This is a tunnelling preview handler, so it runs before the focused child sees the key.
        /// Enter is marked handled, so the child never receives it. Focus then moves to the next
        /// control in tab order, starting from the element where the key came from.
        /// </summary>
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;
            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        /// <summary>
        /// Same pattern as the current network address: editor plus label, and a null value is
        /// ignored.
        /// </summary>
        static void OnSubnetCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            IPAddress value = args.NewValue as IPAddress;
            if (des == null || value == null)
                return;
            des.ipBoxSubnetCurrent.IPAddress = value;
            des.lblSubnetCurrent.Content = value.ToString();
        }

        /// <summary>
        /// Updates only the new subnet editor; a null value leaves it unchanged.
        /// </summary>
        static void OnSubnetNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            IPAddress value = args.NewValue as IPAddress;
            if (des == null || value == null)
                return;
            des.ipBoxSubnetNew.IPAddress = value;
        }

        static void OnGatewayCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            IPAddress value = args.NewValue as IPAddress;
            if (des == null || value == null)
                return;
            des.ipBoxGatewayCurrent.IPAddress = value;
            des.lblGatewayCurrent.Content = value.ToString();
        }

        static void OnGatewayNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            IPAddress value = args.NewValue as IPAddress;
            if (des == null || value == null)
                return;
            des.ipBoxGatewayNew.IPAddress = value;
        }

        /// <summary>
        /// Because uint is a value type, the only guard needed is the is test, which rejects
        /// anything that is not a boxed uint. Text and label both use plain decimal, so 8080
        /// becomes "8080".
        /// </summary>
        static void OnPortCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is uint))
                return;
            des.txtPortCurrent.Text = ((uint)args.NewValue).ToString();
            des.lblPortCurrent.Content = ((uint)args.NewValue).ToString();
        }

        /// <summary>
        /// Updates only the new port text box, in decimal.
        /// </summary>
        static void OnPortNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is uint))
                return;
            des.txtPortNew.Text = ((uint)args.NewValue).ToString();
        }

        /// <summary>
        /// Both places show hex here. The text box is rewritten only when its text does not already
        /// parse to the new value. When the property changed because of a user edit, the typed text
        /// is therefore left exactly as typed.
        /// </summary>
        static void OnTargetCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is uint))
                return;
            object shownValue = UInt32HexTypeConverter.Instance.ConvertFromString(des.txtTargetCurrent.Text);
            // Example: if the box text converts to 255 and the new value is 255, the text stays.
            // If code sets 16 while the box converts to 255, the box receives HexTypeConverter's
            // string for 16.
            if (!(shownValue is uint && (uint)shownValue == (uint)args.NewValue))
                des.txtTargetCurrent.Text = HexTypeConverter.Instance.ConvertToString(args.NewValue);
            // The label is refreshed every time, formatted by HexTypeConverter rather than by the
            // UInt32 converter used for parsing.
            des.lblTargetCurrent.Content = HexTypeConverter.Instance.ConvertToString(args.NewValue);
        }

        /// <summary>
        /// Uses the same skip-if-equal test as the current target, but through an early return. New
        /// text uses format X, which is upper-case hex without a prefix: 255 becomes "FF" and 4096
        /// becomes "1000".
        /// </summary>
        static void OnTargetNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is uint))
                return;
            object shownValue = UInt32HexTypeConverter.Instance.ConvertFromString(des.txtTargetNew.Text);
            if (shownValue is uint && (uint)shownValue == (uint)args.NewValue)
                return;
            des.txtTargetNew.Text = ((uint)args.NewValue).ToString("X");
        }

        /// <summary>
        /// With the row on, the row label and the new editor are Visible. The current cell shows
        /// exactly one of its label and editor, as chosen by IsCurrentSettingsEditable, and the
        /// other is Hidden so it keeps its layout space. With the row off, all four controls are
        /// Collapsed. Example: row on and not editable gives lblAddrCurrent Visible and
        /// networkBoxAddressCurrent Hidden.
        /// </summary>
        static void OnIsNetworkAddressVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            System.Windows.Visibility visible = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            des.lblIPAddress.Visibility = visible;
            des.lblAddrCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed;
            des.networkBoxAddressCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed;
            des.networkBoxAddressNew.Visibility = visible;
        }

        /// <summary>
        /// Same rule as the network address row, applied to the subnet controls.
        /// </summary>
        static void OnIsSubnetVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            System.Windows.Visibility visible = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            des.lblSubnet.Visibility = visible;
            des.lblSubnetCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed;
            des.ipBoxSubnetCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed;
            des.ipBoxSubnetNew.Visibility = visible;
        }
        /// <summary>
        /// Same rule as the network address row, applied to the gateway controls.
        /// </summary>
        static void OnIsGatewayVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            System.Windows.Visibility visible = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            des.lblGateway.Visibility = visible;
            des.lblGatewayCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed;
            des.ipBoxGatewayCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed;
            des.ipBoxGatewayNew.Visibility = visible;
        }
        /// <summary>
        /// Same rule as the network address row, applied to the port text boxes and labels.
        /// </summary>
        static void OnIsPortVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            System.Windows.Visibility visible = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            des.lblPort.Visibility = visible;
            des.lblPortCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed;
            des.txtPortCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed;
            des.txtPortNew.Visibility = visible;
        }
        /// <summary>
        /// Same rule as the other rows. In addition, the two grids that hold the target cells
        /// follow the row flag directly.
        /// </summary>
        static void OnIsTargetVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            System.Windows.Visibility visible = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            des.lblTarget.Visibility = visible;
            des.lblTargetCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed;
            des.txtTargetCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed;
            des.gridTargetCurrent.Visibility = des.gridTargetNew.Visibility = visible;
        }

        /// <summary>
        /// Affects only the two header labels above the current and new columns.
        /// </summary>
        static void OnIsHeaderRowVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            System.Windows.Visibility visible = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            des.lblHeaderRowCurrent.Visibility = visible;
            des.lblHeaderRowNew.Visibility = visible;
        }

        /// <summary>
        /// Switches the current column between editors and labels without changing row state.
        /// Example: value true makes every non-collapsed editor Visible and every non-collapsed
        /// label Hidden, and false does the reverse. The target IP and target port current cells
        /// are not in this list, so they keep the state set when IsTargetIPVisible last changed.
        /// </summary>
        static void OnIsCurrentSettingsEditablePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            // hideVisible and showVisible produce Hidden, not Collapsed, for the inactive side.
            // The inactive cell therefore stays Hidden, and the guard above only treats
            // switched-off rows as collapsed. A later toggle back shows it again.
            System.Windows.Visibility hideVisible = value ? Visibility.Hidden : Visibility.Visible;
            System.Windows.Visibility showVisible = value ? Visibility.Visible : Visibility.Hidden;
            // The test reads each control's Visibility as it is now, so a row that the markup
            // collapsed counts as switched off, just like one the row callbacks collapsed.
            des.networkBoxAddressCurrent.Visibility = des.networkBoxAddressCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : showVisible;
            des.ipBoxSubnetCurrent.Visibility = des.ipBoxSubnetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : showVisible;
            des.ipBoxGatewayCurrent.Visibility = des.ipBoxGatewayCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : showVisible;
            des.txtPortCurrent.Visibility = des.txtPortCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : showVisible;
            des.txtTargetCurrent.Visibility = des.txtTargetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : showVisible;
            des.lblAddrCurrent.Visibility = des.lblAddrCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : hideVisible;
            des.lblSubnetCurrent.Visibility = des.lblSubnetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : hideVisible;
            des.lblGatewayCurrent.Visibility = des.lblGatewayCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : hideVisible;
            des.lblPortCurrent.Visibility = des.lblPortCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : hideVisible;
            des.lblTargetCurrent.Visibility = des.lblTargetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : hideVisible;
        }

        /// <summary>
        /// Hides the whole current column by setting its width to 0 instead of changing each cell.
        /// The per-cell states from the row and editable switches therefore survive and come back
        /// when the width returns to Auto.
        /// </summary>
        static void OnIsCurrentSettingsVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            des.colCurrent.Width = value ? GridLength.Auto : new GridLength(0);
        }

        /// <summary>
        /// Same width technique as the current column, applied to the label column.
        /// </summary>
        static void OnIsLabelColumnVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            des.colLabels.Width = value ? GridLength.Auto : new GridLength(0);
        }

        /// <summary>
        /// One switch covers both the target IP and target port rows. Every pair is set with a
        /// chained assignment, so the IP and port controls always share the same Visibility.
        /// </summary>
        static void OnIsTargetIPVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is bool))
                return;
            bool value = (bool)args.NewValue;
            System.Windows.Visibility visible = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // The editable choice is read here, the same way as in the other row callbacks.
            des.lblTargetPort.Visibility = des.lblTargetIP.Visibility = visible;
            des.lblTargetPortCurrent.Visibility = des.lblTargetIPCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed;
            des.txtTargetPortCurrent.Visibility = des.ipBoxTargetIPCurrent.Visibility = value ? (des.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed;
            des.txtTargetPortNew.Visibility = des.ipBoxTargetIPNew.Visibility = visible;
        }

        /// <summary>
        /// Copies the editor's value into the property. The callback runs only if the value
        /// differs, and then refreshes the box and label. Current values raise no routed event.
        /// </summary>
        private void OnNetworkAddressCurrentChanged(object sender, RoutedEventArgs e)
        {
            NetworkAddressCurrent = networkBoxAddressCurrent.NetworkAddress;
        }

        /// <summary>
        /// The property is set before the event is raised, so a listener reading NetworkAddressNew
        /// sees the edited value. The event fires on every notification from the box, even when the
        /// value equals the stored one and the callback was skipped.
        /// </summary>
        private void OnNetworkAddressNewChanged(object sender, RoutedEventArgs e)
        {
            NetworkAddressNew = networkBoxAddressNew.NetworkAddress;
            RaiseEvent(new RoutedEventArgs(DeviceEthernetSettings.NetworkAddressNewChangedEvent));
        }

        /// <summary>
        /// Same as the current network address: copies the subnet into the property and raises no
        /// event.
        /// </summary>
        private void OnSubnetCurrentChanged(object sender, RoutedEventArgs e)
        {
            SubnetCurrent = ipBoxSubnetCurrent.IPAddress;
        }

        /// <summary>
        /// Same as the new network address: the property first, then SubnetNewChanged.
        /// </summary>
        private void OnSubnetNewChanged(object sender, RoutedEventArgs e)
        {
            SubnetNew = ipBoxSubnetNew.IPAddress;
            RaiseEvent(new RoutedEventArgs(DeviceEthernetSettings.SubnetNewChangedEvent));
        }

        /// <summary>
        /// Copies the gateway into the property and raises no event.
        /// </summary>
        private void OnGatewayCurrentChanged(object sender, RoutedEventArgs e)
        {
            GatewayCurrent = ipBoxGatewayCurrent.IPAddress;
        }

        /// <summary>
        /// The property first, then GatewayNewChanged, so listeners read the updated GatewayNew.
        /// </summary>
        private void OnGatewayNewChanged(object sender, RoutedEventArgs e)
        {
            GatewayNew = ipBoxGatewayNew.IPAddress;
            RaiseEvent(new RoutedEventArgs(DeviceEthernetSettings.GatewayNewChangedEvent));
        }

        /// <summary>
        /// Same editor-plus-label pattern as the other current addresses; a null value leaves both
        /// unchanged.
        /// </summary>
        static void OnTargetIPCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            IPAddress value = args.NewValue as IPAddress;
            if (des == null || value == null)
                return;
            des.ipBoxTargetIPCurrent.IPAddress = value;
            des.lblTargetIPCurrent.Content = value.ToString();
        }

        /// <summary>
        /// Only the new target IP editor is updated.
        /// </summary>
        static void OnTargetIPNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            IPAddress value = args.NewValue as IPAddress;
            if (des == null || value == null)
                return;
            des.ipBoxTargetIPNew.IPAddress = value;
        }

        /// <summary>
        /// The target port uses decimal text, like the port.
        /// </summary>
        static void OnTargetPortCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is uint))
                return;
            des.txtTargetPortCurrent.Text = ((uint)args.NewValue).ToString();
            des.lblTargetPortCurrent.Content = ((uint)args.NewValue).ToString();
        }

        /// <summary>
        /// Only the new target port box is updated, in decimal.
        /// </summary>
        static void OnTargetPortNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceEthernetSettings des = source as DeviceEthernetSettings;
            if (des == null || !(args.NewValue is uint))
                return;
            des.txtTargetPortNew.Text = ((uint)args.NewValue).ToString();
        }

        /// <summary>
        /// Copies the target IP into the property and raises no event.
        /// </summary>
        private void OnTargetIPCurrentChanged(object sender, RoutedEventArgs e)
        {
            TargetIPCurrent = ipBoxTargetIPCurrent.IPAddress;
        }

        /// <summary>
        /// The property first, then TargetIPNewChanged.
        /// </summary>
        private void OnTargetIPNewChanged(object sender, RoutedEventArgs e)
        {
            TargetIPNew = ipBoxTargetIPNew.IPAddress;
            RaiseEvent(new RoutedEventArgs(TargetIPNewChangedEvent));
        }

        /// <summary>
        /// A single TextChanged handler serves both target port boxes and tells them apart by
        /// reference. Parsing and colouring follow the same rules as OnPortChanged.
        /// </summary>
        private void OnTargetPortChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box == null)
                return;
            ushort workingValue = 0;
            // With the default style, ushort.TryParse accepts surrounding white space and a sign,
            // using the current culture. Empty text, letters, negative numbers such as -1, and
            // anything above 65535 fail. Example: "65535" is accepted, while "65536" turns the box
            // salmon.
            if (ushort.TryParse(box.Text, out workingValue))
            {
                box.Background = Brushes.White;
                // Only the new box raises an event; a box that matches neither reference just has
                // its colour updated.
                if (box == txtTargetPortCurrent)
                    TargetPortCurrent = workingValue;
                if (box == txtTargetPortNew)
                {
                    TargetPortNew = workingValue;
                    RaiseEvent(new RoutedEventArgs(TargetPortNewChangedEvent));
                }
            }
            else
                box.Background = Brushes.Salmon;

        }
        /// <summary>
        /// On failure the box turns salmon and the property keeps its last valid value. On success,
        /// setting the property can run the port callback, which rewrites the box as plain decimal.
        /// Example: if PortCurrent held 8080 and the text becomes "080", the property becomes 80
        /// and "80" is written back into the box.
        /// </summary>
        private void OnPortChanged(object sender, TextChangedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box == null)
                return;
            ushort workingValue = 0;
            if (ushort.TryParse(box.Text, out workingValue))
            {
                box.Background = Brushes.White;
                if (box == txtPortCurrent)
                    PortCurrent = workingValue;
                // Only txtPortNew raises PortNewChanged, and it does so after PortNew is set.
                if (box == txtPortNew)
                {
                    PortNew = workingValue;
                    RaiseEvent(new RoutedEventArgs(PortNewChangedEvent));
                }
            }
            else
                box.Background = Brushes.Salmon;

        }
        /// <summary>
        /// Parses hex text for both target boxes through UInt32HexTypeConverter and tells the boxes
        /// apart by reference.
        /// </summary>
        private void OnDataTargetChanged(object sender, TextChangedEventArgs e)
        {

            TextBox box = sender as TextBox;
            if (box == null)
                return;

            object workingObj = UInt32HexTypeConverter.Instance.ConvertFromString(box.Text);
            // Any result other than a boxed uint, including null, turns the box salmon and leaves
            // the property unchanged.
            if (workingObj == null || !(workingObj is uint))
            {
                box.Background = Brushes.Salmon;
                return;
            }

            // The object is already known to be a uint here, so this only unboxes it.
            uint workingValue = Convert.ToUInt32(workingObj);
            box.Background = Brushes.White;
            // Setting the property runs the target callback, whose equality check keeps the typed
            // text from being rewritten.
            if (box == txtTargetCurrent)
                TargetCurrent = workingValue;
            // Only the new box raises TargetNewChanged, after TargetNew holds the parsed value.
            if (box == txtTargetNew)
            {
                TargetNew = workingValue;
                RaiseEvent(new RoutedEventArgs(TargetNewChangedEvent));
            }

        }
    }
}
