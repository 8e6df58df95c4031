/*
 * A wizard page that lets the user pick a communication device (RS485, Ethernet, SMS Ethernet,
 * CAN) and writes each edit straight into the CommunicationHelper it takes from the master view.
 * On entry it loads the helper's current values into the controls and builds one COMPortHelper row
 * per available COM port. It also subscribes to connection state changes, and it unsubscribes
 * again on leave. Apply buttons start a shared BackgroundWorker that reinitializes one device,
 * then waits a second, switching that button's text and enabled state on the UI thread before and
 * after. The status label only ever shows the state of the device currently selected in the combo
 * box.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    /// <summary>
    /// Interaction logic for TWCommunication.xaml
    /// </summary>
    public partial class TWCommunication : WizardPage
    {
        /// <summary>
        /// Owning configurator view. The constructor reads its communicationHelper at once, so it
        /// must be non-null when the page is built.
        /// </summary>
        protected View_TMEMConfigurator Master = null;
        /// <summary>
        /// Null-propagating shortcut: yields null when Master or its settings is null instead of
        /// throwing.
        /// </summary>
        private TISFSettings tisf { get { return Master?.settings?.TISF; } }
        /// <summary>
        /// The same helper instance held by Master, so every value written here is seen by the rest
        /// of the configurator. It is assigned before InitializeComponent because handlers such as
        /// OntbEthernetPortChanged use it without an IsInitialized guard.
        /// </summary>
        private CommunicationHelper comHelper = null;
        /// <summary>
        /// One worker shared by all apply buttons. Each handler checks IsBusy first, so a click
        /// while a reinit is running is ignored rather than queued.
        /// </summary>
        private BackgroundWorker delayWorker = new BackgroundWorker();

        /// <summary>
        /// Row models bound to icCOMPortSettings. OnPageEnter replaces this list, so rows always
        /// reflect the ports and mappings known at the last page entry.
        /// </summary>
        private ObservableList<COMPortHelper> selectableCOMPorts = new ObservableList<COMPortHelper>();

        public TWCommunication(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            this.comHelper = Master.communicationHelper;

            // InitializeComponent can raise selection events before the page is ready; the
            // handlers that touch controls bail out while IsInitialized is false.
            InitializeComponent();
            KeyText = Properties.Resources.str_TWCommunication_Key;
            Title = Properties.Resources.str_TWCommunication_Title;
            Subtitle = Properties.Resources.str_TWCommunication_Subtitle;

            // The device buttons take their bindings from the helper, so their XAML bindings read
            // helper properties directly.
            btnUseCan.DataContext = comHelper;
            btnUseRS485.DataContext = comHelper;
            btnUseEthernet.DataContext = comHelper;
            btnUseSMSEthernet.DataContext = comHelper;


            // No RunWorkerCompleted handler is attached; the work method itself restores the apply
            // button through the dispatcher.
            delayWorker.DoWork += delayWorker_doWork;

            // Runs once per page instance, so the device list reflects module availability at
            // construction, not at page entry.
            AddDevices();
        }

        /// <summary>
        /// In SuperEasyMode the page reports FINISHED whatever the base status is; in every other
        /// mode it defers to the base class.
        /// </summary>
        public override NavigationStatus Status
        {
            get
            {
                if (Master.settings.TISFConfiguration.workingMode == TISF.TISFConfiguration.WorkingMode.SuperEasyMode)
                {
                    return NavigationStatus.FINISHED;
                }
                return base.Status;
            }
        }

        public override void OnPageEnter()
        {
            // Every entry resets the controls from the helper, discarding any unsaved control
            // state from the previous visit.
            setCANBaudrateSelection(comHelper.CANBaudrate);
            cbRS485BaudRates.SelectedItem = comHelper.RS485Baudrate;
            selectableCOMPorts = new ObservableList<COMPortHelper>(comHelper.AvailableCOMPorts.Select(a => new COMPortHelper(a, comHelper)));
            icCOMPortSettings.ItemsSource = selectableCOMPorts;
            // Setting false only raises Unchecked when the box was checked, so the explicit call
            // below also covers the already-unchecked case; the result is the filtered view
            // showing active or mapped ports only.
            cbShowAllPorts.IsChecked = false;
            UpdateVisibleCOMPorts(false);

            cbIPAddress.ItemsSource = NetworkUtil.GetAvailableHostNetworkAdresses(true);
            cbIPAddress.SelectedItem = comHelper.TargetAddress;
            tbEthernetPort.Text = comHelper.TargetPort.ToString();

            cbAliveIPAddress.ItemsSource = NetworkUtil.GetAvailableHostNetworkAdresses(true);
            cbAliveIPAddress.SelectedItem = comHelper.UDPAddress;
            tbAlivePort.Text = comHelper.UDPPort.ToString();
            MulticastAddressBox.IPAddress = comHelper.AliveMulticastAddress.AsIPAddress;
            tbMCEthernetPort.Text = comHelper.AliveMulticastPort.ToString();
            // Client ID shown as eight upper-case hex digits, e.g. 255 becomes 000000FF.
            tbAliveClient.Text = comHelper.AliveClientID.ToString("X8");
            lblMCEthernetPort.Visibility = lblMulticastAddress.Visibility = MulticastAddressBox.Visibility = tbMCEthernetPort.Visibility = Visibility.Hidden;

            // Subscribing and then calling the handler with a null sender fills the label at once
            // from the selected device instead of waiting for the next event.
            SmartFrame.App.Forms.Connection.ConnectionManager.Instance.ConnectionStatesChanged += OnConnectionStateChanged;
            OnConnectionStateChanged(null, null);
            SmartFrame.App.Forms.Controller.Controller.Instance.EnsureMonitoring();

            Root.isFirstPage = false;

            base.OnPageEnter();
        }

        public override void OnPageLeave()
        {
            // ConnectionManager is a singleton; without this removal it would keep calling this
            // page's handler while the page is not shown.
            SmartFrame.App.Forms.Connection.ConnectionManager.Instance.ConnectionStatesChanged -= OnConnectionStateChanged;
            base.OnPageLeave();
        }

        /// <summary>
        /// Recomputes the label for the newly selected device. Here the helper first resolves the
        /// device's connection state and then the label state, whereas OnConnectionStateChanged
        /// passes the device itself to calcLabelState.
        /// </summary>
        private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
                return;

            CommunicationHelper.DeviceType selDevice = getSelectedDeviceType();

            cslCommState.Dispatcher.Invoke(new Action(() =>
            {
                cslCommState.CurrentState = comHelper.calcLabelState(comHelper.getConnectionStateOfDevice(selDevice));
            }));
        }

        /// <summary>
        /// Maps the displayed text back to a device by comparing it with the same resource strings
        /// AddDevices used as item content. No selection or unmatched text gives UNDEFINED.
        /// </summary>
        private CommunicationHelper.DeviceType getSelectedDeviceType()
        {
            ComboBoxItem item = cbComDevice.SelectedValue as ComboBoxItem;
            string selection = item?.Content as string;

            if (selection == Properties.Resources.str_RS485)
            {
                return CommunicationHelper.DeviceType.RS485;
            }
            else if (selection == Properties.Resources.str_Ethernet)
            {
                return CommunicationHelper.DeviceType.ETHERNET;
            }
            else if (selection == Properties.Resources.str_SMSEthernet)
            {
                return CommunicationHelper.DeviceType.UDP_ETHERNET;
            }
            else if (selection == Properties.Resources.str_CAN)
            {
                return CommunicationHelper.DeviceType.CAN;
            }
            return CommunicationHelper.DeviceType.UNDEFINED;
        }

        /// <summary>
        /// The sender's connection interface identifies the device; the checks run in order, so a
        /// sender implementing several interfaces counts as the first match. A null sender (the
        /// call from OnPageEnter) uses the selected device instead.
        /// </summary>
        private void OnConnectionStateChanged(object sender, EventArgs e)
        {
            if (!IsInitialized)
                return;

            CommunicationHelper.DeviceType device = CommunicationHelper.DeviceType.UNDEFINED;

            if (sender is ICANConnection)
            {
                device = CommunicationHelper.DeviceType.CAN;
            }
            else if (sender is IRS485Connection)
            {
                device = CommunicationHelper.DeviceType.RS485;
            }
            else if (sender is ISMSEthernetConnection)
            {
                device = CommunicationHelper.DeviceType.UDP_ETHERNET;
            }
            else if (sender is IMoxaOnCellConnection)
            {
                device = CommunicationHelper.DeviceType.ETHERNET;
            }
            if (sender == null)
            {
                device = getSelectedDeviceType();
            }
            // BeginInvoke queues the update on the UI thread without blocking the raising thread,
            // which need not be the UI thread.
            cslCommState.Dispatcher.BeginInvoke(new Action(() =>
            {
                updateDeviceState(device, comHelper.calcLabelState(device));
            }));
        }

        /// <summary>
        /// Drops updates for devices that are not selected. An unrecognized sender yields
        /// UNDEFINED, which reaches the label only when nothing is selected either.
        /// </summary>
        private void updateDeviceState(CommunicationHelper.DeviceType device, LabelStates state)
        {
            if (device == getSelectedDeviceType())
            {
                cslCommState.CurrentState = state;
            }
        }

        private void OnRS485BaudrateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
                return;

            // The combo box items are expected to be RS485Baudrates values, since SelectedItem is
            // cast directly.
            comHelper.RS485Baudrate = (RS485ConnectionSettings.RS485Baudrates)cbRS485BaudRates.SelectedItem;
        }

        private void OncbShowAllPortsChecked(object sender, RoutedEventArgs e)
        {
            UpdateVisibleCOMPorts(true);
        }

        private void OncbShowAllPortsUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateVisibleCOMPorts(false);
        }

        /// <summary>
        /// true shows every row; false shows only rows whose port is active or has a baud-rate
        /// mapping. For example, an inactive port with no mapping is collapsed when the box is
        /// unchecked, while an inactive but mapped port stays visible.
        /// </summary>
        private void UpdateVisibleCOMPorts(bool visibility)
        {
            foreach (COMPortHelper item in selectableCOMPorts)
            {
                if (!visibility)
                {
                    if (item.COMPortActive || item.COMPortMappingAvailable)
                    {
                        item.ItemCollapsed = Visibility.Visible;
                    }
                    else
                    {
                        item.ItemCollapsed = Visibility.Collapsed;
                    }
                }
                else
                {
                    item.ItemCollapsed = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Acts only when the port is not yet in the active list, so repeated Checked events add no
        /// duplicates. An unmapped port gets a new mapping at the global RS485 baud rate, and its
        /// row takes that rate too. UpdateMappingSettings then switches the row to edit mode.
        /// </summary>
        private void OncbPortActiveChecked(object sender, RoutedEventArgs e)
        {
            object dataContext = (sender as FrameworkElement).DataContext;
            if ((dataContext is COMPortHelper) && (!comHelper.COMPorts.Contains((dataContext as COMPortHelper).COMPort)))
            {
                comHelper.COMPorts.Add((dataContext as COMPortHelper).COMPort);
                (dataContext as COMPortHelper).COMPortActive = true;
                if (!(dataContext as COMPortHelper).COMPortMappingAvailable)
                {
                    comHelper.rs485ComPortBaudrates.Add((dataContext as COMPortHelper).COMPort, new RS485ConnectionSettings.RS485ComPortHelper((dataContext as COMPortHelper).COMPort, comHelper.RS485Baudrate, true));
                    (dataContext as COMPortHelper).RS485BaudRate = comHelper.RS485Baudrate;
                }
                (dataContext as COMPortHelper).UpdateMappingSettings();
            }
        }

        /// <summary>
        /// Deactivates the port but keeps its mapping, so the row stays visible in the filtered
        /// view.
        /// </summary>
        private void OncbPortActiveUnchecked(object sender, RoutedEventArgs e)
        {
            object dataContext = (sender as FrameworkElement).DataContext;
            if ((dataContext is COMPortHelper) && (comHelper.COMPorts.Contains((dataContext as COMPortHelper).COMPort)))
            {
                comHelper.COMPorts.Remove((dataContext as COMPortHelper).COMPort);
                (dataContext as COMPortHelper).COMPortActive = false;
            }
        }

        /// <summary>
        /// Removes the mapping and also deactivates the port, then refreshes the filter. An
        /// unmapped, inactive port then collapses unless Show all is checked.
        /// </summary>
        private void OnbtnRemoveMappingClicked(object sender, RoutedEventArgs e)
        {
            object dataContext = (sender as FrameworkElement).DataContext;
            if (dataContext is COMPortHelper)
            {
                if ((dataContext as COMPortHelper).COMPortMappingAvailable)
                {
                    comHelper.rs485ComPortBaudrates.Remove((dataContext as COMPortHelper).COMPort);
                }
                if (comHelper.COMPorts.Contains((dataContext as COMPortHelper).COMPort))
                {
                    comHelper.COMPorts.Remove((dataContext as COMPortHelper).COMPort);
                    (dataContext as COMPortHelper).COMPortActive = false;
                }
                (dataContext as COMPortHelper).UpdateMappingSettings();
                UpdateVisibleCOMPorts(cbShowAllPorts.IsChecked.Value);
            }
        }

        /// <summary>
        /// For active ports only: a mapped port takes its row's baud rate, and an unmapped one gets
        /// a new mapping at the global rate. The indexer adds or replaces the entry. Inactive ports
        /// are left as they are.
        /// </summary>
        private void UpdateRS485COMPortMapping()
        {
            foreach (COMPortHelper portInfo in selectableCOMPorts)
            {
                if (portInfo.COMPortActive)
                {
                    if (portInfo.COMPortMappingAvailable)
                    {
                        comHelper.rs485ComPortBaudrates[portInfo.COMPort].BaudRate = portInfo.RS485BaudRate;
                    }
                    else
                    {
                        comHelper.rs485ComPortBaudrates[portInfo.COMPort] = new RS485ConnectionSettings.RS485ComPortHelper(portInfo.COMPort, comHelper.RS485Baudrate, true);
                    }
                }
            }
        }

        private void OnRS485ApplyClicked(object sender, RoutedEventArgs e)
        {
            if (!delayWorker.IsBusy)
            {
                // Mappings are written before the worker starts so the reinit reads the row baud
                // rates.
                UpdateRS485COMPortMapping();
                // RunWorkerAsync returns at once, so the second mapping pass and the visibility
                // refresh run on the UI thread while the reinit may still be in progress.
                delayWorker.RunWorkerAsync(CommunicationHelper.DeviceType.RS485);
                UpdateRS485COMPortMapping();
                UpdateVisibleCOMPorts(cbShowAllPorts.IsChecked.Value);
            }
        }

        /// <summary>
        /// RS485, Ethernet and CAN are listed only when their module is available, while SMS
        /// Ethernet is always added. The item order is the order of these blocks.
        /// </summary>
        private void AddDevices()
        {
            if (ModuleManager.Instance.isRS485ModuleAvailable())
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = Properties.Resources.str_RS485;
                cbComDevice.Items.Add(item);
            }

            if (ModuleManager.Instance.isEthernetModuleAvailable())
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = Properties.Resources.str_Ethernet;
                cbComDevice.Items.Add(item);
            }

            ComboBoxItem itemSMSEthernet = new ComboBoxItem();
            itemSMSEthernet.Content = Properties.Resources.str_SMSEthernet;
            cbComDevice.Items.Add(itemSMSEthernet);

            if (ModuleManager.Instance.isCANModuleAvailable())
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = Properties.Resources.str_CAN;
                cbComDevice.Items.Add(item);
            }
        }

        private void OncbCANBaudrateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInitialized)
                return;

            // Text that matches no case below keeps this _250k default. The cases use a dot as the
            // thousands separator, matching the item texts.
            CANConnectionSettings.CANBaudrates baudrate = CANConnectionSettings.CANBaudrates._250k;
            switch (((ComboBoxItem)cbCANBaudrates.SelectedItem).Content.ToString())
            {
                case "10.000":
                    baudrate = CANConnectionSettings.CANBaudrates._10k;
                    break;

                case "100.000":
                    baudrate = CANConnectionSettings.CANBaudrates._100k;
                    break;
                case "125.000":
                    baudrate = CANConnectionSettings.CANBaudrates._125k;
                    break;
                case "250.000":
                    baudrate = CANConnectionSettings.CANBaudrates._250k;
                    break;
                case "500.000":
                    baudrate = CANConnectionSettings.CANBaudrates._500k;
                    break;
                case "800.000":
                    baudrate = CANConnectionSettings.CANBaudrates._800k;
                    break;
                case "1.000.000":
                    baudrate = CANConnectionSettings.CANBaudrates._1000k;
                    break;
            }
            comHelper.CANBaudrate = baudrate;
        }

        /// <summary>
        /// The index order must match the item order in the combo box and the text cases above. A
        /// value with no case leaves the selection unchanged. Changing SelectedIndex raises
        /// OncbCANBaudrateChanged, which writes the same rate back.
        /// </summary>
        private void setCANBaudrateSelection(CANConnectionSettings.CANBaudrates baudrate)
        {
            switch (baudrate)
            {
                case CANConnectionSettings.CANBaudrates._10k:
                    cbCANBaudrates.SelectedIndex = 0;
                    break;
                case CANConnectionSettings.CANBaudrates._100k:
                    cbCANBaudrates.SelectedIndex = 1;
                    break;
                case CANConnectionSettings.CANBaudrates._125k:
                    cbCANBaudrates.SelectedIndex = 2;
                    break;
                case CANConnectionSettings.CANBaudrates._250k:
                    cbCANBaudrates.SelectedIndex = 3;
                    break;
                case CANConnectionSettings.CANBaudrates._500k:
                    cbCANBaudrates.SelectedIndex = 4;
                    break;
                case CANConnectionSettings.CANBaudrates._800k:
                    cbCANBaudrates.SelectedIndex = 5;
                    break;
                case CANConnectionSettings.CANBaudrates._1000k:
                    cbCANBaudrates.SelectedIndex = 6;
                    break;
            }
        }

        /// <summary>
        /// Invalid text is replaced at once by the previous port. For example, "abc", "0" or
        /// "70000" keep TargetPort, and the port may not equal AliveMulticastPort.
        /// </summary>
        private void OntbEthernetPortChanged(object sender, TextChangedEventArgs e)
        {
            comHelper.TargetPort = getPort(tbEthernetPort, comHelper.TargetPort, comHelper.AliveMulticastPort);
            tbEthernetPort.Text = comHelper.TargetPort.ToString();
        }

        private void OncbIPAddressChanged(object sender, SelectionChangedEventArgs e)
        {
            comHelper.TargetAddress = (NetworkAddress)cbIPAddress.SelectedItem;
        }

        /// <summary>
        /// Shared by the Ethernet and SMS Ethernet apply buttons; the sender's identity picks which
        /// device is reinitialized.
        /// </summary>
        private void OnEthernetApplyClicked(object sender, RoutedEventArgs e)
        {
            if (!delayWorker.IsBusy)
            {
                delayWorker.RunWorkerAsync(btnApplySMSChanges.Equals(sender) ? CommunicationHelper.DeviceType.UDP_ETHERNET : CommunicationHelper.DeviceType.ETHERNET);
            }
        }

        private void OnMCAddressChanged(object sender, RoutedEventArgs e)
        {
            // Nothing to do when the box still shows the stored address.
            if (MulticastAddressBox.IPAddress == comHelper.AliveMulticastAddress.AsIPAddress)
            {
                return;
            }

            // An invalid entry is reported and the box is reset to the stored address. That
            // address is first replaced by the fixed fallback if it is itself not a valid
            // multicast address.
            if (!NetworkUtil.IsValidMulticastAddress(MulticastAddressBox.IPAddress))
            {
                ErrorManager.Error(string.Format(Properties.Resources.str_InvalidMulticastAddress, MulticastAddressBox.IPAddress.ToString(),
                    "239.144.0.0"));
                if (!NetworkUtil.IsValidMulticastAddress(comHelper.AliveMulticastAddress.AsIPAddress))
                {
                    comHelper.AliveMulticastAddress = SmartFrame.Basic.NetworkAddress.Parse("239.144.0.0");
                }
                MulticastAddressBox.IPAddress = comHelper.AliveMulticastAddress.AsIPAddress;
                return;
            }

            // Stores a parsed NetworkAddress built from the text form of the entered address.
            comHelper.AliveMulticastAddress = SmartFrame.Basic.NetworkAddress.Parse(MulticastAddressBox.IPAddress.ToString());
        }

        /// <summary>
        /// Enter commits the address the same way as losing focus; marking it handled stops further
        /// processing of the key.
        /// </summary>
        private void OnMCAddressBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                OnMCAddressChanged(MulticastAddressBox, null);
            }
        }

        private void OnMCPortChanged(object sender, RoutedEventArgs e)
        {
            // The multicast port may not equal the UDP port, mirroring the rule in
            // OnUDPPortChanged.
            comHelper.AliveMulticastPort = getPort(tbMCEthernetPort, comHelper.AliveMulticastPort, comHelper.UDPPort);
            tbMCEthernetPort.Text = comHelper.AliveMulticastPort.ToString();
        }

        private void OnClientIDChanged(object sender, RoutedEventArgs e)
        {
            // The text is read as hexadecimal, passed through Unit.SN2ID with the SF client type,
            // and written back in eight-digit hex, so the box shows the value actually stored.
            uint snid = Convert.ToUInt32(SmartFrame.Generic.TypeConverters.HexTypeConverter.Instance.ConvertBack(tbAliveClient.Text, typeof(uint), null, CultureInfo.InvariantCulture));
            comHelper.AliveClientID = Unit.SN2ID(snid, Unit.ClientIDTypes.SF);
            tbAliveClient.Text = comHelper.AliveClientID.ToString("X8");
        }

        private void OnUDPIPAddressChanged(object sender, SelectionChangedEventArgs e)
        {
            comHelper.UDPAddress = (NetworkAddress)cbAliveIPAddress.SelectedItem;
        }

        private void OnUDPPortChanged(object sender, RoutedEventArgs e)
        {
            // The UDP port may not equal the multicast port, mirroring the rule in
            // OnMCPortChanged.
            comHelper.UDPPort = getPort(tbAlivePort, comHelper.UDPPort, comHelper.AliveMulticastPort);
            tbAlivePort.Text = comHelper.UDPPort.ToString();
        }

        /// <summary>
        /// Runs on a worker thread, so both button changes go through Dispatcher.Invoke. A missing
        /// argument falls back to ETHERNET. The one-second sleep after reinitDevice keeps the wait
        /// text visible a little longer. If reinitDevice throws, the BackgroundWorker captures the
        /// exception and the restoring call below does not run.
        /// </summary>
        private void delayWorker_doWork(object sender, DoWorkEventArgs e)
        {
            CommunicationHelper.DeviceType devType = (CommunicationHelper.DeviceType)(e?.Argument ?? CommunicationHelper.DeviceType.ETHERNET);
            Dispatcher.Invoke(new Action(() =>
            {
                handleApplyButton(true, devType);
            }));
            comHelper.reinitDevice(devType);
            Thread.Sleep(1000);
            Dispatcher.Invoke(new Action(() =>
            {
                handleApplyButton(false, devType);
            }));
        }

        /// <summary>
        /// CAN and UNDEFINED have no apply button here and fall through unchanged.
        /// </summary>
        private void handleApplyButton(bool plsWait, CommunicationHelper.DeviceType type)
        {
            string content = Properties.Resources.str_ApplyChanges;
            if (plsWait) { content = Properties.Resources.str_PleaseWait; }

            switch (type)
            {
                case CommunicationHelper.DeviceType.ETHERNET:
                    btnApplyChanges.IsEnabled = !plsWait;
                    btnApplyChanges.Content = content;
                    break;
                case CommunicationHelper.DeviceType.RS485:
                    btnApplyRS485Changes.IsEnabled = !plsWait;
                    btnApplyRS485Changes.Content = content;
                    break;
                case CommunicationHelper.DeviceType.UDP_ETHERNET:
                    btnApplySMSChanges.IsEnabled = !plsWait;
                    btnApplySMSChanges.Content = content;
                    break;
            }
        }

        /// <summary>
        /// Accepts parsed text in 1..65535 that differs from notAllowed; otherwise it returns
        /// defValue, nudged up by one when it equals notAllowed. For example, text "502" returns
        /// 502, while text "x" with defValue 5000 and notAllowed 5000 returns 5001.
        /// </summary>
        private uint getPort(System.Windows.Controls.TextBox tb, uint defValue, uint notAllowed)
        {
            string str = tb.Text;
            int port = 0;
            if (int.TryParse(str, out port) && port != notAllowed && port > 0 && port <= 65535)
            {
                return (uint)port;
            }
            else if (defValue == notAllowed)
            {
                defValue++;
            }
            return defValue;
        }

        /// <summary>
        /// Row model for one COM port. Active state and mapping existence are read live from the
        /// shared helper; only the baud rate and the visibility flags are stored in the row.
        /// </summary>
        public class COMPortHelper : INotifyPropertyChangedImpl
        {
            private CommunicationHelper comHelper = null;

            private Visibility itemcollapsed = Visibility.Visible;
            private Visibility addmappingpossible = Visibility.Visible;
            private RS485ConnectionSettings.RS485Baudrates rs485baudrate = RS485ConnectionSettings.RS485Baudrates._115200;
            private Visibility mappingedit = Visibility.Hidden;

            /// <summary>
            /// comHelper must be assigned before COMPortMappingAvailable is read, since that
            /// property queries it. A mapped port starts with its mapped baud rate, and any other
            /// port starts with the global RS485 rate.
            /// </summary>
            public COMPortHelper(string PortName, CommunicationHelper comHelper)
            {
                COMPort = PortName;
                this.comHelper = comHelper;
                if (COMPortMappingAvailable)
                {
                    rs485baudrate = comHelper.rs485ComPortBaudrates[COMPort].BaudRate;
                    UpdateMappingSettings();
                }
                else
                {
                    rs485baudrate = comHelper.RS485Baudrate;
                    UpdateMappingSettings();
                }
            }

            public string COMPort { get; private set; }

            public Visibility ItemCollapsed
            {
                get { return itemcollapsed; }
                set
                {
                    itemcollapsed = value;
                    NotifyPropertyChanged("ItemCollapsed");
                }
            }

            /// <summary>
            /// The setter only raises a change notification so bindings re-read the getter; the
            /// assigned value is discarded.
            /// </summary>
            public bool COMPortActive
            {
                get { return (comHelper.COMPorts.Contains(COMPort)); }
                set { NotifyPropertyChanged("COMPortActive"); }
            }

            public RS485ConnectionSettings.RS485Baudrates RS485BaudRate
            {
                get { return rs485baudrate; }
                set
                {
                    rs485baudrate = value;
                    NotifyPropertyChanged("RS485BaudRate");
                }
            }

            public bool COMPortMappingAvailable
            {
                get { return (comHelper.rs485ComPortBaudrates.ContainsKey(COMPort)); }
            }

            /// <summary>
            /// Keeps the two visibility flags opposite: a mapped port shows the edit controls and
            /// hides the add option, and an unmapped port does the reverse.
            /// </summary>
            public void UpdateMappingSettings()
            {
                if (COMPortMappingAvailable)
                {
                    MappingEdit = Visibility.Visible;
                    AddMappingPossible = Visibility.Hidden;
                }
                else
                {
                    MappingEdit = Visibility.Hidden;
                    AddMappingPossible = Visibility.Visible;
                }
            }

            public Visibility MappingEdit
            {
                get { return mappingedit; }
                set
                {
                    mappingedit = value;
                    NotifyPropertyChanged("MappingEdit");
                }
            }

            public Visibility AddMappingPossible
            {
                get { return addmappingpossible; }
                set
                {
                    addmappingpossible = value;
                    NotifyPropertyChanged("AddMappingPossible");
                }
            }
        }
    }
}
