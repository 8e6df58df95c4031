/*
 * A WPF user control that shows a fill gauge, with a caption (Text, "N/A" by default) and two
 * brushes (red and yellow-green by default). Level and MaxLevel share one change callback,
 * OnFillLevelChanged, which turns the pair into the ratio ActualLevel. That ratio is capped at 1
 * when Level is above MaxLevel or when MaxLevel is zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for FillLevel.xaml
    /// </summary>
    public partial class FillLevel : UserControl
    {
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FillLevel), new PropertyMetadata("N/A"));

        public double Level
        {
            get
            {
                return (double)GetValue(FillLevelProperty);
            }
            set
            {
                SetValue(FillLevelProperty, value);
            }
        }
        /// <summary>
        /// Both Level and MaxLevel register OnFillLevelChanged, so a change to either one
        /// recomputes ActualLevel.
        /// </summary>
        public static readonly DependencyProperty FillLevelProperty = DependencyProperty.Register("Level", typeof(double), typeof(FillLevel), new PropertyMetadata(0.0, OnFillLevelChanged));


        public double MaxLevel
        {
            get
            {
                return (double)GetValue(MaxFillLevelProperty);
            }
            set
            {
                SetValue(MaxFillLevelProperty, value);
            }
        }
        /// <summary>
        /// The callback runs only when a value changes. A new control keeps ActualLevel at 0 until
        /// Level or MaxLevel is set, even though MaxLevel starts at 0.
        /// </summary>
        public static readonly DependencyProperty MaxFillLevelProperty = DependencyProperty.Register("MaxLevel", typeof(double), typeof(FillLevel), new PropertyMetadata(0.0, OnFillLevelChanged));

        public double ActualLevel
        {
            get
            {
                return (double)GetValue(ActualLevelProperty);
            }
            set
            {
                SetValue(ActualLevelProperty, value);
            }
        }
        /// <summary>
        /// ActualLevel has no callback of its own. A value written to it directly holds only until
        /// Level or MaxLevel next changes.
        /// </summary>
        public static readonly DependencyProperty ActualLevelProperty = DependencyProperty.Register("ActualLevel", typeof(double), typeof(FillLevel), new PropertyMetadata(0.0));

        public Brush FillLevelBrush
        {
            get
            {
                return (Brush)GetValue(FillLevelBrushProperty);
            }
            set
            {
                SetValue(FillLevelBrushProperty, value);
            }
        }
        public static readonly DependencyProperty FillLevelBrushProperty = DependencyProperty.Register("FillLevelBrush", typeof(Brush), typeof(FillLevel), new PropertyMetadata(Brushes.Red));


        public Brush BackgroundBrush
        {
            get
            {
                return (Brush)GetValue(BackgroundBrushProperty);
            }
            set
            {
                SetValue(BackgroundBrushProperty, value);
            }
        }
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(FillLevel), new PropertyMetadata(Brushes.YellowGreen));

        private static void OnFillLevelChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            // The callback reads both current property values instead of the event args, so the
            // same code serves whichever property changed.
            FillLevel FL = source as FillLevel;
            if (FL != null)
            {
                // For example, Level 30 with MaxLevel 120 gives 0.25, and Level 150 with MaxLevel
                // 120 gives 1. A MaxLevel of 0 also gives 1, and that check keeps the division
                // below from running with a zero divisor.
                if ((FL.Level > FL.MaxLevel) || (FL.MaxLevel == 0))
                {
                    FL.ActualLevel = 1;
                }
                else
                {
                    FL.ActualLevel = FL.Level / FL.MaxLevel;
                }
            }
        }

        public FillLevel()
        {
            InitializeComponent();
        }
    }
}
