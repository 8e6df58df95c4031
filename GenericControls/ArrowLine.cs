/*
 * A user control draws an arrow from two XAML shapes, ArrowHead and ArrowTail, through three
 * dependency properties. Color fills the head and strokes the tail. Length rebuilds the tail
 * geometry. Rotation turns the whole control. Each change callback writes the new value straight
 * into the shapes, and callbacks fire only on change, so the defaults (black, 50, 0) are not
 * pushed into the shapes by this code.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ArrowLine.xaml
    /// </summary>
    public partial class ArrowLine : UserControl
    {
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(ArrowLine), new PropertyMetadata(0.0, new PropertyChangedCallback(OnRotationPropertyChanged)));
        public static readonly DependencyProperty LengthProperty = DependencyProperty.Register("Length", typeof(int), typeof(ArrowLine), new PropertyMetadata(50, new PropertyChangedCallback(OnLengthPropertyChanged)));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Brush), typeof(ArrowLine), new PropertyMetadata(Brushes.Black, new PropertyChangedCallback(OnColorPropertyChanged)));

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public int Length
        {
            get { return (int)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        public double Rotation
        {
            get { return (double)GetValue(RotationProperty); }
            set { SetValue(RotationProperty, value); }
        }

        public ArrowLine()
        {
            InitializeComponent();
        }
        private static void OnColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            ArrowLine line = source as ArrowLine;
            line.ArrowHead.Fill = args.NewValue as Brush;
            line.ArrowTail.Stroke = args.NewValue as Brush;
        }

        private static void OnLengthPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            ArrowLine line = source as ArrowLine;
            // Builds path markup for a vertical line at x = 5 from y = 0 down to y = Length. For
            // Length 120 the string is "M 5, 0 L 5, 120", which the Geometry type converter parses
            // below.
            string percentageGeo = "M 5, 0 L 5, " + (int)(args.NewValue);
            line.ArrowTail.Data = (Geometry)TypeDescriptor.GetConverter(typeof(Geometry)).ConvertFrom(percentageGeo);
        }

        /// <summary>
        /// The origin of (0.5, 0.5) makes the rotation pivot on the control's centre instead of its
        /// top-left corner, and each change replaces the whole RenderTransform with a new
        /// RotateTransform.
        /// </summary>
        private static void OnRotationPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as ArrowLine).RenderTransformOrigin = new Point(0.5, 0.5);
            (source as ArrowLine).RenderTransform = new RotateTransform((double)(args.NewValue));
        }
    }

}
