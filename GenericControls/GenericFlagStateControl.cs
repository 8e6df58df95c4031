using SmartFrame.WPF.Controls.Properties;
using System;
using System.Windows;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// GenericFlagStateControl is the base type for the Flag State Controls used in the system.
    /// It derives from RectangleStateControl and extends it with a numeric dependency property for control size. It also inherits the enumerator type from the controls that 
    /// derive from it
    /// </summary>
    /// <typeparam name="T">This is a generic type, will be determined by those controls which derive from this one</typeparam>
    public abstract class GenericFlagStateControl<T> : RectangleStateControl<T> where T : struct, System.Enum, IConvertible
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GenericFlagStateControl()
        {
            // assign the default size for control.
            Size = 10;
        }

        /// <summary>
        /// The size for the control
        /// </summary>
        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(double), typeof(GenericFlagStateControl<T>), new PropertyMetadata(OnSizePropertyChanged));

        /// <summary>
        /// The size for the control
        /// </summary>
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// Callback property for flag size.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private static void OnSizePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            // The property is registered for this type, so the source is always a
            // GenericFlagStateControl of the same T.
            GenericFlagStateControl<T> thisControl = source as GenericFlagStateControl<T>;
            double newSize = (double)args.NewValue;
            // Width and height are set together so the border stays square.
            thisControl.Border.Width = thisControl.Border.Height = newSize;
            // A radius of half the side turns the square border into a circle; for example, Size
            // 10 gives a 10 by 10 border with radius 5.
            thisControl.Radius = new CornerRadius(newSize / 2);
        }        
    }
}
