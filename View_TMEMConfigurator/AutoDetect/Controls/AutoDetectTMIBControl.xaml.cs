/*
 * A WPF user control that shows one detected TMIB board, lets the user map it to a configured TMIB
 * through the cbAssignedTMIB combo box, and lists the detected sensors assigned to that board.
 * Dependency property callbacks attach and detach PropertyChanged handlers on the detected board
 * and on the sensor dictionary as those values are replaced. The sensor view keeps only sensors
 * whose AssignedTMIB equals the board's GUID, and it is refreshed when an assignment changes.
 * UpdateSelection moves the combo box to match DetectedTMIB.Key when the board, its Key or the
 * TMIBs dictionary change, and every combo box selection change raises the bubbling Selection
 * routed event.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    public partial class AutoDetectTMIBControl : UserControl
    {
        public DetectedTMIB DetectedTMIB
        {
            get { return (DetectedTMIB)GetValue(DetectedTMIBProperty); }
            set { SetValue(DetectedTMIBProperty, value); }
        }
        /// <summary>
        /// The change callback moves the PropertyChanged subscription from the old board to the new
        /// one and then re-syncs the combo box.
        /// </summary>
        public static readonly DependencyProperty DetectedTMIBProperty = DependencyProperty.Register("DetectedTMIB", typeof(DetectedTMIB), typeof(AutoDetectTMIBControl), new PropertyMetadata(null, OnDetectedTMIBDependencyPropertyChanged));

        public ObservableDictionary<uint, DetectedSensor> DetectedSensors
        {
            get { return (ObservableDictionary<uint, DetectedSensor>)GetValue(DetectedSensorsProperty); }
            set { SetValue(DetectedSensorsProperty, value); }
        }
        public static readonly DependencyProperty DetectedSensorsProperty = DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, DetectedSensor>), typeof(AutoDetectTMIBControl), new PropertyMetadata(null, OnDetectedSensorsDependencyPropertyChanged));

        public CollectionViewSource DetectedSensorsViewSource
        {
            get { return (CollectionViewSource)GetValue(DetectedSensorsViewSourceProperty); }
            set { SetValue(DetectedSensorsViewSourceProperty, value); }
        }
        /// <summary>
        /// No default is given in the metadata, so each instance gets its own view source from the
        /// constructor and the sort and filter are not shared between controls.
        /// </summary>
        public static readonly DependencyProperty DetectedSensorsViewSourceProperty = DependencyProperty.Register("DetectedSensorsViewSource", typeof(CollectionViewSource), typeof(AutoDetectTMIBControl), new PropertyMetadata(null));

        public ObservableDictionary<int, TISF.SensorSettings> Sensors
        {
            get { return (ObservableDictionary<int, TISF.SensorSettings>)GetValue(SensorsProperty); }
            set { SetValue(SensorsProperty, value); }
        }
        public static readonly DependencyProperty SensorsProperty = DependencyProperty.Register("Sensors", typeof(ObservableDictionary<int, TISF.SensorSettings>), typeof(AutoDetectTMIBControl), new PropertyMetadata(null));

        public ObservableDictionary<int, TISF.TMIBSettings> TMIBs
        {
            get { return (ObservableDictionary<int, TISF.TMIBSettings>)GetValue(TMIBsProperty); }
            set { SetValue(TMIBsProperty, value); }
        }
        public static readonly DependencyProperty TMIBsProperty = DependencyProperty.Register("TMIBs", typeof(ObservableDictionary<int, TISF.TMIBSettings>), typeof(AutoDetectTMIBControl), new PropertyMetadata(null, OnTMIBsDependencyPropertyChanged));

        public KeyValuePair<int, TISF.TMIBSettings> SelectedTMIB
        {
            get { return (KeyValuePair<int, TISF.TMIBSettings>)GetValue(SelectedTMIBProperty); }
            set { SetValue(SelectedTMIBProperty, value); }
        }
        /// <summary>
        /// The default is a pair with key 0 and null settings, not a null value, because
        /// KeyValuePair is a struct.
        /// </summary>
        public static readonly DependencyProperty SelectedTMIBProperty = DependencyProperty.Register("SelectedTMIB", typeof(KeyValuePair<int, TISF.TMIBSettings>), typeof(AutoDetectTMIBControl), new PropertyMetadata(default(KeyValuePair<int, TISF.TMIBSettings>)));

        public bool AllowCreateDevices
        {
            get { return (bool)GetValue(AllowCreateDevicesProperty); }
            set { SetValue(AllowCreateDevicesProperty, value); }
        }
        /// <summary>
        /// Defaults to true; when it is false, OnUseForPlanningChecked edits the board's Key, Name
        /// and IsManualSelection.
        /// </summary>
        public static readonly DependencyProperty AllowCreateDevicesProperty = DependencyProperty.Register("AllowCreateDevices", typeof(bool), typeof(AutoDetectTMIBControl), new PropertyMetadata(true));

        public AutoDetectTMIBControl()
        {
            InitializeComponent();

            DetectedSensorsViewSource = new CollectionViewSource();
            DetectedSensorsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);

            // Live filtering is requested on AssignedTMIB, and DetectedSensors_PropertyChanged
            // also calls Refresh explicitly, which re-runs the filter.
            DetectedSensorsViewSource.LiveFilteringProperties.Add("AssignedTMIB");
            DetectedSensorsViewSource.IsLiveFilteringRequested = true;
        }

        private static void OnDetectedTMIBDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            AutoDetectTMIBControl control = source as AutoDetectTMIBControl;

            // Unsubscribing the old board stops its later Key changes from moving this control's
            // combo box.
            if (args.OldValue != null)
            {
                (args.OldValue as DetectedTMIB).PropertyChanged -= control.DetectedTMIB_PropertyChanged;
            }

            if (args.NewValue != null)
            {
                (args.NewValue as DetectedTMIB).PropertyChanged += control.DetectedTMIB_PropertyChanged;
            }

            // UpdateSelection returns at once if either the board or TMIBs is still null, so the
            // order in which bindings set these properties does not matter.
            control.UpdateSelection();
        }

        private static void OnDetectedSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            AutoDetectTMIBControl control = source as AutoDetectTMIBControl;

            // The source and filter are detached first, so the handler is never attached twice and
            // a null new value leaves the view empty.
            control.DetectedSensorsViewSource.Source = null;
            control.DetectedSensorsViewSource.Filter -= control.DetectedSensorsViewSource_Filter;

            if (args.OldValue != null)
            {
                ObservableDictionary<uint, DetectedSensor> oldDictionary = args.OldValue as ObservableDictionary<uint, DetectedSensor>;
                if (oldDictionary != null)
                {
                    oldDictionary.PropertyChanged -= control.DetectedSensors_PropertyChanged;
                }
            }

            if (args.NewValue != null)
            {
                ObservableDictionary<uint, DetectedSensor> observableDictionary = args.NewValue as ObservableDictionary<uint, DetectedSensor>;
                observableDictionary.PropertyChanged += control.DetectedSensors_PropertyChanged;
                control.DetectedSensorsViewSource.Source = observableDictionary;
                // The filter is attached after Source is set, so the first filtering pass already
                // runs against the new dictionary.
                control.DetectedSensorsViewSource.Filter += control.DetectedSensorsViewSource_Filter;
            }
        }

        private void DetectedSensorsViewSource_Filter(object sender, FilterEventArgs e)
        {
            KeyValuePair<uint, DetectedSensor> item = (KeyValuePair<uint, DetectedSensor>)e.Item;
            // Items are KeyValuePairs because the source is a dictionary. For example, a sensor
            // whose AssignedTMIB equals this board's GUID is shown, and a sensor assigned to any
            // other GUID is hidden.
            e.Accepted = item.Value.AssignedTMIB == DetectedTMIB.GUID;
        }

        private void DetectedSensors_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only AssignedTMIB changes re-filter the view; other property changes leave the
            // visible list unchanged.
            if (e.IsProperty(nameof(DetectedSensor.AssignedTMIB)))
            {
                DetectedSensorsViewSource.View.Refresh();
            }
        }

        private static void OnTMIBsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as AutoDetectTMIBControl).UpdateSelection();
        }

        private void DetectedTMIB_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a Key change affects which configured TMIB should be selected.
            if (e.IsProperty(nameof(DetectedTMIB.Key)))
            {
                UpdateSelection();
            }
        }

        public event RoutedDeviceSelectionEventHandler<DetectedTMIB, TISF.TMIBSettings> Selection
        {
            add { AddHandler(SelectionEvent, value); }
            remove { RemoveHandler(SelectionEvent, value); }
        }

        /// <summary>
        /// The event bubbles, so an ancestor element can handle Selection for many of these
        /// controls in one place.
        /// </summary>
        public static readonly RoutedEvent SelectionEvent = EventManager.RegisterRoutedEvent(nameof(Selection), RoutingStrategy.Bubble, typeof(RoutedDeviceSelectionEventHandler<DetectedTMIB, TISF.TMIBSettings>), typeof(AutoDetectTMIBControl));

        void RaiseSelectionEvent()
        {
            KeyValuePair<int, TISF.TMIBSettings>? selectedTMIBSettings = null;
            // The selected item is not a KeyValuePair when nothing is selected or when it is some
            // other kind of entry; the event then carries null settings.
            if (cbAssignedTMIB.SelectedItem is KeyValuePair<int, TISF.TMIBSettings>)
            {
                selectedTMIBSettings = (KeyValuePair<int, TISF.TMIBSettings>)cbAssignedTMIB.SelectedItem;
            }

            RoutedDeviceSelectionEventArgs<DetectedTMIB, TISF.TMIBSettings> eventArgs = new RoutedDeviceSelectionEventArgs<DetectedTMIB, TISF.TMIBSettings>(SelectionEvent, this, DetectedTMIB, selectedTMIBSettings?.Value);
            RaiseEvent(eventArgs);
        }

        private bool isUpdatingSelection;

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty on the first selection into an empty combo box; only a
            // selection that replaces an earlier one, not made by UpdateSelection, marks the
            // board as manually selected.
            if (e.RemovedItems.Count > 0 && !isUpdatingSelection)
            {
                DetectedTMIB.IsManualSelection = true;
            }

            RaiseSelectionEvent();
        }

        void UpdateSelection()
        {
            if (TMIBs == null || DetectedTMIB == null)
            {
                return;
            }

            KeyValuePair<int, TISF.TMIBSettings>? selectedItem = null;
            // The nullable wrapper tells "no TMIB with this key" apart from a match. For example,
            // Key 3 present in TMIBs selects the pair (3, settings), while Key -1 that is absent
            // falls back to index 0.
            if (TMIBs.ContainsKey(DetectedTMIB.Key))
            {
                selectedItem = TMIBs.FirstOrDefault((KeyValuePair<int, TISF.TMIBSettings> a) => { return a.Key == DetectedTMIB.Key; });
            }

            // Setting SelectedItem or SelectedIndex here fires OnSelectionChanged, so a
            // programmatic update also raises Selection but leaves IsManualSelection alone.
            isUpdatingSelection = true;
            try
            {
                if (selectedItem != null)
                {
                    // KeyValuePair is a struct compared field by field, so this copy matches the
                    // pair held in the combo box's items.
                    cbAssignedTMIB.SelectedItem = selectedItem;
                }
                else
                {
                    // With no matching key, the first entry of the combo box is selected.
                    cbAssignedTMIB.SelectedIndex = 0;
                }
            }
            finally
            {
                // The finally block clears the flag even if a selection handler throws, so later
                // user changes are still marked as manual.
                isUpdatingSelection = false;
            }
        }

        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The text is built each time the tooltip opens, so it reflects the detection state at
            // that moment, and only Label sources receive it.
            if (e.OriginalSource is Label)
            {
                string detectionString = DetectedTMIB.GetIncompleteDetectionString(true, true);
                (e.OriginalSource as Label).ToolTip = DetectedTMIB.TMIBStatus.isRelay64Version ? string.Format(Properties.Resources.str_FetchingRequiredParameter, detectionString) : detectionString;
            }
        }

        private void OnUseForPlanningChecked(object sender, RoutedEventArgs e)
        {
            if (!AllowCreateDevices)
            {
                // When devices may not be created, unchecking UseForPlanning on a mapped board
                // sets Key to -1 and clears Name. If the board reports the Key change,
                // UpdateSelection then selects the first entry unless a TMIB has key -1.
                if (!DetectedTMIB.UseForPlanning && DetectedTMIB.Key != -1)
                {
                    DetectedTMIB.Key = -1;
                    DetectedTMIB.Name = string.Empty;
                }
                else if (DetectedTMIB.UseForPlanning && DetectedTMIB.Key == -1)
                {
                    DetectedTMIB.IsManualSelection = false;
                }
            }
        }
    }
}
