/*
 * Keeps one ISOSNRDrawingSettings object in step with this control. The constructor loads its SNR
 * threshold, opacity, draw flag and surface colour into the child controls, and each handler
 * writes an edit straight back to that same object. The SNR text box only commits its value on
 * focus loss or Return. The RemoveMe event asks the owner to remove this item, so the item never
 * removes itself.
 */
using SmartFrame.App.Settings.Module.Beams3D.Settings;
using SmartFrame.WPF.Controls;

using System;

using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartFrame.Modules.View.Beams3D.Controls
{
    /// <summary>
    /// Interaction logic for ISOSurfaceItem.xaml
    /// </summary>
    public partial class ISOSurfaceItem : UserControl
    {
        public ISOSNRDrawingSettings Settings { get; set; }

        /// <summary>
        /// Matches any run of non-digit characters, so input such as '.', '-' or letters is
        /// rejected and the SNR can only be typed as a whole number.
        /// </summary>
        private static readonly Regex _regex = new("[^0-9]+");

        public ISOSurfaceItem(ISOSNRDrawingSettings drawingSettings)
        {
            Settings = drawingSettings;

            InitializeComponent();


            // "F0" shows the threshold as a whole number, for example 12.6 displays as "13", which
            // fits the digits-only input filter.
            txtSNR.Text = Settings.DrawSurfaceAtSNR.ToString("F0");

            sOpacity.lblPrefix.Visibility = sOpacity.lblUnit.Visibility = Visibility.Collapsed;
            sOpacity.TextConverter =  new SmartFrame.Generic.TypeConverters.FloatTypeConverter0();
            sOpacity.Value = Settings.AlphaValue;

            cbDoDraw.IsChecked = Settings.DoDraw;

            // The colour is copied channel by channel from a System.Drawing colour to a WPF
            // colour. The handler is attached only after SelectedColor is set, so this first
            // assignment is not written back.
            colorPicker.SelectedColor = System.Windows.Media.Color.FromArgb(Settings.SurfaceColor.A, Settings.SurfaceColor.R, Settings.SurfaceColor.G, Settings.SurfaceColor.B);
            colorPicker.ColorChanged += ColorPicker_ColorChanged;
        }

        private void ColorPicker_ColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            var c = colorPicker.SelectedColor;

            Settings.SurfaceColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        private void Opacity_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The opacity is rounded up before it is narrowed to a byte, for example 127.2 becomes
            // 128.
            Settings.AlphaValue = Convert.ToByte(Convert.ToUInt32(Math.Ceiling(sOpacity.Value)));
        }

        public event EventHandler RemoveMe;

        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            RemoveMe?.Invoke(this, new EventArgs());
        }

        private void Checked(object sender, RoutedEventArgs e)
        {
            // Both unchecked and indeterminate (null) count as false.
            Settings.DoDraw = cbDoDraw.IsChecked.HasValue && cbDoDraw.IsChecked.Value;
        }

        private void OnSNRInputLostFocus(object sender, RoutedEventArgs e)
        {
            setSNR();
        }

        private void SNRInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            // Marking Return as handled stops the key from going on to other handlers.
            e.Handled = true;
            setSNR();
        }

        private void setSNR()
        {
            Settings.DrawSurfaceAtSNR = SmartFrame.Util.HMIConverter.getFloat(txtSNR.Text, Settings.DrawSurfaceAtSNR);
            // Writing the stored value back into the box means it always shows what was actually
            // saved, in whole-number form.
            txtSNR.Text = Settings.DrawSurfaceAtSNR.ToString("F0");
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled set to true drops the typed text, so a keystroke containing any non-digit
            // never reaches the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }
    }
}
