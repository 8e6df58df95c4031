/*
 * A WPF control that lets the user edit a bound list of server entries, append an empty entry or
 * drop the last one, and test whether each server accepts a TCP connection. The check handler
 * raises IsCheckInProgress, then CheckServerAsync starts one probe per entry and waits for all of
 * them. TMIBv2 entries are probed themselves, and their sub-servers are probed only after their
 * own connect succeeds. For VP700 entries only the sub-servers are probed, and other entries are
 * probed directly. Each probe writes its result into the entry's IsReachable flag. Apply raises a
 * bubbling routed event for an ancestor to handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls;

/// <summary>
/// Interaction logic for AutoDetectServerControl.xaml
/// </summary>
public partial class AutoDetectServerControl : UserControl
{
    /// <summary>
    /// Static and mutable, so every instance of this control shares the same list.
    /// </summary>
    public static List<UnitType> SupportedUnitTypes = new()
        { UnitType.TMEMer, UnitType.SMS, UnitType.BMMU, UnitType.TMIBv2, UnitType.VP700 };

    public static readonly DependencyProperty ServerEntriesProperty = DependencyProperty.Register(
        nameof(ServerEntries), typeof(ObservableList<ServerEntry>), typeof(AutoDetectServerControl),
        new PropertyMetadata());

    /// <summary>
    /// Defaults to false. It is true only from the start of a check until every probe has finished.
    /// </summary>
    public static readonly DependencyProperty IsCheckInProgressProperty = DependencyProperty.Register(
        nameof(IsCheckInProgress), typeof(bool), typeof(AutoDetectServerControl), new PropertyMetadata(false));

    public ObservableList<ServerEntry> ServerEntries
    {
        get => (ObservableList<ServerEntry>)GetValue(ServerEntriesProperty);
        set => SetValue(ServerEntriesProperty, value);
    }

    public bool IsCheckInProgress
    {
        get => (bool)GetValue(IsCheckInProgressProperty);
        set => SetValue(IsCheckInProgressProperty, value);
    }

    public AutoDetectServerControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Without a bound list the flag is left untouched. The flag is cleared only after the awaited
    /// checks complete, so it covers the whole parallel run.
    /// </summary>
    private async void OnCheckClicked(object sender, RoutedEventArgs e)
    {
        if(ServerEntries == null)
        {
            return;
        }

        IsCheckInProgress = true;

        await CheckServerAsync(ServerEntries);

        IsCheckInProgress = false;
    }

    private void OnAddClicked(object sender, RoutedEventArgs e)
    {
        if(ServerEntries == null)
        {
            return;
        }

        ServerEntries.Add(new ServerEntry());
    }

    /// <summary>
    /// The probes run concurrently. WhenAll finishes once the slowest one ends, and the individual
    /// probes catch their own connection errors.
    /// </summary>
    private static async Task CheckServerAsync(IEnumerable<ServerEntry> serverEntries)
    {
        var tasks = new List<Task>();
        foreach (var entry in serverEntries)
        {
            if (entry.UnitType == UnitType.TMIBv2)
            {
                tasks.Add(CheckTMIBv2ServerAsync(entry));
            }
            else
            {
                if (entry.UnitType == UnitType.VP700)
                {
                    // A VP700 entry is never connected to itself. Only its sub-servers are
                    // checked, each as a plain entry.
                    tasks.Add(CheckServerAsync(entry.SubServer));
                }
                else
                {
                    tasks.Add(CheckServerAsync(entry));
                }
            }
        }

        await Task.WhenAll(tasks);
    }
    
    /// <summary>
    /// Null or inactive entries are skipped and keep whatever IsReachable value they had before.
    /// </summary>
    private static async Task CheckServerAsync(ServerEntry entry)
    {
        if (!(entry?.IsActive ?? false))
        {
            return;
        }

        // Disabled is shown while the connect is pending. Any exception, such as a refused
        // connection or a bad address, turns it into Error.
        entry.IsReachable = FlagStateControl.FlagStates.Disabled;
        try
        {
            using var client = new TcpClient();
            await client.ConnectAsync(entry.Address.Addr, (int)entry.Port);
           
            entry.IsReachable = FlagStateControl.FlagStates.Ok;
            client.Close();
        }
        catch
        {
            entry.IsReachable = FlagStateControl.FlagStates.Error;
        }
    }

    /// <summary>
    /// Every sub-server is reset to Disabled first. If the TMIBv2 connect then fails, the
    /// sub-servers stay Disabled instead of showing results from an earlier run.
    /// </summary>
    private static async Task CheckTMIBv2ServerAsync(ServerEntry tmibServer)
    {
        if (!(tmibServer?.IsActive ?? false))
        {
            return;
        }

        tmibServer.IsReachable = FlagStateControl.FlagStates.Disabled;
        foreach (var tmem in tmibServer.SubServer)
        {
            tmem.IsReachable = FlagStateControl.FlagStates.Disabled;
        }
        try
        {
            using var tmibClient = new TcpClient();
            await tmibClient.ConnectAsync(tmibServer.Address.Addr, (int)tmibServer.Port);

            tmibServer.IsReachable = FlagStateControl.FlagStates.Ok;

            // The sub-servers are checked while the TMIBv2 connection is still open.
            await CheckServerAsync(tmibServer.SubServer);
            
            tmibClient.Close();
        }
        catch
        {
            tmibServer.IsReachable = FlagStateControl.FlagStates.Error;
        }
    }

    /// <summary>
    /// Removes only the last entry. An empty list is left as it is.
    /// </summary>
    private void OnRemoveClicked(object sender, RoutedEventArgs e)
    {
        if(ServerEntries == null)
        {
            return;
        }

        var entry = ServerEntries.LastOrDefault();
        if(entry != null)
        {
            ServerEntries.Remove(entry);
        }
    }

    /// <summary>
    /// Bubbles, so any ancestor element can subscribe without a reference to this control.
    /// </summary>
    public static readonly RoutedEvent ApplyServerEvent = EventManager.RegisterRoutedEvent(
        nameof(ApplyServer), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoDetectServerControl));

    public event RoutedEventHandler ApplyServer
    {
        add => AddHandler(ApplyServerEvent, value);
        remove => RemoveHandler(ApplyServerEvent, value);
    }

    private void OnApplyClicked(object sender, RoutedEventArgs e)
    {
        RaiseEvent(new RoutedEventArgs(ApplyServerEvent, this));
    }
}
