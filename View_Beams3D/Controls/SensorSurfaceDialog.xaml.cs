/*
 * Lets the user edit the 3D beam drawing settings of one sensor at a time, picked in the cbDevice
 * combo box. The constructor fills the combo sources, sets up the sliders and subscribes
 * OnPropertyChanged to the view settings and the global unit settings. It then calls
 * ReinitSensors, which fills cbDevice and calls setSensorDialog to copy the selected beam entry's
 * settings into the controls. UI handlers write edits back into CurrentData, and OnPropertyChanged
 * pushes outside changes back into the controls. setSensorDialog moves the subscription on the
 * slice settings to each newly selected entry, and Dispose removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings.Module.Beams3D.Settings;

using TISF = SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.Beams3D.MDXControl;
using SmartFrame.Util;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;

namespace SmartFrame.Modules.View.Beams3D.Controls
{
    /// <summary>
    /// Interaction logic for SensorSurfaceDialog.xaml
    /// </summary>
    public partial class SensorSurfaceDialog : UserControl, IDisposable
    {
        /// <summary>
        /// Source of beamList and settings; through settings it also provides the TISF sensor list
        /// that fills cbDevice.
        /// </summary>
        private readonly MDXControl.MDXControl Control;

        /// <summary>
        /// Null whenever Settings is null, so callers check tisf?.Sensors before use.
        /// </summary>
        private TMEMConfigurator.TISF.TISFSettings tisf { get { return Settings?.TISF; } }
        
        private SmartFrame.App.Settings.Module.View.Beams3DSettings Settings { get { return Control?.settings; } }

        /// <summary>
        /// Matches any run of characters other than digits, '.', ',' and '-'; IsTextAllowed uses a
        /// match to reject typed text.
        /// </summary>
        private static readonly Regex _regex = new Regex("[^0-9.,-]+");

        /// <summary>
        /// The Control.beamList entry for the selected sensor. It stays null until setSensorDialog
        /// finds the key in beamList, so most handlers check it before writing.
        /// </summary>
        private SNRBeamDrawingData CurrentData;

        /// <summary>
        /// control and control.settings must be non-null here, because Settings is dereferenced
        /// without a check when subscribing.
        /// </summary>
        public SensorSurfaceDialog(MDXControl.MDXControl control)
        {
            Control = control;
            // Must run before any named element such as cmbMode or sOpacity is touched.
            InitializeComponent();

            cmbMode.ItemsSource = SmartFrame.App.Settings.Module.Beams3D.Settings.SNRSettings.MeshDrawingTypesValues;
            cbDrawMode.ItemsSource = SmartFrame.App.Settings.Module.Beams3D.Settings.SNRSettings.DrawModeValues;
            cbRangeMode.ItemsSource = SmartFrame.App.Settings.Module.Beams3D.Settings.SNRSettings.RangeModeValues;

            sOpacity.lblPrefix.Visibility = sOpacity.lblUnit.Visibility = Visibility.Collapsed;
            sOpacity.TextConverter = new FloatTypeConverter0();

            rSClipping.TextConverter = HMIUnitConverter.lengthHeightConverter;
            rSClipping.DescriptionConverter = HMIUnitConverter.distanceConverter;
            rSClipping.UpperSlider.IsSnapToTickEnabled = rSClipping.LowerSlider.IsSnapToTickEnabled = false;

            colorPicker.ColorChanged += ColorPicker_ColorChanged;

            // Subscribe settings events
            Settings.PropertyChanged += OnPropertyChanged;
            // The same handler serves both sources; it tells events apart by PropertyName and, for
            // some names, by the sender's type.
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += OnPropertyChanged;

            // Runs last, after the item sources and subscriptions are in place, so the first
            // selection finds its values in the combo lists.
            ReinitSensors();
        }

        /// <summary>
        /// Detaches the three subscriptions this dialog makes, including the one on the current
        /// entry's slice settings.
        /// </summary>
        public void Dispose()
        {
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= OnPropertyChanged;

            if (Settings != null)
                Settings.PropertyChanged -= OnPropertyChanged;

            if (CurrentData?.sliceDrawingResults?.settings != null)
                CurrentData.sliceDrawingResults.settings.PropertyChanged -= OnPropertyChanged;
        }

        #region Tools

        /// <summary>
        /// Validate App Setting changed events
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For example, a GlobalLengthUnit change re-runs setSensorDialog, so txtPosZ and the
            // clipping slider are reformatted in the new unit.
            switch (e.PropertyName)
            {
                case "ClippingMinLimit":
                case "GlobalLengthUnit": // Refresh all fields !
                    // -1 when nothing is selected; setSensorDialog then returns at once because
                    // beamList has no such key.
                    setSensorDialog((cbDevice.SelectedItem as TISF.SensorSettings)?.Key ?? -1);
                    break;
                case "BeamChanged":
                    updateSensorInfo((cbDevice.SelectedItem as TISF.SensorSettings)?.Key ?? -1);
                    break;
                case "ClippingMaxLimit":
                    rSClipping.Maximum = Control.settings.ClippingMaxLimit;
                    break;
                case "ClipAllBelow":
                    // Setting LowerValue raises Clipping_LowerValueChanged, which writes the same
                    // value back into the settings.
                    rSClipping.LowerValue = CurrentData.Settings.ClipAllBelow;
                    break;
                case "ClipAllAbove":
                    rSClipping.UpperValue = CurrentData.Settings.ClipAllAbove;
                    break;
                case "AlphaValue":
                    // AlphaValue and ZPos are only taken from a SliceDrawingSettings sender; the
                    // same names from other senders are ignored.
                    if (sender is SliceDrawingSettings)
                        sOpacity.Value = CurrentData.Settings.SliceSettings.AlphaValue;
                    break;
                case "ZPos":
                    if (sender is SliceDrawingSettings)
                        txtPosZ.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(CurrentData.Settings.SliceSettings.ZPos);
                    break;
                case "IsNew":
                    if (sender is TISF.SensorSettings)
                        ReinitSensors();
                    break;
                // The rebuild runs about 200 ms later, on a separate thread that hands
                // ReinitSensors to the UI thread through Dispatcher.Invoke, rather than inside
                // this event.
                case "IsRemoving":
                    if (sender is TISF.SensorSettings)
                        new Thread(() => 
                        { 
                            Thread.Sleep(200);
                            Dispatcher.Invoke(new Action(ReinitSensors));
                        })
                        .Start();
                    break;
            }

            // After the switch, any event from a SensorSettings also refreshes the info labels.
            // Dispatcher.Invoke runs this on the dialog's thread whichever thread raised the
            // event.
            if (sender is TISF.SensorSettings)
                Dispatcher.Invoke(new Action(() => onChangedSensor((sender as TISF.SensorSettings))));
        }

        /// <summary>
        /// Refreshes the labels only when the changed sensor is the one selected in cbDevice.
        /// </summary>
        private void onChangedSensor(TISF.SensorSettings s)
        {
            if (s == null)
                return;

            if (s.Key == (cbDevice.SelectedItem as TISF.SensorSettings)?.Key)
            {
                updateSensorInfo(s.Key);
            }
        }

        #endregion

        private void OncbDeviceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            setSensorDialog((cbDevice.SelectedItem as TISF.SensorSettings)?.Key ?? -1);
        }

        /// <summary>
        /// Order: detach from the old entry, switch CurrentData, copy every value into the
        /// controls, rebuild the surface list, then attach to the new entry. Keys not in beamList
        /// leave the dialog and CurrentData unchanged.
        /// </summary>
        private void setSensorDialog(int Key)
        {
            if (!Control.beamList.ContainsKey(Key))
                return;

            if (CurrentData?.sliceDrawingResults?.settings != null)
                CurrentData.sliceDrawingResults.settings.PropertyChanged -= OnPropertyChanged;

            // Switched before the controls are set, so the change handlers they raise write into
            // the new entry and not the previous one.
            CurrentData = Control.beamList[Key];

            cbBeamSlice.IsChecked = CurrentData.Settings.SliceSettings.DoDraw;
            cbClipping.IsChecked = CurrentData.Settings.EnableClipping;
            rSClipping.Minimum = Control.settings.ClippingMinLimit;
            rSClipping.Maximum = Control.settings.ClippingMaxLimit;
            rSClipping.LowerValue = CurrentData.Settings.ClipAllBelow;
            rSClipping.UpperValue = CurrentData.Settings.ClipAllAbove;
            sOpacity.Value = CurrentData.Settings.SliceSettings.AlphaValue;
            txtPosZ.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(CurrentData.Settings.SliceSettings.ZPos);

            cmbMode.SelectedItem = CurrentData.Settings.MeshDrawing;
            cbDrawMode.SelectedItem = CurrentData.Settings.SliceSettings.DrawMode;
            cbRangeMode.SelectedItem = CurrentData.Settings.SliceSettings.RangeMode;

            // Converts the stored System.Drawing color to a WPF color channel by channel, alpha
            // included.
            colorPicker.SelectedColor = Color.FromArgb(CurrentData.Settings.SliceSettings.PlainColor.A, CurrentData.Settings.SliceSettings.PlainColor.R, CurrentData.Settings.SliceSettings.PlainColor.G, CurrentData.Settings.SliceSettings.PlainColor.B);

            updateSensorInfo(Key);

            // Rebuilt from scratch: one ISOSurfaceItem for each entry in DrawingSettingsList, each
            // wired to RemoveISOSurface.
            lstSurfaces.Children.Clear();

            foreach(var s in CurrentData.Settings.DrawingSettingsList)
            {
                ISOSurfaceItem b = new ISOSurfaceItem(s);
                b.RemoveMe += RemoveISOSurface;
                lstSurfaces.Children.Add(b);
            }

            InvalidateVisual();

            if (CurrentData?.sliceDrawingResults?.settings != null)
                CurrentData.sliceDrawingResults.settings.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// A negative Key gives a null sensor. The type label then shows type 0 and the position
        /// label is empty; otherwise the position reads "(x; y; z) pitch°", converted for display.
        /// </summary>
        private void updateSensorInfo(int Key)
        {
            SensorData sensor = Key >= 0 ? Control.settings.GetSensorData(Key) : null;

            lblBeamType.Content = new TMConfigurator.SensorHMITypeWithPower { beam = sensor?.Type ?? 0 }.ToString();
            lblPosition.Content = sensor != null ? $"({HMIUnitConverter.lengthHeightConverter.ConvertToString(sensor.Position.X)}; {HMIUnitConverter.lengthHeightConverter.ConvertToString(sensor.Position.Y)}; {HMIUnitConverter.lengthHeightConverter.ConvertToString(sensor.Position.Z)}) {HMIUnitConverter.angleConverterDeg.ConvertToString(sensor.Orientation.Pitch)}°" : "";
        }
        private void OncbDrawModeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentData?.Settings != null)
                CurrentData.Settings.SliceSettings.DrawMode = (BeamDrawingSettings.DrawModes)Convert.ToUInt32((cbDrawMode.SelectedValue));
        }
        private void OncbRangeModeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentData?.Settings != null)
                CurrentData.Settings.SliceSettings.RangeMode = (BeamDrawingSettings.RangeModes)Convert.ToUInt32((cbRangeMode.SelectedValue));
        }

        /// <summary>
        /// Copies the picked WPF color, alpha included, into the slice's plain color; nothing
        /// happens before a sensor is loaded.
        /// </summary>
        private void ColorPicker_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (CurrentData?.Settings == null)
                return;

            Color clr = colorPicker.SelectedColor;
            CurrentData.Settings.SliceSettings.PlainColor = System.Drawing.Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
        }

        /// <summary>
        /// Only the "ZPos" name is handled; any other name is parsed and then ignored.
        /// </summary>
        private void set(string fName, string value)
        {
            if (CurrentData?.sliceDrawingResults == null)
                return;

            // Text is parsed with the invariant culture in the current display unit and stored in
            // internal units. Unparsable text leaves the value unchanged.
            float v;
            try
            {
                v = Convert.ToSingle(HMIUnitConverter.lengthHeightConverter.ConvertFrom(null, CultureInfo.InvariantCulture, value));
            }
            catch (Exception)
            {
                return;
            }

            switch (fName)
            {
                case "ZPos":
                    CurrentData.sliceDrawingResults.settings.ZPos = v;
                    break;
            }
        }

        private void OnPosZInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("ZPos", txtPosZ.Text);
        }
        /// <summary>
        /// Only Return commits the text; marking it handled keeps the key from going further.
        /// </summary>
        private void PosZInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
                return;

            e.Handled = true;
            set("ZPos", txtPosZ.Text);
        }
        /// <summary>
        /// Rejects a typed fragment that holds any character outside digits, '.', ',' and '-';
        /// other text input is let through.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }
        private static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Step size is the string "1.0" (bigstep) or "0.1", read in the current display unit and
        /// converted to internal units, then negated for down. Any exception is swallowed, leaving
        /// ZPos unchanged.
        /// </summary>
        public void set(string fName, bool up, bool bigstep = false)
        {
            if (CurrentData?.sliceDrawingResults == null)
                return;

            try
            {
                float v = Convert.ToSingle(HMIUnitConverter.lengthHeightConverter.ConvertFrom(null, CultureInfo.InvariantCulture, bigstep ? "1.0" : "0.1")) * (up ? 1 : -1);

                switch (fName)
                {
                    case "ZPos":
                        CurrentData.sliceDrawingResults.settings.ZPos += v;
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Both Z buttons use the big step, so each click moves the slice by 1.0 display unit.
        /// </summary>
        private void btnUpCamPosZClick(object sender, RoutedEventArgs e)
        {
            set("ZPos", true, true);
        }
        private void btnDownCamPosZClick(object sender, RoutedEventArgs e)
        {
            set("ZPos", false, true);
        }

        /// <summary>
        /// Setting SelectedIndex to -1 and then 0 makes the selection change even if index 0 was
        /// already selected. setSensorDialog is also called directly for the first sensor in key
        /// order. Exceptions are swallowed.
        /// </summary>
        private void ReinitSensors()
        {
            try
            {
                if (tisf?.Sensors != null)
                {
                    cbDevice.ItemsSource = tisf.Sensors.Values.OrderBy(a => a.Key);
                    cbDevice.SelectedIndex = -1;
                    cbDevice.SelectedIndex = 0;
                    cbDevice.Items.Refresh();

                    // The picker is disabled when there are zero or one sensors, since there is
                    // nothing to choose.
                    cbDevice.IsEnabled = tisf.Sensors.Count > 1;

                    setSensorDialog((cbDevice.SelectedItem as TISF.SensorSettings)?.Key ?? -1);

                }
            }
            catch { }
        }

        /// <summary>
        /// The slider works in doubles; the settings store floats.
        /// </summary>
        private void Clipping_LowerValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (CurrentData?.Settings != null)
                CurrentData.Settings.ClipAllBelow = Convert.ToSingle(rSClipping.LowerValue);
        }
        private void Clipping_UpperValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (CurrentData?.Settings != null)
                CurrentData.Settings.ClipAllAbove = Convert.ToSingle(rSClipping.UpperValue);
        }

        /// <summary>
        /// Rounds up before storing, e.g. 127.2 becomes 128; Convert.ToByte throws for values above
        /// 255.
        /// </summary>
        private void Opacity_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (CurrentData?.Settings?.SliceSettings != null)
                CurrentData.Settings.SliceSettings.AlphaValue = Convert.ToByte(Convert.ToUInt32(Math.Ceiling(sOpacity.Value)));
        }

        private void OnModeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentData?.Settings != null)
                CurrentData.Settings.MeshDrawing = (SmartFrame.App.Settings.Module.Beams3D.Settings.SNRSettings.MeshDrawingTypes)Convert.ToUInt32((cmbMode.SelectedValue));
        }

        /// <summary>
        /// The new default settings are added to the model list and to the panel together, so both
        /// stay in the same order.
        /// </summary>
        private void BtnAddClick(object sender, RoutedEventArgs e)
        {
            if (CurrentData?.Settings == null)
                return;

            var settings = new SmartFrame.App.Settings.Module.Beams3D.Settings.ISOSNRDrawingSettings();

            CurrentData.Settings.DrawingSettingsList.Add(settings);

            ISOSurfaceItem b = new ISOSurfaceItem(settings);
            b.RemoveMe += RemoveISOSurface;

            lstSurfaces.Children.Add(b);
        }

        /// <summary>
        /// Finds the item's settings with == and removes only the first match, then takes the item
        /// off the panel and disposes its settings last, after nothing here refers to them.
        /// </summary>
        private void RemoveISOSurface(object sender, EventArgs e)
        {
            ISOSurfaceItem s = sender as ISOSurfaceItem;

            if (s == null)
                return;

            s.RemoveMe -= RemoveISOSurface;

            for (int i = 0; i < CurrentData.Settings.DrawingSettingsList.Count; i++)
            {
                if (CurrentData.Settings.DrawingSettingsList[i] == s.Settings)
                {
                    CurrentData.Settings.DrawingSettingsList.RemoveAt(i);
                    break;
                }
            }

            lstSurfaces.Children.Remove(s);

            s.Settings.Dispose();
        }

        /// <summary>
        /// Shared Checked/Unchecked handler for both check boxes; the sender decides which setting
        /// gets the box's state.
        /// </summary>
        private void Checked(object sender, RoutedEventArgs e)
        {
            if (CurrentData?.Settings == null)
                return;

            if (cbClipping.Equals(sender))
                CurrentData.Settings.EnableClipping = cbClipping.IsChecked.Value;
            else if (cbBeamSlice.Equals(sender))
                CurrentData.Settings.SliceSettings.DoDraw = cbBeamSlice.IsChecked.Value;
        }
    }
}
