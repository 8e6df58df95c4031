/*
 * Shows one sensor's EKTSDG active and approaching flags and its speed filter in a group box
 * headed by the sensor name, and writes edits straight back into that sensor's settings.
 * Init(MDXTMEMControl) gives the view that is invalidated after each checkbox click, and
 * Init(SensorSettings) binds the sensor and loads its values; it can be called again to switch
 * sensors. Until a sensor is bound, edits change nothing. Dispose drops both references.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    /// <summary>
    /// Edits the EKTSDG settings (active, direction, speed filter) of the selected sensor.
    /// </summary>
    public class TWEKTSDGPropertiesControl : UserControl, IDisposable
    {
        private MDXTMEMControl TMEMControl;
        private SensorSettings Sensor;
        private readonly CheckBox cbActive = new CheckBox() { Content = "Active", Margin = new Thickness(2) };
        private readonly CheckBox cbApproaching = new CheckBox() { Content = "Approaching", Margin = new Thickness(2) };
        private readonly TextBox txtSpeed = new TextBox() { Width = 60, Margin = new Thickness(2) };
        private readonly Label lbUnit = new Label();

        public TWEKTSDGPropertiesControl()
        {
            StackPanel speed = new StackPanel() { Orientation = Orientation.Horizontal };
            speed.Children.Add(txtSpeed);
            speed.Children.Add(lbUnit);
            StackPanel panel = new StackPanel();
            panel.Children.Add(cbActive);
            panel.Children.Add(cbApproaching);
            panel.Children.Add(speed);
            Content = new GroupBox() { Content = panel };
            // Refresh runs even when no sensor is bound; with no view set it does nothing.
            cbActive.Click += (s, e) => { if (Sensor != null) Sensor.EKTSDG.IsActive = cbActive.IsChecked == true; Refresh(); };
            cbApproaching.Click += (s, e) => { if (Sensor != null) Sensor.EKTSDG.IsApproaching = cbApproaching.IsChecked == true; Refresh(); };
            txtSpeed.LostFocus += (s, e) =>
            {
                UInt16 value;
                // Text that is not a whole number from 0 to 65535, such as "-5" or "70000", leaves
                // the filter unchanged, and UpdateSpeed then puts the stored value back in the
                // box.
                if (Sensor != null && UInt16.TryParse(txtSpeed.Text, out value))
                    Sensor.EKTSDG.HMISpeedFilter = value;
                UpdateSpeed();
            };
        }

        public void Init(MDXTMEMControl control)
        {
            TMEMControl = control;
        }

        public void Init(SensorSettings sensor)
        {
            Sensor = sensor;
            (Content as GroupBox).Header = sensor?.HMIName;
            cbActive.IsChecked = sensor?.EKTSDG.IsActive;
            cbApproaching.IsChecked = sensor?.EKTSDG.IsApproaching;
            UpdateSpeed();
        }

        public void UpdateSpeed()
        {
            // With no sensor the box is emptied; the unit text is read again on each call, so it
            // follows the current speed unit.
            txtSpeed.Text = Sensor?.EKTSDG.HMISpeedFilter.ToString() ?? string.Empty;
            lbUnit.Content = "[" + HMIUnitConverter.speedHourConverter.UnitText + "]";
        }

        /// <summary>
        /// Called before the page is left with the active sensors; true lets the page go.
        /// </summary>
        public bool DisableEKTSDG(List<SensorSettings> sensors)
        {
            return true;
        }

        private void Refresh()
        {
            TMEMControl?.Invalidate();
        }

        public void Dispose()
        {
            Sensor = null;
            TMEMControl = null;
        }
    }
}
