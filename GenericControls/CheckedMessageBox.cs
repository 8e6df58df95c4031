using System.Windows;
using System.Windows.Controls;
using SmartFrame.WPF.Controls.Properties;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// A derived type from the SmartFrame.WPF.Controls.MessageBox, with a checked custom control at the
    /// buttom of the dialog.
    /// </summary>
    public class CheckedMessageBox : GenericMessageBox<CheckBox>
    {
        #region public

        /// <summary>
        /// The bit mask to retrieve the value of the checkbox a return value.
        /// </summary>
        public static readonly int IsCheckedMask = 0x0100;

        /// <summary>
        /// Dependency property: the current value of the checkbox
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked",
            typeof(bool),
            typeof(CheckedMessageBox),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsCheckedPropertyChanged)));

        #endregion

        #region public

        /// <summary>
        /// Wrapper for the dependency property
        /// </summary>
        public bool IsChecked
        {
            // Bound to the checkbox both ways: this property's callback sets the checkbox, and the
            // checkbox events set this property.
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Callback for the value changes
        /// </summary>
        /// <param name="source">Source object</param>
        /// <param name="args">Arguments</param>
        private static void OnIsCheckedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as CheckedMessageBox).CustomControl.IsChecked = (bool)args.NewValue;
        }

        /// <summary>
        /// Callback for the window loaded event.
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Event arguments</param>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Runs after ShowSTA has set WidthAndHeight and WindowStyle.None, so the width is
            // fixed at 400 and only the height follows the content.
            SizeToContent = SizeToContent.Height;
            Width = 400;
            WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
        }

        /// <summary>
        /// Callback for the value of the checkbox changes.
        /// </summary>
        /// <param name="sender">Source object</param>
        /// <param name="e">Event arguments</param>
        private void OnIsCheckedChanged(object sender, RoutedEventArgs e)
        {
            // The checkbox is two-state unless IsThreeState is set, so Value is not null here.
            IsChecked = CustomControl.IsChecked.Value;
        }

        /// <summary>
        /// See SmartFrame.WPF.MessageBox.Button_Click(object sender, RoutedEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void Button_Click(object sender, RoutedEventArgs e)
        {
            // Any sender other than Button2 to Button4 counts as button 1.
            int result = -1;

            if (sender == Button4)
                result = 4;
            else if (sender == Button3)
                result = 3;
            else if (sender == Button2)
                result = 2;
            else
                result = 1;

            // The button number 1 to 4 stays below 0x0100, so both fit in one int. Example: button
            // 2 with the box checked gives 2 | 256 = 258; result & 0xFF gives 2 and result &
            // IsCheckedMask is non-zero.
            int isCheckedVal = IsChecked ? IsCheckedMask : 0;

            RaiseOnButtonClickedEvent(result | isCheckedVal);
        }

        /// <summary>
        /// See SmartFrame.WPF.Controls.GenericMessageBox.InitCustomControl()
        /// </summary>
        protected override void InitCustomControl()
        {
            // Called from the base constructor through the CustomControl callback, so it sets up
            // the checkbox before it is placed in the content area.
            CustomControl.Content = Properties.Resources.str_DoNotShowAgain;
            CustomControl.Checked += OnIsCheckedChanged;
            CustomControl.Unchecked += OnIsCheckedChanged;
            CustomControl.Margin = new System.Windows.Thickness(12, 3, 10, 15);
            // Wrapping keeps long messages inside the fixed 400 width set on load.
            TextBlock_Message.TextWrapping = System.Windows.TextWrapping.Wrap;
            Loaded += OnWindowLoaded;
            // Placement is done last, after the checkbox has its content, handlers and margin.
            base.InitCustomControl();
        }

        #endregion
    }
}
