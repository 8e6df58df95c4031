/*
 * A WPF user control that edits the Ethernet part of a sensor's settings. Assigning DeviceSettings
 * makes those settings the DataContext for the control's bindings. When a settings change is
 * routed to OnDeviceSettingsChanged, the addresses are checked for plausibility and the result is
 * written to IsEthernetValid. Each actual change of IsEthernetValid raises the bubbling
 * IsEthernetValidChanged event, so parent elements can react to the validity state.
 */
namespace SmartFrame.Modules.View.TMConfigurator.Controls.SensorNetwork
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using SmartFrame.Basic;
    using SmartFrame.Modules.View.TMConfigurator.Settings;
    
    public partial class EthernetControlWPF : UserControl
    {
        /// <summary>
        /// Defaults to true, so the control counts as valid until a check says otherwise; the
        /// callback runs only when the value really changes.
        /// </summary>
        public static readonly DependencyProperty IsEthernetValidProperty =
            DependencyProperty.Register(
                "IsEthernetValid",
                typeof(bool),
                typeof(EthernetControlWPF),
                new UIPropertyMetadata(
                    true,
                    new PropertyChangedCallback(OnIsEthernetValidPropertyChanged)
                    )
                );

        /// <summary>
        /// Defaults to null; the change callback hands every new value, null included, to the
        /// DataContext.
        /// </summary>
        public static readonly DependencyProperty DeviceSettingsProperty =
            DependencyProperty.Register(
                "DeviceSettings",
                typeof(SpecificSensorSettings),
                typeof(EthernetControlWPF),
                new UIPropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnDeviceSettingsPropertyChanged)
                    )
                );

        /// <summary>
        /// A bubbling routed event, so handlers on ancestor elements also receive it after the
        /// control raises it.
        /// </summary>
        private static RoutedEvent IsEthernetValidChangedEvent =
            EventManager.RegisterRoutedEvent(
                "IsEthernetValidChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEvent),
                typeof(EthernetControlWPF));

        public SpecificSensorSettings DeviceSettings
        {
            get
            {
                return (SpecificSensorSettings)this.GetValue(DeviceSettingsProperty);
            }
            set
            {
                this.SetValue(DeviceSettingsProperty, value);
            }
        }

        public bool IsEthernetValid
        {
            get
            {
                return (bool)this.GetValue(IsEthernetValidProperty);
            }
            set
            {
                this.SetValue(IsEthernetValidProperty, value);
            }
        }

        public event RoutedEventHandler IsEthernetValidChanged
        {
            add
            {
                this.AddHandler(IsEthernetValidChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(IsEthernetValidChangedEvent, value);
            }
        }

        public EthernetControlWPF()
        {
            this.InitializeComponent();

            // Once the control is loaded, software-only rendering is switched on for the whole
            // HwndTarget hosting it, not just for this control.
            this.Loaded += (a, b) => 
            {
                HwndTarget hwndTarget = PresentationSource.FromVisual(this).CompositionTarget as HwndTarget;
                if (hwndTarget != null)
                {
                    hwndTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            };
        }

        private static void OnDeviceSettingsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            EthernetControlWPF control = source as EthernetControlWPF;
            if (control == null)
            {
                return;
            }

            // This rebinds the control to the new settings object, so bindings declared in markup
            // read and write its properties.
            control.DataContext = args.NewValue;
        }

        private static void OnIsEthernetValidPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            EthernetControlWPF control = source as EthernetControlWPF;
            if (control == null)
            {
                return;
            }

            // The control itself is given as the source, so handlers higher up the tree can tell
            // which instance changed.
            control.RaiseEvent(new RoutedEventArgs(EthernetControlWPF.IsEthernetValidChangedEvent, control));
        }

        private void OnDeviceSettingsChanged(object sender, RoutedEventArgs e)
        {
            // With no settings assigned, IsEthernetValid and the message text keep their previous
            // values.
            if (this.DeviceSettings == null)
            {
                return;
            }

            // check if settings are somehow plausible
            string errorMsg = string.Empty;
            // The subnet, gateway, target and device addresses are each turned into an integer and
            // cast to uint, and passed along with the server flag. The check returns the validity
            // and fills errorMsg through the ref parameter. Assigning the result may raise
            // IsEthernetValidChanged.
            this.IsEthernetValid = NetworkUtil.NetworkPlausabilityCheck(
                this.DeviceSettings.EthernetSettings.DeviceIsServer, 
                (uint)NetworkUtil.IPToInt(this.DeviceSettings.EthernetSettings.DeviceSubnet), 
                (uint)NetworkUtil.IPToInt(this.DeviceSettings.EthernetSettings.DeviceGateway),
                (uint)NetworkUtil.IPToInt(this.DeviceSettings.EthernetSettings.TargetIP),
                (uint)NetworkUtil.IPToInt(this.DeviceSettings.EthernetSettings.DeviceIP),
                ref errorMsg
                );

            // print error messages
            this.txtErrorMessages.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        this.txtErrorMessages.Text = errorMsg;
                }));

            // use red or green color
            this.txtErrorMessages.Dispatcher.Invoke(
                new Action(
                    () => 
                    {
                        // The colour is chosen after IsEthernetValid is assigned above, so it
                        // always reflects the latest check.
                        this.txtErrorMessages.Foreground = this.IsEthernetValid ? Brushes.Green : Brushes.Red;
                }));
        }
    }
}
