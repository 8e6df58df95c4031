/*
 * Describes a two-state label entirely through dependency properties: a checked flag plus, for
 * each state, a brush, a text and a tooltip. The code-behind only calls InitializeComponent and
 * contains no logic that chooses between the checked and unchecked values. None of the properties
 * registers a change callback, so setting them runs no code in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ToggleLabel.xaml
    /// </summary>
    public partial class ToggleLabel : UserControl
    {
        /// <summary>
        /// IsChecked defaults to false, and nothing in this class changes it, so it only changes
        /// when a caller or binding sets it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ToggleLabel), new PropertyMetadata(false));
        /// <summary>
        /// The default brushes are the shared, frozen instances from Brushes. A caller that wants
        /// to animate or modify a color must supply its own brush.
        /// </summary>
        public static readonly DependencyProperty CheckedColorProperty = DependencyProperty.Register("CheckedColor", typeof(Brush), typeof(ToggleLabel), new PropertyMetadata(Brushes.LightGreen));
        public static readonly DependencyProperty UnCheckedColorProperty = DependencyProperty.Register("UnCheckedColor", typeof(Brush), typeof(ToggleLabel), new PropertyMetadata(Brushes.Red));
        /// <summary>
        /// The state texts default to "OK" and "Not OK", so the label shows something even when
        /// neither text is set.
        /// </summary>
        public static readonly DependencyProperty CheckedTextProperty = DependencyProperty.Register("CheckedText", typeof(string), typeof(ToggleLabel), new PropertyMetadata("OK"));
        public static readonly DependencyProperty UnCheckedTextProperty = DependencyProperty.Register("UnCheckedText", typeof(string), typeof(ToggleLabel), new PropertyMetadata("Not OK"));
        /// <summary>
        /// Unlike the texts, both tooltips default to null and have no built-in wording.
        /// </summary>
        public static readonly DependencyProperty CheckedToolTipProperty = DependencyProperty.Register("CheckedToolTip", typeof(string), typeof(ToggleLabel), new PropertyMetadata(null));
        public static readonly DependencyProperty UnCheckedToolTipProperty = DependencyProperty.Register("UnCheckedToolTip", typeof(string), typeof(ToggleLabel), new PropertyMetadata(null));
        
        

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public Brush CheckedColor
        {
            get { return (Brush)GetValue(CheckedColorProperty); }
            set { SetValue(CheckedColorProperty, value); }
        }
        public Brush UnCheckedColor
        {
            get { return (Brush)GetValue(UnCheckedColorProperty); }
            set { SetValue(UnCheckedColorProperty, value); }
        }
        public string CheckedText
        {
            get { return (string)GetValue(CheckedTextProperty); }
            set { SetValue(CheckedTextProperty, value); }
        }
        public string UnCheckedText
        {
            get { return (string)GetValue(UnCheckedTextProperty); }
            set { SetValue(UnCheckedTextProperty, value); }
        }

        public string CheckedToolTip
        {
            get { return (string)GetValue(CheckedToolTipProperty); }
            set { SetValue(CheckedToolTipProperty, value); }
        }
        public string UnCheckedToolTip
        {
            get { return (string)GetValue(UnCheckedToolTipProperty); }
            set { SetValue(UnCheckedToolTipProperty, value); }
        }


        public ToggleLabel()
        {
            InitializeComponent();
        }
    }
}
