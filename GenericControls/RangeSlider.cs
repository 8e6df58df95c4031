/*
 * Implements a two-thumb range slider as a user control that wraps two inner sliders, LowerSlider
 * and UpperSlider, with value text boxes and minimum, middle and maximum labels. Once the control
 * has loaded, each inner slider's ValueChanged handler keeps the thumbs ordered or locked together
 * and refreshes the value texts, while RefreshHMI rewrites the labels. The public
 * LowerValueChanged and UpperValueChanged routed events are raised only when a gesture is
 * committed: on mouse-up, or when typed text is confirmed with Return or by leaving the box. Each
 * commit compares against values snapshotted on mouse-down or at the previous commit. Several
 * dependency properties forward their changes into the named child elements through static
 * callbacks.
 */
namespace SmartFrame.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using SmartFrame.Basic;
    using SmartFrame.Generic.TypeConverters;

    /// <summary>
    /// <para>using System.Windows.Controls;</para>
    /// <para>using SmartFrame.WPF.Controls;</para>
    /// <para></para>
    /// <para>&lt;Window x:Class=&quot;WpfApplication1.MainWindow&quot;</para>
    /// <para>    xmlns=&quot;http://schemas.microsoft.com/winfx/2006/xaml/presentation&quot;</para>
    /// <para>    xmlns:x=&quot;http://schemas.microsoft.com/winfx/2006/xaml&quot;</para>
    /// <para>    xmlns:sfControls=&quot;clr-namespace:SmartFrame.WPF.Controls;assembly=SmartFrame.WPF.Controls&quot;</para>
    /// <para>    Title=&quot;MainWindow&quot; Height=&quot;350&quot; Width=&quot;525&quot;&gt;</para>
    /// <para>    &lt;Grid&gt;</para>
    /// <para>        &lt;StackPanel Orientation=&quot;Vertical&quot; VerticalAlignment=&quot;Center&quot; HorizontalAlignment=&quot;Center&quot;&gt;</para>
    /// <para>            &lt;sfControls:RangeSlider x:Name=&quot;slider&quot; LowerValue=&quot;0.1&quot; UpperValue=&quot;0.9&quot; Minimum=&quot;0&quot; DescriptionVisibility=&quot;Visible&quot; TickVisibility=&quot;Visible&quot; /&gt;</para>
    /// <para>        &lt;Slider x:Name=&quot;slider1&quot; IsSnapToTickEnabled=&quot;True&quot; VerticalAlignment=&quot;Center&quot; Minimum=&quot;0&quot; Maximum=&quot;1&quot; Value=&quot;0.1&quot; Width=&quot;100&quot;/&gt;</para>
    /// <para>            &lt;Slider x:Name=&quot;slider2&quot; IsSnapToTickEnabled=&quot;True&quot; VerticalAlignment=&quot;Center&quot; Minimum=&quot;0&quot; Maximum=&quot;1&quot; Value=&quot;0.9&quot; Width=&quot;100&quot;/&gt;</para>
    /// <para>        &lt;/StackPanel&gt;</para>
    /// <para>    &lt;/Grid&gt;</para>
    /// <para>&lt;/Window&gt;</para>
    /// <para></para>
    /// <para>slider.LowerValueChanged += new RoutedPropertyChangedEventHandler&lt;double&gt;(slider_LowerValueChanged);</para>
    /// <para>slider.UpperValueChanged += new RoutedPropertyChangedEventHandler&lt;double&gt;(slider_UpperValueChanged);</para>
    /// </summary>
    public partial class RangeSlider : UserControl
    {
        /// <summary>
        /// Shared default for DescriptionConverter; being static, every RangeSlider that keeps the
        /// default uses this one instance.
        /// </summary>
        private static TypeConverter DefDescriptionConverter = new FloatTypeConverter0();

        /// <summary>
        /// Formats the value texts in UpdateTextValues; when null, the "{0:N1}" fallback is used,
        /// so 0.26 shows as 0.3 with the current culture's separators.
        /// </summary>
        public TypeConverter TextConverter { get; set; }
        /// <summary>
        /// Formats the minimum, middle and maximum labels. When null, RefreshHMI falls back to
        /// "{0:0.}", which drops the fraction, so 2.4 shows as 2. A change takes effect only at the
        /// next RefreshHMI.
        /// </summary>
        public TypeConverter DescriptionConverter { get; set; } = DefDescriptionConverter;

        #region Properties

        /// <summary>
        /// When true, the inner sliders' change handlers enforce the order of the two thumbs; when
        /// false they move independently and the lower value may exceed the upper.
        /// </summary>
        public bool IsRangeCheckEnabled { get; set; }
        /// <summary>
        /// Read only while IsRangeCheckEnabled is true: then moving either thumb sets the other to
        /// the same value, so the range has zero width.
        /// </summary>
        public bool RangeOffsetIsNull { get; set; }


        #region DescriptionVisibilityProperty

        // Using a DependencyProperty as the backing store for DescriptionVisibilityProperty.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DescriptionVisibilityProperty =
            DependencyProperty.Register("DescriptionVisibility", typeof(Visibility), typeof(RangeSlider), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// No change callback is registered here, so nothing in this class reacts when it changes.
        /// </summary>
        public Visibility DescriptionVisibility
        {
            get { return (Visibility)GetValue(DescriptionVisibilityProperty); }
            set { SetValue(DescriptionVisibilityProperty, value); }
        }

        #endregion

        #region MinimumVisibility

        // Using a DependencyProperty as the backing store for MinimumVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimumVisibilityProperty =
            DependencyProperty.Register("MinimumVisibility", typeof(Visibility), typeof(RangeSlider), new PropertyMetadata(Visibility.Visible));

        public Visibility MinimumVisibility
        {
            get { return (Visibility)GetValue(MinimumVisibilityProperty); }
            set { SetValue(MinimumVisibilityProperty, value); }
        }


        // Using a DependencyProperty as the backing store for MaximumVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximumVisibilityProperty =
            DependencyProperty.Register("MaximumVisibility", typeof(Visibility), typeof(RangeSlider), new PropertyMetadata(Visibility.Visible));

        public Visibility MaximumVisibility
        {
            get { return (Visibility)GetValue(MaximumVisibilityProperty); }
            set { SetValue(MaximumVisibilityProperty, value); }
        }


        // Using a DependencyProperty as the backing store for MiddleVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MiddleVisibilityProperty =
            DependencyProperty.Register("MiddleVisibility", typeof(Visibility), typeof(RangeSlider), new PropertyMetadata(Visibility.Collapsed));

        public Visibility MiddleVisibility
        {
            get { return (Visibility)GetValue(MiddleVisibilityProperty); }
            set { SetValue(MiddleVisibilityProperty, value); }
        }

        #endregion

        #region SmallChange

        // Using a DependencyProperty as the backing store for SmallChange.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(double), typeof(RangeSlider), new PropertyMetadata(0.1));

        /// <summary>
        /// Copied into both inner sliders once, when the control loads; with no change callback,
        /// later changes do not reach the sliders. Also passed to CalcUtil.IsEqual whenever a value
        /// is checked for change.
        /// </summary>
        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        #endregion

        #region Minimum

        // Using a DependencyProperty as the backing store for Minimum.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Assigning through this wrapper refreshes the labels. A value set by XAML, binding or
        /// style goes to the dependency property directly without this setter, and shows up in the
        /// labels at the next RefreshHMI, such as the one run on Loaded.
        /// </summary>
        public double Minimum
        {
            get { return (double)this.GetValue(MinimumProperty); }
            set
            {
                this.SetValue(MinimumProperty, value);
                this.RefreshHMI();
            }
        }



        #endregion

        #region LowerValue

        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Plain store with no change callback; the handlers in this class read and write
        /// LowerSlider.Value, not this property.
        /// </summary>
        public double LowerValue
        {
            get { return (double)this.GetValue(LowerValueProperty); }
            set
            {
                this.SetValue(LowerValueProperty, value);
            }
        }

        #endregion

        #region UpperValue

        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Plain store like LowerValue; the handlers work on UpperSlider.Value instead.
        /// </summary>
        public double UpperValue
        {
            get { return (double)this.GetValue(UpperValueProperty); }
            set
            {
                this.SetValue(UpperValueProperty, value);
            }
        }

        #endregion

        #region Maximum

        // Using a DependencyProperty as the backing store for Maximum.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(1.0));

        /// <summary>
        /// Same refresh rule as Minimum; with the defaults 0 and 1 the middle label is built from
        /// 0.5.
        /// </summary>
        public double Maximum
        {
            set
            {
                SetValue(MaximumProperty, value);
                RefreshHMI();
            }
            get
            {
                return (double)GetValue(MaximumProperty);
            }
        }

        #endregion

        #region TickFrequency

        // Using a DependencyProperty as the backing store for TickFrequency.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register("TickFrequency", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(1.0, OnTickFrequencyPropertyChanged));

        /// <summary>
        /// Forwarded by OnTickFrequencyPropertyChanged to the tick bar and both sliders. The
        /// callback runs only when the value changes, so the default 1.0 is never pushed by this
        /// code.
        /// </summary>
        public double TickFrequency
        {
            get
            {
                return (double)GetValue(TickFrequencyProperty);
            }
            set
            {
                SetValue(TickFrequencyProperty, value);
            }
        }

        #endregion

        #region TickVisibility

        // Using a DependencyProperty as the backing store for TickVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TickVisibilityProperty =
            DependencyProperty.Register("TickVisibility", typeof(Visibility), typeof(RangeSlider), new UIPropertyMetadata(Visibility.Visible, OnTickVisibilityPropertyChanged));

        /// <summary>
        /// Forwarded by OnTickVisibilityPropertyChanged, which affects only TickBarTop.
        /// </summary>
        public Visibility TickVisibility
        {
            get
            {
                return (Visibility)GetValue(TickVisibilityProperty);
            }
            set
            {
                SetValue(TickVisibilityProperty, value);
            }
        }

        #endregion

        #region ValueToolTipVisibility

        // Using a DependencyProperty as the backing store for ValueToolTipVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueToolTipVisibilityProperty =
            DependencyProperty.Register("ValueToolTipVisibility", typeof(Visibility), typeof(RangeSlider), new UIPropertyMetadata(Visibility.Collapsed, OnValueToolTipVisibilityPropertyChanged));

        /// <summary>
        /// Forwarded by OnValueToolTipVisibilityPropertyChanged to both value tooltips.
        /// </summary>
        public Visibility ValueToolTipVisibility
        {
            get
            {
                return (Visibility)GetValue(ValueToolTipVisibilityProperty);
            }
            set
            {
                SetValue(ValueToolTipVisibilityProperty, value);
            }
        }

        #endregion

        #endregion

        #region Constructor

        public RangeSlider()
        {
            // Uses the current culture's language tag so formatting done by WPF inside the control
            // follows the user's culture rather than the WPF default of en-US; the child elements
            // inherit it.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);

            this.InitializeComponent();

            // Turned on here, so a new instance enforces thumb order by default.
            this.IsRangeCheckEnabled = true;
            // Wiring is deferred to Loaded, by which time property values set in XAML on this
            // control have been applied.
            this.Loaded += this.Slider_Loaded;
        }

        #endregion

        #region Load Events

        /// <summary>
        /// Copies SmallChange to both sliders, attaches the range-check handlers, then fills the
        /// labels and value texts from the now-applied property values. Slider changes made before
        /// this point pass through no range check.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            this.LowerSlider.SmallChange = this.SmallChange;
            this.UpperSlider.SmallChange = this.SmallChange;

            this.LowerSlider.ValueChanged += this.LowerSlider_ValueChanged;
            this.UpperSlider.ValueChanged += this.UpperSlider_ValueChanged;

            RefreshHMI();

            this.UpdateTextValues();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rewrites the maximum, minimum and middle labels with DescriptionConverter, falling back
        /// to "{0:0.}" when it is null, then refreshes the value texts. Callers can run it again
        /// after swapping a converter or setting Minimum or Maximum without the CLR wrapper.
        /// </summary>
        public void RefreshHMI()
        {
            tbMax.Content = DescriptionConverter?.ConvertToString(Maximum) ?? String.Format("{0:0.}", Maximum);
            tbMin.Content = DescriptionConverter?.ConvertToString(Minimum) ?? String.Format("{0:0.}", Minimum);

            this.UpdateMidText();
            this.UpdateTextValues();
        }

        private void UpdateMidText()
        {
            // Midpoint of the bounds, not of the thumbs: Minimum 0 and Maximum 10 give 5.
            double mid = (Minimum + Maximum) / 2.0;
            tbMid.Content = DescriptionConverter?.ConvertToString(mid) ?? String.Format("{0:0.}", mid);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Keeps the upper thumb at or above the lower one. Example: upper at 0.3, lower dragged to
        /// 0.5, so upper becomes 0.5; that raises UpperSlider_ValueChanged, whose Math.Min leaves
        /// lower at 0.5. The mutual updates stop after one round because a slider raises
        /// ValueChanged only when its value actually changes.
        /// </summary>
        private void LowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsRangeCheckEnabled)
            {
                if (RangeOffsetIsNull)
                {
                    UpperSlider.Value = LowerSlider.Value;
                }
                else
                {
                    UpperSlider.Value = Math.Max(UpperSlider.Value, LowerSlider.Value);
                }
            }

            this.UpdateTextValues();
        }

        /// <summary>
        /// Mirror of the lower handler: an upper thumb moved below the lower one drags the lower
        /// thumb with it, e.g. lower 0.6 and upper moved to 0.4 gives lower 0.4.
        /// </summary>
        private void UpperSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsRangeCheckEnabled)
            {
                if (RangeOffsetIsNull)
                {
                    LowerSlider.Value = UpperSlider.Value;
                }
                else
                {
                    LowerSlider.Value = Math.Min(UpperSlider.Value, LowerSlider.Value);
                }
            }

            this.UpdateTextValues();
        }

        /// <summary>
        /// Returns early unless the source is a RangeSlider and the new value a double, then gives
        /// the tick bar and both inner sliders the same spacing.
        /// </summary>
        private static void OnTickFrequencyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            RangeSlider ctrl = source as RangeSlider;

            if (ctrl == null || !(args.NewValue is double))
                return;

            ctrl.TickBarTop.TickFrequency = (double)args.NewValue;
            ctrl.UpperSlider.TickFrequency = (double)args.NewValue;
            ctrl.LowerSlider.TickFrequency = (double)args.NewValue;
        }

        /// <summary>
        /// Shows or hides only TickBarTop; the inner sliders' own tick settings are left as they
        /// are.
        /// </summary>
        private static void OnTickVisibilityPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            RangeSlider ctrl = source as RangeSlider;

            if (ctrl == null || !(args.NewValue is Visibility))
                return;

            ctrl.TickBarTop.Visibility = (Visibility)args.NewValue;
        }

        /// <summary>
        /// Applies the visibility to both value tooltips together.
        /// </summary>
        private static void OnValueToolTipVisibilityPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            RangeSlider ctrl = source as RangeSlider;

            if (ctrl == null || !(args.NewValue is Visibility))
                return;

            ctrl.LowerValueTxtTT.Visibility = (Visibility)args.NewValue;
            ctrl.UpperValueTxtTT.Visibility = (Visibility)args.NewValue;
        }

        #endregion

        #region LowerValueChangedEventHandler

        #region LowerValueChanged

        /// <summary>
        /// Bubbling routed event, raised from OnSliderMouseUp with the lower thumb's previous and
        /// new values, so a parent element can handle it for any RangeSlider inside it.
        /// </summary>
        public static readonly RoutedEvent LowerValueChangedEvent =
                    EventManager.RegisterRoutedEvent("LowerValueChanged", RoutingStrategy.Bubble,
                                                     typeof(RoutedPropertyChangedEventHandler<double>), typeof(RangeSlider));

        public event RoutedPropertyChangedEventHandler<double> LowerValueChanged
        {
            add
            {
                AddHandler(LowerValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(LowerValueChangedEvent, value);
            }
        }

        #endregion

        #region OnMouseDown

        /// <summary>
        /// Baselines for change detection: set on mouse-down and after each raised event, and
        /// compared against on mouse-up and when typed text is committed. Both start at 0.
        /// </summary>
        private double oldValueLower;
        private double oldValueUpper;
        /// <summary>
        /// Set by TextChanged on a value box and cleared by textChanged, so a commit acts only when
        /// the text was edited since the last commit.
        /// </summary>
        private bool hasValueChanged;

        /// <summary>
        /// Snapshots both thumbs as the gesture starts, so OnSliderMouseUp reports a whole drag as
        /// one event with its starting value rather than one event per step.
        /// </summary>
        private void OnSliderMouseDown(object sender, MouseButtonEventArgs e)
        {
            oldValueLower = LowerSlider.Value;
            oldValueUpper = UpperSlider.Value;
        }

        #endregion

        #region OnMouseUp

        /// <summary>
        /// For each thumb that CalcUtil.IsEqual, given SmallChange, reports as differing from its
        /// baseline, raises the matching event and moves the baseline to the current value. Both
        /// checks run, so a drag that pushed the other thumb through the range check reports that
        /// thumb too. textChanged also calls this with null args, which this method never reads.
        /// </summary>
        private void OnSliderMouseUp(object sender, MouseButtonEventArgs e)
        {
            double lower = LowerSlider.Value;
            if (!CalcUtil.IsEqual(lower, oldValueLower, SmallChange))
            {
                this.RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValueLower, lower, LowerValueChangedEvent));
                oldValueLower = lower;
            }

            double upper = UpperSlider.Value;
            if (!CalcUtil.IsEqual(upper, oldValueUpper, SmallChange))
            {
                this.RaiseEvent(new RoutedPropertyChangedEventArgs<double>(oldValueUpper, upper, UpperValueChangedEvent));
                oldValueUpper = upper;
            }

            this.UpdateTextValues();
        }
        #endregion

        #endregion

        #region UpperValueChangedEventHandler

        #region UpperValueChanged

        /// <summary>
        /// Counterpart of LowerValueChangedEvent for the upper thumb, raised the same way.
        /// </summary>
        public static readonly RoutedEvent UpperValueChangedEvent =
                    EventManager.RegisterRoutedEvent("UpperValueChanged", RoutingStrategy.Bubble,
                                                     typeof(RoutedPropertyChangedEventHandler<double>), typeof(RangeSlider));

        public event RoutedPropertyChangedEventHandler<double> UpperValueChanged
        {
            add
            {
                AddHandler(UpperValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(UpperValueChangedEvent, value);
            }
        }

        /// <summary>
        /// Writes each thumb's formatted value into its text box using TextConverter or "{0:N1}".
        /// When the box's Text is bound, a local Text value would override that binding, so the
        /// formatted value goes to the tooltip instead and the bound text is left alone.
        /// </summary>
        private void UpdateTextValues()
        {
            var LowerValueBinding = BindingOperations.GetBinding(LowerValueTxt, TextBox.TextProperty);
            if (LowerValueBinding == null) {
                LowerValueTxt.Text = this.TextConverter?.ConvertToString(this.LowerSlider.Value) ?? String.Format("{0:N1}", LowerSlider.Value);
            } else {
                LowerValueTxt.ToolTip = this.TextConverter?.ConvertToString(this.LowerSlider.Value) ?? String.Format("{0:N1}", LowerSlider.Value);
            }

            var UpperValueBinding = BindingOperations.GetBinding(UpperValueTxt, TextBox.TextProperty);
            if (UpperValueBinding == null)
            {
                UpperValueTxt.Text = this.TextConverter?.ConvertToString(this.UpperSlider.Value) ?? String.Format("{0:N1}", UpperSlider.Value);
            }
            else
            {
                UpperValueTxt.ToolTip = this.TextConverter?.ConvertToString(this.UpperSlider.Value) ?? String.Format("{0:N1}", UpperSlider.Value);
            }
        }

        /// <summary>
        /// Commits typed text from the box in sender, parsed by double.TryParse with the current
        /// culture; text that fails to parse leaves the slider alone. The value is compared with
        /// the last baseline, not the current slider value, and assigning it applies the slider's
        /// clamping to its bounds and, once loaded, the range check. Calling OnSliderMouseUp then
        /// raises the public events and rewrites the texts from the sliders, which replaces
        /// unparsable input in an unbound box.
        /// </summary>
        private void textChanged(object sender)
        {
            // Nothing was typed since the last commit, so a focus loss or Return alone does
            // nothing.
            if (!hasValueChanged)
            {
                return;
            }

            double temp = 0;

            if (sender == LowerValueTxt && double.TryParse(LowerValueTxt.Text, out temp)) {
                if (!CalcUtil.IsEqual(temp, oldValueLower, SmallChange)) {
                    LowerSlider.Value = temp;
                }
            } else if (sender == UpperValueTxt && double.TryParse(UpperValueTxt.Text, out temp)) {
                if (!CalcUtil.IsEqual(temp, oldValueUpper, SmallChange)) {
                    UpperSlider.Value = temp;
                }
            }

            hasValueChanged = false;
            OnSliderMouseUp(this, null);
        }

        /// <summary>
        /// Leaving the box commits its text.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            textChanged(sender);
        }

        /// <summary>
        /// Only marks the edit; parsing waits for Return or focus loss, so partial input is not
        /// applied key by key.
        /// </summary>
        private void OnTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            hasValueChanged = true;
        }

        /// <summary>
        /// Return commits the text like a focus loss; marking the key handled stops it bubbling to
        /// parent elements.
        /// </summary>
        private void Txt_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                textChanged(sender);
            }
        }

        #endregion

        #endregion
    }
}
