/*
 * WPF user control that shows one of four images according to a CommunicationState. Setting State
 * triggers a change callback that makes the matching image Visible and hides the other three. Two
 * static helpers fold a series of states into one aggregate through a ref accumulator. updateBest
 * keeps the most favourable state and updateWorst the least favourable, and in both an accumulator
 * holding INITIALIZED takes the next value as it comes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using SmartFrame.App.Controls;
using SmartFrame.App.Forms.Connection;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaction logic for CommunicationStateView.xaml
    /// </summary>
    public partial class CommunicationStateView : UserControl
    {
        /// <summary>
        /// The default ERROR does not invoke OnStatePropertyChanged, because the callback fires
        /// only on a change. A fresh control therefore keeps the image visibilities from its XAML
        /// until State is set to a different value.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(CommunicationState),
            typeof(CommunicationStateView),
            new PropertyMetadata(CommunicationState.ERROR, OnStatePropertyChanged));

        public CommunicationState State
        {
            get {return (CommunicationState) GetValue(StateProperty);}
            set { SetValue(StateProperty, value); }
        }

        public CommunicationStateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so every image keeps its layout slot and the control
        /// does not resize when the state changes.
        /// </summary>
        private static void OnStatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var control = (CommunicationStateView)source;
            switch ((CommunicationState)e.NewValue)
            {
                case CommunicationState.CONNECTED:
                    control.imgConnected.Visibility = Visibility.Visible;
                    control.imgError.Visibility = Visibility.Hidden;
                    control.imgInitialized.Visibility = Visibility.Hidden;
                    control.imgOpen.Visibility = Visibility.Hidden;
                    break;
                case CommunicationState.ERROR:
                    control.imgConnected.Visibility = Visibility.Hidden;
                    control.imgError.Visibility = Visibility.Visible;
                    control.imgInitialized.Visibility = Visibility.Hidden;
                    control.imgOpen.Visibility = Visibility.Hidden;
                    break;
                case CommunicationState.INITIALIZED:
                    control.imgConnected.Visibility = Visibility.Hidden;
                    control.imgError.Visibility = Visibility.Hidden;
                    control.imgInitialized.Visibility = Visibility.Visible;
                    control.imgOpen.Visibility = Visibility.Hidden;
                    break;
                case CommunicationState.OPEN:
                    control.imgConnected.Visibility = Visibility.Hidden;
                    control.imgError.Visibility = Visibility.Hidden;
                    control.imgInitialized.Visibility = Visibility.Hidden;
                    control.imgOpen.Visibility = Visibility.Visible;
                    break;
                // Any value outside the four handled states leaves all image visibilities as they
                // were.
                default:
                    return;
            }

        }

        /// <summary>
        /// Effective ranking is ERROR &lt; OPEN &lt; CONNECTED. INITIALIZED in the accumulator
        /// accepts anything, and INITIALIZED as a value never replaces ERROR, OPEN or CONNECTED.
        /// Example: starting from INITIALIZED, folding ERROR gives ERROR, folding OPEN gives OPEN,
        /// folding ERROR again leaves OPEN, and folding CONNECTED gives CONNECTED, which then never
        /// changes.
        /// </summary>
        public static void updateBest(ref CommunicationState state, CommunicationState value)
        {
            switch (state)
            {
                case CommunicationState.INITIALIZED:
                    state = value;
                    break;
                case CommunicationState.OPEN:
                    if (CommunicationState.CONNECTED == value)
                    {
                        state = value;
                    }
                    break;
                case CommunicationState.ERROR:
                    if (CommunicationState.INITIALIZED != value)
                    {
                        state = value;
                    }
                    break;
                case CommunicationState.CONNECTED:
                    break;
            
            }
        }


        /// <summary>
        /// Mirror of updateBest with the ranking reversed, so ERROR is sticky and CONNECTED is
        /// replaced by anything but INITIALIZED. Example: starting from INITIALIZED, folding
        /// CONNECTED gives CONNECTED, folding OPEN gives OPEN, folding CONNECTED leaves OPEN, and
        /// folding ERROR gives ERROR, which then never changes.
        /// </summary>
        public static void updateWorst(ref CommunicationState state, CommunicationState value)
        {
            switch (state)
            {
                case CommunicationState.INITIALIZED:
                    state = value;
                    break;
                case CommunicationState.OPEN:
                    if (CommunicationState.ERROR == value)
                    {
                        state = value;
                    }
                    break;
                case CommunicationState.CONNECTED:
                    if (CommunicationState.INITIALIZED != value)
                    {
                        state = value;
                    }
                    break;
                case CommunicationState.ERROR:
                    break;
            }
        }

    }
}
