using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Base class for controls that can be in multiple states (see difference MultiStateLabel,MultiStateRectangle)
    /// </summary>
    /// <typeparam name="T">The enum state type</typeparam>
    /// <typeparam name="U">The wrapper for connecting the enum state with the visual appearance</typeparam>
    public class GenericMultiStateControl<T,U> : MultiStateControl
    {
        #region public

        /// <summary>
        /// Dependency property: Stores the state type T 
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            "State",
            typeof(T),
            typeof(GenericMultiStateControl<T, U>),
            new PropertyMetadata(new PropertyChangedCallback(OnStatePropertyChanged)));

        #endregion

        #region public

        /// <summary>
        /// Dictionary that is used to map the visual aperance to the current state
        /// </summary>
        protected static Dictionary<T, U> States { get; set; }

        /// <summary>
        /// Wrapper for the dependency property
        /// </summary>
        public T State
        {
            // The stored value is typed T by the registration, so the cast holds for values set
            // through the setter.
            get { return (T)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Event callback for the state property. Sets the appearance to the defined state.
        /// </summary>
        /// <param name="source">The source object.</param>
        /// <param name="args">Arguments.</param>
        private static void OnStatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            // The callback receives any DependencyObject, so the target is checked before use.
            GenericMultiStateControl<T, U> target = source as GenericMultiStateControl<T, U>;

            // The callback is not raised for the registration's default value of T, so the initial
            // state is never applied here.
            T key = (T)args.NewValue;

            if (target != null)
                target.setToState(key);
        }

        /// <summary>
        /// Event callback for the state property. Sets the appearance to the defined state.
        /// </summary>
        /// <param name="state">The state.</param>
        protected virtual void setToState(T state) {; }
        #endregion
    }

    /// <summary>
    /// Wrapper for text and brush
    /// </summary>
    public class MultiStateWrapper
    {
        #region public

        /// <summary>
        /// Text
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Brush
        /// </summary>
        public Brush Brush { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MultiStateWrapper()
        {
            // Empty text and a transparent brush give no visible appearance by default.
            Text = string.Empty;
            Brush = Brushes.Transparent;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MultiStateWrapper(string text, Brush brush)
        {
            Text = text;
            Brush = brush;
        }
        #endregion
    }
}
