/*
 * Lists only the detected sensors flagged with a wrong bandwidth or wrong dBm value, through a
 * sorted and filtered CollectionViewSource over the DetectedSensors dictionary. Assigning
 * DetectedSensors rebinds the view source and its filter, and the apply and cancel handlers raise
 * bubbling routed events for an ancestor to handle.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    /// <summary>
    /// Generic handler shape for routed events whose arguments carry a detected type and a device
    /// type.
    /// </summary>
    public delegate void RoutedDeviceSelectionEventHandler<TDetected,TDevice>(object source, RoutedDeviceSelectionEventArgs<TDetected,TDevice> args);

    /// <summary>
    /// Interaction logic for DetectedVsActualValueControl.xaml
    /// </summary>
    public partial class DetectedVsActualValueControl : UserControl
    {
        #region DetectedSensors
        /// <summary>
        /// Keyed by uint; every change of this property runs
        /// OnDetectedSensorsDependencyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty DetectedSensorsProperty =
            DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, DetectedSensor>),
              typeof(DetectedVsActualValueControl), new PropertyMetadata(null, new PropertyChangedCallback(OnDetectedSensorsDependencyPropertyChanged)));
        public ObservableDictionary<uint, DetectedSensor> DetectedSensors
        {
            get { return (ObservableDictionary<uint, DetectedSensor>)GetValue(DetectedSensorsProperty); }
            set
            {
                SetValue(DetectedSensorsProperty, value);
            }
        }
        #endregion

        #region DetectedSensorsViewSource
        public static readonly DependencyProperty DetectedSensorsViewSourceProperty =
            DependencyProperty.Register("DetectedSensorsViewSource", typeof(CollectionViewSource),
              typeof(DetectedVsActualValueControl), new PropertyMetadata(null));
        public CollectionViewSource DetectedSensorsViewSource
        {
            get { return (CollectionViewSource)GetValue(DetectedSensorsViewSourceProperty); }
            set
            {
                SetValue(DetectedSensorsViewSourceProperty, value);
            }
        }
        #endregion

        public DetectedVsActualValueControl()
        {
            InitializeComponent();

            // Created once per control and sorted by EMCONSTS.SortByValueKey; its Source is set
            // later, when DetectedSensors is assigned.
            DetectedSensorsViewSource = new CollectionViewSource();
            DetectedSensorsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
        }

        /// <summary>
        /// Clears Source and detaches the filter before attaching them again, so repeated
        /// assignments never stack a second Filter handler. Assigning null leaves the view empty.
        /// </summary>
        private static void OnDetectedSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            DetectedVsActualValueControl c = source as DetectedVsActualValueControl;
            c.DetectedSensorsViewSource.Source = null;
            c.DetectedSensorsViewSource.Filter -= c.DetectedSensorsViewSource_Filter;
            if (args.NewValue != null)
            {
                c.DetectedSensorsViewSource.Source = args.NewValue;
                c.DetectedSensorsViewSource.Filter += c.DetectedSensorsViewSource_Filter;
            }
        }

        private void DetectedSensorsViewSource_Filter(object sender, FilterEventArgs e)
        {
            // The view source enumerates the dictionary, so each item is a key/value pair.
            KeyValuePair<uint, DetectedSensor> item = (KeyValuePair<uint, DetectedSensor>)e.Item;

            // Accepts an entry when its flags include WrongBandwidth or WrongDBM, whatever other
            // bits are set. For example, ErrorStates 65 (IsDead plus WrongDBM) passes, while 2
            // (WrongID alone) is filtered out.
            e.Accepted = item.Value.ErrorStates.HasFlag(DeviceErrorStates.WrongBandwidth) || item.Value.ErrorStates.HasFlag(DeviceErrorStates.WrongDBM);
        }

        #region ApplyDetectedValues
        public static RoutedEvent ApplyDetectedValuesEvent = EventManager.RegisterRoutedEvent("ApplyDetectedValues",
    RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DetectedVsActualValueControl));
        public event RoutedEventHandler ApplyDetectedValues
        {
            add { AddHandler(ApplyDetectedValuesEvent, value); }
            remove { RemoveHandler(ApplyDetectedValuesEvent, value); }
        }
        /// <summary>
        /// Raises ApplyDetectedValuesEvent with this control as source; it bubbles, so any ancestor
        /// can handle it.
        /// </summary>
        private void OnApplyDetectedValuesClicked(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(ApplyDetectedValuesEvent, this));
        }
        #endregion

        #region Cancel
        public static RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent("Cancel",
    RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DetectedVsActualValueControl));
        public event RoutedEventHandler Cancel
        {
            add { AddHandler(CancelEvent, value); }
            remove { RemoveHandler(CancelEvent, value); }
        }
        /// <summary>
        /// Same as the apply handler, but raises CancelEvent.
        /// </summary>
        private void OnCancelDetectedValuesClicked(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(CancelEvent, this));
        }
        #endregion
    }
}
