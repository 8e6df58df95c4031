/*
 * Builds a small, fixed-size window in code with four text boxes for the overlay camera's X, Y and
 * Z position and its field of view. Values flow both ways through the control's
 * VideoOverlayHelper. UpdateControls copies them into the boxes, and leaving any box parses all
 * four, writes them back and redraws. The field of view is shown in degrees and stored in radians.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.DirectX;
using SmartFrame.Modules.View.TargetDraw;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Window to set the camera of the video overlay: position and field of view.
    /// </summary>
    public class SetupOverlay : Window
    {
        private readonly MDXTMEMControl TMEMControl;
        private readonly TextBox txtX = new TextBox(), txtY = new TextBox(), txtZ = new TextBox(), txtFieldOfView = new TextBox();

        /// <summary>
        /// Read anew on each use, so it follows the current settings. It is null when the control
        /// or settings are missing, and both directions check for that.
        /// </summary>
        private VideoOverlayHelper Helper => TMEMControl?.Settings?.VideoOverlayHelper;

        public SetupOverlay(MDXTMEMControl control)
        {
            TMEMControl = control;
            Title = "Overlay";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel() { Margin = new Thickness(4) };
            foreach (var row in new[] { Tuple.Create("X", txtX), Tuple.Create("Y", txtY), Tuple.Create("Z", txtZ), Tuple.Create("FOV [°]", txtFieldOfView) })
            {
                DockPanel line = new DockPanel() { Margin = new Thickness(2) };
                line.Children.Add(new Label() { Content = row.Item1, Width = 60 });
                row.Item2.Width = 80;
                row.Item2.LostFocus += Input_LostFocus;
                line.Children.Add(row.Item2);
                panel.Children.Add(line);
            }
            Content = panel;
            // Passing the window itself as sender means no box is skipped on the first fill.
            UpdateControls(this);
        }

        /// <summary>
        /// Shows the current camera values; the control given as sender keeps its text.
        /// </summary>
        public void UpdateControls(object sender)
        {
            if (Helper == null)
                return;
            Vector3 location = Helper.CameraLocation;
            SetText(txtX, location.X, sender);
            SetText(txtY, location.Y, sender);
            SetText(txtZ, location.Z, sender);
            // Radians to degrees: 0.7854 rad shows as 45.
            SetText(txtFieldOfView, Helper.FieldOfView * 180.0f / (float)Math.PI, sender);
        }

        private static void SetText(TextBox box, float value, object sender)
        {
            // Skipping the sender keeps the text being typed in that box. Values are rounded to
            // two places, so 1.23456 shows as 1.23.
            if (box != sender)
                box.Text = Math.Round(value, 2).ToString(CultureInfo.CurrentCulture);
        }

        private void Input_LostFocus(object sender, RoutedEventArgs e)
        {
            float x, y, z, fov;
            // Nothing is written unless all four boxes parse, so one bad entry leaves the whole
            // camera unchanged.
            if (Helper == null || !Parse(txtX, out x) || !Parse(txtY, out y) || !Parse(txtZ, out z) || !Parse(txtFieldOfView, out fov))
                return;
            Helper.CameraLocation = new Vector3(x, y, z);
            // Degrees back to radians: 90 becomes about 1.5708.
            Helper.FieldOfView = fov * (float)Math.PI / 180.0f;
            Helper.DirectionChanged = true;
            TMEMControl.Invalidate();
        }

        private static bool Parse(TextBox box, out float value)
        {
            return float.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }
}
