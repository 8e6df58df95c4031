/*
 * Two-way editor for a reference body's settings. Text boxes, sliders, range sliders, a color
 * picker and a combo box are filled from a ReferenceBodySettings object, and user edits are
 * converted through the HMI unit converters and written back into it. Each write from a control
 * sets inSettingValue, so OnPropertyChanged ignores the notification that Settings raises in
 * response instead of refilling the control being edited. Changes made elsewhere run the fill
 * method for the matching group of controls. A change of the global length unit refreshes the
 * length displays even during a write, and the owner must call Dispose to detach from the global
 * unit settings.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Text.RegularExpressions;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.Beams3D.MDXControl;
using SmartFrame.Modules.View.Beams3D.Settings;
using SmartFrame.App.Manager;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.Beams3D.Controls
{
    public partial class ReferenceBodyDialog : UserControl, IDisposable
    {
        /// <summary>
        /// Render control that performs the intersection calculation for Calc_Click; it is set once
        /// in the constructor.
        /// </summary>
        readonly MDXControl.MDXControl Control;
        public ReferenceBodySettings Settings { get; set; }
        /// <summary>
        /// Matches any run of characters other than digits, '.', ',' and '-'. A typed chunk such as
        /// "1e3" contains a match at the 'e' and is rejected by OnPreviewTextInput, while "-2,5"
        /// has no match and passes.
        /// </summary>
        static readonly Regex _regex = new Regex("[^0-9.,-]+");

        public ReferenceBodyDialog(MDXControl.MDXControl control, ReferenceBodySettings settings)
        {
            // Settings must be non-null here, because the fill methods and the subscription below
            // dereference it right away.
            this.Control = control;
            this.Settings = settings;
            InitializeComponent();

            // Items are added in the order of the numeric values of ExportToFileModes.
            // fillCutSettings and OnFileModeChanged cast directly between that enum and
            // SelectedIndex, so reordering these lines would map the combo to the wrong modes.
            cmbFileMode.Items.Add(Properties.Resources.str_FileMode_NoFileWriting);
            cmbFileMode.Items.Add(Properties.Resources.str_FileMode_Boolean);
            cmbFileMode.Items.Add(Properties.Resources.str_FileMode_Values);

            stepAngle.Prefix.Content = "Angle";
            stepAngle.Postfix.Content = HMIUnitConverter.angleConverterCoarseDeg.UnitTextEmbraced;
            stepZ.Prefix.Content = "ZPosition";
            stepRadius.Prefix.Content = "Range";

            // All three step rows share one prefix width so their inputs line up. Setting MinWidth
            // and MaxWidth of each input to the same 25 pins it to exactly that width.
            double widthPrefixLabel = 60;
            double widthInput = 25;

            stepAngle.Prefix.MinWidth = stepZ.Prefix.MinWidth = stepRadius.Prefix.MinWidth = widthPrefixLabel;

            stepAngle.Input.MinWidth = stepZ.Input.MinWidth = stepRadius.Input.MinWidth = widthInput;
            stepAngle.Input.MaxWidth = stepZ.Input.MaxWidth = stepRadius.Input.MaxWidth = widthInput;

            // Step inputs commit either on Return or on losing keyboard focus, and both routes go
            // through set(string, string).
            stepAngle.Input.KeyUp += OnAngleDelta_KeyUp;
            stepAngle.Input.LostKeyboardFocus += OnAngleDeltaInputLostFocus;
            stepRadius.Input.KeyUp += OnRangeDelta_KeyUp;
            stepRadius.Input.LostKeyboardFocus += OnRangeDeltaInputLostFocus;
            stepZ.Input.KeyUp += OnZDelta_KeyUp;
            stepZ.Input.LostKeyboardFocus += OnZDeltaInputLostFocus;

            // Hidden rather than Collapsed, so these labels still reserve their layout space.
            sOpacity.lblPrefix.Visibility = sOpacity.lblUnit.Visibility = Visibility.Hidden;

            sOpacity.TextConverter = new FloatTypeConverter0();
            rSAngleOffset.TextConverter = HMIUnitConverter.angleConverterCoarseDeg;
            // Snapping is turned off on both thumbs so the angle range takes continuous values
            // instead of jumping to ticks.
            rSAngleOffset.UpperSlider.IsSnapToTickEnabled = rSAngleOffset.LowerSlider.IsSnapToTickEnabled = false;

            rSRadius.TextConverter = HMIUnitConverter.distanceConverter;
            rSRadius.UpperSlider.IsSnapToTickEnabled = rSRadius.LowerSlider.IsSnapToTickEnabled = false;

            sRotation.TextConverter = HMIUnitConverter.angleConverterCoarseDeg;

            // The fill runs while inSettingValue is false. The two explicit OnPropertyChanged
            // calls then push color and opacity into the picker and slider through the same path a
            // live change takes.
            this.fillPosition();
            this.fillAngles();
            fillCutSettings();

            this.OnPropertyChanged( this.Settings, new PropertyChangedEventArgs("Color"));
            this.OnPropertyChanged( this.Settings, new PropertyChangedEventArgs("AlphaValue"));

            // Subscribed only after the initial color has been set above, so loading the picker
            // does not write that color straight back into Settings.
            colorPicker.ColorChanged += colorPicker_ColorChanged;
            this.Settings.PropertyChanged += this.OnPropertyChanged;
            // The shared global unit settings keep a reference to this handler, and so keep the
            // dialog alive, until Dispose removes it.
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += OnPropertyChanged;
        }

        #region IDisposable Members

        /// <summary>
        /// Detaches from the global unit settings and, if still set, from Settings, then drops the
        /// Settings reference. A second call is harmless, because removing a handler that is not
        /// attached does nothing and the null check skips Settings.
        /// </summary>
        public void Dispose()
        {
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= OnPropertyChanged;
            if (this.Settings != null)
                this.Settings.PropertyChanged -= this.OnPropertyChanged;
            this.Settings = null;
        }

        #endregion 

        /// <summary>
        /// Writes position and height as text in the current length unit and loads the radius range
        /// slider. It runs at startup, after outside position or radius changes, and on a global
        /// length unit change, which is why the unit label is re-read each time.
        /// </summary>
        private void fillPosition()
        {
            // The cast requires lengthHeightConverter to be a ShortDistanceTypeConverter; any
            // other converter type would throw InvalidCastException here.
            this.lblUnit.Content = ((ShortDistanceTypeConverter)HMIUnitConverter.lengthHeightConverter).UnitTextEmbraced;
            this.txtPosX.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(this.Settings.PositionX);
            this.txtPosY.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(this.Settings.PositionY);
            this.txtPosZ.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(this.Settings.PositionZ);
            this.txtHeight.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(this.Settings.Height);
            
            // The lower thumb holds MinRadius and the upper thumb holds Radius, and
            // Radius_LowerValueChanged and Radius_UpperValueChanged map them back the same way.
            rSRadius.LowerValue = this.Settings.MinRadius;
            rSRadius.UpperValue = this.Settings.Radius;
        }

        private void fillAngles()
        {
            // The lower and upper thumbs hold StartAngle and EndAngle, mirrored by
            // Angle_LowerValueChanged and Angle_UpperValueChanged.
            rSAngleOffset.LowerValue = this.Settings.StartAngle;
            rSAngleOffset.UpperValue = this.Settings.EndAngle;
            sRotation.Value = this.Settings.RotationAngle;
        }

        private void fillCutSettings()
        {
            // Refreshes the step postfixes, inputs and export mode. The converters are paired the
            // same way set(string, string) pairs them for parsing: coarse degrees for angle,
            // distance for radius, length-height for Z.
            stepRadius.Postfix.Content = ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitTextEmbraced;
            stepZ.Postfix.Content = ((ShortDistanceTypeConverter)HMIUnitConverter.lengthHeightConverter).UnitTextEmbraced;

            stepAngle.Input.Text = HMIUnitConverter.angleConverterCoarseDeg.ConvertToString(this.Settings.CutSettings.AngleDelta);
            stepRadius.Input.Text = HMIUnitConverter.distanceConverter.ConvertToString(this.Settings.CutSettings.RadiusDelta);
            stepZ.Input.Text = HMIUnitConverter.lengthHeightConverter.ConvertToString(this.Settings.CutSettings.ZDelta);

            // The enum value is used directly as the combo index, which relies on the item order
            // set in the constructor.
            cmbFileMode.SelectedIndex = (int)this.Settings.CutSettings.ExportToFileMode;
        }

        // Input
        private void set(string fName, string value)
        {
            // Parses text typed in the displayed unit and stores it on the named setting.
            // AngleDelta parses with degrees, RadiusDelta with the distance unit, and every other
            // name with the length-height unit. A name missing from the switch is parsed but
            // stored nowhere.
            try
            {
                // Raised before the assignment so OnPropertyChanged skips the notification and the
                // box is not rewritten while typing. The finally block clears it even on the early
                // return.
                inSettingValue = true;
                TypeConverter converter = fName == "AngleDelta" ? (TypeConverter)HMIUnitConverter.angleConverterCoarseDeg
                    : fName == "RadiusDelta" ? (TypeConverter)HMIUnitConverter.distanceConverter
                    : (TypeConverter)HMIUnitConverter.lengthHeightConverter;
                float f;
                try
                {
                    // If conversion throws, the method returns without touching Settings, and the
                    // text box keeps the unparsed text.
                    f = Convert.ToSingle(converter.ConvertFrom(null, CultureInfo.InvariantCulture, value));
                }
                catch (Exception)
                {
                    return;
                }
                switch (fName)
                {
                    case "PositionX":
                        this.Settings.PositionX = f;
                        break;
                    case "PositionY":
                        this.Settings.PositionY = f;
                        break;
                    case "PositionZ":
                        this.Settings.PositionZ = f;
                        break;
                    case "Height":
                        this.Settings.Height = f;
                        break;
                    case "AngleDelta":
                        this.Settings.CutSettings.AngleDelta = f;
                        break;
                    case "RadiusDelta":
                        this.Settings.CutSettings.RadiusDelta = f;
                        break;
                    case "ZDelta":
                        this.Settings.CutSettings.ZDelta = f;
                        break;
                }
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void OnPosXInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("PositionX", txtPosX.Text);
        }

        private void PosXInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            set("PositionX", txtPosX.Text);
        }

        private void OnPosYInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("PositionY", txtPosY.Text);
        }

        private void PosYInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            set("PositionY", txtPosY.Text);
        }

        private void OnPosZInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("PositionZ", txtPosZ.Text);
        }

        private void PosZInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            set("PositionZ", txtPosZ.Text);
        }

        private void OnHightInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("Height", txtHeight.Text);
        }

        private void HightInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            set("Height", txtHeight.Text);
        }

        private void OnAngleDeltaInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("AngleDelta", stepAngle.Input.Text);
        }

        private void OnAngleDelta_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            set("AngleDelta", stepAngle.Input.Text);
        }

        private void OnZDeltaInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("ZDelta", stepZ.Input.Text);
        }

        private void OnZDelta_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            set("ZDelta", stepZ.Input.Text);
        }

        private void OnRangeDeltaInputLostFocus(object sender, RoutedEventArgs e)
        {
            set("RadiusDelta", stepRadius.Input.Text);
        }

        private void OnRangeDelta_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            e.Handled = true;
            set("RadiusDelta", stepRadius.Input.Text);
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled cancels the typed chunk, so characters matched by _regex
            // never reach the text.
            e.Handled = !IsTextAllowed(e.Text);
        }

        static bool IsTextAllowed(string text)
        {
            return !_regex.IsMatch(text);
        }

        /// <summary>
        /// Nudges a position coordinate by one step: "10.0" when bigstep is true, else "1.0". The
        /// step is read as a displayed length and converted to the stored unit, then negated when
        /// up is false. inSettingValue stays false, so the Settings notification reaches
        /// fillPosition and the boxes show the new value. Other names do nothing, and exceptions
        /// are swallowed.
        /// </summary>
        public void set(string fName, bool up, bool bigstep = false)
        {
            try
            {
                float value = Convert.ToSingle(HMIUnitConverter.lengthHeightConverter.ConvertFrom(null, CultureInfo.InvariantCulture, bigstep ? "10.0" : "1.0")) * (up ? 1 : -1);
                switch (fName)
                {
                    case "PositionX":
                        this.Settings.PositionX += value;
                        break;
                    case "PositionY":
                        this.Settings.PositionY += value;
                        break;
                    case "PositionZ":
                        this.Settings.PositionZ += value;
                        break;
                }
            }
            catch { ;}
        }

        /// <summary>
        /// Every arrow button passes bigstep as true, so one click moves the coordinate by ten
        /// displayed units, up or down.
        /// </summary>
        private void btnUpCamPosXClick(object sender, RoutedEventArgs e)
        {
            set("PositionX", true, true);
        }

        private void btnDownCamPosXClick(object sender, RoutedEventArgs e)
        {
            set("PositionX", false, true);
        }

        private void btnUpCamPosYClick(object sender, RoutedEventArgs e)
        {
            set("PositionY", true, true);
        }

        private void btnDownCamPosYClick(object sender, RoutedEventArgs e)
        {
            set("PositionY", false, true);
        }

        private void btnUpCamPosZClick(object sender, RoutedEventArgs e)
        {
            set("PositionZ", true, true);
        }

        private void btnDownCamPosZClick(object sender, RoutedEventArgs e)
        {
            set("PositionZ", false, true);
        }

        /// <summary>
        /// True only while this dialog is writing into Settings. OnPropertyChanged checks it to
        /// skip refreshing controls from the dialog's own writes.
        /// </summary>
        bool inSettingValue;

        private void Opacity_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                inSettingValue = true;
                // The slider value is rounded up before conversion, so 127.2 becomes 128. The
                // result must fit a byte, 0 to 255.
                this.Settings.AlphaValue = Convert.ToByte(Convert.ToUInt32(Math.Ceiling(sOpacity.Value)));
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void Radius_LowerValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The guard keeps the Settings notification from running fillPosition, which would
                // reload both radius thumbs and the position boxes in the middle of a drag.
                inSettingValue = true;
                this.Settings.MinRadius = Convert.ToSingle(rSRadius.LowerValue);
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void Radius_UpperValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                inSettingValue = true;
                this.Settings.Radius = Convert.ToSingle(rSRadius.UpperValue);
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void Rotation_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same guard pattern as the radius handlers; without it fillAngles would reload
                // all three angle controls.
                inSettingValue = true;
                this.Settings.RotationAngle = Convert.ToSingle(sRotation.Value);
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void Angle_LowerValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                inSettingValue = true;
                this.Settings.StartAngle = Convert.ToSingle(rSAngleOffset.LowerValue);
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void Angle_UpperValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                inSettingValue = true;
                this.Settings.EndAngle = Convert.ToSingle(rSAngleOffset.UpperValue);
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void colorPicker_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            try
            {
                inSettingValue = true;

                Color c = colorPicker.SelectedColor;
                // The WPF color is copied component by component, alpha included, into the
                // System.Drawing.Color that Settings stores. OnPropertyChanged does the reverse
                // for changes made elsewhere.
                this.Settings.Color = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            }
            finally
            {
                inSettingValue = false;
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // One handler serves both Settings and the global unit settings, and only the property
            // name decides what is refreshed. This check comes before the guard, so a unit change
            // refreshes the length and distance displays even during a write; the angle controls
            // are not refreshed here.
            if (e.PropertyName.Equals("GlobalLengthUnit"))
            {
                this.fillPosition();
                this.rSRadius.RefreshHMI();
                this.fillCutSettings();
                return;
            }

            // This is an echo of the dialog's own write, and refreshing now would overwrite the
            // control being edited.
            if (inSettingValue)
                return;

            switch (e.PropertyName)
            {
                case "Color":
                    colorPicker.SelectedColor = Color.FromArgb(Settings.Color.A, Settings.Color.R, Settings.Color.G, Settings.Color.B);
                    break;
                case "AlphaValue":
                    sOpacity.Value = this.Settings.AlphaValue;
                    break;
                case "PositionX":
                case "PositionY":
                case "PositionZ":
                case "MinRadius":
                case "Height":
                case "Radius":
                    this.fillPosition();
                    break;
                case "StartAngle":
                case "RotationAngle":
                case "EndAngle":
                    this.fillAngles();
                    break;

                // A change to any cut setting refreshes all the cut controls together through
                // fillCutSettings.
                case "AngleDelta":
                case "ZDelta":
                case "RadiusDelta":
                case "ExportToFileMode":
                    this.fillCutSettings();
                    break;
            }
        }

        private void Calc_Click(object sender, RoutedEventArgs e)
        {
            // The calculation is delegated to the render control passed to the constructor.
            Control.CalculateRefBodyIntersections();
        }

        private void OnFileModeChanged(object sender, SelectionChangedEventArgs e)
        {
            // Unlike the other writers, this does not set inSettingValue. So an ExportToFileMode
            // notification that reaches OnPropertyChanged runs fillCutSettings, which rewrites the
            // step inputs from Settings.
            this.Settings.CutSettings.ExportToFileMode = (RefBodyCutSettings.ExportToFileModes)cmbFileMode.SelectedIndex;
        }
    }
}
