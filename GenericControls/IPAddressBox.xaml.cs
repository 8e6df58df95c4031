/*
 * Edits an address as four separate byte text boxes and keeps them in step with the IPAddress
 * dependency property. Typing in a box goes through OnIPByteChanged and SetIPAddress, which build
 * a new address with that byte replaced. Assigning IPAddress, whether from typing or from a
 * binding, triggers OnIPAddressPropertyChanged, which rewrites all four boxes and raises the
 * bubbling IPAddressChanged event. State reports whether the typed input is usable, and Port only
 * raises PortChanged when it changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;

namespace SmartFrame.WPF.Controls;

public partial class IPAddressBox : UserControl
{
    /// <summary>
    /// Defaults to IPAddress.None, the all-ones broadcast address, so each box shows 255 until a
    /// value is assigned.
    /// </summary>
    public static readonly DependencyProperty IPAddressProperty = DependencyProperty.Register("IPAddress", typeof(IPAddress), typeof(IPAddressBox), new(IPAddress.None, OnIPAddressPropertyChanged));
    public IPAddress IPAddress {get => (IPAddress)GetValue(IPAddressProperty);set { SetValue(IPAddressProperty, value);}}

    public static readonly DependencyProperty PortProperty = DependencyProperty.Register("Port", typeof(ushort), typeof(IPAddressBox), new(default(ushort),OnPortPropertyChanged));
    public ushort Port {get => (ushort)GetValue(PortProperty);set { SetValue(PortProperty, value);}}

    /// <summary>
    /// Set by SetIPAddress: ERROR when a byte box is emptied, and back to NORMAL when a valid byte
    /// is entered.
    /// </summary>
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(IPAddressState), typeof(IPAddressBox), new (IPAddressState.NORMAL));
    public IPAddressState State { get => (IPAddressState)GetValue(StateProperty); set { SetValue(StateProperty,value);}}

    public static readonly DependencyProperty PortStateProperty = DependencyProperty.Register("PortState", typeof(IPAddressState), typeof(IPAddressBox), new(IPAddressState.NORMAL));
    public IPAddressState PortState { get=> (IPAddressState)GetValue(PortStateProperty); set {SetValue(PortStateProperty, value);}}

    public static readonly DependencyProperty IsIPAddressEnabledProperty = DependencyProperty.Register("IsIPAddressEnabled", typeof(bool), typeof(IPAddressBox), new(true));
    public bool IsIPAddressEnabled {get=>(bool)GetValue(IsIPAddressEnabledProperty); set {SetValue(IsIPAddressEnabledProperty, value);}}

    public static readonly DependencyProperty ShowPortProperty = DependencyProperty.Register("ShowPort", typeof(bool), typeof(IPAddressBox), new(false));
    public bool ShowPort {get=>(bool)GetValue(ShowPortProperty); set { SetValue(ShowPortProperty, value);}}

    public static readonly RoutedEvent IPAddressChangedEvent = EventManager.RegisterRoutedEvent("IPAddressChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IPAddressBox));
    public event RoutedEventHandler IPAddressChanged { add{AddHandler(IPAddressChangedEvent, value);} remove{RemoveHandler(IPAddressChangedEvent, value);}}

    public static readonly RoutedEvent PortChangedEvent = EventManager.RegisterRoutedEvent("PortChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IPAddressBox));
    public event RoutedEventHandler PortChanged { add{AddHandler(PortChangedEvent,value);}remove{RemoveHandler(PortChangedEvent,value);}}

    public IPAddressBox()
    {
        InitializeComponent();
        // The default value of a dependency property does not fire its changed callback, so the
        // boxes are filled here from the default address.
        SetTextBoxes(IPAddress);
    }

    static void OnIPAddressPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        IPAddressBox ipb = (IPAddressBox)source;
        ipb.SetTextBoxes((IPAddress)e.NewValue);
        ipb.RaiseIPAddressChangedEvent();
    }

    static void OnPortPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
        IPAddressBox ipb = (IPAddressBox)source;
        ipb.RaisePortChangedEvent();
    }

    void RaiseIPAddressChangedEvent()
    {
        RoutedEventArgs args = new RoutedEventArgs(IPAddressChangedEvent);
        RaiseEvent(args);
    }

    void RaisePortChangedEvent()
    {
        RoutedEventArgs args = new RoutedEventArgs(PortChangedEvent);
        RaiseEvent(args);
    }

    void SetTextBoxes(IPAddress address)
    {
        // A null address is shown as IPAddress.None rather than leaving the boxes blank.
        if (address == null) address = IPAddress.None;
        byte[]? bytes = address.GetAddressBytes();
        // Only the first four bytes are written; an address with fewer bytes leaves the boxes
        // untouched.
        if(bytes == null || bytes.Length < 4) return;
        tbFirst.Text = bytes[0].ToString();
        tbSecond.Text = bytes[1].ToString();
        tbThird.Text = bytes[2].ToString();
        tbFourth.Text = bytes[3].ToString();
    }

    void OnIPByteChanged(object sender, TextChangedEventArgs e)
    {
        TextBox tb = sender as TextBox;
        // The box's Tag is read as the index of the address byte it edits.
        int value = Convert.ToInt32(tb.Tag);
        // A result of -1 means the text is not a byte, so the box gets the current byte back; for
        // example, typing 300 over 192 restores 192. An empty box (-2) stays empty and State shows
        // ERROR.
        if (SetIPAddress(value,tb.Text) == -1)
        {
            tb.Text = GetIPAddressByteAt(value).ToString();
        }
    }

    int SetIPAddress(int index, string newValue)
    {
        // A null IPAddress is treated as IPAddress.None.
        byte[]? bytes = (IPAddress ?? IPAddress.None).GetAddressBytes();
        if (bytes == null || bytes.Length < 4) return -1;
        int newByte = -1;
        if (int.TryParse(newValue, out newByte))
        {
            // Parsed values outside 0..255, such as -5 or 256, return -1 without changing State.
            if (newByte >= 0 && newByte <= 255)
            {
                State = IPAddressState.NORMAL;
                bytes[index] = (byte)newByte;
                // Assigning the property runs OnIPAddressPropertyChanged, which rewrites every box
                // and raises IPAddressChanged.
                IPAddress = new IPAddress(bytes);
                return newByte;
            }
            return -1;
        }
        else
        {
            // Only an empty string counts as unfinished input; any other unparseable text, such as
            // a letter, returns -1 and is reverted.
            if (newValue.Equals(string.Empty))
            {
                State = IPAddressState.ERROR;
                return -2;
            }                
            return -1;
        }
    }

    byte GetIPAddressByteAt(int index)
    {
        byte[]? bytes = (IPAddress ?? IPAddress.None).GetAddressBytes();
        // Falls back to 0 for an unusable address or an index above 3.
        if (bytes == null || bytes.Length < 4 || index > 3) return 0;
        else return bytes[index];
    }
}
