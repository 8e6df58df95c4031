/*
 * Edits a network address in a text box and exposes it, with a port, state flags and enable flags,
 * as dependency properties. Typing calls OnNetworkAddressChanged, which resets State to NORMAL and
 * starts a shared Delayer. The Delayer's callback is queued on the dispatcher, where the text is
 * parsed into a new NetworkAddress, State is set from it, and the NetworkAddress property is
 * assigned. Setting the property from code or from this path runs OnNetworkAddressPropertyChanged,
 * which writes the address back into tbFirst and raises the bubbling NetworkAddressChanged event.
 * Port only raises PortChanged and has no text box sync in this file.
 */
using SmartFrame.Basic;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls;

public partial class NetworkAddressBox : UserControl
{
    #region NetworkAddress
    /// <summary>
    /// Defaults to NetworkAddress.None, and any change runs OnNetworkAddressPropertyChanged to
    /// refresh the text box and raise NetworkAddressChanged.
    /// </summary>
    public static readonly DependencyProperty NetworkAddressProperty =
        DependencyProperty.Register(
            "NetworkAddress",
            typeof(NetworkAddress),
            typeof(NetworkAddressBox),
            new PropertyMetadata(NetworkAddress.None, new PropertyChangedCallback(OnNetworkAddressPropertyChanged)));

    public NetworkAddress NetworkAddress
    {
        get
        {
            return (NetworkAddress)GetValue(NetworkAddressProperty);
        }
        set
        {
            SetValue(NetworkAddressProperty, value);
        }
    }

    #endregion //NetworkAddress
    #region Port
    /// <summary>
    /// A change raises PortChanged, and nothing here validates the value or sets PortState.
    /// </summary>
    public static readonly DependencyProperty PortProperty =
        DependencyProperty.Register(
            "Port",
            typeof(ushort),
            typeof(NetworkAddressBox),
            new PropertyMetadata((ushort)0, new PropertyChangedCallback(OnPortPropertyChanged)));

    public ushort Port
    {
        get
        {
            return (ushort)GetValue(PortProperty);
        }
        set
        {
            SetValue(PortProperty, value);
        }
    }

    #endregion // Port
    #region State
    /// <summary>
    /// Has no change callback; UpdateState and OnNetworkAddressChanged are the only code here that
    /// writes it.
    /// </summary>
    public static readonly DependencyProperty StateProperty =
        DependencyProperty.Register(
            "State",
            typeof(IPAddressState),
            typeof(NetworkAddressBox),
            new PropertyMetadata(IPAddressState.NORMAL));

    public IPAddressState State
    {
        get
        {
            return (IPAddressState)GetValue(StateProperty);
        }
        set
        {
            SetValue(StateProperty, value);
        }
    }
    #endregion // State

    #region PortState
    /// <summary>
    /// Nothing in this file assigns PortState, so it keeps NORMAL unless set from outside.
    /// </summary>
    public static readonly DependencyProperty PortStateProperty =
        DependencyProperty.Register(
            "PortState",
            typeof(IPAddressState),
            typeof(NetworkAddressBox),
            new PropertyMetadata(IPAddressState.NORMAL));

    public IPAddressState PortState
    {
        get
        {
            return (IPAddressState)GetValue(PortStateProperty);
        }
        set
        {
            SetValue(PortStateProperty, value);
        }
    }
    #endregion // PortState

    #region IsNetworkAddressEnabled
    public static readonly DependencyProperty IsNetworkAddressEnabledProperty =
        DependencyProperty.Register(
            "IsNetworkAddressEnabled",
            typeof(bool),
            typeof(NetworkAddressBox),
            new PropertyMetadata(true));

    public bool IsNetworkAddressEnabled
    {
        get
        {
            return (bool)GetValue(IsNetworkAddressEnabledProperty);
        }
        set
        {
            SetValue(IsNetworkAddressEnabledProperty, value);
        }
    }
    #endregion //IsNetworkAddressEnabled
    #region IsPortEnabled
    public static readonly DependencyProperty IsPortEnabledProperty =
        DependencyProperty.Register(
            "IsPortEnabled",
            typeof(bool),
            typeof(NetworkAddressBox),
            new PropertyMetadata(true));

    public bool IsPortEnabled
    {
        get
        {
            return (bool)GetValue(IsPortEnabledProperty);
        }
        set
        {
            SetValue(IsPortEnabledProperty, value);
        }
    }
    #endregion //IsPortEnabled
    #region ShowPort
    public static readonly DependencyProperty ShowPortProperty =
        DependencyProperty.Register(
            "ShowPort",
            typeof(bool),
            typeof(NetworkAddressBox),
            new PropertyMetadata(false));

    public bool ShowPort
    {
        get
        {
            return (bool)GetValue(ShowPortProperty);
        }
        set
        {
            SetValue(ShowPortProperty, value);
        }
    }
    #endregion //ShowPort



    /// <summary>
    /// Bubbles, so handlers on any ancestor element can observe address changes from this control.
    /// </summary>
    public static readonly RoutedEvent NetworkAddressChangedEvent =
            EventManager.RegisterRoutedEvent("NetworkAddressChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(NetworkAddressBox));

    public static readonly RoutedEvent PortChangedEvent =
        EventManager.RegisterRoutedEvent("PortChanged",
        RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(NetworkAddressBox));

    public event RoutedEventHandler NetworkAddressChanged
    {
        add => AddHandler(NetworkAddressChangedEvent, value);
        remove => RemoveHandler(NetworkAddressChangedEvent, value);
    }//event

    public event RoutedEventHandler PortChanged
    {
        add => AddHandler(PortChangedEvent, value);
        remove => RemoveHandler(PortChangedEvent, value);
    }//event	

    void RaiseNetworkAddressChangedEvent()
    {
        RaiseEvent(new RoutedEventArgs(NetworkAddressChangedEvent));
    }
    void RaisePortChangedEvent()
    {
        RaiseEvent(new RoutedEventArgs(PortChangedEvent));
    }


    public NetworkAddressBox()
    {
        InitializeComponent();

        // WPF does not call a property-changed callback for a default value, so the text box is
        // filled here from the initial NetworkAddress.None.
        SetTextBoxes(NetworkAddress);
    }
    private void SetTextBoxes(NetworkAddress address)
    {
        // A null address, for example one bound from a view model, is shown as NetworkAddress.None
        // instead of failing on Addr.
        if (address == null)
            address = NetworkAddress.None;
        tbFirst.Text = address.Addr;
    }

    Delayer? delayer = null;
    private void OnNetworkAddressChanged(object sender, TextChangedEventArgs e)
    {
        TextBox tb = sender as TextBox;
        string newValue = tb.Text;

        // Returns early when the current address already equals the typed text, such as when
        // tbFirst was just filled by SetTextBoxes. That keeps the write-back from starting another
        // delayed update.
        if ((NetworkAddress ?? NetworkAddress.None).Equals(newValue))
            return;

        // Clears any earlier error while the user is still typing. The real state is decided only
        // after the delay.
        State = IPAddressState.NORMAL;

        // The Delayer is created once and keeps this first text box and a 1000 value. Later
        // keystrokes only call Start on the same instance.
        if ( delayer == null )
            delayer = new Delayer(1000, tb, (object o)  => 
                                            {
                                                // BeginInvoke queues the work on this control's
                                                // dispatcher thread, where the text box and the
                                                // dependency properties can be accessed.
                                                Dispatcher.BeginInvoke(() =>
                                                {
                                                    OnNetworkAddressChangedDelayedInvoked(o);
                                                });
                                            });
        delayer.Start();
    }//event	
    private void OnNetworkAddressChangedDelayedInvoked(object sender)
    {
        TextBox tb = sender as TextBox;
        // The Delayer passes its stored object, so a non-TextBox value ends the update here.
        if ( tb == null )
            return;
        
        string newValue = tb.Text;
        // The text is checked again because it may have changed back to the current address since
        // the Delayer started.
        if (!(NetworkAddress ?? NetworkAddress.None).Equals(newValue))
        {
            NetworkAddress newAddress = new NetworkAddress(newValue);
            // State is set before NetworkAddress so that NetworkAddressChanged handlers already
            // see the new State.
            UpdateState(newAddress);
            NetworkAddress = newAddress;
        }//if
    }//event	
    private void UpdateState(NetworkAddress newAddress)
    {
        // The None address counts as an error, as does any address whose IsValid returns false.
        // Only a valid, non-None address gives NORMAL.
        if (newAddress == NetworkAddress.None)
            State = IPAddressState.ERROR;
        else if (newAddress.IsValid())
            State = IPAddressState.NORMAL;
        else
            State = IPAddressState.ERROR;
    }

    private static void OnNetworkAddressPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        NetworkAddressBox input = (NetworkAddressBox)source;

        input.SetTextBoxes((NetworkAddress)e.NewValue);
        // The event is raised for every change, including ones made by typing, after the text box
        // has been refreshed.
        input.RaiseNetworkAddressChangedEvent();
    }//method	
    private static void OnPortPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        (source as NetworkAddressBox)?.RaisePortChangedEvent();
    }//method	

}//class
