/*
 * A user control that edits a double through a slider, a text box and min, mid and max labels, and
 * reports edits as bubbling routed events. Dependency property callbacks push Value into the inner
 * Slider and the text box, clamped to Min and Max, while changes to Min, Max and TickFrequency
 * redraw the labels through RefreshHMI. Typed text is committed on Enter or lost focus via
 * changeValue, ValidateInput and Input2double. The drag handlers toggle dragStarted so that
 * changes during a drag raise ValueChangedIntermediate, and mouse down and up compare oldValue to
 * decide on a final ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Media = System.Windows.Media;
using System.ComponentModel;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for SliderWithPrefix.xaml
    /// </summary>
    public partial class SliderWithPrefix : UserControl
    {
        #region Types
        // Default converter to use for conversion of the value (computer) to something human readable
        static private TypeConverter DefDescriptionConverter = new FloatTypeConverter0();
        #endregion

        #region Events
        /// <summary>
        /// Routed event to broadcast when the value changes
        /// </summary> 
        static public readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(SliderWithPrefix));

        /// <summary>
        /// Routed event to broadcast that the value changed but is not yet finished
        /// </summary> 
        static public readonly RoutedEvent ValueChangedIntermediateEvent = EventManager.RegisterRoutedEvent(
            "ValueChangedIntermediate", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(SliderWithPrefix));

        /// <summary>
        /// Event to connect to when the value changes
        /// </summary> 
        public event RoutedEventHandler ValueChanged
        {
            // Handlers live in the element's routed-event store rather than a delegate field, so
            // ancestors can also listen with AddHandler on ValueChangedEvent as it bubbles up.
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Event to connect to while the value is changing
        /// </summary> 
        public event RoutedEventHandler ValueChangedIntermediate
        {
            add { AddHandler(ValueChangedIntermediateEvent, value); }
            remove { RemoveHandler(ValueChangedIntermediateEvent, value); }
        }

        /// <summary>
        /// Raises the bubbling ValueChanged event from this control; handlers get a plain
        /// RoutedEventArgs with no number in it, so they read the new value from Value.
        /// </summary>
        private void RaiseValueChangedEvent(double value)
        {
            var ev_arg = new RoutedEventArgs(ValueChangedEvent);
            this.RaiseEvent(ev_arg);
        }

        /// <summary>
        /// Raised instead of ValueChanged by OnValuePropertyChanged while a slider drag is in
        /// progress, so listeners can follow values that are not final yet.
        /// </summary>
        private void RaiseValueChangedIntermediateEvent()
        {
            var ev_arg = new RoutedEventArgs(ValueChangedIntermediateEvent);
            this.RaiseEvent(ev_arg);
        }
        #endregion

        #region data
        /// <summary>
        /// Value captured on slider mouse-down; OnSliderMouseUp compares against it to decide
        /// whether a ValueChanged is due.
        /// </summary>
        double oldValue;
        /// <summary>
        /// True between the drag-started and drag-completed handlers; OnValuePropertyChanged reads
        /// it to choose the intermediate event over ValueChanged.
        /// </summary>
        bool dragStarted = false;
        #endregion

        #region Dependency Properties: HMI
        /// <summary>
        /// Optional converter for the editable text box in both directions; when null,
        /// SetTextBoxValue formats with N1 and Input2double falls back to double.TryParse.
        /// </summary>
        public TypeConverter TextConverter { get; set; }

        /// <summary>
        /// Formats the min, mid and max labels. The default is one FloatTypeConverter0 instance
        /// shared by every control, and setting null makes the labels use the whole-number format
        /// {0:0.}. Assigning a converter does not redraw the labels until RefreshHMI runs.
        /// </summary>
        public TypeConverter DescriptionConverter { get; set; } = DefDescriptionConverter;

        #region Value

        /// <summary> 
        /// Value 
        /// </summary> 
        static public readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(double), typeof(SliderWithPrefix), new PropertyMetadata(0.0, OnValuePropertyChanged));

        /// <summary> 
        /// Value 
        /// </summary> 
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            // Setting a different number runs OnValuePropertyChanged, which clamps only what the
            // slider and text box show; the stored number stays as it was set.
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        #region Max

        /// <summary> 
        /// Maximale Value 
        /// </summary> 
        static public readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max",
            typeof(double), typeof(SliderWithPrefix), new PropertyMetadata(100.0, OnMaxPropertyChanged));

        /// <summary> 
        /// Maximale Value 
        /// </summary> 
        public double Max
        {
            get { return (double)GetValue(MaxProperty); }
            // Lowering Max below the current Value pulls Value down to Max in
            // OnMaxPropertyChanged.
            set { SetValue(MaxProperty, value); }
        }
        #endregion

        #region Min
        /// <summary> 
        /// Minimale Value 
        /// </summary> 
        static public readonly DependencyProperty MinProperty = DependencyProperty.Register("Min",
            typeof(double), typeof(SliderWithPrefix), new PropertyMetadata(-100.0, OnMinPropertyChanged));
        /// <summary> 
        /// Minimale Value 
        /// </summary> 
        public double Min
        {
            get { return (double)GetValue(MinProperty); }
            // Raising Min above the current Value pulls Value up to Min in OnMinPropertyChanged.
            set { SetValue(MinProperty, value); }
        }
        #endregion

        #region TickFrequency
        /// <summary> 
        /// tick frequency for the slider 
        /// </summary> 
        static public readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency",
            typeof(double), typeof(SliderWithPrefix),
            new PropertyMetadata(1.0, OnTickFrequencyChanged));

        /// <summary> 
        /// tick frequency for the slider 
        /// </summary> 
        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            // Copied to the inner Slider by OnTickFrequencyChanged; the default 1.0 does not
            // trigger that callback, since no change occurs.
            set { SetValue(TickFrequencyProperty, value); }
        }
        #endregion

        #region Prefix
        /// <summary> 
        /// descriptor to be shown before the textbox with the value 
        /// </summary> 
        static public readonly DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix",
            typeof(string), typeof(SliderWithPrefix),
            new PropertyMetadata("Prefix"));

        /// <summary> 
        /// descriptor to be shown before the textbox with the value 
        /// </summary> 
        public string Prefix
        {
            get { return (string)GetValue(PrefixProperty); }
            // No callback is registered, so code here never copies it anywhere; bindings without
            // an explicit source resolve it against this control because the constructor makes the
            // control its own DataContext.
            set { SetValue(PrefixProperty, value); }
        }
        #endregion

        #region Unit
        /// <summary> 
        /// descriptor to be shown after the textbox with the value 
        /// </summary> 
        static public readonly DependencyProperty UnitProperty = DependencyProperty.Register("Unit", typeof(string),
            typeof(SliderWithPrefix), new PropertyMetadata("[°]"));

        /// <summary> 
        /// descriptor to be shown after the textbox with the value 
        /// </summary> 
        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            // Like Prefix, this has no callback and is only reached through bindings against the
            // control.
            set { SetValue(UnitProperty, value); }
        }
        #endregion

        #region DefaultValue
        /// <summary> 
        /// default value of the slider; setting it shows the default slider 
        /// </summary> 
        static public readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue",
            typeof(double), typeof(SliderWithPrefix),
            new PropertyMetadata(0.0, (d, e) => ((SliderWithPrefix)d).DefaultValueVisibility = Visibility.Visible));

        /// <summary> 
        /// default value of the slider; setting it shows the default slider 
        /// </summary> 
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            // DefaultValueVisibility is also switched on by the property change callback, so a
            // binding or SetValue that changes the value shows the marker as well.
            set
            {
                SetValue(DefaultValueProperty, value);
                // Assigning the value it already holds, such as the initial 0.0, fires no change
                // callback, so this explicit line is what shows the marker in that case; bindings
                // skip this CLR setter and rely on the callback.
                DefaultValueVisibility = Visibility.Visible;
            }
        }
        #endregion

        #region DefaultValueVisibility
        /// <summary> 
        /// Visibility property indicating wether the default slider is shown or not 
        /// </summary> 
        static public readonly DependencyProperty DefaultValueVisibilityProperty =
            DependencyProperty.Register("DefaultValueVisibility",
            typeof(Visibility), typeof(SliderWithPrefix), new PropertyMetadata(Visibility.Collapsed));

        /// <summary> 
        /// Visibility property indicating wether the default slider is shown or not 
        /// </summary> 
        public Visibility DefaultValueVisibility
        {
            get { return (Visibility)GetValue(DefaultValueVisibilityProperty); }
            // Settable only inside the assembly; nothing in this class sets it back to Collapsed
            // once a default value has been given.
            internal set { SetValue(DefaultValueVisibilityProperty, value); }
        }
        #endregion

        #region Oritentation
        /// <summary> 
        /// Orientation property indicating wether the slider is horizontal or vertical 
        /// </summary> 
        static public readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SliderWithPrefix),
            new PropertyMetadata(Orientation.Horizontal, OnOrientationPropertyChanged));

        /// <summary> 
        /// Orientation property indicating wether the slider is horizontal or vertical 
        /// </summary> 
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            // A change re-docks the inner parts in OnOrientationPropertyChanged; setting
            // Horizontal while already Horizontal runs nothing.
            set { SetValue(OrientationProperty, value); }
        }
        #endregion

        #region DescriptionVisibility
        /// <summary> 
        /// Visibility Description 
        /// </summary> 
        static public readonly DependencyProperty DescriptionVisibilityProperty =
            DependencyProperty.Register("DescriptionVisibility", typeof(Visibility),
            typeof(SliderWithPrefix), new PropertyMetadata(Visibility.Collapsed));

        /// <summary> 
        /// Visibility Description 
        /// </summary> 
        public Visibility DescriptionVisibility
        {
            get { return (Visibility)GetValue(DescriptionVisibilityProperty); }
            // Starts Collapsed and has no callback; code in this class never reads it, so it takes
            // effect only through what binds to it.
            set { SetValue(DescriptionVisibilityProperty, value); }
        }
        #endregion

        #region MinVisibility
        /// <summary> 
        /// Visibility of the minimum description 
        /// </summary> 
        public static readonly DependencyProperty MinVisibilityProperty =
            DependencyProperty.Register("MinVisibility", typeof(Visibility), typeof(SliderWithPrefix),
            new PropertyMetadata(Visibility.Visible));

        /// <summary> 
        /// Visibility of the minimum description 
        /// </summary> 
        public Visibility MinVisibility
        {
            get { return (Visibility)GetValue(MinVisibilityProperty); }
            set { SetValue(MinVisibilityProperty, value); }
        }
        #endregion

        #region MaxVisibility
        /// <summary> 
        /// Visibility of the maximum description 
        /// </summary> 
        public static readonly DependencyProperty MaxVisibilityProperty =
            DependencyProperty.Register("MaxVisibility", typeof(Visibility),
            typeof(SliderWithPrefix), new PropertyMetadata(Visibility.Visible));

        /// <summary> 
        /// Visibility of the maximum description 
        /// </summary> 
        public Visibility MaxVisibility
        {
            get { return (Visibility)GetValue(MaxVisibilityProperty); }
            set { SetValue(MaxVisibilityProperty, value); }
        }
        #endregion

        #region MidVisibility
        /// <summary> 
        /// Visibility of the middle description 
        /// </summary> 
        public static readonly DependencyProperty MidVisibilityProperty =
            DependencyProperty.Register("MidVisibility", typeof(Visibility),
            typeof(SliderWithPrefix), new PropertyMetadata(Visibility.Collapsed));

        /// <summary> 
        /// Visibility of the middle description 
        /// </summary> 
        public Visibility MidVisibility
        {
            get { return (Visibility)GetValue(MidVisibilityProperty); }
            set { SetValue(MidVisibilityProperty, value); }
        }
        #endregion

        #region ValueBgr
        /// <summary>
        /// Looked up once when the type initializes; the as-cast yields null if the entry is not a
        /// SolidColorBrush, and ValueBgr's default then becomes null.
        /// </summary>
        static private Media.SolidColorBrush ValueBgrDefault = ResourcesHelper.Res["RALBETO_CorpID_White"] as Media.SolidColorBrush;
        static private Media.SolidColorBrush ValueBgrMarked = ResourcesHelper.Res["RALBETO_CorpID_Orange_3"] as Media.SolidColorBrush;

        /// <summary>
        /// Every instance starts with the same shared brush object from ValueBgrDefault as its
        /// default.
        /// </summary>
        static public readonly DependencyProperty ValueBgrProperty =
            DependencyProperty.Register("ValueBgr", typeof(Media.SolidColorBrush), typeof(SliderWithPrefix),
            new PropertyMetadata(ValueBgrDefault));
        public Media.SolidColorBrush ValueBgr
        {
            get { return (Media.SolidColorBrush)GetValue(ValueBgrProperty); }
            set { SetValue(ValueBgrProperty, value); }
        }
        #endregion
        #endregion

        #region Con-/ Destructors
        public SliderWithPrefix()
        {
            InitializeComponent();

            // Makes the control its own DataContext so its markup bindings without an explicit
            // source resolve against these properties; a DataContext assigned to the control from
            // outside after construction replaces this.
            this.DataContext = this;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rewrites the text box from Value and the three labels from Min and Max. It is public so
        /// callers can redraw after swapping a converter. Under the {0:0.} fallback, Max 99.6 shows
        /// as 100.
        /// </summary>
        public void RefreshHMI()
        {
            SetTextBoxValue(Value);

            // The fallback applies both when DescriptionConverter is null and when it returns
            // null.
            tbMax.Content = DescriptionConverter?.ConvertToString(Max) ?? string.Format("{0:0.}", Max);
            tbMin.Content = DescriptionConverter?.ConvertToString(Min) ?? string.Format("{0:0.}", Min);
            UpdateMidText();
        }

        /// <summary>
        /// Commits the typed text; ValueChanged is raised here only when the parsed, clamped number
        /// differs from Value.
        /// </summary>
        private void changeValue()
        {
            var value_changed = ValidateInput(TextConverter);

            if (value_changed)
                RaiseValueChangedEvent(Value);

        }

        /// <summary>
        /// Losing focus commits the typed text the same way as pressing Enter.
        /// </summary>
        private void OnInputLostFocus(object sender, RoutedEventArgs e)
        {
            changeValue();
        }

        private void tbInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Marking the key handled stops this KeyUp from bubbling on to ancestors after the
                // commit.
                e.Handled = true;
                changeValue();
            }
        }

        /// <summary>
        /// Raises ValueChanged on release only if the value moved more than 0.01 since mouse-down;
        /// for example, going from 10.0 to 10.005 raises nothing.
        /// </summary>
        private void OnSliderMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Math.Abs(oldValue - Value) > 0.01)
                RaiseValueChangedEvent(Value);
        }

        private void OnSliderMouseDown(object sender, MouseButtonEventArgs e)
        {
            oldValue = Value;
        }

        /// <summary>
        /// When Max drops below Value, Value is clamped down. For example, Value 80 with a new Max
        /// of 50 sets Value to 50, which runs OnValuePropertyChanged. RefreshHMI then redraws, so
        /// the max and mid labels follow.
        /// </summary>
        static private void OnMaxPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = source as SliderWithPrefix;
            if (control != null)
            {
                if (control.Value > control.Max)
                    control.Value = control.Max;
                control.RefreshHMI();
            }
        }

        /// <summary>
        /// Mirror of OnMaxPropertyChanged: Value -120 with a new Min of -100 becomes -100 before
        /// the labels are redrawn.
        /// </summary>
        static private void OnMinPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = source as SliderWithPrefix;
            if (control != null)
            {
                if (control.Value < control.Min)
                    control.Value = control.Min;
                control.RefreshHMI();
            }
        }

        /// <summary>
        /// Runs whenever Value actually changes. The new number is clamped into the range for the
        /// inner Slider and the text box; for example, 150 with Max 100 shows 100 on the slider and
        /// the text 100.0 under the N1 fallback.
        /// </summary>
        public static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = source as SliderWithPrefix;
            if (control == null)
                return;

            double v = (double)args.NewValue;
            // Max is applied before Min, so if Min exceeds Max the result is Min.
            v = Math.Min(v, control.Max);
            v = Math.Max(v, control.Min);

            // Writing the inner Slider's Value lets its thumb follow text edits and programmatic
            // changes.
            control.Slider.Value = v;
            control.SetTextBoxValue(v);

            // During a drag only the intermediate event fires; every other change of Value that
            // reaches this callback raises ValueChanged here.
            if (control.dragStarted) control.RaiseValueChangedIntermediateEvent();
            else control.RaiseValueChangedEvent(control.Slider.Value);
        }

        /// <summary>
        /// Pushes TickFrequency to the inner Slider, which uses it for tick spacing and, when
        /// snapping to ticks is enabled, as the step size. RefreshHMI then redraws the text.
        /// </summary>
        static private void OnTickFrequencyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = source as SliderWithPrefix;
            if (control != null)
            {
                control.Slider.TickFrequency = control.TickFrequency;
                control.RefreshHMI();
            }
        }

        /// <summary>
        /// Re-docks the prefix panel, slider area, description panel and labels for the chosen
        /// orientation, then sets the inner Slider's orientation. No callback runs for the default
        /// Horizontal, so the else branch runs only when switching back from Vertical.
        /// </summary>
        static private void OnOrientationPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = source as SliderWithPrefix;
            if (control == null)
                return;

            if (control.Orientation == Orientation.Vertical)
            {
                // Vertical: the prefix is docked to the bottom and the slider area to the top; the
                // descriptions and slider go to the right, the max label to the top, and the min
                // and mid labels to the bottom.
                DockPanel.SetDock(control.spPrefix, Dock.Bottom);
                DockPanel.SetDock(control.dpSlider, Dock.Top);
                DockPanel.SetDock(control.dpDescriptor, Dock.Right);
                DockPanel.SetDock(control.Slider, Dock.Right);
                DockPanel.SetDock(control.tbMin, Dock.Bottom);
                DockPanel.SetDock(control.tbMax, Dock.Top);
                DockPanel.SetDock(control.tbMid, Dock.Bottom);

                // Both the label and its content get the same alignment, so the text sits at the
                // matching end of the slider.
                control.tbMin.VerticalContentAlignment = control.tbMin.VerticalAlignment = VerticalAlignment.Bottom;
                control.tbMax.VerticalContentAlignment = control.tbMax.VerticalAlignment = VerticalAlignment.Top;
                control.tbMid.VerticalContentAlignment = control.tbMid.VerticalAlignment = VerticalAlignment.Center;

                control.tbMin.HorizontalContentAlignment = control.tbMax.HorizontalContentAlignment = control.tbMid.HorizontalContentAlignment = HorizontalAlignment.Right;

                control.Slider.VerticalAlignment = VerticalAlignment.Stretch;
                control.Slider.HorizontalAlignment = HorizontalAlignment.Right;
                control.Slider.Margin = new Thickness(0, 0, 10, 0);
                control.Slider.Cursor = Cursors.ScrollW;
            }
            else
            {
                // Horizontal: the prefix is docked left and the slider area right, the
                // descriptions sit above the slider, the min label goes left, and the max and mid
                // labels go right.
                DockPanel.SetDock(control.spPrefix, Dock.Left);
                DockPanel.SetDock(control.dpSlider, Dock.Right);
                DockPanel.SetDock(control.dpDescriptor, Dock.Top);
                DockPanel.SetDock(control.Slider, Dock.Bottom);
                DockPanel.SetDock(control.tbMin, Dock.Left);
                DockPanel.SetDock(control.tbMax, Dock.Right);
                DockPanel.SetDock(control.tbMid, Dock.Right);

                control.tbMin.VerticalAlignment = control.tbMax.VerticalAlignment = control.tbMid.VerticalAlignment = VerticalAlignment.Bottom;

                control.tbMin.HorizontalContentAlignment = HorizontalAlignment.Left;
                control.tbMax.HorizontalContentAlignment = HorizontalAlignment.Right;
                control.tbMid.HorizontalContentAlignment = HorizontalAlignment.Center;
                control.tbMid.HorizontalAlignment = HorizontalAlignment.Center;
                
                control.Slider.HorizontalAlignment = HorizontalAlignment.Stretch;
                control.Slider.VerticalAlignment = VerticalAlignment.Top;
                control.Slider.Margin = new Thickness(3, 0, 0, 0);
                control.Slider.Cursor = Cursors.ScrollN;
            }
            control.Slider.Orientation = control.Orientation;
        }


        /// <summary>
        /// Parses tbInput, clamps the result into the range, stores it in Value and returns whether
        /// it differed. For example, with Min -100 and Max 100, typing 250 gives 100; if Value was
        /// already 100, the method returns false.
        /// </summary>
        private bool ValidateInput(TypeConverter converter)
        {
            double new_double = Input2double(converter, tbInput.Text);

            // Min is applied before Max here, the reverse of OnValuePropertyChanged, so with Min
            // above Max this yields Max.
            new_double = Math.Max(Min, new_double);
            new_double = Math.Min(Max, new_double);

            var s = Value != new_double;
            Value = new_double;

            // Assigning an unchanged Value fires no property callback, so the text box would keep
            // the rejected typing, such as 250; rewriting it restores the number actually held.
            if (s == false)
                SetTextBoxValue(new_double);

            return s;
        }



        /// <summary>
        /// Tries the converter first and swallows any exception it throws. It then falls back to
        /// double.TryParse of tbInput.Text in the current culture. Text that neither accepts
        /// becomes 0; for example, abc yields 0 before clamping.
        /// </summary>
        private double Input2double(TypeConverter converter, string input)
        {
            if (converter != null)
                try
                {
                    return Convert.ToDouble(converter.ConvertFrom(input));
                }
                catch
                {
                }

            double result;
            if (!double.TryParse(tbInput.Text, out result))
                return 0;
            else return result;
        }

        private void SetTextBoxValue(double value)
        {
            // Without TextConverter, N1 writes one decimal with the current culture's group
            // separators; for example, 1234.56 becomes 1,234.6 under an English culture.
            tbInput.Text = TextConverter?.ConvertToString(value) ?? string.Format("{0:N1}", value);
        }


        private void UpdateMidText()
        {
            // Midpoint of the range; for example, the defaults -100 and 100 give 0. It is
            // recomputed only through RefreshHMI.
            var midvalue = (Min + Max) / 2;
            tbMid.Content = DescriptionConverter?.ConvertToString(midvalue) ?? string.Format("{0:0.}", midvalue);
        }
        #endregion

        private void Slider_DragCompleted(object sender, RoutedEventArgs e)
        {
            // Once cleared, later changes of Value raise ValueChanged again instead of the
            // intermediate event.
            dragStarted = false;
        }

        private void Slider_DragStarted(object sender, RoutedEventArgs e)
        {
            // From here until the drag completes, OnValuePropertyChanged raises only
            // ValueChangedIntermediate.
            dragStarted = true;
        }
    }
}
