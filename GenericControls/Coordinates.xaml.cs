/*
 * A WPF user control that edits a pair of numbers in two prefixed text fields and mirrors them in
 * the X and Y dependency properties. Typed text flows through OnCoordinateChanged into X or Y, and
 * property changes flow back into the fields through the property callbacks, which format with
 * FormatString. The inUpdate flag, set during those writes, keeps the two directions from feeding
 * each other. Dropped or pasted text holding two numbers is split by getCoordinates and written
 * into both fields at once. CoordinateChanged is raised only when a parsed value actually differs
 * from the old one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Text.RegularExpressions;
using static SmartFrame.Util.HMIConverter;
using WpfControls = System.Windows.Controls;

namespace SmartFrame.WPF.Controls
{
    public partial class Coordinates : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// True while the control itself writes into the input fields. OnCoordinateChanged returns
        /// early then, so formatting a value does not parse the text again and set X or Y a second
        /// time.
        /// </summary>
        protected bool inUpdate = false;
        /// <summary>
        /// Hides the inherited Drop event. OnDrop calls it before its own work, and a handler that
        /// sets e.Handled stops the coordinate parsing.
        /// </summary>
        public System.Windows.DragEventHandler Drop;

        #region Dependency properties

        public static readonly DependencyProperty XProperty = DependencyProperty.Register(nameof(X),
            typeof(double), typeof(Coordinates), new PropertyMetadata(0.0, OnXPropertyChanged /* no data validation */));

        public static readonly DependencyProperty YProperty = DependencyProperty.Register(nameof(Y),
            typeof(double), typeof(Coordinates), new PropertyMetadata(0.0, OnYPropertyChanged /* no data validation */));

        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(nameof(ReadOnly),
            typeof(bool), typeof(Coordinates), new PropertyMetadata(false, OnReadOnlyPropertyChanged /* no data validation */));

        /// <summary>
        /// Defaults to -1, which the change callback ignores. The format stays as formatString or
        /// as the FormatProvider gives it until a value of 0 or more is set.
        /// </summary>
        public static readonly DependencyProperty NumberDecimalsProperty = DependencyProperty.Register(nameof(NumberDecimals),
            typeof(int), typeof(Coordinates), new PropertyMetadata(-1, OnNumberDecimalsPropertyChanged /* no data validation */));

        public double X
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }

        public double Y
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public int NumberDecimals
        {
            get { return (int)GetValue(NumberDecimalsProperty); }
            set { SetValue(NumberDecimalsProperty, value); }
        }

        public string XText
        {
            get { return (string)xCoordinate.Prefix.Content; }
            set { xCoordinate.Prefix.Content = value; }
        }

        public string YText
        {
            get { return (string)yCoordinate.Prefix.Content; }
            set { yCoordinate.Prefix.Content = value; }
        }

        public SmartFrame.Util.HMIConverter.IUnitFormatProvider FormatProvider { get; set; }

        private string FormatString
        {
            get
            {
                // A provider with a non-null FormatString takes precedence over formatString.
                // Setting NumberDecimals to 0 or more clears the provider.
                return FormatProvider?.FormatString ?? formatString;
            }
        }

        #endregion

        #region Callbacks of dependency properties

        /// <summary>
        /// Composite format used when no provider applies. The default rounds to whole numbers,
        /// e.g. 12.6 is shown as 13.
        /// </summary>
        private string formatString { get; set; } = "{0:0.}";

        #endregion

        #region Creation and destruction

        public Coordinates() : this("", "")
        {
        }

        public Coordinates(string firstCoord, string secondCoord)
        {
            InitializeComponent();

            xCoordinate.Init(null, firstCoord, null);
            yCoordinate.Init(null, secondCoord, null);

            // With no prefix texts, both fields get a compact layout without padding, leaving only
            // a 2-pixel gap before the second field.
            if (string.IsNullOrEmpty(firstCoord) && string.IsNullOrEmpty(secondCoord))
            {
                xCoordinate.Input.MinWidth = 30;
                yCoordinate.Input.MinWidth = 30;
                xCoordinate.Input.Margin = new Thickness(0);
                yCoordinate.Input.Margin = new Thickness(2, 0, 0, 0);
                xCoordinate.Prefix.Padding = new Thickness(0);
                yCoordinate.Prefix.Padding = new Thickness(0);
            }

            /// event handling
            xCoordinate.InputTextChanged += OnCoordinateChanged;
            yCoordinate.InputTextChanged += OnCoordinateChanged;
            // Drops reach OnDrop either on an input field or, while not yet handled, through the
            // control's own routed Drop event.
            xCoordinate.Input.Drop += OnDrop;
            yCoordinate.Input.Drop += OnDrop;
            base.Drop += OnDrop;
            xCoordinate.Paste += OnPaste;
            yCoordinate.Paste += OnPaste;
        }

        #endregion

        #region drag and drop
        private void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            Drop?.Invoke(sender, e);
            // Parsing runs only if no Drop subscriber has claimed the event. Handled ends up true
            // only when the text held two numbers.
            if (!e.Handled)
            {
                // Only Unicode text data is considered. Anything else passes null, which
                // TakeOverCoordinates rejects.
                string droppedText = e.Data.GetDataPresent(DataFormats.UnicodeText)
                    ? e.Data.GetData(DataFormats.UnicodeText) as string
                    : null;
                e.Handled = TakeOverCoordinates(droppedText);
            }
        }

        public event EditFieldWithPrefix.PastingEventHandler Paste;
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            /// raise event. clients might handle it and we don't need to do our coordinate insert in this case
            Paste?.Invoke(sender, e);
            if (!e.Handled)
            {
                // Passing true to GetDataPresent also accepts data that can be converted to
                // Unicode text.
                string pastedText = e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true)
                    ? e.SourceDataObject.GetData(DataFormats.UnicodeText) as string
                    : null;
                e.Handled = TakeOverCoordinates(pastedText);
                /// avoid validation errors resulting from pasting text with from empty to non-empty composition
                /// In gis-data we e.g. copy a whole list item containing an empty geodata element or \0; pasting in a geo edit field leads to the mentioned composition change
                if (e.Handled)
                {
                    // Cancelling keeps the raw clipboard text out of the field, so only the
                    // formatted numbers written by TakeOverCoordinates remain.
                    e.CancelCommand();
                }
            }
        }

        #endregion
        #region Event handlers

        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ctrl = e.OriginalSource as System.Windows.UIElement;
            // Enter is consumed and moves focus to the next element, so the text box never
            // receives it.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void Coord_LostFocus(object sender, RoutedEventArgs e)
        {
            // Parses the field again when it loses focus, so a value is taken over even without a
            // further text change.
            OnCoordinateChanged(sender, e);
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns false and leaves both fields untouched unless the text yields two numbers. The
        /// writes are not guarded by inUpdate, so any text-change handling runs for them just as
        /// for typed input.
        /// </summary>
        public bool TakeOverCoordinates(string text)
        {
            Tuple<double, double> coordinates = getCoordinates(text);
            if (coordinates == null)
            {
                return false;
            }

            xCoordinate.Input.Text = String.Format(FormatString, coordinates.Item1);
            yCoordinate.Input.Text = String.Format(FormatString, coordinates.Item2);

            return true;
        }

        public static Tuple<double, double> getCoordinates(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            string coordString = text.Replace(',', '.');
            Match matchFirst = Regex.Match(coordString, RegExMatchDouble);
            if (!matchFirst.Success)
            {
                return null;
            }

            try
            {
                // Invariant culture matches the dot produced by the comma replacement, whatever
                // the user's locale.
                double firstCoord = double.Parse(matchFirst.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                Match matchSecond = Regex.Match(coordString.Substring(coordString.IndexOf(matchFirst.Value) + matchFirst.Value.Length + 1),
                    RegExMatchDouble);

                if (matchSecond.Success)
                {
                    return new Tuple<double, double>(firstCoord,
                        double.Parse(matchSecond.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch { }

            // incomplete of invalid format
            return null;
        }

        /// <summary>
        /// Rewrites only the decimal separators of the first two numbers in the original text to
        /// dots and keeps every other character, e.g. "48,1,11,5" becomes "48.1,11.5". Positions
        /// come from the comma-to-dot copy, which has the same length. Blank text, or text without
        /// a second number, comes back as given.
        /// </summary>
        public static string AdjustCoordinateTextToInvariant(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            string coordString = text.Replace(',', '.');
            Match matchFirst = Regex.Match(coordString, RegExMatchDouble);
            if (!matchFirst.Success)
            {
                return text;
            }

            try
            {
                int index = coordString.IndexOf(matchFirst.Value);
                Match matchSecond = Regex.Match(coordString.Substring(index + matchFirst.Value.Length + 1),
                    RegExMatchDouble);

                var radix = matchFirst.Value.IndexOf('.');

                if (matchSecond.Success)
                {
                    if (0 <= radix)
                    {
                        // Shifts radix from a position inside the first match to a position in the
                        // whole text.
                        radix += index;
                        text = text.Substring(0, radix) + "." + text.Substring(radix + 1);
                    }

                    var otherRadix = matchSecond.Value.IndexOf('.');
                    if (0 <= otherRadix)
                    {
                        // Maps the dot inside the second match back to the original text: the
                        // offset of the first number, its length, the skipped character, the match
                        // position in the remainder and the dot within the match. For "48,1 11,5"
                        // that is 0+4+1+0+2 = 7.
                        otherRadix += index + matchFirst.Value.Length + 1 + matchSecond.Index;
                        text = text.Substring(0, otherRadix) + "." + text.Substring(otherRadix + 1);

                    }
                }
            }
            catch { }

            return text;
        }

        #endregion

        #region helper methods

        private static void OnReadOnlyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            Coordinates control = (Coordinates)source;
            control.xCoordinate.Input.IsReadOnly = (bool)e.NewValue;
            control.yCoordinate.Input.IsReadOnly = (bool)e.NewValue;

            /// also disable controls, because clients strongly rely on $COORDINATE to be updated when it has the focus
            /// ReadOnly leads to $COORDINATE not being updated any more when TextBox lost it's focus
            control.xCoordinate.Input.IsEnabled = !control.xCoordinate.Input.IsReadOnly;
            control.yCoordinate.Input.IsEnabled = !control.yCoordinate.Input.IsReadOnly;
        }

        /// <summary>
        /// Writes the new X into the first field under inUpdate, so the resulting text change is
        /// not parsed back. A format error, e.g. from a provider's string, is swallowed and leaves
        /// the old text, and finally always clears the flag.
        /// </summary>
        private static void OnXPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            Coordinates control = (Coordinates)source;

            try
            {
                control.inUpdate = true;
                double value = (double)e.NewValue;
                control.xCoordinate.Input.Text = string.Format(control.FormatString, value);
            }
            catch { }
            finally
            {
                control.inUpdate = false;
            }
        }

        /// <summary>
        /// Works like the X callback, for Y and the second field.
        /// </summary>
        private static void OnYPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            Coordinates control = (Coordinates)source;

            try
            {
                control.inUpdate = true;
                double value = 0;

                value = (double)e.NewValue;
                control.yCoordinate.Input.Text = string.Format(control.FormatString, value);
            }
            catch { }
            finally
            {
                control.inUpdate = false;
            }
        }

        private static void OnNumberDecimalsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            Coordinates control = (Coordinates)source;

            int decimals = (int)e.NewValue;
            // Negative values, including the default -1, leave the current format and provider
            // untouched.
            if (decimals < 0)
            {
                return;
            }

            control.formatString = getFormatString(decimals);
            control.FormatProvider = null; /// we prefer NumberDecimalsProperty from now on
            // Both fields are reformatted with the new precision under inUpdate, e.g. 3 decimals
            // show X = 2.5 as 2.500, with the separator of the current culture.
            control.inUpdate = true;
            control.xCoordinate.Input.Text = String.Format(control.FormatString, control.X);
            control.yCoordinate.Input.Text = String.Format(control.FormatString, control.Y);
            control.inUpdate = false;
        }

        /// <summary>
        /// Builds a composite format with one '0' per place, e.g. 3 gives "{0:0.000}" and 0 gives
        /// "{0:0.}".
        /// </summary>
        private static string getFormatString(int places)
        {
            string format = "{0:0.";
            for (int i = 0; i < places; ++i)
            {
                format += "0";
            }
            return format + "}";
        }

        #endregion

        #region events

        public event System.EventHandler CoordinateChanged;
        private void OnCoordinateChanged(object sender, EventArgs e)
        {
            if (inUpdate)
            {
                return;
            }

            // Any sender other than the first field updates Y.
            bool firstSelected = sender.Equals(xCoordinate);
            // The old values are kept so that CoordinateChanged fires only when parsing actually
            // changed X or Y. Setting X or Y also runs its callback, which rewrites the field in
            // the current format.
            double oldFirst = X;
            double oldSecond = Y;

            if (firstSelected)
            {
                /// falls cast misslingt oder nicht parsebar zurück auf Vorgabewert setzen:
                X = getDouble(xCoordinate.Input.Text, X);
            }
            else
            {
                Y = getDouble(yCoordinate.Input.Text, Y);
            }

            if (oldFirst != X || oldSecond != Y)
            {
                CoordinateChanged?.Invoke(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Optional sign, optional integer digits, optional dot, then at least one digit. There is
        /// no exponent or thousands separator, so "-12.5e3" matches only "-12.5", while ".5"
        /// matches as a whole.
        /// </summary>
        public const string RegExMatchDouble = @"[-+]?[0-9]*\.?[0-9]+";
    }
}
