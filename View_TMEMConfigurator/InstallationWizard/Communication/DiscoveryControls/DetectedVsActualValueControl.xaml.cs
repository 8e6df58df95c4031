/*
 * Shows detected sensors whose error flags report a wrong bandwidth or a wrong dBm value, and lets
 * the user apply the detected values or cancel through two bubbling routed events. The sensor
 * dictionary is not shown directly. Each time DetectedSensors is set, a change callback points a
 * per-instance CollectionViewSource at it and attaches a filter, so the view lists only flagged
 * entries, in the sort order the constructor adds.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls {
    /// <summary>
    /// Interaktionslogik für DetectedVsActualValueControl.xaml
    /// </summary>
    public partial class DetectedVsActualValueControl : UserControl {

        #region Eventdefintions
        /// <summary>
        /// Bubble routing sends the event upward from this control, so any ancestor element can
        /// handle it.
        /// </summary>
        public static RoutedEvent ApplyDetectedValuesEvent = EventManager.RegisterRoutedEvent("ApplyDetectedValues", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DetectedVsActualValueControl));

        /// <summary>
        /// Wrapping the routed event as a CLR event lets handlers be attached with += as well as
        /// through AddHandler.
        /// </summary>
        public event RoutedEventHandler ApplyDetectedValues {
            add {
                AddHandler(ApplyDetectedValuesEvent, value);
            }
            remove {
                RemoveHandler(ApplyDetectedValuesEvent, value);
            }
        }


        /// <summary>
        /// This uses the same routing as ApplyDetectedValuesEvent and is raised by
        /// OnCancelDetectedValuesClicked.
        /// </summary>
        public static RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent("Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DetectedVsActualValueControl));

        public event RoutedEventHandler Cancel {
            add {
                AddHandler(CancelEvent, value);
            }
            remove {
                RemoveHandler(CancelEvent, value);
            }
        }
        #endregion

        #region Properties/Variables
        /// <summary>
        /// Setting this property runs OnDetectedSensorsDependencyPropertyChanged, the only place
        /// the view source gets its Source and filter.
        /// </summary>
        public static readonly DependencyProperty DetectedSensorsProperty = DependencyProperty.Register("DetectedSensors", typeof(ObservableDictionary<uint, SensorTestProtocolWrapper>), typeof(DetectedVsActualValueControl), new PropertyMetadata(null, new PropertyChangedCallback(OnDetectedSensorsDependencyPropertyChanged)));
        public ObservableDictionary<uint, SensorTestProtocolWrapper> DetectedSensors { get { return (ObservableDictionary<uint, SensorTestProtocolWrapper>)GetValue(DetectedSensorsProperty); } set { SetValue(DetectedSensorsProperty, value); } }
        public static readonly DependencyProperty DetectedSensorsViewSourceProperty = DependencyProperty.Register("DetectedSensorsViewSource", typeof(CollectionViewSource), typeof(DetectedVsActualValueControl), new PropertyMetadata(null));
        public CollectionViewSource DetectedSensorsViewSource { get { return (CollectionViewSource)GetValue(DetectedSensorsViewSourceProperty); } set { SetValue(DetectedSensorsViewSourceProperty, value); } }
        #endregion

        public DetectedVsActualValueControl() {
            InitializeComponent();
            // The view source is created per instance before any DetectedSensors value can arrive,
            // because the change callback dereferences it.
            DetectedSensorsViewSource = new CollectionViewSource();
            DetectedSensorsViewSource.SortDescriptions.Add(EMCONSTS.SortByValueKey);
        }

        private static void OnDetectedSensorsDependencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
            DetectedVsActualValueControl oDetectedVsActualValueControl = source as DetectedVsActualValueControl;

            oDetectedVsActualValueControl.DetectedSensorsViewSource.Source = null;
            // Detaching first keeps the filter attached at most once, even when the property is
            // set several times in a row; removing a handler that is not attached has no effect.
            oDetectedVsActualValueControl.DetectedSensorsViewSource.Filter -= oDetectedVsActualValueControl.DetectedSensorsViewSource_Filter;
            // For a null value the view source is left with no source and no filter, so nothing is
            // listed.
            if (args.NewValue != null) {
                oDetectedVsActualValueControl.DetectedSensorsViewSource.Source = args.NewValue;
                oDetectedVsActualValueControl.DetectedSensorsViewSource.Filter += oDetectedVsActualValueControl.DetectedSensorsViewSource_Filter;
            }
        }

        private void DetectedSensorsViewSource_Filter(object sender, FilterEventArgs e) {
            // The cast holds because enumerating the dictionary yields KeyValuePair items; the key
            // itself plays no part in the decision.
            KeyValuePair<uint, SensorTestProtocolWrapper> oDetectedSensor = (KeyValuePair<uint, SensorTestProtocolWrapper>)e.Item;
            // An entry passes if either flag is set, whatever other flags it carries. ErrorStates
            // holding WrongDBM plus another flag is shown, while an entry with neither
            // WrongBandwidth nor WrongDBM is hidden.
            e.Accepted = oDetectedSensor.Value.ErrorStates.HasFlag(DeviceErrorStates.WrongBandwidth) || oDetectedSensor.Value.ErrorStates.HasFlag(DeviceErrorStates.WrongDBM);
        }

        #region Events
        /// <summary>
        /// The event is raised with this control as its source, so a handler further up can tell
        /// which instance asked for the detected values to be applied.
        /// </summary>
        private void OnApplyDetectedValuesClicked(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(ApplyDetectedValuesEvent, this));
        }
        private void OnCancelDetectedValuesClicked(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(CancelEvent, this));
        }
        #endregion
    }
}
