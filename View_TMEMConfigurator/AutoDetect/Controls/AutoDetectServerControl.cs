/*
 * Edits a list of ServerEntry items and checks whether they answer on the network. Check sets
 * IsCheckInProgress, starts a probe for every entry, awaits them together and then clears the
 * flag. A tisf entry is checked through its SubServer list; other types are pinged. Add appends a
 * tisf entry, Remove drops the last entry, and Apply only raises the bubbling ApplyServer event.
 * SupportedUnitTypes is a static list, and UpdateSupportedUnitTypes adds HubError to it or removes
 * HubError from it according to Master.useComHUB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

using Res = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    public partial class AutoDetectServerControl : UserControl
    {
        /// <summary>
        /// Static and shared by every instance; UpdateSupportedUnitTypes changes it in place.
        /// </summary>
        public static List<UnitType> SupportedUnitTypes = new List<UnitType>
        {
            UnitType.HubError,
            UnitType.tisf,
            UnitType.tisf_100,
            UnitType.tisf_005_014_029,
            UnitType.rsb3py_x,
        };

        public static void UpdateSupportedUnitTypes(View_TMEMConfigurator Master)
        {
            // Remove does nothing when HubError is absent, and Add runs only when HubError is
            // missing, so this method never adds a second HubError.
            if (!Master.useComHUB)
            {
                SupportedUnitTypes.Remove(UnitType.HubError);
            }
            else if (!SupportedUnitTypes.Contains(UnitType.HubError))
            {
                SupportedUnitTypes.Add(UnitType.HubError);
            }
        }

        public static readonly DependencyProperty ServerEntriesProperty = DependencyProperty.Register(nameof(ServerEntries), typeof(ObservableList<ServerEntry>), typeof(AutoDetectServerControl), new PropertyMetadata(null));
        public ObservableList<ServerEntry> ServerEntries { get => (ObservableList<ServerEntry>)GetValue(ServerEntriesProperty); set => SetValue(ServerEntriesProperty, value); }

        public static readonly DependencyProperty IsCheckInProgressProperty = DependencyProperty.Register(nameof(IsCheckInProgress), typeof(bool), typeof(AutoDetectServerControl), new PropertyMetadata(false));
        public bool IsCheckInProgress { get => (bool)GetValue(IsCheckInProgressProperty); set => SetValue(IsCheckInProgressProperty, value); }

        public static readonly RoutedEvent ApplyServerEvent = EventManager.RegisterRoutedEvent(nameof(ApplyServer), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoDetectServerControl));
        public event RoutedEventHandler ApplyServer { add { AddHandler(ApplyServerEvent, value); } remove { RemoveHandler(ApplyServerEvent, value); } }
        
        public AutoDetectServerControl()
        {
            InitializeComponent();
        }

        // [ADD] check all servers in server entry
        private async void OnCheckClicked(object sender, RoutedEventArgs e)
        {
            if (ServerEntries == null)
            {
                return;
            }

            // Stays true from before the first probe until all probes have finished.
            IsCheckInProgress = true;

            await checkServerAsync(ServerEntries);

            IsCheckInProgress = false;
        }

        // [ADD] create new server entry
        private void OnAddClicked(object sender, RoutedEventArgs e)
        {
            if (ServerEntries == null)
            {
                return;
            }

            // New entries start as tisf with no settings; the ServerEntry constructor then derives
            // the port and the sub-servers from that type.
            ServerEntries.Add(new ServerEntry(UnitType.tisf, null));
        }

        // [ADD] check
        private static async Task checkServerAsync(IEnumerable<ServerEntry> serverEntries)
        {
            // Collects one task per entry and awaits them all together with Task.WhenAll.
            var taskList = new List<Task>();
            foreach (ServerEntry entry in serverEntries)
            {
                // A tisf entry passes its SubServer list, which resolves to this same overload, so
                // its children are probed instead of the entry itself.
                if (entry.UnitType == UnitType.tisf)
                {
                    taskList.Add(checkServerAsync(entry.SubServer));
                }
                else
                {
                    taskList.Add(checkServerAsync(entry));
                }
            }

            await Task.WhenAll(taskList);
        }

        private static async Task checkServerAsync(ServerEntry entry)
        {
            // Null and inactive entries are skipped and keep their previous IsReachable.
            if (!(entry?.IsActive ?? false))
            {
                return;
            }

            // Marked Indeterminate first; ProxyHost and unlisted types return without setting it
            // again, so they stay Indeterminate.
            entry.IsReachable = SmartFrame.WPF.Controls.FlagStateControl.FlagStates.Indeterminate;
            try
            {
                switch (entry.UnitType)
                {
                    case UnitType.tisf: // tcp - client
                        using (TcpClient client = new TcpClient())
                        {
                            // A completed connect sets True; a refused or failed connect throws
                            // and ends as False in the catch block.
                            await client.ConnectAsync(entry.Address.Addr, entry.Port);
                            entry.IsReachable = SmartFrame.WPF.Controls.FlagStateControl.FlagStates.True;
                            client.Close();
                            return;
                        }
                    case UnitType.tisf_100:
                    case UnitType.HubError:
                    case UnitType.tisf_005_014_029:
                    case UnitType.rsb3py_x: // ping check
                        using (Ping ping = new Ping())
                        {
                            // Waits up to 300 ms; any status other than Success, or a null reply,
                            // gives False.
                            PingReply reply = ping.Send(entry.Address.AsIPAddress, 300);
                            entry.IsReachable = reply?.Status == IPStatus.Success ?
                                SmartFrame.WPF.Controls.FlagStateControl.FlagStates.True :
                                SmartFrame.WPF.Controls.FlagStateControl.FlagStates.False;
                        }
                        return;
                    case UnitType.ProxyHost:
                        return;
                    default:
                        return; // nothing to do
                }
            }
            catch
            {
                // Any exception, including one caused by a bad or missing address, marks the entry
                // unreachable.
                entry.IsReachable = SmartFrame.WPF.Controls.FlagStateControl.FlagStates.False;
            }
        }

        private void OnRemoveClicked(object sender, RoutedEventArgs e)
        {
            // Removes only the last entry; on an empty list there is nothing to remove.
            ServerEntry entry = ServerEntries.LastOrDefault();
            if (entry != null)
            {
                ServerEntries.Remove(entry);
            }
        }

        private void OnApplyClicked(object sender, RoutedEventArgs e)
        {
            // Does no work itself; the bubbling ApplyServerEvent leaves applying the servers to a
            // parent handler.
            RaiseEvent(new RoutedEventArgs(ApplyServerEvent, this));
        }
    }
}
