/*
 * Modal WPF window that edits a caller-supplied list of CAN timings in place. Add appends a
 * default CANTiming and Remove drops the last entry. Both act directly on the list passed in
 * through Timings, so the caller holds those changes whether or not the dialog is accepted. OK and
 * Cancel set DialogResult to true or false before closing, and ShowDialog returns that value. Six
 * boolean Highlight properties follow the mouse: each is set true when the pointer enters its area
 * and false when it leaves, so bindings in the markup can react.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartFrame.Basic;
using SmartFrame.App.Module.HW.CAN;

namespace SmartFrame.Modules.HW.CAN.Controls
{
    // The obsolete CANTiming of SmartFrame.Modules.HW.CAN would be found first otherwise.
    using CANTiming = SmartFrame.App.Module.HW.CAN.CANTiming;

    /// <summary>
    /// Interaction logic for TimingEditor.xaml
    /// </summary>
    public partial class TimingEditor : Window
    {
        /// <summary>
        /// Defaults to null, so Timings must be set before Add or Remove is clicked, because both
        /// handlers use the list directly.
        /// </summary>
        public static readonly DependencyProperty TimingsProperty =
            DependencyProperty.Register(nameof(Timings), typeof(ObservableList<CANTiming>),
                typeof(TimingEditor), new PropertyMetadata(default(ObservableList<CANTiming>)));

        /// <summary>
        /// Nothing in this class assigns this list, so it stays null unless it is set or bound from
        /// outside.
        /// </summary>
        public static readonly DependencyProperty PredefinedTimingsProperty =
            DependencyProperty.Register(nameof(PredefinedTimings), typeof(ObservableList<PredefinedTimings>),
                typeof(TimingEditor), new PropertyMetadata(default(ObservableList<PredefinedTimings>)));

        /// <summary>
        /// The Highlight values are dependency properties so that bindings are notified of each
        /// change; all of them start as false.
        /// </summary>
        public static readonly DependencyProperty HighlightTSeg1Property =
            DependencyProperty.Register(nameof(HighlightTSeg1), typeof(bool),
                typeof(TimingEditor), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HighlightTSeg2Property =
            DependencyProperty.Register(nameof(HighlightTSeg2), typeof(bool),
                typeof(TimingEditor), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HighlightClockProperty =
            DependencyProperty.Register(nameof(HighlightClock), typeof(bool),
                typeof(TimingEditor), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HighlightPrescalerProperty =
            DependencyProperty.Register(nameof(HighlightPrescaler), typeof(bool),
                typeof(TimingEditor), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HighlightBaudrateProperty =
            DependencyProperty.Register(nameof(HighlightBaudrate), typeof(bool),
                typeof(TimingEditor), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty HighlightSyncSegProperty =
            DependencyProperty.Register(nameof(HighlightSyncSeg), typeof(bool),
                typeof(TimingEditor), new PropertyMetadata(default(bool)));

        public ObservableList<CANTiming> Timings
        {
            get { return (ObservableList<CANTiming>) GetValue(TimingsProperty); }
            set { SetValue(TimingsProperty, value); }
        }

        public ObservableList<PredefinedTimings> PredefinedTimings
        {
            get { return (ObservableList<PredefinedTimings>) GetValue(PredefinedTimingsProperty); }
            set { SetValue(PredefinedTimingsProperty, value); }
        }

        public bool HighlightTSeg1
        {
            get { return (bool) GetValue(HighlightTSeg1Property); }
            set { SetValue(HighlightTSeg1Property, value); }
        }

        public bool HighlightTSeg2
        {
            get { return (bool) GetValue(HighlightTSeg2Property); }
            set { SetValue(HighlightTSeg2Property, value); }
        }

        public bool HighlightClock
        {
            get { return (bool) GetValue(HighlightClockProperty); }
            set { SetValue(HighlightClockProperty, value); }
        }

        public bool HighlightPrescaler
        {
            get { return (bool) GetValue(HighlightPrescalerProperty); }
            set { SetValue(HighlightPrescalerProperty, value); }
        }

        public bool HighlightBaudrate
        {
            get { return (bool) GetValue(HighlightBaudrateProperty); }
            set { SetValue(HighlightBaudrateProperty, value); }
        }

        public bool HighlightSyncSeg
        {
            get { return (bool) GetValue(HighlightSyncSegProperty); }
            set { SetValue(HighlightSyncSegProperty, value); }
        }

        public TimingEditor()
        {
            InitializeComponent();
        }

        private void OnAddClicked(object sender, RoutedEventArgs e)
        {
            // The new entry comes from the parameterless CANTiming constructor and is added at the
            // end of the caller's list.
            Timings.Add(new CANTiming());
        }

        private void OnRemoveClicked(object sender, RoutedEventArgs e)
        {
            // An empty list is left alone; with three entries, the entry at index 2 is removed.
            if (Timings.Count > 0)
                Timings.RemoveAt(Timings.Count - 1);
        }

        private void OnOKClicked(object sender, RoutedEventArgs e)
        {
            // The value set here is what ShowDialog returns, and true makes ChannelTimingEditor
            // keep the edited list.
            DialogResult = true;
            Close();
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            // False makes the caller return its copies of the timings taken before the dialog
            // opened.
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Each enter handler has a matching leave handler that clears the same flag, so each pair
        /// must stay wired together or a highlight stays on after the pointer leaves.
        /// </summary>
        private void OnTSeg1MouseEnter(object sender, MouseEventArgs e)
        {
            HighlightTSeg1 = true;
        }

        private void OnTSeg1MouseLeave(object sender, MouseEventArgs e)
        {
            HighlightTSeg1 = false;
        }

        private void OnTSeg2MouseEnter(object sender, MouseEventArgs e)
        {
            HighlightTSeg2 = true;
        }

        private void OnTSeg2MouseLeave(object sender, MouseEventArgs e)
        {
            HighlightTSeg2 = false;
        }

        private void OnClockMouseEnter(object sender, MouseEventArgs e)
        {
            HighlightClock = true;
        }

        private void OnClockMouseLeave(object sender, MouseEventArgs e)
        {
            HighlightClock = false;
        }

        private void OnPrescalerMouseEnter(object sender, MouseEventArgs e)
        {
            HighlightPrescaler = true;
        }

        private void OnPrescalerMouseLeave(object sender, MouseEventArgs e)
        {
            HighlightPrescaler = false;
        }

        private void OnBaudrateMouseEnter(object sender, MouseEventArgs e)
        {
            HighlightBaudrate = true;
        }

        private void OnBaudrateMouseLeave(object sender, MouseEventArgs e)
        {
            HighlightBaudrate = false;
        }

        private void OnSyncSegMouseEnter(object sender, MouseEventArgs e)
        {
            HighlightSyncSeg = true;
        }

        private void OnSyncSegMouseLeave(object sender, MouseEventArgs e)
        {
            HighlightSyncSeg = false;
        }
    }
}
