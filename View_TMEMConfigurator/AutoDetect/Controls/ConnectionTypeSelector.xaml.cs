/*
 * Modal dialog for picking one of four communication types. Create builds the window from the
 * current type and a map saying which types exist and which are usable: it hides absent types,
 * disables unusable ones and pre-checks the current one. After the dialog closes, SelectedType
 * reports which option is checked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;
    /// <summary>
    /// Interaction logic for ConnectionTypeSelector.xaml
    /// </summary>
    public partial class ConnectionTypeSelector : Window
    {
        /// <summary>
        /// A current type outside the four supported ones falls back to SMS_ETHERNET. A type whose
        /// key is missing from connections is collapsed. A present key enables its control only
        /// when its value is true.
        /// </summary>
        public static ConnectionTypeSelector Create(CommunicationType current, Dictionary<CommunicationType, bool> connections, Window Owner = null)
        {
            var sel = new ConnectionTypeSelector();
            sel.Owner = Owner;
            if (Owner != null)
            {
                sel.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            switch (current)
            {
                case CommunicationType.CAN:
                case CommunicationType.RS485:
                case CommunicationType.ETHERNET:
                case CommunicationType.SMS_ETHERNET:
                    break;
                default:
                    current = CommunicationType.SMS_ETHERNET;
                    break;
            }

            // This writes into the caller's dictionary so the preselected option is always shown
            // and enabled, even if it was absent or false. For example, current RS485 with
            // connections {CAN: true} leaves CAN and RS485 visible and enabled, while both
            // Ethernet options collapse.
            connections[current] = true;

            if (!connections.ContainsKey(CommunicationType.CAN))
            {
                sel.can.Visibility = Visibility.Collapsed;
            }
            else
            {
                sel.can.IsEnabled = connections[CommunicationType.CAN];
            }
            if (!connections.ContainsKey(CommunicationType.RS485))
            {
                sel.rs485.Visibility = Visibility.Collapsed;
            }
            else
            {
                sel.rs485.IsEnabled = connections[CommunicationType.RS485];
            }
            if (!connections.ContainsKey(CommunicationType.ETHERNET))
            {
                sel.ethernet.Visibility = Visibility.Collapsed;
            }
            else
            {
                sel.ethernet.IsEnabled = connections[CommunicationType.ETHERNET];
            }
            if (!connections.ContainsKey(CommunicationType.SMS_ETHERNET))
            {
                sel.smsethernet.Visibility = Visibility.Collapsed;
            }
            else
            {
                sel.smsethernet.IsEnabled = connections[CommunicationType.SMS_ETHERNET];
            }

            switch (current)
            {
                case CommunicationType.CAN:
                    sel.can.IsChecked = true;
                    break;
                case CommunicationType.RS485:
                    sel.rs485.IsChecked = true;
                    break;
                case CommunicationType.ETHERNET:
                    sel.ethernet.IsChecked = true;
                    break;
                case CommunicationType.SMS_ETHERNET:
                    sel.smsethernet.IsChecked = true;
                    break;
            }

            return sel;
        }

        public ConnectionTypeSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Controls are checked in the fixed order RS485, Ethernet, SMS Ethernet, CAN, and the
        /// first checked one wins. A null IsChecked counts as unchecked, and UNDEFINED is returned
        /// when nothing is checked.
        /// </summary>
        public CommunicationType SelectedType
        {
            get
            {
                if(rs485.IsChecked.HasValue && rs485.IsChecked.Value)
                {
                    return CommunicationType.RS485;
                }
                if (ethernet.IsChecked.HasValue && ethernet.IsChecked.Value)
                {
                    return CommunicationType.ETHERNET;
                }
                if (smsethernet.IsChecked.HasValue && smsethernet.IsChecked.Value)
                {
                    return CommunicationType.SMS_ETHERNET;
                }
                if (can.IsChecked.HasValue && can.IsChecked.Value)
                {
                    return CommunicationType.CAN;
                }
                return CommunicationType.UNDEFINED;
            }
        }

        /// <summary>
        /// Setting DialogResult to true closes a window opened with ShowDialog and makes that call
        /// return true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Puts the window above other windows each time it is activated.
        /// </summary>
        private void Window_Activated(object sender, System.EventArgs e)
        {
            Topmost = true;
        }
    }
}
