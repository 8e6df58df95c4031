using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for MultiStateRectangle.xaml
    /// </summary>
    public partial class MultiStateRectangle
    {
        #region public

        /// <summary>
        /// Dependndency Property
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty = DependencyProperty.Register(
                "CurrentState",
                typeof(RectangleStates),
                typeof(MultiStateRectangle),
                new PropertyMetadata(RectangleStates.NOT_AVAILABLE, new PropertyChangedCallback(OnCurrentStatePropertyChanged)));

        /// <summary>
        /// Dictionary that is used to map the visual presentation to the type
        /// </summary>
        protected Dictionary<RectangleStates, LabelStateWrapper> States { get; set; }
        #endregion

        #region public

        /// <summary>
        /// Wrapper for the dependency property
        /// </summary>
        public RectangleStates CurrentState
        {
            // The default is NOT_AVAILABLE; the callback does not run for it, so the border stays
            // unstyled until another state is set.
            get { return (RectangleStates)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MultiStateRectangle()
        {
            // Creates MainArea before any state can be applied.
            InitializeComponent();
            // Unlike the labels, each rectangle has its own dictionary, so derived constructors
            // change only their own instance.
            States = new Dictionary<RectangleStates, LabelStateWrapper>();
            // Derived constructors use Add, which throws if they add NOT_AVAILABLE again.
            States.Add(RectangleStates.NOT_AVAILABLE, new LabelStateWrapper(Properties.Resources.str_LabelState_NA, Brushes.LightGray));
        }

        /// <summary>
        /// Event callback for the state property. Sets the appearance to the defined state.
        /// </summary>
        /// <param name="key">The state.</param>
        protected void setToState(RectangleStates key)
        {
            // States with no entry leave the border and tooltip as they are.
            if (!States.ContainsKey(key))
                return;
            LabelStateWrapper elem = States[key];
            MainArea.Background = elem.Color;
            MainArea.ToolTip = elem.Text;
        }

        /// <summary>
        /// Event callback for the state property. Sets the appearance to the defined state.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <param name="args">Arguments.</param>
        private static void OnCurrentStatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MultiStateRectangle multiStateControl = (MultiStateRectangle)source;
            RectangleStates key = (RectangleStates)e.NewValue;
            // Unknown states are ignored, so a rectangle keeps its last appearance.
            if (!multiStateControl.States.ContainsKey(key))
                return;

            multiStateControl.setToState(key);
        }
        #endregion
    }
}
