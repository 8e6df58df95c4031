/*
 * Makes an emphasizable button whose content is a vertical stack of two centered white text rows:
 * a bold top row and a smaller, ellipsis-trimmed bottom row. The TopRowText and BottomRowText
 * dependency properties push each new value into the matching TextBlock through change callbacks.
 * The constructor builds that content once and sets default size limits of 120 to 200 wide and 30
 * to 45 high.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    public class TwoRowButton : ButtonWithEmphasis
    {
        static Thickness padding = new Thickness(1);
        /// <summary>
        /// The default is an empty string, so the callback first runs when a different value is
        /// set. Until then the TextBlock stays empty.
        /// </summary>
        public static readonly DependencyProperty TopRowTextProperty = DependencyProperty.Register("TopRowText", typeof(string), typeof(TwoRowButton), new PropertyMetadata(string.Empty, OnTopRowTextPropertyChanged));
        public string TopRowText
        {
            get { return (string)GetValue(TopRowTextProperty); }
            set { SetValue(TopRowTextProperty, value); }
        }
        /// <summary>
        /// The initializer runs per instance, so each button gets its own TextBlocks. The font
        /// sizes of 11 and 10 set the two rows apart.
        /// </summary>
        TextBlock TopText { get; set; } = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, FontSize = 11, FontWeight = FontWeights.Bold, Padding = padding, Foreground = Brushes.White };

        public static readonly DependencyProperty BottomRowTextProperty = DependencyProperty.Register("BottomRowText", typeof(string), typeof(TwoRowButton), new PropertyMetadata(string.Empty, OnBottomRowTextPropertyChanged));
        public string BottomRowText
        {
            get { return (string)GetValue(BottomRowTextProperty); }
            set { SetValue(BottomRowTextProperty, value); }
        }
        /// <summary>
        /// Only the bottom row trims with an ellipsis, so long text there is cut off within the
        /// button's width.
        /// </summary>
        TextBlock BottomText { get; set; } = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, FontSize = 10, Padding = padding, TextTrimming = TextTrimming.CharacterEllipsis, Foreground = Brushes.White };

        public TwoRowButton()
        {
            StackPanel headerContent = new StackPanel() { Orientation = Orientation.Vertical };
            headerContent.Children.Add(TopText);
            headerContent.Children.Add(BottomText);
            this.Content = headerContent;
            // These limits are local values, so they take precedence over style setters. Callers
            // can still override them after construction.
            this.MinWidth = defMinWidth;
            this.MaxWidth = defMaxWidth;
            this.MaxHeight = defMaxHeight;
            this.MinHeight = defMinHeight;
        }
        const double defMinWidth = 120;
        const double defMaxWidth = 200;
        const double defMaxHeight = 45;
        const double defMinHeight = 30;

        /// <summary>
        /// Only the stored TextBlock's text is updated; the content stack built in the constructor
        /// is not rebuilt.
        /// </summary>
        private static void OnTopRowTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var targetButton = source as TwoRowButton;
            if (targetButton != null)
            {
                targetButton.TopText.Text = args.NewValue as string;
            }
        }
        private static void OnBottomRowTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var targetButton = source as TwoRowButton;
            if (targetButton != null)
            {
                targetButton.BottomText.Text = args.NewValue as string;
            }
        }
    }
}
