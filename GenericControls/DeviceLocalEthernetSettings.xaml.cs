/*
 * Edits a device's Ethernet settings in two columns, current and new, with rows for address,
 * subnet mask, gateway, port and a hex target value. Values flow both ways: setting a dependency
 * property runs its static callback, which pushes the value into the named child elements, and the
 * instance handlers near the end read edits from those elements back into the properties. Edits in
 * the new column also raise bubbling routed events so ancestors can react. Row, header and column
 * flags hide parts of the grid, and the editable flag swaps each current value between an input
 * element and a read-only label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;


using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// 
    /// Interaction logic for DeviceLocalEthernetSettings.xaml
    /// 
    /// </summary>

    public partial class DeviceLocalEthernetSettings : UserControl
    {
        #region Dependency Properties

        private static DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(Int32), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(-1));
        
        public Int32 Key
        {
            get { return (Int32)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        /// <summary>
        /// WPF runs a property-changed callback only when the value actually changes, never for the
        /// registered default, so lblDeviceName keeps whatever the markup gave it until DeviceName
        /// is first set to a non-empty string.
        /// </summary>
        private static DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(String), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(String.Empty, OnDeviceNamePropertyChanged));
        public String DeviceName
        { 
            get { return (String)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        private static DependencyProperty NetworkAdressCurrentProperty = DependencyProperty.Register("NetworkAddressCurrent", typeof(IPAddress), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(IPAddress.None, OnNetworkAdressCurrentPropertyChanged));

        public IPAddress NetworkAddressCurrent
        {
            get { return (IPAddress)GetValue(NetworkAdressCurrentProperty); }
            set { SetValue(NetworkAdressCurrentProperty, value);  }
        }

        /// <summary>
        /// The address, subnet and gateway pairs share one pattern: the current value is shown in
        /// both an editable box and a read-only label, the new value only in a box, and only edits
        /// to the new value raise a routed event.
        /// </summary>
        private static DependencyProperty NetworkAddressNewProperty = DependencyProperty.Register("NetworkAddressNew", typeof(IPAddress), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(IPAddress.None, OnNetworkAdressNewPropertyChanged));

        public IPAddress NetworkAddressNew
        {
            get { return (IPAddress)GetValue(NetworkAddressNewProperty); }
            set { SetValue(NetworkAddressNewProperty, value); }
        }

        private static DependencyProperty SubnetCurrentProperty = DependencyProperty.Register("SubnetCurrent", typeof(IPAddress), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(IPAddress.None, OnSubnetCurrentPropertyChanged));

        public IPAddress SubnetCurrent
        {
            get { return (IPAddress)GetValue(SubnetCurrentProperty);  }
            set { SetValue(SubnetCurrentProperty, value); }
        }

        private static DependencyProperty SubnetNewProperty = DependencyProperty.Register("SubnetNew", typeof(IPAddress), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(IPAddress.None, OnSubnetNewPropertyChanged));

        public IPAddress SubnetNew
        {
            get { return (IPAddress)GetValue(SubnetNewProperty); }
            set { SetValue(SubnetNewProperty, value); }
        }

        private static DependencyProperty GatewayCurrentProperty = DependencyProperty.Register("GatewayCurrent", typeof(IPAddress), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(IPAddress.None, OnGatewayCurrentPropertyChanged));

        public IPAddress GatewayCurrent
        {
            get { return (IPAddress)GetValue(GatewayCurrentProperty); }
            set { SetValue(GatewayCurrentProperty, value); }
        }

        private static DependencyProperty GatewayNewProperty = DependencyProperty.Register("GatewayNew", typeof(IPAddress), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(IPAddress.None, OnGatewayNewPropertyChanged));

        public IPAddress GatewayNew
        {
            get { return (IPAddress)GetValue(GatewayNewProperty); }
            set { SetValue(GatewayNewProperty, value); }
        }

        /// <summary>
        /// Typed as UInt32, but OnPortChanged parses typed text as UInt16, so a port above 65535
        /// can be assigned from code but never entered by hand.
        /// </summary>
        private static DependencyProperty PortCurrentProperty = DependencyProperty.Register("PortCurrent", typeof(UInt32), typeof(DeviceLocalEthernetSettings), new PropertyMetadata((UInt32)0, OnPortCurrentPropertyChanged));
        
        public UInt32 PortCurrent
        {
            get { return (UInt32)GetValue(PortCurrentProperty); }
            set { SetValue(PortCurrentProperty, value); }
        }

        /// <summary>
        /// Example: PortNew = 70000 writes "70000" into txtPortNew. When OnPortChanged handles that
        /// text change, the UInt16 parse fails, so the box turns salmon and PortNew keeps 70000.
        /// </summary>
        private static DependencyProperty PortNewProperty = DependencyProperty.Register("PortNew", typeof(UInt32), typeof(DeviceLocalEthernetSettings), new PropertyMetadata((UInt32)0, OnPortNewPropertyChanged));

        public UInt32 PortNew
        {
            get { return (UInt32)GetValue(PortNewProperty); }
            set { SetValue(PortNewProperty, value); }
        }

        /// <summary>
        /// Default 0xffffffff is the all-ones UInt32, unlike the zero default of the ports. As with
        /// the other defaults, no callback runs for it, so txtTargetCurrent and lblTargetCurrent
        /// start with their markup content.
        /// </summary>
        private static DependencyProperty TargetCurrentProperty = DependencyProperty.Register("TargetCurrent", typeof(UInt32), typeof(DeviceLocalEthernetSettings), new PropertyMetadata((UInt32)0xffffffff, OnTargetCurrentPropertyChanged));
        
        public UInt32 TargetCurrent
        {
            get { return (UInt32)GetValue(TargetCurrentProperty); }
            set { SetValue(TargetCurrentProperty, value); }
        }

        private static DependencyProperty TargetNewProperty = DependencyProperty.Register("TargetNew", typeof(UInt32), typeof(DeviceLocalEthernetSettings), new PropertyMetadata((UInt32)0xffffffff, OnTargetNewPropertyChanged));
        
        public UInt32 TargetNew
        {
            get { return (UInt32)GetValue(TargetNewProperty); }
            set { SetValue(TargetNewProperty, value); }
        }

        private static DependencyProperty IsNetworkAddressVisibleProperty = DependencyProperty.Register("IsNetworkAddressVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsNetworkAddressVisiblePropertyChanged));

        public Boolean IsNetworkAddressVisible
        {
            get { return (Boolean)GetValue(IsNetworkAddressVisibleProperty); }
            set { SetValue(IsNetworkAddressVisibleProperty, value); }
        }

        private static DependencyProperty IsSubnetVisibleProperty = DependencyProperty.Register("IsSubnetVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsSubnetVisiblePropertyChanged));

        public Boolean IsSubnetVisible
        {
            get { return (Boolean)GetValue(IsSubnetVisibleProperty); }
            set { SetValue(IsSubnetVisibleProperty, value); }
        }

        private static DependencyProperty IsGatewayVisibleProperty = DependencyProperty.Register("IsGatewayVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsGatewayVisiblePropertyChanged));

        public Boolean IsGatewayVisible
        {
            get { return (Boolean)GetValue(IsGatewayVisibleProperty); }
            set { SetValue(IsGatewayVisibleProperty, value); }
        }

        private static DependencyProperty IsPortVisibleProperty = DependencyProperty.Register("IsPortVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsPortVisiblePropertyChanged));

        public Boolean IsPortVisible
        {
            get { return (Boolean)GetValue(IsPortVisibleProperty); }
            set { SetValue(IsPortVisibleProperty, value); }
        }

        /// <summary>
        /// The target row is the only row whose flag defaults to false. Since the default runs no
        /// callback, the row's elements start with the visibility set in the markup, and assigning
        /// false again does nothing because the value does not change.
        /// </summary>
        private static DependencyProperty IsTargetVisibleProperty = DependencyProperty.Register("IsTargetVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(false, OnIsTargetVisiblePropertyChanged));

        public Boolean IsTargetVisible
        {
            get { return (Boolean)GetValue(IsTargetVisibleProperty); }
            set { SetValue(IsTargetVisibleProperty, value); }
        }

        private static DependencyProperty IsHeaderRowVisibleProperty = DependencyProperty.Register("IsHeaderRowVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsHeaderRowVisiblePropertyChanged));

        public Boolean IsHeaderRowVisible
        {
            get { return (Boolean)GetValue(IsHeaderRowVisibleProperty); }
            set { SetValue(IsHeaderRowVisibleProperty, value); }
        }

        private static DependencyProperty IsLabelColumnVisibleProperty = DependencyProperty.Register("IsLabelColumnVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsLabelColumnVisiblePropertyChanged));

        public Boolean IsLabelColumnVisible
        {
            get { return (Boolean)GetValue(IsLabelColumnVisibleProperty); }
            set { SetValue(IsLabelColumnVisibleProperty, value); }
        }

        /// <summary>
        /// Besides its own callback, each row-visibility callback reads this flag to choose between
        /// the box and the label for that row's current value, so a row switched on later still
        /// follows the current editable state.
        /// </summary>
        private static DependencyProperty IsCurrentSettingsEditableProperty = DependencyProperty.Register("IsCurrentSettingsEditable", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsCurrentSettingsEditablePropertyChanged));

        public Boolean IsCurrentSettingsEditable
        {
            get { return (Boolean)GetValue(IsCurrentSettingsEditableProperty); }
            set { SetValue(IsCurrentSettingsEditableProperty, value); }
        }

        /// <summary>
        /// Unlike the row flags, this changes the width of colCurrent rather than any element's
        /// Visibility, so it does not interact with the editable or row flags.
        /// </summary>
        private static DependencyProperty IsCurrentSettingsVisibleProperty = DependencyProperty.Register("IsCurrentSettingsVisible", typeof(Boolean), typeof(DeviceLocalEthernetSettings), new PropertyMetadata(true, OnIsCurrentSettingsVisiblePropertyChanged));

        public Boolean IsCurrentSettingsVisible
        {
            get { return (Boolean)GetValue(IsCurrentSettingsVisibleProperty); }
            set { SetValue(IsCurrentSettingsVisibleProperty, value); }
        }

        #endregion
        #region Routed Events & Properties
        /// <summary>
        /// The bubbling strategy lets any ancestor subscribe through AddHandler, not just code that
        /// holds this control. The event is raised only from OnNetworkAddressNewChanged, after
        /// NetworkAddressNew has been stored.
        /// </summary>
        public static readonly RoutedEvent NetworkAddressNewChangedEvent = EventManager.RegisterRoutedEvent("NetworkAddressNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceLocalEthernetSettings));

        public event RoutedEventHandler NetworkAddressNewChanged
        {
            add { AddHandler(NetworkAddressNewChangedEvent, value); }
            remove { RemoveHandler(NetworkAddressNewChangedEvent, value); }
        }

        public static readonly RoutedEvent SubnetNewChangedEvent = EventManager.RegisterRoutedEvent("SubnetNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceLocalEthernetSettings));

        public event RoutedEventHandler SubnetNewChanged
        {
            add { AddHandler(SubnetNewChangedEvent, value); }
            remove { RemoveHandler(SubnetNewChangedEvent, value); }
        }

        /// <summary>
        /// Raised only by OnGatewayNewChanged, after GatewayNew has been updated from
        /// ipBoxGatewayNew.
        /// </summary>
        public static readonly RoutedEvent GatewayNewChangedEvent = EventManager.RegisterRoutedEvent("GatwayNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceLocalEthernetSettings));

        public event RoutedEventHandler GatewayNewChanged
        {
            add { AddHandler(GatewayNewChangedEvent, value); }
            remove { RemoveHandler(GatewayNewChangedEvent, value); }
        }

        /// <summary>
        /// Raised from OnPortChanged on every edit of txtPortNew that parses as UInt16, even when
        /// PortNew keeps its value, for example changing "80" to "080".
        /// </summary>
        public static readonly RoutedEvent PortNewChangedEvent = EventManager.RegisterRoutedEvent("PortNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceLocalEthernetSettings));

        public event RoutedEventHandler PortNewChanged
        {
            add { AddHandler(PortNewChangedEvent, value); }
            remove { RemoveHandler(PortNewChangedEvent, value); }
        }

        /// <summary>
        /// Raised on every edit of txtTargetNew that UInt32HexTypeConverter accepts, with TargetNew
        /// already updated. Text the converter rejects raises nothing.
        /// </summary>
        public static readonly RoutedEvent TargetNewChangedEvent = EventManager.RegisterRoutedEvent("TargetNewChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceLocalEthernetSettings));

        public event RoutedEventHandler TargetNewChanged
        {
            add { AddHandler(TargetNewChangedEvent, value); }
            remove { RemoveHandler(TargetNewChangedEvent, value); }
        }

        #endregion

        /// <summary>
        /// Gives callers direct access to the subnet and gateway boxes of the new column. The
        /// address, port and target editors have no such accessor.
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
        /// InitializeComponent creates the named child elements from the markup. The callbacks and
        /// handlers below dereference those fields, so they rely on it having run.
        /// </summary>
        public DeviceLocalEthernetSettings()
        {
            InitializeComponent();
        }

        #region Dependency Property Changed Handlers

        private static void OnDeviceNamePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            String theDeviceName = args.NewValue as String;
            // The tooltip repeats the text, so the full name can be read on hover.
            theControl.lblDeviceName.Text = theDeviceName;
            theControl.lblDeviceName.ToolTip = theDeviceName;
        }

        /// <summary>
        /// A current value goes to two elements, the editable box and the read-only label, so
        /// whichever one the editable flag shows is up to date.
        /// </summary>
        private static void OnNetworkAdressCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            IPAddress newAddress = args.NewValue as IPAddress;
            // A null address, or a source that is not this control, leaves both elements
            // unchanged. Setting NetworkAddressCurrent to null therefore keeps showing the
            // previous address.
            if (theControl == null || newAddress == null) { return; }

            theControl.networkBoxAddressCurrent.IPAddress = newAddress;
            theControl.lblAddrCurrent.Content = newAddress.ToString();
        }

        private static void OnNetworkAdressNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            IPAddress newAddress = args.NewValue as IPAddress;
            if (theControl == null || newAddress == null) { return; }

            // Only the box is updated, because the new column has no read-only label.
            theControl.networkBoxAddressNew.IPAddress = newAddress;
        }

        /// <summary>
        /// As a preview event, this reaches the handler before the focused child sees the key.
        /// Marking Return handled stops the child from acting on it, so Return works like Tab
        /// across the fields.
        /// </summary>
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UIElement element = e.OriginalSource as UIElement;

            if (e.Key == System.Windows.Input.Key.Return)
            {
                e.Handled = true;
                // Focus moves on from e.OriginalSource, the element that received the key, so
                // traversal continues from the field being edited rather than from the grid.
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private static void OnSubnetCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            IPAddress newSubnet = args.NewValue as IPAddress;

            if (theControl == null || newSubnet == null) { return; }

            // Same as the address row: both the box and the label get the mask, and null is
            // ignored.
            theControl.ipBoxSubnetCurrent.IPAddress = newSubnet;
            theControl.lblSubnetCurrent.Content = newSubnet.ToString();
        }

        private static void OnSubnetNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            IPAddress newSubnet = args.NewValue as IPAddress;

            if (theControl == null || newSubnet == null) { return; }

            theControl.ipBoxSubnetNew.IPAddress = newSubnet;
        }

        private static void OnGatewayCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            IPAddress newAddress = args.NewValue as IPAddress;

            if (theControl == null || newAddress == null) { return; }

            // The gateway follows the same two-element update, so lblGatewayCurrent matches
            // ipBoxGatewayCurrent whichever one is shown.
            theControl.ipBoxGatewayCurrent.IPAddress = newAddress;
            theControl.lblGatewayCurrent.Content = newAddress.ToString();
        }

        private static void OnGatewayNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            IPAddress newAddress = args.NewValue as IPAddress;

            if (theControl == null || newAddress == null) { return; }

            theControl.ipBoxGatewayNew.IPAddress = newAddress;
        }

        /// <summary>
        /// Writes the decimal form to both txtPortCurrent and lblPortCurrent. Rewriting the box
        /// replaces what was typed with that form: typing "080" sets PortCurrent to 80 through
        /// OnPortChanged (if it was not already 80), and this callback then writes "80" back into
        /// the box.
        /// </summary>
        private static void OnPortCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;

            if (theControl == null || !(args.NewValue is UInt32)) { return; }
            theControl.txtPortCurrent.Text = ((UInt32)args.NewValue).ToString();
            theControl.lblPortCurrent.Content = ((UInt32)args.NewValue).ToString();
        }

        /// <summary>
        /// Unlike the target callbacks, the port callbacks do not compare with the text already
        /// shown before overwriting it.
        /// </summary>
        private static void OnPortNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;

            if (theControl == null || !(args.NewValue is UInt32)) { return; }
            theControl.txtPortNew.Text = ((UInt32)args.NewValue).ToString();
        }

        private static void OnTargetCurrentPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;

            if (theControl == null || !(args.NewValue is UInt32)) { return; }

            // Converts what txtTargetCurrent already holds, so the box is rewritten only when it
            // shows a different value. When the change came from the box itself through
            // OnDataTargetChanged, the text already converts to the new value and is kept as
            // typed. Otherwise it becomes uppercase hex with no prefix: 3054 becomes "BEE".
            Object shownValue = SmartFrame.Generic.TypeConverters.UInt32HexTypeConverter.Instance.ConvertFromString(theControl.txtTargetCurrent.Text);
            if (!(shownValue is uint && (uint)shownValue == (UInt32)args.NewValue))
                theControl.txtTargetCurrent.Text = ((UInt32)args.NewValue).ToString("X");

            // The label is refreshed on every change and formatted by HexTypeConverter rather than
            // ToString("X"), so its text need not match the box's.
            theControl.lblTargetCurrent.Content = (string)(SmartFrame.Generic.TypeConverters.HexTypeConverter.Instance.ConvertToString(args.NewValue));
        }

        private static void OnTargetNewPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;

            if (theControl == null || !(args.NewValue is UInt32)) { return; }
            Object shownValue = SmartFrame.Generic.TypeConverters.UInt32HexTypeConverter.Instance.ConvertFromString(theControl.txtTargetNew.Text);
            // Same comparison as the current column, but with an early return, since there is no
            // label to refresh afterward.
            if (shownValue is uint && (uint)shownValue == (UInt32)args.NewValue) { return; }
            theControl.txtTargetNew.Text = ((UInt32)args.NewValue).ToString("X");
        }

        private static void OnIsNetworkAddressVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean visible = (Boolean)args.NewValue;

            Visibility tempVisibility = (visible ? Visibility.Visible : Visibility.Collapsed);
            theControl.lblIPAddress.Visibility = tempVisibility;
            // The current value's box and label also depend on IsCurrentSettingsEditable. If the
            // row is visible, one of them is Visible and the other Hidden, which keeps its layout
            // space. If the row is off, both are Collapsed. Example: visible true and editable
            // false give lblAddrCurrent Visible and networkBoxAddressCurrent Hidden.
            theControl.lblAddrCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed);
            theControl.networkBoxAddressCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed);
            // The row label and the new-column element follow the flag directly, switching between
            // Visible and Collapsed.
            theControl.networkBoxAddressNew.Visibility = tempVisibility;
        }

        private static void OnIsSubnetVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean visible = (Boolean)args.NewValue;

            Visibility tempVisibility = (visible ? Visibility.Visible : Visibility.Collapsed);

            theControl.lblSubnet.Visibility = tempVisibility;
            // Same rule as the address row, applied to the subnet label and box.
            theControl.lblSubnetCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed);
            theControl.ipBoxSubnetCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed);
            theControl.ipBoxSubnetNew.Visibility = tempVisibility;
        }

        private static void OnIsGatewayVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean visible = (Boolean)args.NewValue;

            Visibility tempVisibility = (visible ? Visibility.Visible : Visibility.Collapsed);

            theControl.lblGateway.Visibility = tempVisibility;
            theControl.lblGatewayCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed);
            theControl.ipBoxGatewayCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed);
            theControl.ipBoxGatewayNew.Visibility = tempVisibility;
        }

        private static void OnIsPortVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean visible = (Boolean)args.NewValue;

            Visibility tempVisibility = (visible ? Visibility.Visible : Visibility.Collapsed);

            theControl.lblPort.Visibility = tempVisibility;
            // Same rule as the address row, applied to lblPortCurrent and txtPortCurrent.
            theControl.lblPortCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed);
            theControl.txtPortCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed);
            theControl.txtPortNew.Visibility = tempVisibility;
        }

        private static void OnIsTargetVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean visible = (Boolean)args.NewValue;

            Visibility tempVisibility = (visible ? Visibility.Visible : Visibility.Collapsed);

            theControl.lblTarget.Visibility = tempVisibility;
            theControl.lblTargetCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Hidden : Visibility.Visible) : Visibility.Collapsed);
            theControl.txtTargetCurrent.Visibility = (visible ? (theControl.IsCurrentSettingsEditable ? Visibility.Visible : Visibility.Hidden) : Visibility.Collapsed);
            // The target row sets no new-column editor directly. Instead, gridTargetCurrent and
            // gridTargetNew both take the row visibility through one chained assignment.
            theControl.gridTargetCurrent.Visibility = theControl.gridTargetNew.Visibility = tempVisibility;
        }

        private static void OnIsHeaderRowVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            // Only the two header labels change. The rows below are untouched, and Collapsed takes
            // the headers out of layout.
            Visibility tempVisibility = ((Boolean)args.NewValue ? Visibility.Visible : Visibility.Collapsed);
            theControl.lblHeaderRowCurrent.Visibility = tempVisibility;
            theControl.lblHeaderRowNew.Visibility = tempVisibility;
        }

        /// <summary>
        /// Switches each current value between an editable box and a read-only label that share the
        /// same grid cell. An element already Collapsed belongs to a section that is switched off,
        /// so it stays Collapsed. Otherwise the active element becomes Visible and the other
        /// becomes Hidden. Example: with editable false, txtPortCurrent becomes Hidden and
        /// lblPortCurrent becomes Visible, unless the port row was hidden first.
        /// </summary>
        private static void OnIsCurrentSettingsEditablePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean editable = (Boolean)args.NewValue;

            // The two values are complements, so in each row that is not Collapsed exactly one of
            // box and label is Visible.
            Visibility oppVisibility = (editable ? Visibility.Hidden : Visibility.Visible);
            Visibility tempVisibility = (editable ? Visibility.Visible : Visibility.Hidden);

            // The row callbacks collapse a row's box and label together, which is why checking
            // each element's own state is enough to keep switched-off rows hidden.
            theControl.networkBoxAddressCurrent.Visibility = (theControl.networkBoxAddressCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : tempVisibility);
            theControl.ipBoxSubnetCurrent.Visibility = (theControl.ipBoxSubnetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : tempVisibility);
            theControl.ipBoxGatewayCurrent.Visibility = (theControl.ipBoxGatewayCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : tempVisibility);
            theControl.txtPortCurrent.Visibility = (theControl.txtPortCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : tempVisibility);
            theControl.txtTargetCurrent.Visibility = (theControl.txtTargetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : tempVisibility);

            theControl.lblAddrCurrent.Visibility = (theControl.lblAddrCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : oppVisibility);
            theControl.lblSubnetCurrent.Visibility = (theControl.lblSubnetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : oppVisibility);
            theControl.lblGatewayCurrent.Visibility = (theControl.lblGatewayCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : oppVisibility);
            theControl.lblPortCurrent.Visibility = (theControl.lblPortCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : oppVisibility);
            theControl.lblTargetCurrent.Visibility = (theControl.lblTargetCurrent.Visibility == Visibility.Collapsed ? Visibility.Collapsed : oppVisibility);
        }

        private static void OnIsCurrentSettingsVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean visible = (Boolean)args.NewValue;

            // GridLength.Auto sizes colCurrent to its content, while a width of zero removes the
            // column from view without touching any element's Visibility. Switching back therefore
            // restores the column with the row and editable states it had.
            theControl.colCurrent.Width = (visible ? GridLength.Auto : new GridLength(0));
        }

        private static void OnIsLabelColumnVisiblePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DeviceLocalEthernetSettings theControl = source as DeviceLocalEthernetSettings;
            if (theControl == null || !(args.NewValue is Boolean)) { return; }

            Boolean visible = (Boolean)args.NewValue;

            // Same technique for the label column: its width goes to zero while the labels keep
            // their own Visibility.
            theControl.colLabels.Width = (visible ? GridLength.Auto : new GridLength(0));
        }

        #endregion
        #region Event Handlers
        
        private void OnNetworkAddressCurrentChanged(object sender, RoutedEventArgs e)
        {
            // Copies the edited address back into the property. When the value differs, the
            // property callback refreshes lblAddrCurrent to match the box. Current values raise no
            // routed event.
            this.NetworkAddressCurrent = this.networkBoxAddressCurrent.IPAddress;
            
        }

        private void OnNetworkAddressNewChanged(object sender, RoutedEventArgs e)
        {
            this.NetworkAddressNew = this.networkBoxAddressNew.IPAddress;

            // The property is stored before the event is raised, so NetworkAddressNewChanged
            // handlers read the updated NetworkAddressNew.
            RaiseEvent(new RoutedEventArgs(DeviceLocalEthernetSettings.NetworkAddressNewChangedEvent));
        }

        private void OnSubnetCurrentChanged(object sender, RoutedEventArgs e)
        {
            // Keeps SubnetCurrent in step with ipBoxSubnetCurrent. When it changes, the callback
            // refreshes lblSubnetCurrent. No event is raised.
            this.SubnetCurrent = this.ipBoxSubnetCurrent.IPAddress;
        }

        private void OnSubnetNewChanged(object sender, RoutedEventArgs e)
        {
            this.SubnetNew = this.ipBoxSubnetNew.IPAddress;
            // Stored first, then announced, as with the address.
            RaiseEvent(new RoutedEventArgs(DeviceLocalEthernetSettings.SubnetNewChangedEvent));
        }

        private void OnGatewayCurrentChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the current gateway box into GatewayCurrent, which updates lblGatewayCurrent
            // through its callback when the value differs.
            this.GatewayCurrent = this.ipBoxGatewayCurrent.IPAddress;
        }

        private void OnGatewayNewChanged(object sender, RoutedEventArgs e)
        {
            this.GatewayNew = this.ipBoxGatewayNew.IPAddress;
            RaiseEvent(new RoutedEventArgs(DeviceLocalEthernetSettings.GatewayNewChangedEvent));
        }

        /// <summary>
        /// Shared by both port boxes. The sender decides which property is updated, and only
        /// txtPortNew raises an event.
        /// </summary>
        private void OnPortChanged(object sender, TextChangedEventArgs e)
        {
            TextBox theBox = sender as TextBox;
            if (theBox == null) { return; }

            UInt16 tempValue = 0;
            // UInt16.TryParse limits ports to 0 to 65535. Text such as "65536", "-1", "" or "8o"
            // fails, leaves both properties unchanged and marks the box salmon. A value that
            // parses is widened to UInt32 when stored.
            if (UInt16.TryParse(theBox.Text, out tempValue))
            {
                // White replaces any salmon left by an earlier failed parse.
                theBox.Background = Brushes.White;
                if (theBox == this.txtPortCurrent)
                {
                    this.PortCurrent = tempValue;
                }
                if (theBox == this.txtPortNew)
                {
                    this.PortNew = tempValue;
                    // PortNew is stored before the event is raised, so listeners read the new
                    // port.
                    RaiseEvent(new RoutedEventArgs(DeviceLocalEthernetSettings.PortNewChangedEvent));
                }
            }
            else
            {
                theBox.Background = Brushes.Salmon;
            }
        }

        /// <summary>
        /// Shared by both target boxes. Whether the text is valid is decided entirely by
        /// UInt32HexTypeConverter.
        /// </summary>
        private void OnDataTargetChanged(object sender, TextChangedEventArgs e)
        {
            TextBox theBox = sender as TextBox;
            if (theBox == null) { return; }

            Object tempValue = SmartFrame.Generic.TypeConverters.UInt32HexTypeConverter.Instance.ConvertFromString(theBox.Text);

            // Any result that is not a uint, including null, marks the box salmon and leaves both
            // target properties unchanged.
            if (tempValue == null || !(tempValue is uint))
            {
                theBox.Background = Brushes.Salmon;
            }
            else
            {
                // tempValue is already known to be a uint here, so the conversion only unboxes it.
                UInt32 theValue = Convert.ToUInt32(tempValue);

                theBox.Background = Brushes.White;
                if (theBox == this.txtTargetCurrent)
                {
                    // When TargetCurrent changes, its callback finds that the box text already
                    // converts to this value, so it keeps the text and only refreshes
                    // lblTargetCurrent.
                    this.TargetCurrent = theValue;
                }
                if (theBox == this.txtTargetNew)
                {
                    // The same round trip applies here: OnTargetNewPropertyChanged returns early
                    // because the text already matches, and then the event tells listeners about
                    // the new value.
                    this.TargetNew = theValue;
                    RaiseEvent(new RoutedEventArgs(DeviceLocalEthernetSettings.TargetNewChangedEvent));
                }
            }
        }
        #endregion
    }
}
