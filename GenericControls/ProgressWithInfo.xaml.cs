/*
 * Wraps a progress display and an info label in a user control. Value, Minimum and Maximum are
 * double dependency properties with defaults 0, 0 and 100 and no change callbacks, so any visual
 * update comes from the control's markup. ShowState alone reacts in code, switching the Info
 * element's visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ProgressWithInfo.xaml
    /// </summary>
    public partial class ProgressWithInfo : UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(ProgressWithInfo), new PropertyMetadata(0.0));
        public double Value
        {
            set { SetValue(ValueProperty, value); }
            get { return (double)GetValue(ValueProperty); }
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(ProgressWithInfo), new PropertyMetadata(0.0));
        public double Minimum
        {
            set { SetValue(MinimumProperty, value); }
            get { return (double)GetValue(MinimumProperty); }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(ProgressWithInfo), new PropertyMetadata(100.0));
        public double Maximum
        {
            set { SetValue(MaximumProperty, value); }
            get { return (double)GetValue(MaximumProperty); }
        }      

        /// <summary>
        /// Shows or hides the Info label (the value as text) over the bar.
        /// </summary>
        public static readonly DependencyProperty ShowStateProperty = DependencyProperty.Register("ShowState", typeof(bool), typeof(ProgressWithInfo),
            new PropertyMetadata(true, (d, e) => ((ProgressWithInfo)d).Info.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));
        /// <summary>
        /// The callback fires only on a change, so while ShowState keeps its default true the
        /// label's starting visibility comes from markup; false collapses it so it takes no layout
        /// space.
        /// </summary>
        public bool ShowState
        {
            set { SetValue(ShowStateProperty, value); }
            get { return (bool)GetValue(ShowStateProperty); }
        }
        #endregion

        public ProgressWithInfo()
        {
            InitializeComponent();
        }
    }
}
