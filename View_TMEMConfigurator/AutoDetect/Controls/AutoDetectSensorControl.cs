/*
 * Shows one auto-detected sensor and lets the user match it to an entry of the Sensors dictionary.
 * Changes to DetectedSensor or Sensors, and Key or AssignedSensorKey notifications from the
 * detected sensor, all lead to UpdateSelection, which picks the matching entry. Every selection
 * change then bubbles a Selection routed event carrying the detected sensor and the chosen
 * settings. The isUpdatingSelection flag tells reselection done in code apart from user changes,
 * and only user changes set IsManualSelection. A right-click on a sensor flagged with DuplicateBus
 * opens a chooser for the connection type to use. Unloading clears both properties, which drops
 * the subscription to the sensor's PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;

using Res = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    using CommunicationType = SmartFrame.App.Forms.Connection.CommunicationType;
    using SmartFrame.Modules.View.TMEMConfigurator.Helper;
    public partial class AutoDetectSensorControl : UserControl
    {
       /// <summary>
       /// Setting a new DetectedSensor moves the PropertyChanged subscription from the old instance
       /// to the new one and then reselects; null is accepted on either side.
       /// </summary>
       public static readonly DependencyProperty DetectedSensorProperty = DependencyProperty.Register(nameof(DetectedSensor), typeof(DetectedSensor), typeof(AutoDetectSensorControl), 
            new PropertyMetadata(null, new PropertyChangedCallback(OnDetectedSensorDependencyPropertyChanged)));
        public DetectedSensor DetectedSensor { get => (DetectedSensor)GetValue(DetectedSensorProperty); set => SetValue(DetectedSensorProperty, value); }

        /// <summary>
        /// Only replacing the whole dictionary triggers a reselection; adding to or removing from
        /// the same dictionary does not reach this callback.
        /// </summary>
        public static readonly DependencyProperty SensorsProperty = DependencyProperty.Register(nameof(Sensors), typeof(ObservableDictionary<int, SensorSettings>), typeof(AutoDetectSensorControl), 
            new PropertyMetadata(null, new PropertyChangedCallback(OnSensorsDependencyPropertyChanged)));
        public ObservableDictionary<int, SensorSettings> Sensors { get => (ObservableDictionary<int, SensorSettings>)GetValue(SensorsProperty); set => SetValue(SensorsProperty, value); }
        
        /// <summary>
        /// Defaults to a pair with key 0 and a null value, so RaiseSelectionEvent sends a null
        /// device until a real entry is selected.
        /// </summary>
        public static readonly DependencyProperty SelectedSensorProperty = DependencyProperty.Register(nameof(SelectedSensor), typeof(KeyValuePair<int, SensorSettings>), typeof(AutoDetectSensorControl), new PropertyMetadata(default(KeyValuePair<int, SensorSettings>)));
        public KeyValuePair<int, SensorSettings> SelectedSensor { get => (KeyValuePair<int, SensorSettings>)GetValue(SelectedSensorProperty); set => SetValue(SelectedSensorProperty, value); }
        
        /// <summary>
        /// Bubbles, so one parent handler can receive Selection from every sensor row; the args
        /// carry DetectedSensor and the settings of SelectedSensor.
        /// </summary>
        public static readonly RoutedEvent SelectionEvent = EventManager.RegisterRoutedEvent(nameof(Selection), RoutingStrategy.Bubble, typeof(RoutedDeviceSelectionEventHandler<DetectedSensor, SensorSettings>), typeof(AutoDetectSensorControl));
        public event RoutedDeviceSelectionEventHandler<DetectedSensor, SensorSettings> Selection { add { AddHandler(SelectionEvent, value); } remove { RemoveHandler(SelectionEvent, value); } }
        
        public static readonly DependencyProperty IsNestedInTMIBProperty = DependencyProperty.Register(nameof(IsNestedInTMIB), typeof(bool), typeof(AutoDetectSensorControl), new PropertyMetadata(false));
        public bool IsNestedInTMIB { get => (bool)GetValue(IsNestedInTMIBProperty); set => SetValue(IsNestedInTMIBProperty, value); }

        /// <summary>
        /// Defaults to true; when false, OnUseForPlanningChecked unlinks an unplanned sensor from
        /// its existing key.
        /// </summary>
        public static readonly DependencyProperty AllowCreateDevicesProperty = DependencyProperty.Register(nameof(AllowCreateDevices), typeof(bool), typeof(AutoDetectSensorControl), new PropertyMetadata(true));
        public bool AllowCreateDevices { get => (bool)GetValue(AllowCreateDevicesProperty); set => SetValue(AllowCreateDevicesProperty, value); }

        public AutoDetectSensorControl()
        {
            InitializeComponent();
        }

        private static void OnDetectedSensorDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            AutoDetectSensorControl sensorControl = source as AutoDetectSensorControl;
            if (args.OldValue != null)
            {
                DetectedSensor oldValue = args.OldValue as DetectedSensor;
                oldValue.PropertyChanged -= sensorControl.DetectedSensor_PropertyChanged;
            }
            if (args.NewValue != null)
            {
                DetectedSensor newValue = args.NewValue as DetectedSensor;
                newValue.PropertyChanged += sensorControl.DetectedSensor_PropertyChanged;
            }

            // Runs even when the new value is null; UpdateSelection then returns at once.
            sensorControl.UpdateSelection();
        }

        private static void OnSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            AutoDetectSensorControl sensorControl = source as AutoDetectSensorControl;
            sensorControl.UpdateSelection();
        }

        void DetectedSensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes reported for Key or AssignedSensorKey can alter the match, so
            // notifications for other properties are ignored.
            if (e.IsProperty("Key", "AssignedSensorKey"))
            {
                // Queued on the control's dispatcher instead of called directly, so the combo box
                // and the dependency properties are touched on the UI thread and after the sender
                // has finished its change.
                Dispatcher.BeginInvoke(new Action(() => UpdateSelection()));
            }
        }

        /// <summary>
        /// A non-empty RemovedItems means the selection moved away from an earlier item, which is
        /// marked as manual; the first selection removes nothing and leaves the flag alone, and so
        /// does a reselection made by UpdateSelection.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0 && !isUpdatingSelection)
            {
                DetectedSensor.IsManualSelection = true;
            }

            // Raised for every change, including those caused by UpdateSelection, so listeners
            // also see reselections made in code.
            RaiseSelectionEvent();
        }

        void RaiseSelectionEvent()
        {
            // A key of -1 is sent as a null device; any other key sends its SensorSettings.
            SensorSettings sensorSettings = SelectedSensor.Key != -1 ? SelectedSensor.Value : null;
            RoutedDeviceSelectionEventArgs<DetectedSensor, SensorSettings> args = new RoutedDeviceSelectionEventArgs<DetectedSensor, SensorSettings>(SelectionEvent, this, DetectedSensor, sensorSettings);
            RaiseEvent(args);
        }

        void UpdateSelection()
        {
            // Both inputs are needed; until both are set, the current selection is left as it is.
            if (Sensors == null || DetectedSensor == null)
            {
                return;
            }

            KeyValuePair<int, SensorSettings>? selectedSensor = null;
            // The sensor's own Key is tried before AssignedSensorKey. Example: if Key 5 is absent
            // and AssignedSensorKey 3 is present, entry 3 is selected; if both are present, entry
            // 5 wins.
            if (Sensors.ContainsKey(DetectedSensor.Key))
            {
                selectedSensor = Sensors.FirstOrDefault(a => a.Key == DetectedSensor.Key);
            }            
            if (!selectedSensor.HasValue && Sensors.ContainsKey(DetectedSensor.AssignedSensorKey))
            {
                selectedSensor = Sensors.FirstOrDefault(a => a.Key == DetectedSensor.AssignedSensorKey);
            }
            
            // The flag keeps OnSelectionChanged from treating the assignments below as a manual
            // choice; the finally block clears it even if setting the selection throws.
            isUpdatingSelection = true;
            try
            {
                if (!selectedSensor.HasValue)
                {
                    // When nothing matches, the combo box falls back to its first item instead of
                    // keeping the previous selection.
                    cbAssignedSensors.SelectedIndex = 0;
                }
                else
                {
                    SelectedSensor = selectedSensor.Value;
                }
            }
            finally
            {
                isUpdatingSelection = false;
            }
        }

        /// <summary>
        /// True only while UpdateSelection is assigning the selection.
        /// </summary>
        private bool isUpdatingSelection;

        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            Label label = e.OriginalSource as Label;
            // Only tooltips opening on a Label are filled in; other sources keep their tooltip.
            if (label != null)
            {
                string message = DetectedSensor.GetIncompleteDetectionString(false, false);
                // A known but unsupported antenna shows the bare message; an unknown or supported
                // antenna shows the message inside the str_FetchingRequiredParameter format.
                label.ToolTip = DetectedSensor.DetectedAntenna != SensorBeamTypes.Unknown && !TMEMConfiguratorSettings.IsSupportedBeamType(DetectedSensor.DetectedAntenna) ?
                    message :
                    string.Format(Res.str_FetchingRequiredParameter, message);
            }
        }

        private void OnUseForPlanningChecked(object sender, RoutedEventArgs e)
        {
            // Applies only when devices may not be created and the sensor is not used for planning
            // but is still linked to a key. Setting Key to -1 and clearing Name drops that link.
            if (!AllowCreateDevices && DetectedSensor != null && !DetectedSensor.UseForPlanning && DetectedSensor.Key != -1)
            {
                DetectedSensor.Key = -1;
                DetectedSensor.Name = string.Empty;
            }
        }

        private void OnMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only sensors whose ErrorStates contain the DuplicateBus flag open the chooser; any
            // other right-click does nothing.
            if ((DetectedSensor.ErrorStates & DeviceErrorStates.DuplicateBus) != DeviceErrorStates.DuplicateBus)
            {
                return;
            }

            // Maps each communication type to whether at least one open connection of that type is
            // not suspended.
            Dictionary<CommunicationType, bool> availableCommDict = new Dictionary<CommunicationType, bool>();
            var connections = App.Forms.Connection.ConnectionManager.GetAllConnections<App.Forms.Connection.IConnection>();
            foreach (var conn in connections)
            {
                bool connected = false;
                // A connection counts as open when any of its states has the OPEN bit set.
                foreach (var state in conn.ConnectionStates)
                {
                    if (0 != ((int)state & (int)App.Forms.Connection.ConnectionState.OPEN))
                    {
                        connected = true;
                        break;
                    }
                }
                // not connected -> not allowed
                if (!connected)
                {
                    continue;
                }

                // Several connections can share a type, so their values are ORed: one suspended
                // and one active CAN connection give CAN true. Connections of any other kind are
                // left out of the map.
                if (conn is App.Forms.Connection.ICANConnection)
                {
                    if (availableCommDict.ContainsKey(CommunicationType.CAN))
                    {
                        availableCommDict[CommunicationType.CAN] |= !conn.IsConnectionSuspended;
                    }
                    else
                    {
                        availableCommDict[CommunicationType.CAN] = !conn.IsConnectionSuspended;
                    }
                }
                else if (conn is App.Forms.Connection.IRS485Connection)
                {
                    if (availableCommDict.ContainsKey(CommunicationType.RS485))
                    {
                        availableCommDict[CommunicationType.RS485] |= !conn.IsConnectionSuspended;
                    }
                    else
                    {
                        availableCommDict[CommunicationType.RS485] = !conn.IsConnectionSuspended;
                    }
                }
                else if (conn is App.Forms.Connection.ISMSEthernetConnection || conn is App.Forms.Connection.ISMSEtherentClientConnection || conn is App.Forms.Connection.IUMRRUDPConnection)
                {
                    if (availableCommDict.ContainsKey(CommunicationType.SMS_ETHERNET))
                    {
                        availableCommDict[CommunicationType.SMS_ETHERNET] |= !conn.IsConnectionSuspended;
                    }
                    else
                    {
                        availableCommDict[CommunicationType.SMS_ETHERNET] = !conn.IsConnectionSuspended;
                    }
                }
                else if (conn is App.Forms.Connection.IMoxaOnCellConnection || conn is App.Forms.Connection.IUMRRClientConnection || conn is App.Forms.Connection.IUMRRTMIBClientConnection)
                {
                    if (availableCommDict.ContainsKey(CommunicationType.CDMA))
                    {
                        availableCommDict[CommunicationType.CDMA] |= !conn.IsConnectionSuspended;
                    }
                    else
                    {
                        availableCommDict[CommunicationType.CDMA] = !conn.IsConnectionSuspended;
                    }
                }
            }

            // The dialog gets the device's own communication type and the availability map;
            // ShowDialog blocks until it closes.
            var selector = ConnectionTypeSelector.Create(DetectedSensor.DetectedDeviceType.ToCommunicationType(), availableCommDict, Window.GetWindow(this));
            // start select forcibly
            selector.ShowDialog();
            // Only a true DialogResult applies a choice; cancelling or closing leaves the
            // connections as they were.
            if (selector.DialogResult.HasValue)
            {
                if (selector.DialogResult.Value)
                {
                    CommunicationType selected = selector.SelectedType;
                    // paint white to inform somewhere of the change
                    foreach (CommunicationType type in Enum.GetValues(typeof(CommunicationType)))
                    {
                        if (type == selected)
                        {
                            App.Forms.Connection.ConnectionManager.PaintItWhite(DetectedSensor.DeviceSerial, type);
                        }
                        else
                        {
                            App.Forms.Connection.ConnectionManager.PaintItBlack(DetectedSensor.DeviceSerial, type);
                        }
                    }
                }
            }
        }

        private void _this_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // [ADD] when window closed, unregister to destroy context
        private void _this_Unloaded(object sender, RoutedEventArgs e)
        {
            // Sensors is cleared first, so the reselection triggered by the DetectedSensor change
            // returns at once. Nulling DetectedSensor runs its callback, which unsubscribes from
            // the old sensor so the sensor no longer holds this control through the handler.
            Sensors = null;
            DetectedSensor = null;
        }
    }
}
