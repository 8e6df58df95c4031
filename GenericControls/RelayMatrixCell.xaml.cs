/*
 * Draws one clickable cell of a grid and colors its background from a set of boolean states. Each
 * state is a dependency property whose change callback calls updateRectangleColor. That method
 * picks one of five palette brushes, A to E, or white when the cell is unavailable.
 * updateCellColorPalette rebuilds the palette, taking each brush from an override color if one is
 * set, else from a named resource, else from the built-in default. The mouse handlers toggle
 * IsMapped on click and show a hover brush or a thicker border. They also raise the bubbling
 * HoverStart and HoverEnd events so ancestors can react.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Interaction logic for RelayMatrixCell.xaml
    /// </summary>
    public partial class RelayMatrixCell : UserControl
    {
        /// <summary>
        /// IsMapped is the value a click flips. It, IsActive, IsAlternating, IsAvailable and
        /// IsMappedElsewhere each repaint the cell through their change callbacks.
        /// </summary>
        public static readonly DependencyProperty IsMappedProperty = DependencyProperty.Register("IsMapped", typeof(bool), typeof(RelayMatrixCell), new PropertyMetadata(false, OnIsMappedPropertyChanged));
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(RelayMatrixCell), new PropertyMetadata(false, OnIsActivePropertyChanged));
        public static readonly DependencyProperty IsAlternatingProperty = DependencyProperty.Register("IsAlternating", typeof(bool), typeof(RelayMatrixCell), new PropertyMetadata(false, OnIsAlternatingPropertyChanged));
        /// <summary>
        /// IsAvailable is the only state that defaults to true, so a new cell is drawn from the
        /// palette rather than in white.
        /// </summary>
        public static readonly DependencyProperty IsAvailableProperty = DependencyProperty.Register("IsAvailable", typeof(bool), typeof(RelayMatrixCell), new PropertyMetadata(true, OnIsAvailablePropertyChanged));
        public static readonly DependencyProperty IsOnOnlyProperty = DependencyProperty.Register("IsOnOnly", typeof(bool), typeof(RelayMatrixCell), new PropertyMetadata(false, OnIsOnOnlyPropertyChanged));
        public static readonly DependencyProperty IsMappedElsewhereProperty = DependencyProperty.Register("IsMappedElsewhere", typeof(bool), typeof(RelayMatrixCell), new PropertyMetadata(false, OnIsMappedElsewherePropertyChanged));

        public bool IsMapped
        {
            get { return (bool)GetValue(IsMappedProperty); }
            set { SetValue(IsMappedProperty, value); }
        }
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
        public bool IsAlternating
        {
            get { return (bool)GetValue(IsAlternatingProperty); }
            set { SetValue(IsAlternatingProperty, value); }
        }
        public bool IsAvailable
        {
            get { return (bool)GetValue(IsAvailableProperty); }
            set { SetValue(IsAvailableProperty, value); }
        }
        public bool IsOnOnly
        {
            get { return (bool)GetValue(IsOnOnlyProperty); }
            set { SetValue(IsOnOnlyProperty, value); }
        }

        public bool IsMappedElsewhere
        {
            get { return (bool)GetValue(IsMappedElsewhereProperty); }
            set { SetValue(IsMappedElsewhereProperty, value); }
        }

        public static readonly DependencyProperty CellStyleProperty = DependencyProperty.Register("CellStyle", typeof(CellStyles), typeof(RelayMatrixCell), new PropertyMetadata(CellStyles.Rectangle));

        public CellStyles CellStyle
        {
            get { return (CellStyles)GetValue(CellStyleProperty); }
            set { SetValue(CellStyleProperty, value); }
        }

        /// <summary>
        /// IsEditable defaults to true. When it is false, clicks are ignored and hovering thickens
        /// the border instead of applying the hover brush.
        /// </summary>
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(RelayMatrixCell), new PropertyMetadata(true));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Color.Empty marks an override as not set. IsEmpty is true only for Color.Empty itself,
        /// so even a fully transparent color created from ARGB values counts as set and replaces
        /// the palette brush.
        /// </summary>
        public static readonly DependencyProperty CellBrush_A_Property = DependencyProperty.Register("CellBrush_A",typeof(System.Drawing.Color),typeof(RelayMatrixCell), new PropertyMetadata(System.Drawing.Color.Empty, OnBrushPropertyChanged));
        public System.Drawing.Color CellBrush_A
        {
            get { return (System.Drawing.Color)GetValue(CellBrush_A_Property); }
            set { SetValue(CellBrush_A_Property, value); }
        }
        public static readonly DependencyProperty CellBrush_B_Property = DependencyProperty.Register("CellBrush_B", typeof(System.Drawing.Color), typeof(RelayMatrixCell), new PropertyMetadata(System.Drawing.Color.Empty, OnBrushPropertyChanged));
        public System.Drawing.Color CellBrush_B
        {
            get { return (System.Drawing.Color)GetValue(CellBrush_B_Property); }
            set { SetValue(CellBrush_B_Property, value); }
        }
        public static readonly DependencyProperty CellBrush_C_Property = DependencyProperty.Register("CellBrush_C", typeof(System.Drawing.Color), typeof(RelayMatrixCell), new PropertyMetadata(System.Drawing.Color.Empty, OnBrushPropertyChanged));
        public System.Drawing.Color CellBrush_C
        {
            get { return (System.Drawing.Color)GetValue(CellBrush_C_Property); }
            set { SetValue(CellBrush_C_Property, value); }
        }
        public static readonly DependencyProperty CellBrush_D_Property = DependencyProperty.Register("CellBrush_D", typeof(System.Drawing.Color), typeof(RelayMatrixCell), new PropertyMetadata(System.Drawing.Color.Empty, OnBrushPropertyChanged));
        public System.Drawing.Color CellBrush_D
        {
            get { return (System.Drawing.Color)GetValue(CellBrush_D_Property); }
            set { SetValue(CellBrush_D_Property, value); }
        }
        public static readonly DependencyProperty CellBrush_E_Property = DependencyProperty.Register("CellBrush_E", typeof(System.Drawing.Color), typeof(RelayMatrixCell), new PropertyMetadata(System.Drawing.Color.Empty, OnBrushPropertyChanged));
        public System.Drawing.Color CellBrush_E
        {
            get { return (System.Drawing.Color)GetValue(CellBrush_E_Property); }
            set { SetValue(CellBrush_E_Property, value); }
        }
        public static readonly DependencyProperty CellBrush_Hover_Property = DependencyProperty.Register("CellBrush_Hover", typeof(System.Drawing.Color), typeof(RelayMatrixCell), new PropertyMetadata(System.Drawing.Color.Empty, OnBrushPropertyChanged));
        public System.Drawing.Color CellBrush_Hover
        {
            get { return (System.Drawing.Color)GetValue(CellBrush_Hover_Property); }
            set { SetValue(CellBrush_Hover_Property, value); }
        }
        /// <summary>
        /// The palette is rebuilt before the repaint so the new override shows in the same call.
        /// Source is always a RelayMatrixCell because every brush property is registered with that
        /// owner type.
        /// </summary>
        private static void OnBrushPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var targetCell = source as RelayMatrixCell;
            targetCell.updateCellColorPalette();
            targetCell.updateRectangleColor();
        }

        /// <summary>
        /// These are the fallback brushes, kept when there is neither an override nor a matching
        /// resource. A and B color mapped cells, C, D and E color unmapped cells, and Hover is used
        /// while the pointer is over an editable cell.
        /// </summary>
        private Brush Brush_A = Brushes.DarkOrange;
        private Brush Brush_B = Brushes.Orange;
        private Brush Brush_C = Brushes.IndianRed;
        private Brush Brush_D = Brushes.Gray;
        private Brush Brush_E = Brushes.DarkGray;
        private Brush Brush_Hover = Brushes.Yellow;


        /// <summary>
        /// Both calls come after InitializeComponent so that MainArea and MarkArea exist. At this
        /// point the cell is not yet in a visual tree, so TryFindResource reaches only its own and
        /// application resources. Ancestor resources are picked up only when a brush property later
        /// changes.
        /// </summary>
        public RelayMatrixCell()
        {
            InitializeComponent();
            updateCellColorPalette();
            updateRectangleColor();
        }
        private static void OnIsMappedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var targetCell = source as RelayMatrixCell;
            targetCell.updateRectangleColor();
        }
        private static void OnIsActivePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var targetCell = source as RelayMatrixCell;
            targetCell.updateRectangleColor();
        }
        private static void OnIsAlternatingPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var targetCell = source as RelayMatrixCell;
            targetCell.updateRectangleColor();
        }
        private static void OnIsAvailablePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var targetCell = source as RelayMatrixCell;
            targetCell.updateRectangleColor();
        }
        /// <summary>
        /// Changing IsOnOnly repaints nothing. Its value is read only in mainAreaMouseDown, at the
        /// next click.
        /// </summary>
        private static void OnIsOnOnlyPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
        }
        private static void OnIsMappedElsewherePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var targetCell = source as RelayMatrixCell;
            targetCell.updateRectangleColor();
        }

        /// <summary>
        /// Both hover events bubble, so a handler on any ancestor receives them with this cell as
        /// the original source.
        /// </summary>
        public static readonly RoutedEvent HoverStartEvent = EventManager.RegisterRoutedEvent("HoverStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RelayMatrixCell));
        public event RoutedEventHandler HoverStart { add { AddHandler(HoverStartEvent, value); } remove { RemoveHandler(HoverStartEvent, value); } }

        public static readonly RoutedEvent HoverEndEvent = EventManager.RegisterRoutedEvent("HoverEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RelayMatrixCell));
        public event RoutedEventHandler HoverEnd { add { AddHandler(HoverEndEvent, value); } remove { RemoveHandler(HoverEndEvent, value); } }

        /// <summary>
        /// A click on an available, editable cell flips IsMapped, but an IsOnOnly cell can only be
        /// switched on. For example, mapped with IsOnOnly false gives false, while mapped with
        /// IsOnOnly true stays true.
        /// </summary>
        private void mainAreaMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsAvailable && this.IsEditable)
            {
                IsMapped = (!this.IsMapped) || this.IsOnOnly;
                // When IsMapped did not change, its callback does not fire. This call then still
                // replaces the hover brush under the pointer with the state color.
                updateRectangleColor();
            }
        }
        /// <summary>
        /// These border widths give hover feedback on read-only cells, which keep their state color
        /// while hovered.
        /// </summary>
        static readonly Thickness HoverEnterThickness = new Thickness(2);
        static readonly Thickness HoverLeaveThickness = new Thickness(1);
        private void mainAreaMouseEnter(object sender, MouseEventArgs e)
        {
            // Unavailable cells get no visual hover feedback, but HoverStart is still raised for
            // them below.
            if (this.IsAvailable)
            {
                if (IsEditable)
                {
                    this.MainArea.Background = Brush_Hover;
                }
                else
                {
                    this.MainArea.BorderThickness = HoverEnterThickness;
                }
            }
            RaiseEvent(new RoutedEventArgs(HoverStartEvent));
        }

        /// <summary>
        /// IsAvailable is not checked on leave. An editable cell is repainted (white if
        /// unavailable), and a read-only cell gets its one-pixel border back.
        /// </summary>
        private void mainAreaMouseLeave(object sender, MouseEventArgs e)
        {
            if (IsEditable)
            {
                updateRectangleColor();

            }
            else
            {
                this.MainArea.BorderThickness = HoverLeaveThickness;
            }
            RaiseEvent(new RoutedEventArgs(HoverEndEvent));
        }
        /// <summary>
        /// Each brush is resolved by the same precedence: a non-empty override color, else a
        /// SolidColorBrush resource under the given key, else the current field value is kept.
        /// Brush_C has no resource key, so it is either its override or its current value.
        /// </summary>
        private void updateCellColorPalette()
        {
            // A missing resource comes back as null and fails the SolidColorBrush test, as does a
            // resource of any other type; either way it is ignored.
            var colorRes = TryFindResource("SMS_CorpID_Orange_5");

            if (!CellBrush_A.IsEmpty)
            {
                // The System.Drawing components are copied one by one into a WPF color. For
                // example, an override with ARGB 255, 200, 0, 0 becomes an opaque red
                // SolidColorBrush.
                Brush_A = new SolidColorBrush(System.Windows.Media.Color.FromArgb(CellBrush_A.A, CellBrush_A.R, CellBrush_A.G, CellBrush_A.B));
            }
            else if (colorRes is SolidColorBrush)
            {
                Brush_A = colorRes as SolidColorBrush;
            }

            colorRes = TryFindResource("SMS_CorpID_Orange");
            if (!CellBrush_B.IsEmpty)
            {
                Brush_B = new SolidColorBrush(System.Windows.Media.Color.FromArgb(CellBrush_B.A, CellBrush_B.R, CellBrush_B.G, CellBrush_B.B));
            }
            else if (colorRes is SolidColorBrush)
            {
                Brush_B = colorRes as SolidColorBrush;
            }

            if (!CellBrush_C.IsEmpty)
            {
                Brush_C = new SolidColorBrush(System.Windows.Media.Color.FromArgb(CellBrush_C.A, CellBrush_C.R, CellBrush_C.G, CellBrush_C.B));
            }

            colorRes = TryFindResource("SMS_CorpID_DarkGrey_1");
            if (!CellBrush_D.IsEmpty)
            {
                Brush_D = new SolidColorBrush(System.Windows.Media.Color.FromArgb(CellBrush_D.A, CellBrush_D.R, CellBrush_D.G, CellBrush_D.B));
            }
            else if (colorRes is SolidColorBrush)
            {
                Brush_D = colorRes as SolidColorBrush;
            }

            colorRes = TryFindResource("SMS_CorpID_DarkGrey_2");
            if (!CellBrush_E.IsEmpty)
            {
                Brush_E = new SolidColorBrush(System.Windows.Media.Color.FromArgb(CellBrush_E.A, CellBrush_E.R, CellBrush_E.G, CellBrush_E.B));
            }
            else if (colorRes is SolidColorBrush)
            {
                Brush_E = colorRes as SolidColorBrush;
            }

            colorRes = TryFindResource("SMS_CorpID_Orange_2");
            if (!CellBrush_Hover.IsEmpty)
            {
                Brush_Hover = new SolidColorBrush(System.Windows.Media.Color.FromArgb(CellBrush_Hover.A, CellBrush_Hover.R, CellBrush_Hover.G, CellBrush_Hover.B));
            }
            else if (colorRes is SolidColorBrush)
            {
                Brush_Hover = colorRes as SolidColorBrush;
            }
        }

        /// <summary>
        /// Public, so callers can force a repaint. Unavailable cells are painted white. Otherwise
        /// mapped cells use A when active and B when not, and unmapped cells use C when active,
        /// else D when alternating, else E. For example, available, unmapped, inactive and
        /// alternating gives Brush_D.
        /// </summary>
        public void updateRectangleColor()
        {
            if (this.IsAvailable)
            {
                // MarkArea is updated only while the cell is available, so it keeps its last
                // visibility once the cell becomes unavailable.
                MarkArea.Visibility = this.IsMappedElsewhere ? Visibility.Visible : Visibility.Collapsed;
                if (this.IsMapped)
                {
                    MainArea.Background = IsActive ? Brush_A : Brush_B;
                }
                else
                {
                    // IsActive outranks IsAlternating, so an active, alternating, unmapped cell
                    // uses Brush_C.
                    MainArea.Background = IsActive ? Brush_C : IsAlternating ? Brush_D : Brush_E;
                }
            }
            else
            {
                // The static Brushes.White is used directly, not a palette brush, so overrides and
                // resources do not affect the unavailable color.
                MainArea.Background = Brushes.White;
            }
        }
    }
}
