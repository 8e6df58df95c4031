/*
 * Shows one detected TMIB device, lets a combo box assign it to one of the configured TMIB
 * settings, and lists the detected sensors whose AssignedTMIB equals that device's GUID.
 * Dependency property callbacks attach PropertyChanged handlers to the detected wrapper and to the
 * sensor dictionary, and detach them from the values being replaced. When the detected device's
 * Key or the TMIBs collection changes, UpdateSelection picks the matching combo box entry, or else
 * the first one. It sets a flag while it does so, so the SelectionChanged it causes is not taken
 * as a user choice. OnSelectionChanged then raises the bubbling Selection routed event with the
 * detected wrapper and the chosen settings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using System.Collections.Generic;

using SmartFrame.Basic;

using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls
{
    /// <summary>
    /// Interaction logic for AutoDetectTMIBControl.xaml
    /// </summary>
    public partial class AutoDetectTMIBControl : UserControl
    {
        public AutoDetectTMIBControl()
        {
            InitializeComponent();

            // The view source is built in code and exposed as a dependency property, so the XAML
            // can bind to a collection whose Source is swapped whenever DetectedSensors changes.
            // Items are sorted by EMCONSTS.SortByValueKey, and live filtering is requested on
            // AssignedTMIB.
            DetectedSensorsViewSource = new System.Windows.Data.CollectionViewSource();
            DetectedSensorsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
            DetectedSensorsViewSource.LiveFilteringProperties.Add("AssignedTMIB");
            DetectedSensorsViewSource.IsLiveFilteringRequested = true;
        }

        #region Dependency Properties

        /// <summary>
        /// Its change callback moves the Key-change handler from the old wrapper to the new one and
        /// then re-runs UpdateSelection.
        /// </summary>
        public static readonly DependencyProperty DetectedTMIBProperty =
          DependencyProperty.Register("DetectedTMIB", typeof(TMIBTestProtocolWrapper), typeof(AutoDetectTMIBControl)
          , new PropertyMetadata(null, OnDetectedTMIBDependencyPropertyChanged));

        public TMIBTestProtocolWrapper DetectedTMIB
        {
            get { return (TMIBTestProtocolWrapper)GetValue(DetectedTMIBProperty); }
            set { SetValue(DetectedTMIBProperty, value); }
        }

        /// <summary>
        /// Its change callback points DetectedSensorsViewSource at the new dictionary and
        /// re-attaches the filter and the AssignedTMIB refresh handler.
        /// </summary>
        public static readonly DependencyProperty DetectedSensorsProperty =
          DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, SensorTestProtocolWrapper>), typeof(AutoDetectTMIBControl)
          , new PropertyMetadata(null, OnDetectedSensorsDependencyPropertyChanged));

        public ObservableDictionary<uint, SensorTestProtocolWrapper> DetectedSensors
        {
            get { return (ObservableDictionary<uint, SensorTestProtocolWrapper>)GetValue(DetectedSensorsProperty); }
            set { SetValue(DetectedSensorsProperty, value); }
        }

        public static readonly DependencyProperty DetectedSensorsViewSourceProperty =
            DependencyProperty.Register("DetectedSensorsViewSource", typeof(System.Windows.Data.CollectionViewSource), typeof(AutoDetectTMIBControl)
            , new PropertyMetadata(null));

        /// <summary>
        /// This is needed because the DetectedSensorsViewSource only uses the first DetectedSensors
        /// </summary>
        public System.Windows.Data.CollectionViewSource DetectedSensorsViewSource
        {
            get { return (System.Windows.Data.CollectionViewSource)GetValue(DetectedSensorsViewSourceProperty); }
            set { SetValue(DetectedSensorsViewSourceProperty, value); }
        }

        public static readonly DependencyProperty SensorsProperty =
            DependencyProperty.Register("Sensors", typeof(ObservableDictionary<int, SensorSettings>), typeof(AutoDetectTMIBControl)
            , new PropertyMetadata(null));

        /// <summary>
        /// Key is the ID of the sensor
        /// </summary>
        public ObservableDictionary<int, SensorSettings> Sensors
        {
            get { return (ObservableDictionary<int, SensorSettings>)GetValue(SensorsProperty); }
            set { SetValue(SensorsProperty, value); }
        }

        public static readonly DependencyProperty TMIBsProperty =
            DependencyProperty.Register("TMIBs", typeof(ObservableDictionary<int, TMIBSettings>), typeof(AutoDetectTMIBControl)
            , new PropertyMetadata(null, OnTMIBsDependencyPropertyChanged));

        /// <summary>
        /// Key is the ID of the TMIB
        /// </summary>
        public ObservableDictionary<int, TMIBSettings> TMIBs
        {
            get { return (ObservableDictionary<int, TMIBSettings>)GetValue(TMIBsProperty); }
            set { SetValue(TMIBsProperty, value); }
        }

        public static readonly DependencyProperty SelectedTMIBProperty =
            DependencyProperty.Register("SelectedTMIB", typeof(KeyValuePair<int, TMIBSettings>), typeof(AutoDetectTMIBControl)
            , new PropertyMetadata(default(KeyValuePair<int, TMIBSettings>)));

        /// <summary>
        /// Key is the ID of the TMIB
        /// </summary>
        public KeyValuePair<int, TMIBSettings> SelectedTMIB
        {
            get { return (KeyValuePair<int, TMIBSettings>)GetValue(SelectedTMIBProperty); }
            set { SetValue(SelectedTMIBProperty, value); }
        }

        /// <summary>
        /// The old wrapper is unsubscribed first, so a replaced device can no longer trigger
        /// UpdateSelection through its Key changes.
        /// </summary>
        private static void OnDetectedTMIBDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = source as AutoDetectTMIBControl;

            if (args.OldValue is TMIBTestProtocolWrapper)
                ((TMIBTestProtocolWrapper)args.OldValue).PropertyChanged -= control.Wrapper_PropertyChanged;
            if (args.NewValue is TMIBTestProtocolWrapper)
                ((TMIBTestProtocolWrapper)args.NewValue).PropertyChanged += control.Wrapper_PropertyChanged;

            control.UpdateSelection();
        }

        private static void OnDetectedSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = source as AutoDetectTMIBControl;

            // reset filter and source
            control.DetectedSensorsViewSource.Source = null;
            // The source is cleared and the filter removed before anything is reattached. Removing
            // the handler before adding it again means it is never attached twice. If the new
            // value is null, the view stays empty and unfiltered.
            control.DetectedSensorsViewSource.Filter -= control.DetectedSensorsViewSource_Filter;

            if (args.OldValue != null)
            {
                var wrapper = args.OldValue as ObservableDictionary<uint, SensorTestProtocolWrapper>;
                if (wrapper != null)
                {
                    wrapper.PropertyChanged -= control.DetectedSensors_PropertyChanged;
                }
            }

            if (args.NewValue != null)
            {
                var wrapper = args.NewValue as ObservableDictionary<uint, SensorTestProtocolWrapper>;
                // The property is registered with this dictionary type, so a non-null new value
                // always casts successfully here.
                wrapper.PropertyChanged += control.DetectedSensors_PropertyChanged;
                control.DetectedSensorsViewSource.Source = wrapper;

                control.DetectedSensorsViewSource.Filter += control.DetectedSensorsViewSource_Filter;
            }
        }

        /// <summary>
        /// Accepts a sensor pair only when its AssignedTMIB equals the GUID of the current
        /// DetectedTMIB. It reads DetectedTMIB on every evaluation, so DetectedTMIB must be set
        /// whenever the view filters.
        /// </summary>
        private void DetectedSensorsViewSource_Filter(object sender, FilterEventArgs e)
        {
            var item = (KeyValuePair<uint, SensorTestProtocolWrapper>)e.Item;
            e.Accepted = item.Value.AssignedTMIB == DetectedTMIB.GUID;
        }

        /// <summary>
        /// Refresh re-runs DetectedSensorsViewSource_Filter over every item. A sensor whose
        /// assignment moves to or away from this device therefore appears or disappears at once.
        /// </summary>
        private void DetectedSensors_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsProperty("AssignedTMIB"))
                DetectedSensorsViewSource.View.Refresh();
        }

        private static void OnTMIBsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            ((AutoDetectTMIBControl)source).UpdateSelection();
        }

        #endregion

        #region DetectedTMIB Wrapper

        /// <summary>
        /// Only Key matters here, because Key decides which TMIBs entry UpdateSelection looks for.
        /// </summary>
        private void Wrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsProperty("Key"))
            {
                UpdateSelection();
            }
        }

        #endregion

        #region (Re)Selection Routed Event

        /// <summary>
        /// Bubble routing lets any ancestor handle the selection by adding a handler for
        /// SelectionEvent.
        /// </summary>
        public static readonly RoutedEvent SelectionEvent =
            EventManager.RegisterRoutedEvent("Selection", RoutingStrategy.Bubble,
            typeof(RoutedDeviceSelectionEventHandler<TMIBTestProtocolWrapper, TMIBSettings>), typeof(AutoDetectTMIBControl));

        /// <summary>
        /// Event applies only if user selected something
        /// </summary>
        public event RoutedDeviceSelectionEventHandler<TMIBTestProtocolWrapper, TMIBSettings> Selection
        {
            add { AddHandler(SelectionEvent, value); }
            remove { RemoveHandler(SelectionEvent, value); }
        }

        private void RaiseSelectionEvent()
        {
            // The nullable cast gives null when nothing is selected, so the event then carries a
            // null TMIBSettings.
            var selectedtmib = (cbAssignedTMIB.SelectedItem as KeyValuePair<int, TMIBSettings>?)?.Value;

            RoutedDeviceSelectionEventArgs<TMIBTestProtocolWrapper, TMIBSettings> eventArgs;
            eventArgs = new RoutedDeviceSelectionEventArgs<TMIBTestProtocolWrapper, TMIBSettings>
                (AutoDetectTMIBControl.SelectionEvent, this, DetectedTMIB, selectedtmib);
            RaiseEvent(eventArgs);
        }

        #endregion

        #region UI Events

        /// <summary>
        /// True only while UpdateSelection assigns to the combo box. SelectionChanged fires
        /// synchronously during that assignment, so OnSelectionChanged sees the flag set.
        /// </summary>
        private bool isUpdatingSelection;

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no removed items this is the first selection, made in code by UpdateSelection;
            // any later change not made by UpdateSelection counts as a user choice.
            if (e.RemovedItems.Count > 0 && !isUpdatingSelection)
                DetectedTMIB.IsManualSelection = true;

            // Raised on every call, for selections made in code as well as by the user.
            RaiseSelectionEvent();
        }

        /// <summary>
        /// Called on DetectedTMIB and TMIBs changed
        /// </summary>
        private void UpdateSelection()
        {
            // check for null
            if (TMIBs == null || DetectedTMIB == null)
                return;

            // find selected tmib
            KeyValuePair<int, TMIBSettings>? selectedtmib = null;
            // Example: with DetectedTMIB.Key 3 and TMIBs holding keys 1 and 3, the pair with key 3
            // is chosen. With Key 9 nothing matches, and index 0 is selected instead.
            if (TMIBs.ContainsKey(DetectedTMIB.Key))
                selectedtmib = TMIBs.FirstOrDefault(a => a.Key == DetectedTMIB.Key);

            // select
            isUpdatingSelection = true;
            // The finally block clears the flag even if a selection handler throws, so later user
            // changes are still recognised as manual.
            try
            {
                if (selectedtmib != null)
                    cbAssignedTMIB.SelectedItem = selectedtmib;
                else
                    cbAssignedTMIB.SelectedIndex = 0;
            }
            finally
            {
                isUpdatingSelection = false;
            }
        }

        /// <summary>
        /// The tooltip text is built each time it opens, so it shows the detection state at that
        /// moment. It is set only when the tooltip comes from a Label.
        /// </summary>
        private void OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var label = e.OriginalSource as System.Windows.Controls.Label;

            if (label != null)
                label.ToolTip = string.Format(Properties.Resources.str_FetchingRequiredParameter,
                    DetectedTMIB.GetIncompleteDetectionString(false, false));
        }

        #endregion
    }
}
