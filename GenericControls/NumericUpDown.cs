/*
 * Provides an integer spin control made of a text box, up and down buttons and a prefix label,
 * with Value held as a dependency property. Value's change callback rewrites the text through
 * GetValueAsString and raises the bubbling ValueChanged routed event. Typed text travels back
 * through ParseValue, is clamped to Minimum and Maximum and assigned to Value. The parse, format,
 * text and button methods are virtual, so subclasses can change how the number is read, shown and
 * stepped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(NumericUpDown), new PropertyMetadata(100, OnMaximumPropertyChanged));
        public int Maximum
        {
            set { SetValue(MaximumProperty, value); }
            get { return (int)GetValue(MaximumProperty); }
        }
        /// <summary>
        /// Nothing runs on change, so lowering Maximum leaves a larger current Value in place until
        /// text is next parsed and clamped.
        /// </summary>
        private static void OnMaximumPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(NumericUpDown), new PropertyMetadata(0, OnMinimumPropertyChanged));
        public int Minimum
        {
            set { SetValue(MinimumProperty, value); }
            get { return (int)GetValue(MinimumProperty); }
        }
        private static void OnMinimumPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(NumericUpDown), new PropertyMetadata(0, OnValuePropertyChanged));
        public int Value
        {
            set { SetValue(ValueProperty, value); }
            get { return (int)GetValue(ValueProperty); }
        }
        private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown updown = source as NumericUpDown;
            // Subclasses choose the text form here; HexNumericUpDown, for example, shows 255 as
            // FF.
            updown.tbValue.Text = updown.GetValueAsString();

            updown.RaiseValueChangedEvent();
        }

        /// <summary>
        /// A plain property over the text box, not a dependency property, so it cannot be the
        /// target of a binding or a style setter.
        /// </summary>
        public Brush TextBackground
        {
            get { return tbValue.Background; }
            set { tbValue.Background = value; }
        }

        /// <summary>
        /// Registered without a callback, so a new step only affects later button presses.
        /// </summary>
        public static readonly DependencyProperty StepSizeProperty = DependencyProperty.Register("StepSize", typeof(int), typeof(NumericUpDown), new PropertyMetadata(1));
        public int StepSize
        {
            set { SetValue(StepSizeProperty, value); }
            get { return (int)GetValue(StepSizeProperty); }
        }

        /// <summary>
        /// Also a plain wrapper over the text box, so it is not bindable either.
        /// </summary>
        public bool IsTextEnabled
        {
            get { return tbValue.IsEnabled; }
            set { tbValue.IsEnabled = value; }
        }

        public static readonly DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix", typeof(string), typeof(NumericUpDown), new PropertyMetadata(string.Empty, OnPrefixPropertyChanged));
        public string Prefix
        {
            set { SetValue(PrefixProperty, value); }
            get { return (string)GetValue(PrefixProperty); }
        }
        private static void OnPrefixPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown updown = source as NumericUpDown;
            updown.lblPrefix.Content = updown.Prefix;
        }
        #endregion

        #region events
        public event RoutedEventHandler ValueChanged
        {
            add { this.AddHandler(NumericUpDown.ValueChangedEvent, value); }
            remove { this.RemoveHandler(NumericUpDown.ValueChangedEvent, value); }
        }

        /// <summary>
        /// Called from the Value callback and by subclasses; handlers get plain RoutedEventArgs
        /// with no old or new value, so they must read the value themselves.
        /// </summary>
        protected void RaiseValueChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(NumericUpDown.ValueChangedEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Bubble routing lets an ancestor element handle ValueChanged from any up-down it
        /// contains.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));
        #endregion


        public NumericUpDown()
        {
            InitializeComponent();
        }

        protected virtual void btnUpClick(object sender, RoutedEventArgs e)
        {
            // The bound is checked before the step is added, so Value 99, Maximum 100 and StepSize
            // 5 gives 104.
            if (this.Value < this.Maximum)
            {
                this.Value += this.StepSize;
            }
        }

        protected virtual void btnDownClick(object sender, RoutedEventArgs e)
        {
            if (this.Value > this.Minimum)
            {
                this.Value -= this.StepSize;
            }
        }

        protected virtual void tbTxtChanged(object sender, TextChangedEventArgs e)
        {
            int value = 0;
            // Parsing goes through the virtual ParseValue, so the hex subclass accepts input such
            // as 1F.
            if (ParseValue(this.tbValue.Text, out value))
            {
                // validate new value
                if (value > this.Maximum)
                {
                    value = this.Maximum;
                }
                if (value < this.Minimum)
                {
                    value = this.Minimum;
                }
                if (this.Value != value)
                {
                    // backup caret to reset after value change
                    int caretPos = tbValue.CaretIndex;

                    // Assigning Value rewrites the text box through the change callback, which
                    // would otherwise move the caret.
                    this.Value = value;

                    // reset caret position
                    tbValue.CaretIndex = caretPos;
                }
            }
            else
            {
                // Any text the parser rejects, including an empty box or a lone minus sign, is
                // replaced with the current Value's text.
                tbValue.Text = GetValueAsString();
            }
        }

        /// <summary>
        /// Uses the current culture's integer rules; numbers outside Int32 such as 3000000000 fail
        /// to parse and fall into the reset branch.
        /// </summary>
        protected virtual bool ParseValue(string input, out int value)
        {
            return Int32.TryParse(input, out value);
        }

        protected virtual string GetValueAsString()
        {
            return this.Value.ToString();
        }
    }
}
