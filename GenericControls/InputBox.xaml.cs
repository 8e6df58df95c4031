namespace SmartFrame.WPF.Controls {
	using System.Windows;
	using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for InputBox.xaml
    /// </summary>
    public partial class InputBox : Window {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="Caption">Window title.</param>
        /// <param name="defValue">Text field initial value.</param>
        public InputBox(string Caption, string defValue) {
            InitializeComponent();
            Title = Caption;
            // A null default is shown as an empty field.
            Input.Text = defValue != null? defValue : string.Empty;
            Value = null;
        }
        /// <summary>
        /// Value stays null unless OK is pressed, so callers can tell a cancel (null) from empty
        /// input ("").
        /// </summary>
        private string Value { get; set; }

        private void OnbtOKClicked(object sender, RoutedEventArgs e) {
            Value = Input.Text;
            DialogResult = true;
            Close();
        }

        private void OnbtnCancelClicked(object sender, RoutedEventArgs e) {
            Value = null;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Splash window to ask user for a single string.
        /// </summary>
        /// <param name="Caption">Window title.</param>
        /// <param name="defValue">Text field initial value.</param>
        public static string ShowDialog(string Caption, string defValue, System.Windows.Controls.Control Master) {
            InputBox IB = new InputBox(Caption, defValue);

            if (Master != null) {
                // Master must be shown in a window, since FromVisual has no source otherwise. The
                // cursor position in device pixels is converted to WPF units, so the dialog opens
                // at the cursor. For example, at 150% scaling, pixel 300 becomes 200.
                var transform = PresentationSource.FromVisual(Master).CompositionTarget.TransformFromDevice;
                var mouse = transform.Transform(GetMousePosition());
                IB.Left = mouse.X;
                IB.Top = mouse.Y;
            } else {
                IB.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            IB.BringIntoView();
            IB.Topmost = true;
            // This blocks until the dialog closes. Closing it from the title bar also leaves Value
            // null.
            IB.ShowDialog();
            
            return IB.Value;
        }
        /// <summary>
        /// Gets position of the mouse cursor.
        /// </summary>
        /// <returns>Point of the cursor</returns>
        public static Point GetMousePosition() {
            // The cursor is read in screen pixels through Windows Forms.
            var point = System.Windows.Forms.Control.MousePosition;
            return new Point(point.X, point.Y);
        }
    }
}
