/*
 * Backs a WPF control for choosing communication channels: CAN baud rates, serial COM ports, and
 * host network addresses for Ethernet and UDP, with boolean dependency properties that show or
 * hide parts of the view. The constructor fills the baud rate list and calls UpdateAvailable to
 * list COM ports and host addresses. When a CommunicationHelper is assigned to ComHelper, the
 * control subscribes to its PropertyChanged and rebuilds the COM port list whenever the helper's
 * port lists change. In the other direction, checking ports in the combo box writes the selection
 * back into the helper, and the ignoreCOMPortSelection flag keeps the two paths from feeding each
 * other.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    /// <summary>
    /// Interaction logic for CommunicationSetup.xaml
    /// </summary>
    public partial class CommunicationSetup : UserControl
    {

        #region BaudrateSelection
        /// <summary>
        /// Registered with a null default so each instance gets its own list from the constructor;
        /// a list instance given as the metadata default would be shared by every control.
        /// </summary>
        public static readonly DependencyProperty AvailableBaudratesProperty =
          DependencyProperty.Register("AvailableBaudrates", typeof(ObservableList<CANConnectionSettings.CANBaudrates>),
            typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<CANConnectionSettings.CANBaudrates> AvailableBaudrates
        {
            get { return (ObservableList<CANConnectionSettings.CANBaudrates>)GetValue(AvailableBaudratesProperty); }
            set { SetValue(AvailableBaudratesProperty, value); }
        }
        #endregion

        #region ShowCAN
        /// <summary>
        /// Defaults to true, as do all the Show flags, so every section is visible unless a host
        /// turns it off.
        /// </summary>
        public static readonly DependencyProperty ShowCANProperty = DependencyProperty.Register("ShowCAN", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));

        public bool ShowCAN
        {
            get { return (bool)GetValue(ShowCANProperty); }
            set { SetValue(ShowCANProperty, value); }
        }
        #endregion

        #region AvailableComPorts
        /// <summary>
        /// Holds one SelectableItem per COM port name reported by ConnectionManager.
        /// UpdateAvailable and ComHelper_PropertyChanged replace this list rather than edit it, so
        /// bindings receive a new value each time.
        /// </summary>
        public static readonly DependencyProperty AvailableComPortsProperty =
          DependencyProperty.Register("AvailableComPorts", typeof(ObservableList<SelectableItem>),
            typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<SelectableItem> AvailableComPorts
        {
            get { return (ObservableList<SelectableItem>)GetValue(AvailableComPortsProperty); }
            set { SetValue(AvailableComPortsProperty, value); }
        }
        #endregion

        #region ShowRS485
        public static readonly DependencyProperty ShowRS485Property = DependencyProperty.Register("ShowRS485", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));

        public bool ShowRS485
        {
            get { return (bool)GetValue(ShowRS485Property); }
            set { SetValue(ShowRS485Property, value); }
        }
        #endregion

        #region AvailableNetworkAddresses
        /// <summary>
        /// Both address lists are cleared and refilled in place by UpdateAvailable, so the
        /// instances created in the constructor stay the bound ones.
        /// </summary>
        public static readonly DependencyProperty AvailableNetworkAddressesProperty =
          DependencyProperty.Register("AvailableNetworkAddresses", typeof(ObservableList<NetworkAddress>),
            typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<NetworkAddress> AvailableNetworkAddresses
        {
            get { return (ObservableList<NetworkAddress>)GetValue(AvailableNetworkAddressesProperty); }
            set { SetValue(AvailableNetworkAddressesProperty, value); }
        }
        #endregion

        #region ShowEthernet
        public static readonly DependencyProperty ShowEthernetProperty =
            DependencyProperty.Register("ShowEthernet", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool ShowEthernet
        {
            get
            {
                return (bool)GetValue(ShowEthernetProperty);
            }
            set
            {
                SetValue(ShowEthernetProperty, value);
            }
        }
        #endregion

        #region AvailableNetworkAddressesForUDP
        public static readonly DependencyProperty AvailableNetworkAddressesForUDPProperty =
          DependencyProperty.Register("AvailableNetworkAddressesForUDP", typeof(ObservableList<NetworkAddress>),
            typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<NetworkAddress> AvailableNetworkAddressesForUDP
        {
            get { return (ObservableList<NetworkAddress>)GetValue(AvailableNetworkAddressesForUDPProperty); }
            set { SetValue(AvailableNetworkAddressesForUDPProperty, value); }
        }
        #endregion

        #region ShowSMSEthernet
        public static readonly DependencyProperty ShowSMSEthernetProperty =
            DependencyProperty.Register("ShowSMSEthernet", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool ShowSMSEthernet
        {
            get
            {
                return (bool)GetValue(ShowSMSEthernetProperty);
            }
            set
            {
                SetValue(ShowSMSEthernetProperty, value);
            }
        }
        #endregion

        #region IsCompactView
        /// <summary>
        /// Both compact flags default to false, which gives the full layout.
        /// </summary>
        public static readonly DependencyProperty IsCompactViewProperty =
            DependencyProperty.Register("IsCompactView", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(false));
        public bool IsCompactView
        {
            get
            {
                return (bool)GetValue(IsCompactViewProperty);
            }
            set
            {
                SetValue(IsCompactViewProperty, value);
            }
        }
        #endregion

        #region IsCompactSubView
        public static readonly DependencyProperty IsCompactSubViewProperty =
            DependencyProperty.Register("IsCompactSubView", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(false));
        public bool IsCompactSubView
        {
            get
            {
                return (bool)GetValue(IsCompactSubViewProperty);
            }
            set
            {
                SetValue(IsCompactSubViewProperty, value);
            }
        }
        #endregion

        #region AllowManualSelection
        public static readonly DependencyProperty AllowManualSelectionProperty =
            DependencyProperty.Register("AllowManualSelection", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool AllowManualSelection
        {
            get
            {
                return (bool)GetValue(AllowManualSelectionProperty);
            }
            set
            {
                SetValue(AllowManualSelectionProperty, value);
            }
        }
        #endregion

        public static readonly DependencyProperty AllowManualAutoSwitchProperty =
            DependencyProperty.Register("AllowManualAutoSwitch", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool AllowManualAutoSwitch
        {
            get
            {
                return (bool)GetValue(AllowManualAutoSwitchProperty);
            }
            set
            {
                SetValue(AllowManualAutoSwitchProperty, value);
            }
        }

        #region DontShowMinimalisticView
        public static readonly DependencyProperty DontShowMinimalisticViewProperty =
            DependencyProperty.Register("DontShowMinimalisticView", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool DontShowMinimalisticView
        {
            get
            {
                return (bool)GetValue(DontShowMinimalisticViewProperty);
            }
            set
            {
                SetValue(DontShowMinimalisticViewProperty, value);
            }
        }
        #endregion

        #region ShowAutoDetectStatus
        public static readonly DependencyProperty ShowAutoDetectStatusProperty =
            DependencyProperty.Register("ShowAutoDetectStatus", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool ShowAutoDetectStatus
        {
            get
            {
                return (bool)GetValue(ShowAutoDetectStatusProperty);
            }
            set
            {
                SetValue(ShowAutoDetectStatusProperty, value);
            }
        }
        #endregion

        #region ComHelper
        /// <summary>
        /// Every change runs OnComHelperPropertyChanged, which moves the PropertyChanged
        /// subscription from the old helper to the new one.
        /// </summary>
        public static readonly DependencyProperty ComHelperProperty =
            DependencyProperty.Register("ComHelper", typeof(CommunicationHelper), typeof(CommunicationSetup), new PropertyMetadata(null, new PropertyChangedCallback(OnComHelperPropertyChanged)));
        public CommunicationHelper ComHelper
        {
            get
            {
                return (CommunicationHelper)GetValue(ComHelperProperty);
            }
            set
            {
                SetValue(ComHelperProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Set only while ComHelper_PropertyChanged rebuilds AvailableComPorts. While it is true,
        /// OnComPortsSelectionChanged returns at once, so selection events raised by the rebuild
        /// are not written back into the helper.
        /// </summary>
        private bool ignoreCOMPortSelection = false;
        public CommunicationSetup()
        {
            InitializeComponent();

            // Only the 250k and 500k CAN rates are offered.
            AvailableBaudrates = new ObservableList<CANConnectionSettings.CANBaudrates>();
            AvailableBaudrates.Add(CANConnectionSettings.CANBaudrates._250k);
            AvailableBaudrates.Add(CANConnectionSettings.CANBaudrates._500k);

            AvailableNetworkAddresses = new ObservableList<NetworkAddress>();
            AvailableNetworkAddressesForUDP = new ObservableList<NetworkAddress>();

            // Null means no COM port starts out checked.
            UpdateAvailable(null);
        }

        /// <summary>
        /// Static, as dependency property callbacks must be, so it reaches the instance through
        /// source. Unsubscribing the old helper first stops a replaced helper from still driving
        /// this control. A null new value leaves the control with no subscription.
        /// </summary>
        private static void OnComHelperPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs arg)
        {
            CommunicationSetup setup = source as CommunicationSetup;
            if (setup != null)
            {
                CommunicationHelper oldValue = arg.OldValue as CommunicationHelper;
                if (oldValue != null)
                {
                    oldValue.PropertyChanged -= setup.ComHelper_PropertyChanged;
                }
                CommunicationHelper newValue = arg.NewValue as CommunicationHelper;
                if (newValue != null)
                {
                    newValue.PropertyChanged += setup.ComHelper_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Reacts only to changes of COMPorts or COMPortTestingList. BeginInvoke queues the rebuild
        /// on the control's UI thread and returns before it runs, so the event may arrive from any
        /// thread.
        /// </summary>
        private void ComHelper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (EventHelper.IsProperty(e, nameof(Helper.CommunicationHelper.COMPorts))
                    || EventHelper.IsProperty(e, nameof(Helper.CommunicationHelper.COMPortTestingList)))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ignoreCOMPortSelection = true;
                    // A port from ConnectionManager is checked when the helper's COMPorts contains
                    // its name, and a null COMPorts leaves all ports unchecked. For example, ports
                    // COM1 and COM4 with COMPorts [COM4] give COM1 unchecked and COM4 checked.
                    AvailableComPorts = new ObservableList<SelectableItem>((IList<SelectableItem>)new ObservableList<SelectableItem>(ConnectionManager.GetAvailableComPorts()
                        .Select<string, SelectableItem>(b => new SelectableItem(b, ComHelper.COMPorts?.Contains(b) ?? false))));
                    ignoreCOMPortSelection = false;
                }));
            }
        }

        /// <summary>
        /// The constructor calls this with null, and it can be called again to refresh.
        /// preselectedCOMPorts decides which ports start checked, and null means none. Both address
        /// lists are filled from the same NetworkUtil call, so after this runs the Ethernet and UDP
        /// choices hold the same addresses.
        /// </summary>
        public void UpdateAvailable(IEnumerable<String> preselectedCOMPorts)
        {
            AvailableComPorts = new ObservableList<SelectableItem>(ConnectionManager.GetAvailableComPorts()
                .Select<string, SelectableItem>(b => new SelectableItem(b, preselectedCOMPorts?.Contains(b) ?? false)));
            AvailableNetworkAddresses.Clear();
            AvailableNetworkAddresses.AddRange(NetworkUtil.GetAvailableHostNetworkAdresses(true));

            AvailableNetworkAddressesForUDP.Clear();
            AvailableNetworkAddressesForUDP.AddRange(NetworkUtil.GetAvailableHostNetworkAdresses(true));
        }

        /// <summary>
        /// A new Ethernet target selection makes the helper reinitialise its Ethernet device;
        /// nothing happens while no helper is set.
        /// </summary>
        private void TargetIPChanged(object sender, SelectionChangedEventArgs e)
        {
            ComHelper?.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
        }

        /// <summary>
        /// Same as TargetIPChanged, but for the UDP device.
        /// </summary>
        private void TargetUDPIPChanged(object sender, SelectionChangedEventArgs e)
        {
            ComHelper?.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
        }

        /// <summary>
        /// Returns early during a rebuild by ComHelper_PropertyChanged, and does nothing when no
        /// helper is set.
        /// </summary>
        private void OnComPortsSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (ignoreCOMPortSelection)
            {
                return;
            }

            if (ComHelper != null && sender is CheckedComboBox)
            {
                // Checked ports that the helper neither uses nor already tests are queued in
                // COMPortTestingList. This loop must run before COMPorts is reassigned below;
                // afterwards every checked port would already be in COMPorts and none would be
                // queued.
                foreach (ISelectableItem sel in (sender as CheckedComboBox).SelectedItems)
                {
                    string s = ((SelectableItem)sel).Item.ToString();

                    if (!ComHelper.COMPorts.Contains(s) && !ComHelper.COMPortTestingList.Contains(s))
                    {
                        ComHelper.COMPortTestingList.Add(s);
                    }
                }

                // COMPorts becomes exactly the items of AvailableComPorts whose IsSelected is
                // true, so unchecking a port drops it. Example: with COMPorts [COM1], if COM3 is
                // checked, COM3 is first added to the testing list, then COMPorts is set to [COM1,
                // COM3].
                ComHelper.COMPorts = AvailableComPorts.Where(a => a.IsSelected).Select(b => b.Item as string).ToList();
            }
        }
    }
}
