using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace SmartFrame.WPF.Controls
{
    public partial class MultiStateLabel
    {
        #region public

        /// <summary>
        /// Dependndency Property
        /// </summary>
        public static readonly DependencyProperty CurrentStateProperty;

        /// <summary>
        /// Dictionary that is used to map the visual presentation to the type
        /// </summary>
        protected static Dictionary<LabelStates, LabelStateWrapper> States { get; set; }

        /// <summary>
        /// Wrapper for the dependency property
        /// </summary>
        public LabelStates CurrentState
        {
            // The default is NOT_AVAILABLE; because the callback does not fire for the default,
            // the NA text only shows once a different state has been set and then set back.
            get { return (LabelStates)GetValue(CurrentStateProperty); }
            set { SetValue(CurrentStateProperty, value); }
        }
        #endregion

        #region static constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static MultiStateLabel()
        {
            // Registered in the static constructor so that the dictionary below is built at the
            // same time.
            CurrentStateProperty = DependencyProperty.Register(
                "CurrentState",
                typeof(LabelStates),
                typeof(MultiStateLabel),
                new PropertyMetadata(LabelStates.NOT_AVAILABLE, new PropertyChangedCallback(OnCurrentStatePropertyChanged)));

            // Add the default message "NA"
            States = new Dictionary<LabelStates, LabelStateWrapper>()
            {
                { LabelStates.NOT_AVAILABLE, new LabelStateWrapper() },
            };
        }
        #endregion

        #region public 

        /// <summary>
        /// constructor
        /// </summary>
        public MultiStateLabel()
        {
            // Creates lbContent, which setToState writes to.
            InitializeComponent();
        }

        /// <summary>
        /// Event callback for the state property. Sets the appearance to the defined state.
        /// </summary>
        /// <param name="state">The state.</param>
        protected void setToState(LabelStates key)
        {
            // States with no entry in the dictionary leave the label as it is.
            if (!States.ContainsKey(key))
                return;
            LabelStateWrapper elem = States[key];
            lbContent.Content = elem.Text;
            lbContent.Foreground = elem.Color;
        }

        /// <summary>
        /// Event callback for the state property. Sets the appearance to the defined state.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <param name="args">Arguments.</param>
        private static void OnCurrentStatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            MultiStateLabel multiStateControl = (MultiStateLabel)source;
            LabelStates key = (LabelStates)e.NewValue;
            // Same check as in setToState; an unknown state changes nothing.
            if (!States.ContainsKey(key))
                return;

            // This is the non-virtual MultiStateLabel method, not
            // GenericMultiStateControl.setToState.
            multiStateControl.setToState(key);
        }
        #endregion

    }
}
