using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls {
    /// <summary>
    /// Interaction logic for FrequencyBandsSelection.xaml
    /// </summary>
    public partial class FrequencyBandsSelection : UserControl {
        public FrequencyBandsSelection() {
            InitializeComponent();
        }

        /// <summary>
        /// Only assigning a new dictionary refreshes the list. Adding or removing entries in the
        /// same instance is not seen, because Dictionary raises no change notifications.
        /// </summary>
        public Dictionary<int, List<int>> FrequencyBands {
            get { return (Dictionary<int, List<int>>)GetValue(FrequencyBandsProperty); }
            set { SetValue(FrequencyBandsProperty, value); }
        }
        // Using a DependencyProperty as the backing store for FrequencyBands.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty FrequencyBandsProperty =
            DependencyProperty.Register("FrequencyBands", typeof(Dictionary<int, List<int>>), typeof(FrequencyBandsSelection), new PropertyMetadata(null, OnFrequencyBandsPropertyChanged));
        /// <summary>
        /// Each list item is a KeyValuePair from the dictionary. A null value empties the list.
        /// </summary>
        private static void OnFrequencyBandsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
            (source as FrequencyBandsSelection).fbSelection.ItemsSource = args.NewValue as Dictionary<int, List<int>>;
        }

        public int SelectedKey {
            get { return (int)GetValue(SelectedKeyProperty); }
            set { SetValue(SelectedKeyProperty, value); }
        }
        public static readonly DependencyProperty SelectedKeyProperty =
            DependencyProperty.Register("SelectedKey", typeof(int), typeof(FrequencyBandsSelection), new PropertyMetadata(-1, OnKeyPropertyChanged));
        private static void OnKeyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
            FrequencyBandsSelection fbs = source as FrequencyBandsSelection;
            int val = (int)args.NewValue;
            // The key is looked up among the list items, and the band with that key is selected. A
            // key that no band has, such as the default -1, leaves the current selection as it is.
            int index = fbs.fbSelection.Items.Cast<object>().ToList().FindIndex(o => o is KeyValuePair<int, List<int>> && ((KeyValuePair<int, List<int>>)o).Key == val);
            if (index >= 0) {
                fbs.fbSelection.SelectedIndex = index;
            }
            // This runs on every change of SelectedKey, including changes that did not move the
            // selection.
            fbs.RaiseKeyChangedEvent();
        }
        
        private void OnfbSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectedItem is null when the selection is cleared, for example after ItemsSource is
            // replaced. In that case SelectedKey keeps its last value.
            if (!(fbSelection.SelectedItem is KeyValuePair<int, List<int>>)) {
                return;
            }
            KeyValuePair<int, List<int>> kvp = (KeyValuePair<int, List<int>>)fbSelection.SelectedItem;
            // Writing the same key again does not run the change callback, so no event is raised.
            // This also ends the loop when the callback sets SelectedIndex and SelectionChanged
            // fires again.
            SelectedKey = kvp.Key;
        }

        // Provide CLR accessors for the event
        public event RoutedEventHandler KeyChanged {
            add { AddHandler(KeyChangedEvent, value); }
            remove { RemoveHandler(KeyChangedEvent, value); }
        }

        // This method raises the KeyChanged event
        private void RaiseKeyChangedEvent() {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FrequencyBandsSelection.KeyChangedEvent);
            RaiseEvent(newEventArgs);
        }

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent KeyChangedEvent = EventManager.RegisterRoutedEvent(
            "KeyChanged", RoutingStrategy.Bubble, typeof(System.Windows.Input.ExecutedRoutedEventHandler), typeof(FrequencyBandsSelection));
        
        private void OnFBCDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            RaiseDoubleClickOnFBEvent(sender);
        }

        // Provide CLR accessors for the event
        public event RoutedEventHandler DoubleClickOnFB {
            add { AddHandler(DoubleClickOnFBEvent, value); }
            remove { RemoveHandler(DoubleClickOnFBEvent, value); }
        }

        // This method raises the DoubleClickOnFB event
        private void RaiseDoubleClickOnFBEvent(object source) {
            // The source is the element that was double-clicked, not this control.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(FrequencyBandsSelection.DoubleClickOnFBEvent, source);
            RaiseEvent(newEventArgs);
        }

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent DoubleClickOnFBEvent = EventManager.RegisterRoutedEvent(
            "DoubleClickOnFB", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FrequencyBandsSelection));

    }
}
