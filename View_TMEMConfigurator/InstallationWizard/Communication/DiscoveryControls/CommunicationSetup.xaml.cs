/*
 * Backs a user control that offers communication channel choices: CAN baud rates, serial port
 * names and host network addresses, along with flags for which sections show and how compact the
 * layout is. The constructor gives each instance its own lists, seeds the two baud rates and fills
 * the rest through UpdateAvailable, which can be called again later to refresh them. When the
 * target IP or UDP IP selection changes, the matching device type goes to the bound
 * CommunicationHelper, if one is set.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.HW_Wrapper;
using GenericControls;
using HW_MoxaOnCell;
using SmartFrame.App;
using SmartFrame.Input.Network;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls {
    /// <summary>
    /// Interaktionslogik für CommunicationSetup.xaml
    /// </summary>
    public partial class CommunicationSetup : UserControl {


        #region further properties/variables
        /// <summary>
        /// The metadata default is null; a collection given there would be a single instance shared
        /// by every CommunicationSetup, and the constructor instead assigns a new list to each
        /// control.
        /// </summary>
        public static readonly DependencyProperty AvailableBaudratesProperty = DependencyProperty.Register("AvailableBaudrates", typeof(ObservableList<CANConnectionSettings.CANBaudrates>), typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<CANConnectionSettings.CANBaudrates> AvailableBaudrates { get { return (ObservableList<CANConnectionSettings.CANBaudrates>)GetValue(AvailableBaudratesProperty); } set { SetValue(AvailableBaudratesProperty, value); } }

        /// <summary>
        /// The four Show flags default to true, so a control that never sets them has all four on.
        /// </summary>
        public static readonly DependencyProperty ShowCANProperty = DependencyProperty.Register("ShowCAN", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool ShowCAN { get { return (bool)GetValue(ShowCANProperty); } set { SetValue(ShowCANProperty, value); } }

        public static readonly DependencyProperty AvailableComPortsProperty = DependencyProperty.Register("AvailableComPorts", typeof(ObservableList<string>), typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<string> AvailableComPorts { get { return (ObservableList<string>)GetValue(AvailableComPortsProperty); } set { SetValue(AvailableComPortsProperty, value); } }

        public static readonly DependencyProperty ShowRS485Property = DependencyProperty.Register("ShowRS485", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool ShowRS485 { get { return (bool)GetValue(ShowRS485Property); } set { SetValue(ShowRS485Property, value); } }

        public static readonly DependencyProperty AvailableNetworkAddressesProperty = DependencyProperty.Register("AvailableNetworkAddresses", typeof(ObservableList<NetworkAddress>), typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<NetworkAddress> AvailableNetworkAddresses { get { return (ObservableList<NetworkAddress>)GetValue(AvailableNetworkAddressesProperty); } set { SetValue(AvailableNetworkAddressesProperty, value); } }

        public static readonly DependencyProperty ShowEthernetProperty = DependencyProperty.Register("ShowEthernet", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool ShowEthernet { get { return (bool)GetValue(ShowEthernetProperty); } set { SetValue(ShowEthernetProperty, value); } }
        
        public static readonly DependencyProperty AvailableNetworkAddressesForUDPProperty = DependencyProperty.Register("AvailableNetworkAddressesForUDP", typeof(ObservableList<NetworkAddress>), typeof(CommunicationSetup), new PropertyMetadata(null));
        public ObservableList<NetworkAddress> AvailableNetworkAddressesForUDP { get { return (ObservableList<NetworkAddress>)GetValue(AvailableNetworkAddressesForUDPProperty); } set { SetValue(AvailableNetworkAddressesForUDPProperty, value); } }

        public static readonly DependencyProperty ShowSMSEthernetProperty = DependencyProperty.Register("ShowSMSEthernet", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool ShowSMSEthernet { get { return (bool)GetValue(ShowSMSEthernetProperty); } set { SetValue(ShowSMSEthernetProperty, value); } }

        /// <summary>
        /// Both compact flags start false, while AllowManualSelection below starts true.
        /// </summary>
        public static readonly DependencyProperty IsCompactViewProperty = DependencyProperty.Register("IsCompactView", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(false));
        public bool IsCompactView { get { return (bool)GetValue(IsCompactViewProperty); } set { SetValue(IsCompactViewProperty, value); } }

        public static readonly DependencyProperty IsCompactSubViewProperty = DependencyProperty.Register("IsCompactSubView", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(false));
        public bool IsCompactSubView { get { return (bool)GetValue(IsCompactSubViewProperty); } set { SetValue(IsCompactSubViewProperty, value); } }

        public static readonly DependencyProperty AllowManualSelectionProperty = DependencyProperty.Register("AllowManualSelection", typeof(bool), typeof(CommunicationSetup), new PropertyMetadata(true));
        public bool AllowManualSelection { get { return (bool)GetValue(AllowManualSelectionProperty); } set { SetValue(AllowManualSelectionProperty, value); } }

        /// <summary>
        /// This may stay null; the two selection handlers then do nothing, because they call it
        /// through the null-conditional operator.
        /// </summary>
        public static readonly DependencyProperty ComHelperProperty = DependencyProperty.Register("ComHelper", typeof(CommunicationHelper), typeof(CommunicationSetup), new PropertyMetadata(null));
        public CommunicationHelper ComHelper { get { return (CommunicationHelper)GetValue(ComHelperProperty); } set { SetValue(ComHelperProperty, value); } }
        #endregion

        /// <summary>
        /// The lists must exist before UpdateAvailable runs, because it clears and fills them
        /// without creating them. The baud rate list is filled only here, with CAN250K and CAN500K,
        /// and UpdateAvailable never touches it.
        /// </summary>
        public CommunicationSetup() {
            InitializeComponent();
            AvailableBaudrates = new ObservableList<CANConnectionSettings.CANBaudrates>();
            AvailableBaudrates.Add(CANConnectionSettings.CANBaudrates.CAN250K);
            AvailableBaudrates.Add(CANConnectionSettings.CANBaudrates.CAN500K);
            AvailableComPorts = new ObservableList<string>();
            AvailableNetworkAddresses = new ObservableList<NetworkAddress>();
            AvailableNetworkAddressesForUDP = new ObservableList<NetworkAddress>();

            UpdateAvailable();
        }


        /// <summary>
        /// The port and address lists are refreshed in place, so the same list objects are kept and
        /// anything holding them sees the new entries. Clearing first means a repeated call
        /// replaces the entries rather than appending duplicates: ports COM1 and COM3 stay two
        /// entries after any number of calls if the machine's ports don't change.
        /// </summary>
        public void UpdateAvailable() {
            AvailableComPorts.Clear();
            AvailableComPorts.AddRange(SerialPort.GetPortNames());
            AvailableNetworkAddresses.Clear();
            AvailableNetworkAddresses.AddRange(NetworkUtil.GetAvailableHostNetworkAdresses(true));
            AvailableNetworkAddressesForUDP.Clear();
            // The addresses are queried a second time rather than taken from the list above, so
            // the UDP list is filled by its own call and remains a separate collection.
            AvailableNetworkAddressesForUDP.AddRange(NetworkUtil.GetAvailableHostNetworkAdresses(true));
        }


        #region Events
        /// <summary>
        /// The event arguments are ignored; every selection change passes DeviceType.ETHERNET to
        /// reinitDevice.
        /// </summary>
        private void TargetIPChanged(object sender, SelectionChangedEventArgs e) {
            ComHelper?.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
        }

        /// <summary>
        /// This is the counterpart for the UDP target selection and passes DeviceType.UDP_ETHERNET
        /// instead.
        /// </summary>
        private void TargetUDPIPChanged(object sender, SelectionChangedEventArgs e) {
            ComHelper?.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
        }
        #endregion
    }
}
