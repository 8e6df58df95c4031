/*
 * Hosts a grid of toggle cells (a MappingMatrix) in a WPF user control and exposes its settings as
 * dependency properties. Each property callback forwards the new value to the current Matrix or to
 * a named label, panel or button, so the control and the matrix share state only through that
 * forwarding. Changes made inside the matrix come back through its MappingChanged C# event and are
 * raised again as a bubbling routed event. The clear, fill and shift buttons and the cell hover
 * handlers act on the matrix, update the axis labels and raise the ActionHook and Hover events for
 * outside listeners.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
    public partial class RelayMatrix : UserControl, IDisposable
    {
        #region Member
        /// <summary>
        /// Backing field for Matrix; the constructor sets it directly, and every later assignment
        /// goes through setMatrix.
        /// </summary>
        MappingMatrix matrix;
        #endregion member
        #region Properties
        /// <summary>
        /// Setting this replaces the matrix through setMatrix, which also disposes the old one. The
        /// control therefore owns any matrix assigned to it.
        /// </summary>
        public MappingMatrix Matrix
        {
            get { return matrix; }
            set
            {
                setMatrix(value);
            }
        }
        /// <summary>
        /// Exposes the ItemsControl named relayMatrix in the XAML, which renders one item for each
        /// entry of Matrix.Matrix.
        /// </summary>
        public ItemsControl RelayField
        {
            get { return relayMatrix; }
        }
        /// <summary>
        /// Swaps the displayed matrix. It detaches and disposes the old matrix, binds the new one,
        /// pushes the control's current settings into it and calls Initialize last. Assigning the
        /// same instance again returns early, so a matrix is never disposed while it stays in use.
        /// </summary>
        private void setMatrix(MappingMatrix newMatrix)
        {
            // The check compares references, so a different but equal matrix still counts as a
            // replacement.
            if (matrix == newMatrix)
                return;
            if (matrix != null)
            {
                // Unhooking before Dispose stops a disposed matrix from raising MappingChanged
                // through this control.
                matrix.MappingChanged -= OnMatrixMappingChanged;
                matrix.Dispose();
            }
            if (newMatrix == null)
            {
                // With no matrix attached the grid shows nothing. Callbacks that touch Matrix
                // assume one is attached, so setting properties in this state needs a new matrix
                // first.
                relayMatrix.ItemsSource = null;
            }
            else
            {
                newMatrix.MappingChanged += OnMatrixMappingChanged;
                relayMatrix.ItemsSource = newMatrix.Matrix;
                // Property callbacks reach only the matrix that is attached when a value changes,
                // so a new matrix has to be brought up to date here. Only these eight values are
                // copied. Rows, Columns, the default mapping, the fill masks, BrushB to BrushE and
                // BrushHover keep whatever the new matrix already holds.
                newMatrix.AlternatingCount = AlternatingCount;
                newMatrix.CellHeigth = CellHeigth;
                newMatrix.CellWidth = CellWidth;
                newMatrix.ColumnOffset = ColumnOffset;
                newMatrix.IsEditable = IsEditable;
                newMatrix.IsMultipleSelectionAllowed = IsMultipleSelectionAllowed;
                newMatrix.CellStyle = CellStyle;
                newMatrix.BrushA = BrushA;
                // Initialize runs after all the values above are assigned, so it sees the final
                // cell size, style, editability and colour.
                newMatrix.Initialize();
            }
            // The max labels bind against the matrix through their DataContext. Pointing them at
            // newMatrix, which may be null, keeps them in step with the grid.
            lblXMax.DataContext = newMatrix;
            lblYMax.DataContext = newMatrix;
            matrix = newMatrix;
        }


        #region Dependecy Properties
        #region Matrix Properties
        /// <summary>
        /// Registered under the CLR name "Rows" although the field is called RowProperty. The
        /// default of 4 matches the 4x4 matrix built in the constructor. Callbacks do not fire for
        /// defaults, so the two values must agree.
        /// </summary>
        public static readonly DependencyProperty RowProperty = DependencyProperty.Register("Rows",
            typeof(int), typeof(RelayMatrix), new PropertyMetadata(4, new PropertyChangedCallback(OnRowPropertyChanged)));
        public int Rows
        {
            get { return (int)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns",
            typeof(int), typeof(RelayMatrix), new PropertyMetadata(4, new PropertyChangedCallback(OnColumnsPropertyChanged)));
        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }
        /// <summary>
        /// Shifts how columns are numbered or placed inside the matrix. The value is forwarded as
        /// it is, with no range check here.
        /// </summary>
        public static readonly DependencyProperty ColumnOffsetProperty = DependencyProperty.Register("ColumnOffset",
            typeof(int), typeof(RelayMatrix), new PropertyMetadata(0, new PropertyChangedCallback(OnColumnOffsetPropertyChanged)));
        public int ColumnOffset
        {
            get { return (int)GetValue(ColumnOffsetProperty); }
            set { SetValue(ColumnOffsetProperty, value); }
        }
        /// <summary>
        /// Visible, Hidden and Collapsed each lead to a different pairing of the Y label panel and
        /// its placeholder; OnYLabelVisibilityPropertyChanged sets out the cases.
        /// </summary>
        public static readonly DependencyProperty YLabelVisibilityProperty = DependencyProperty.Register("YLabelVisibility",
            typeof(Visibility), typeof(RelayMatrix), new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnYLabelVisibilityPropertyChanged)));
        public Visibility YLabelVisibility
        {
            get { return (Visibility)GetValue(YLabelVisibilityProperty); }
            set { SetValue(YLabelVisibilityProperty, value); }
        }
        public static readonly DependencyProperty XLabelVisibilityProperty = DependencyProperty.Register("XLabelVisibility",
            typeof(Visibility), typeof(RelayMatrix), new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnXLabelVisibilityPropertyChanged)));
        public Visibility XLabelVisibility
        {
            get { return (Visibility)GetValue(XLabelVisibilityProperty); }
            set { SetValue(XLabelVisibilityProperty, value); }
        }
        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register("ShowHeader",
            typeof(bool), typeof(RelayMatrix), new PropertyMetadata(true, new PropertyChangedCallback(OnShowHeaderPropertyChanged)));
        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }
        public static readonly DependencyProperty ShowButtonsProperty = DependencyProperty.Register("ShowButtons",
            typeof(bool), typeof(RelayMatrix), new PropertyMetadata(true, new PropertyChangedCallback(OnShowButtonsPropertyChanged)));
        public bool ShowButtons
        {
            get { return (bool)GetValue(ShowButtonsProperty); }
            set { SetValue(ShowButtonsProperty, value); }
        }
        public static readonly DependencyProperty ShowShiftButtonsProperty = DependencyProperty.Register("ShowShiftButtons",
            typeof(bool), typeof(RelayMatrix), new PropertyMetadata(true, new PropertyChangedCallback(OnShowShiftButtonsPropertyChanged)));
        public bool ShowShiftButtons
        {
            get { return (bool)GetValue(ShowShiftButtonsProperty); }
            set { SetValue(ShowShiftButtonsProperty, value); }
        }
        /// <summary>
        /// ALL_FALSE matches the mapping the constructor passes to its first matrix, for the same
        /// reason as the Rows default.
        /// </summary>
        public static readonly DependencyProperty DefaultMatrixMappingProperty = DependencyProperty.Register("DefaultMatrixMapping",
            typeof(DefaultRelayMatrixMapping), typeof(RelayMatrix), new PropertyMetadata(DefaultRelayMatrixMapping.ALL_FALSE, new PropertyChangedCallback(OnDefaultMatrixMappingPropertyChanged)));
        public DefaultRelayMatrixMapping DefaultMatrixMapping
        {
            get { return (DefaultRelayMatrixMapping)GetValue(DefaultMatrixMappingProperty); }
            set { SetValue(DefaultMatrixMappingProperty, value); }
        }
        /// <summary>
        /// -1 is the default and is passed through unchanged. A change also re-applies the default
        /// mapping, because the mapping may depend on the alternation count.
        /// </summary>
        public static readonly DependencyProperty AlternatingCountProperty = DependencyProperty.Register("AlternatingCount",
            typeof(int), typeof(RelayMatrix), new PropertyMetadata(-1, new PropertyChangedCallback(OnAlternatingCountPropertyChanged)));
        public int AlternatingCount
        {
            get { return (int)GetValue(AlternatingCountProperty); }
            set { SetValue(AlternatingCountProperty, value); }
        }
        public static readonly DependencyProperty LabelXStringProperty = DependencyProperty.Register("LabelXString",
            typeof(string), typeof(RelayMatrix), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnLabelXStringPropertyChanged)));
        public string LabelXString
        {
            get { return (string)GetValue(LabelXStringProperty); }
            set { SetValue(LabelXStringProperty, value); }
        }
        /// <summary>
        /// The Y axis label defaults to a localized resource string rather than an empty one. The
        /// constructor does not copy it into lblYString, so only later changes reach that label
        /// through the callback.
        /// </summary>
        public static readonly DependencyProperty LabelYStringProperty = DependencyProperty.Register("LabelYString",
            typeof(string), typeof(RelayMatrix), new PropertyMetadata(Properties.Resources.str_Trigger, new PropertyChangedCallback(OnLabelYStringPropertyChanged)));
        public string LabelYString
        {
            get { return (string)GetValue(LabelYStringProperty); }
            set { SetValue(LabelYStringProperty, value); }
        }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
            typeof(string), typeof(RelayMatrix), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnHeaderPropertyChanged)));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public static readonly DependencyProperty CellWidthProperty = DependencyProperty.Register("CellWidth",
            typeof(int), typeof(RelayMatrix), new PropertyMetadata(8, new PropertyChangedCallback(OnCellWidthPropertyChanged)));
        public int CellWidth
        {
            get { return (int)GetValue(CellWidthProperty); }
            set { SetValue(CellWidthProperty, value); }
        }
        /// <summary>
        /// The property is registered as "CellHeigth", so bindings and XAML must use that spelling.
        /// </summary>
        public static readonly DependencyProperty CellHeigthProperty = DependencyProperty.Register("CellHeigth",
            typeof(int), typeof(RelayMatrix), new PropertyMetadata(8, new PropertyChangedCallback(OnCellHeigthPropertyChanged)));
        public int CellHeigth
        {
            get { return (int)GetValue(CellHeigthProperty); }
            set { SetValue(CellHeigthProperty, value); }
        }
        public static readonly DependencyProperty IsMultipleSelectionAllowedProperty = DependencyProperty.Register("IsMultipleSelectionAllowed",
            typeof(bool), typeof(RelayMatrix), new PropertyMetadata(true, new PropertyChangedCallback(OnIsMultipleSelectionAllowedPropertyChanged)));
        public bool IsMultipleSelectionAllowed
        {
            get { return (bool)GetValue(IsMultipleSelectionAllowedProperty); }
            set { SetValue(IsMultipleSelectionAllowedProperty, value); }
        }
        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable",
            typeof(bool), typeof(RelayMatrix), new PropertyMetadata(true, new PropertyChangedCallback(OnIsEditablePropertyChanged)));
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        public static readonly DependencyProperty CellStyleProperty = DependencyProperty.Register("CellStyle",
            typeof(CellStyles), typeof(RelayMatrix), new PropertyMetadata(CellStyles.Rectangle, new PropertyChangedCallback(OnCellStylePropertyChanged)));
        public CellStyles CellStyle
        {
            get { return (CellStyles)GetValue(CellStyleProperty); }
            set { SetValue(CellStyleProperty, value); }
        }
        /// <summary>
        /// All 64 bits are set by default, so every column receives the default fill. A ulong has
        /// 64 bits, so the mask can address at most 64 columns.
        /// </summary>
        public static readonly DependencyProperty ColumnFillMaskProperty = DependencyProperty.Register("ColumnFillMask",
            typeof(ulong), typeof(RelayMatrix), new PropertyMetadata(0xffffffffffffffff, new PropertyChangedCallback(OnColumnFillMaskPropertyChanged)));
        /// <summary>
        /// If the bit for a column is 1, the according column will be filled with the shiftet value.
        /// (Value given with "DefaultMatrixMapping")
        /// </summary>
        public ulong ColumnFillMask
        {
            get { return (ulong)GetValue(ColumnFillMaskProperty); }
            set { SetValue(ColumnFillMaskProperty, value); }
        }
        /// <summary>
        /// As with ColumnFillMask, the all-ones default means every row is filled, and rows beyond
        /// 64 cannot be addressed by a bit.
        /// </summary>
        public static readonly DependencyProperty RowFillMaskProperty = DependencyProperty.Register("RowFillMask",
            typeof(ulong), typeof(RelayMatrix), new PropertyMetadata(0xffffffffffffffff, new PropertyChangedCallback(OnRowFillMaskPropertyChanged)));
        /// <summary>
        ///If the bit for a row is 1, the according row will be filled with the shiftet value.
        ///(Value given with "DefaultMatrixMapping")
        /// </summary>
        public ulong RowFillMask
        {
            get { return (ulong)GetValue(RowFillMaskProperty); }
            set { SetValue(RowFillMaskProperty, value); }
        }
        /// <summary>
        /// The field name differs from the registered name "ShowCombinedHoverText". No change
        /// callback is attached because the value is only read when a hover starts.
        /// </summary>
        public static readonly DependencyProperty ShowAlternateHoverTextProperty = DependencyProperty.Register("ShowCombinedHoverText", typeof(bool), typeof(RelayMatrix), new PropertyMetadata(false));
        public bool ShowCombinedHoverText
        {
            get { return (bool)GetValue(ShowAlternateHoverTextProperty); }
            set { SetValue(ShowAlternateHoverTextProperty, value); }
        }
        #endregion MatrixProperties
        #region ColorProperties
        /// <summary>
        /// The colours are System.Drawing.Color values, and Color.Empty means "not set". UpdateTTip
        /// skips empty colours when it builds the legend and converts the others to WPF brushes
        /// channel by channel.
        /// </summary>
        public static readonly DependencyProperty BrushAProperty = DependencyProperty.Register("BrushA",
            typeof(System.Drawing.Color), typeof(RelayMatrix), new PropertyMetadata(System.Drawing.Color.Empty, new PropertyChangedCallback(OnBrushAPropertyChanged)));
        public System.Drawing.Color BrushA
        {
            get { return (System.Drawing.Color)GetValue(BrushAProperty); }
            set { SetValue(BrushAProperty, value); }
        }
        public static readonly DependencyProperty BrushBProperty = DependencyProperty.Register("BrushB",
            typeof(System.Drawing.Color), typeof(RelayMatrix), new PropertyMetadata(System.Drawing.Color.Empty, new PropertyChangedCallback(OnBrushBPropertyChanged)));
        public System.Drawing.Color BrushB
        {
            get { return (System.Drawing.Color)GetValue(BrushBProperty); }
            set { SetValue(BrushBProperty, value); }
        }
        public static readonly DependencyProperty BrushCProperty = DependencyProperty.Register("BrushC",
            typeof(System.Drawing.Color), typeof(RelayMatrix), new PropertyMetadata(System.Drawing.Color.Empty, new PropertyChangedCallback(OnBrushCPropertyChanged)));
        public System.Drawing.Color BrushC
        {
            get { return (System.Drawing.Color)GetValue(BrushCProperty); }
            set { SetValue(BrushCProperty, value); }
        }
        public static readonly DependencyProperty BrushDProperty = DependencyProperty.Register("BrushD",
            typeof(System.Drawing.Color), typeof(RelayMatrix), new PropertyMetadata(System.Drawing.Color.Empty, new PropertyChangedCallback(OnBrushDPropertyChanged)));
        public System.Drawing.Color BrushD
        {
            get { return (System.Drawing.Color)GetValue(BrushDProperty); }
            set { SetValue(BrushDProperty, value); }
        }
        public static readonly DependencyProperty BrushEProperty = DependencyProperty.Register("BrushE",
            typeof(System.Drawing.Color), typeof(RelayMatrix), new PropertyMetadata(System.Drawing.Color.Empty, new PropertyChangedCallback(OnBrushEPropertyChanged)));
        public System.Drawing.Color BrushE
        {
            get { return (System.Drawing.Color)GetValue(BrushEProperty); }
            set { SetValue(BrushEProperty, value); }
        }
        /// <summary>
        /// The hover colour goes only to the matrix. Its callback does not refresh the tooltip
        /// legend.
        /// </summary>
        public static readonly DependencyProperty BrushHoverProperty = DependencyProperty.Register("BrushHover",
            typeof(System.Drawing.Color), typeof(RelayMatrix), new PropertyMetadata(System.Drawing.Color.Empty, new PropertyChangedCallback(OnBrushHoverPropertyChanged)));
        public System.Drawing.Color BrushHover
        {
            get { return (System.Drawing.Color)GetValue(BrushHoverProperty); }
            set { SetValue(BrushHoverProperty, value); }
        }
        #endregion ColorProperties
        #region MakeHookProperties
        /// <summary>
        /// Free text for the tooltip. An empty string hides the text area in UpdateTTip.
        /// </summary>
        public static readonly DependencyProperty TTipTextProperty = DependencyProperty.Register("TTipText",
            typeof(string), typeof(RelayMatrix), new PropertyMetadata(String.Empty, OnTTipTextPropertyChanged));
        public string TTipText
        {
            get { return (string)GetValue(TTipTextProperty); }
            set { SetValue(TTipTextProperty, value); }
        }
        /// <summary>
        /// Registered as "TTipShowLegend" although the field name mentions a colour legend. When
        /// false, UpdateTTip collapses the whole colour grid.
        /// </summary>
        public static readonly DependencyProperty TTipShowColorLegendProperty = DependencyProperty.Register("TTipShowLegend",
            typeof(bool), typeof(RelayMatrix), new PropertyMetadata(true, OnTTipShowColorLegendPropertyChanged));
        public bool TTipShowLegend
        {
            get { return (bool)GetValue(TTipShowColorLegendProperty); }
            set { SetValue(TTipShowColorLegendProperty, value); }
        }
        #endregion MakeHookProperties
        #endregion Dependecy Properties
        #endregion Properties
        #region Initialization
        /// <summary>
        /// Builds a 4x4 all-false matrix before InitializeComponent, so parsing the XAML can
        /// already find a non-null Matrix. The field is set directly, bypassing setMatrix, so
        /// Initialize is not called and the property values are not pushed here.
        /// </summary>
        public RelayMatrix()
        {
            matrix = new MappingMatrix(4, 4, DefaultRelayMatrixMapping.ALL_FALSE);
            InitializeComponent();
            relayMatrix.ItemsSource = Matrix.Matrix; /*this is done to make sure that the resourcedictionary is already loaded especially in the designer*/
            // Copies the current label and header values once. Their change callbacks handle later
            // updates but do not fire for unchanged defaults.
            lblXString.Content = LabelXString;
            lblHeader.Content = Header;
            lblXMax.DataContext = Matrix;
            lblYMax.DataContext = Matrix;
            // Subscribes last, after the grid and labels are wired, so changes to the mapping are
            // forwarded as routed events from then on.
            Matrix.MappingChanged += OnMatrixMappingChanged;
        }
        #endregion Initialization
        #region Destruction
        /// <summary>
        /// Disposes the attached matrix and then clears the property. Going through setMatrix with
        /// null unhooks MappingChanged, empties the grid and resets the label contexts. Nothing
        /// happens if no matrix is attached.
        /// </summary>
        public void Dispose()
        {
            if (Matrix != null)
            {
                Matrix.Dispose();
                Matrix = null;
            }
        }
        #endregion Destruction
        #region PropertyChangedEvents
        /// <summary>
        /// Like most callbacks below, this forwards straight to Matrix and assumes a matrix is
        /// attached.
        /// </summary>
        private static void OnRowPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).Matrix.Rows = (int)e.NewValue;
        }
        /// <summary>
        /// Unlike Rows, a column change also writes the new count into lblXMax. The value is read
        /// back from the matrix after assignment, so lblXMax shows whatever count the matrix ends
        /// up holding.
        /// </summary>
        private static void OnColumnsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.Columns = (int)e.NewValue;
            matrix.lblXMax.Content = matrix.matrix.Columns;
        }
        private static void OnColumnOffsetPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).Matrix.ColumnOffset = (int)e.NewValue;
        }
        /// <summary>
        /// Visible shows the Y labels, and dpNoText stays Hidden so it still holds its layout slot.
        /// Hidden collapses the labels but keeps that slot through dpNoText. Collapsed removes
        /// both, so the grid moves over.
        /// </summary>
        private static void OnYLabelVisibilityPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            switch ((Visibility)e.NewValue)
            {
                case Visibility.Visible:
                    matrix.dpYLabels.Visibility = Visibility.Visible;
                    matrix.dpNoText.Visibility = Visibility.Hidden;
                    break;
                case Visibility.Hidden:
                    matrix.dpYLabels.Visibility = Visibility.Collapsed;
                    matrix.dpNoText.Visibility = Visibility.Hidden;
                    break;
                case Visibility.Collapsed:
                    matrix.dpYLabels.Visibility = Visibility.Collapsed;
                    matrix.dpNoText.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        private static void OnXLabelVisibilityPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).dpXLabels.Visibility = (Visibility)e.NewValue;
        }
        /// <summary>
        /// true maps to Visible and false to Collapsed, so a hidden header gives up its space. The
        /// button and shift-button callbacks follow the same rule.
        /// </summary>
        private static void OnShowHeaderPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).lblHeader.Visibility = (bool)(e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }
        private static void OnShowButtonsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).spButtons.Visibility = (bool)(e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }
        private static void OnShowShiftButtonsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            // One flag drives both shift buttons, so they are always shown or hidden together.
            matrix.btnRight.Visibility = matrix.btnLeft.Visibility = (bool)(e.NewValue) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Only stores the new default in the matrix. The cells are refilled later, when Fill is
        /// pressed or when AlternatingCount changes.
        /// </summary>
        private static void OnDefaultMatrixMappingPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).Matrix.DefaultValue = (DefaultRelayMatrixMapping)e.NewValue;
        }
        private static void OnAlternatingCountPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.AlternatingCount = (int)e.NewValue;
            // Re-applying the default mapping after the count changes means the alternation
            // pattern takes effect at once, at the cost of overwriting cell states set by hand.
            matrix.Matrix.SetDefaultMapping(matrix.DefaultMatrixMapping);
        }
        private static void OnLabelXStringPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).lblXString.Content = (string)e.NewValue;
        }
        private static void OnLabelYStringPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).lblYString.Content = (string)e.NewValue;
        }
        private static void OnHeaderPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).lblHeader.Content = (string)e.NewValue;
        }
        private static void OnCellWidthPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).Matrix.CellWidth = (int)e.NewValue;
        }
        private static void OnCellHeigthPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).Matrix.CellHeigth = (int)e.NewValue;
        }
        private static void OnIsMultipleSelectionAllowedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).Matrix.IsMultipleSelectionAllowed = (bool)e.NewValue;
        }
        /// <summary>
        /// Reads the property back from the control rather than from e.NewValue. Inside the
        /// callback both hold the same value.
        /// </summary>
        private static void OnCellStylePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.CellStyle = matrix.CellStyle;
        }
        private static void OnIsEditablePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.IsEditable = matrix.IsEditable;
        }
        private static void OnRowFillMaskPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.RowFillMask = matrix.RowFillMask;
        }
        private static void OnColumnFillMaskPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.ColumnFillMask = matrix.ColumnFillMask;
        }
        /// <summary>
        /// Each colour change for A to E also rebuilds the tooltip legend so its swatches follow
        /// the cells.
        /// </summary>
        private static void OnBrushAPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.BrushA = matrix.BrushA;
            matrix.UpdateTTip();
        }
        private static void OnBrushBPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.BrushB = matrix.BrushB;
            matrix.UpdateTTip();
        }
        private static void OnBrushCPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.BrushC = matrix.BrushC;
            matrix.UpdateTTip();
        }
        private static void OnBrushDPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.BrushD = matrix.BrushD;
            matrix.UpdateTTip();
        }
        private static void OnBrushEPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.BrushE = matrix.BrushE;
            matrix.UpdateTTip();
        }
        private static void OnBrushHoverPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            RelayMatrix matrix = source as RelayMatrix;
            matrix.Matrix.BrushHover = matrix.BrushHover;
        }
        /// <summary>
        /// Writes the value back to its own property before refreshing. The value is unchanged at
        /// this point, so the callback does not fire again.
        /// </summary>
        private static void OnTTipTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).TTipText = (String)e.NewValue;
            (source as RelayMatrix).UpdateTTip();
        }
        private static void OnTTipShowColorLegendPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as RelayMatrix).TTipShowLegend = (bool)e.NewValue;
            (source as RelayMatrix).UpdateTTip();
        }
        #endregion PropertyChangedEvents
        #region RoutedEvent
        /// <summary>
        /// A bubbling routed event, so parent elements can handle mapping changes from any
        /// RelayMatrix inside them.
        /// </summary>
        public static readonly RoutedEvent MappingChangedEvent = EventManager.RegisterRoutedEvent("MappingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RelayMatrix));
        /// <summary>
        /// WPF wrapper event for the 'useless c# event'
        /// </summary>
        public event RoutedEventHandler MappingChanged
        {
            add { AddHandler(MappingChangedEvent, value); }
            remove { RemoveHandler(MappingChangedEvent, value); }
        }
        private void RaiseMappingChangedEvent(MappingWrapper wrapper)
        {
            // The wrapper of the changed cell is passed as the event source, so handlers read it
            // from the args' Source.
            RaiseEvent(new RoutedEventArgs(MappingChangedEvent, wrapper));
        }
        #endregion RoutedEvent
        #region ButtonsEvents
        /// <summary>
        /// Each button runs its matrix operation first and then reports which function ran, so
        /// ActionHook listeners see the matrix already updated.
        /// </summary>
        private void btnClearClicked(object sender, RoutedEventArgs e)
        {
            Matrix.ClearMatrix();
            RaiseActionHookEvent(RelayMatrixFunc.Clear);
        }
        private void btnFillClicked(object sender, RoutedEventArgs e)
        {
            Matrix.FillMatrix();
            // Fill is reported as RelayMatrixFunc.Default, matching a fill that uses the default
            // mapping.
            RaiseActionHookEvent(RelayMatrixFunc.Default);
        }
        private void btnShiftLeftClicked(object sender, RoutedEventArgs e)
        {
            Matrix.shiftLeft();
            RaiseActionHookEvent(RelayMatrixFunc.ShiftLeft);
        }
        private void btnShiftRigthClicked(object sender, RoutedEventArgs e)
        {
            Matrix.shiftRigth();
            RaiseActionHookEvent(RelayMatrixFunc.ShiftRight);
        }
        #endregion ButtonsEvents
        #region HoverEvents
        /// <summary>
        /// Shows which cell the pointer is over. The cell's DataContext must be a MappingWrapper
        /// that carries its row and column index. Events from other sources, or cells without a
        /// wrapper, are ignored.
        /// </summary>
        private void OnHoverStart(object sender, RoutedEventArgs e)
        {
            RelayMatrixCell cell = e.OriginalSource as RelayMatrixCell;
            if (cell == null)
                return;
            MappingWrapper wrapper = cell.DataContext as MappingWrapper;
            if (wrapper == null)
                return;
            string hoverText = string.Empty;
            if (ShowCombinedHoverText)
            {
                // The separator appears only when both labels are non-empty, so a missing label
                // leaves no stray " | ".
                string split = !string.IsNullOrEmpty(LabelYString) && !string.IsNullOrEmpty(LabelXString) ? " | " : string.Empty;
                // Combined mode numbers the cells row by row from 1. With 8 columns, row index 1
                // and column index 2 give 2 + 1*8 + 1 = 11. The X range labels then show 9 to 16,
                // the span of that row.
                hoverText = string.Format("{0}{1}{2} {3}", LabelYString, split, LabelXString, wrapper.ColumnIndex + wrapper.RowIndex * Columns + 1);
                lblXMin.Content = (wrapper.RowIndex * Columns + 1).ToString();
                lblXMax.Content = (wrapper.RowIndex * Columns + Columns).ToString();
            }
            else
            {
                // With a single row the row part is left out. With 3 rows, row index 1 and column
                // index 2 give "<Y> 2 | <X> 3".
                if (Rows > 1)
                {
                    hoverText += string.Format("{0} {1} | ", LabelYString, wrapper.RowIndex + 1);
                }
                hoverText += string.Format("{0} {1}", LabelXString, wrapper.ColumnIndex + 1);
            }
            // The hover text replaces the X axis caption until OnHoverEnd restores it.
            lblXString.Content = hoverText;
            // Bubble the event to anyone else
            if (Hover != null)
                Hover(this, new HoverParameter(this, cell, HoverParameter.HoverAction.Started));
        }
        /// <summary>
        /// Restores the X label text and the X range labels that a hover may have changed.
        /// </summary>
        private void OnHoverEnd(object sender, RoutedEventArgs e)
        {
            lblXString.Content = LabelXString;
            // Resets the range to the full 1..Columns span, undoing the per-row range that
            // combined mode sets.
            lblXMin.Content = 1;
            lblXMax.Content = Columns;
            // Bubble the event to anyone else
            if (Hover != null)
                Hover(this, new HoverParameter(this, null, HoverParameter.HoverAction.Ended));
        }
        /// <summary>
        /// Raised on hover start with the hovered cell and on hover end with null, so handlers must
        /// allow a null cell.
        /// </summary>
        public event EventHandler<HoverParameter> Hover;
        #endregion HoverEvents
        #region MatrixEvents
        /// <summary>
        /// Turns the matrix's plain C# event into the routed MappingChanged event, keeping the
        /// changed cell's wrapper.
        /// </summary>
        private void OnMatrixMappingChanged(object sender, MappingEventArgs e)
        {
            RaiseMappingChangedEvent(e.Wrapper);
        }
        public event MappingChangedEventHandler ActionHook;
        /// <summary>
        /// The args carry a null wrapper, so handlers must read Action rather than Wrapper. The
        /// event is raised only when at least one handler is attached.
        /// </summary>
        public void RaiseActionHookEvent(RelayMatrixFunc action)
        {
            if (ActionHook != null)
                ActionHook(this, new MappingEventArgs(null) { Action = action });
        }
        #endregion MatrixEvents
        /// <summary>
        /// Refreshes the ItemsControl's view of the matrix items and then the matrix's own visuals.
        /// Any exception from either call is caught and discarded, so the caller gets no error
        /// signal.
        /// </summary>
        public void updateMatrix()
        {
            try
            {
                relayMatrix.Items.Refresh();
                Matrix.updateVisual();
            }
            catch { }
        }
        /// <summary>
        /// Rebuilds the tooltip content from the current properties. The text area is shown only
        /// for non-empty TTipText. The colour legend is shown only when TTipShowLegend is true, and
        /// a swatch is recoloured only when its colour is set, so unset colours keep the brushes
        /// from the XAML.
        /// </summary>
        private void UpdateTTip()
        {
            if (TTipText != string.Empty)
            {
                grdToolTipText.Visibility = Visibility.Visible;
                tbTTipText.Text = TTipText;
            }
            else
                grdToolTipText.Visibility = Visibility.Collapsed;
            if (TTipShowLegend)
            {
                grdColors.Visibility = Visibility.Visible;
                // System.Drawing.Color and WPF Color are separate types, so the ARGB channels are
                // copied one by one into a new SolidColorBrush.
                if (!BrushA.IsEmpty)
                    TTipMappedActive.Background = new SolidColorBrush(Color.FromArgb(BrushA.A, BrushA.R, BrushA.G, BrushA.B));
                if (!BrushB.IsEmpty)
                    TTipMapped.Background = new SolidColorBrush(Color.FromArgb(BrushB.A, BrushB.R, BrushB.G, BrushB.B));
                if (!BrushD.IsEmpty)
                    TTipEmpty.Background = new SolidColorBrush(Color.FromArgb(BrushE.A, BrushE.R, BrushE.G, BrushE.B));
            }
            else
                grdColors.Visibility = Visibility.Collapsed;
        }
    }
}
