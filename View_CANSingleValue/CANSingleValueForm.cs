/*
 * Shows one CAN value in a small window as text, with optional running min/max, a fill bar, a
 * background colour for out-of-range values and a tone. Values arrive either as interpreted
 * signals through UpdateSignal or as raw frames through UpdateCANData, which cuts a bit field out
 * of the frame, applies offset and resolution, and passes the number on. RegisterValue only stores
 * the latest value and updates the min/max fields; DrawValue later writes that state to the
 * labels, bar and tone player, so a value must be registered before it can be drawn. The Settings
 * object drives the layout through its property changes, and closing either hides, removes or
 * really closes the window depending on the application level and on whether the module manager
 * started the close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.View.CANSingleValue.Properties;
using SmartFrame.Generic.Interfaces;
using System.Reflection;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Forms;
using System.IO;
using SmartFrame.Basic;
using SmartFrame.App;

namespace SmartFrame.Modules.View.CANSingleValue {
    public partial class CANSingleValueForm : SmartFrame.App.View.SmartFrameForm {
        /// <summary>
        /// Assigning settings moves the PropertyChanged subscription from the old object to the new
        /// one, binds the labels to it and copies its title into the window menu item.
        /// </summary>
        public SmartFrame.App.Settings.Module.View.CANSingleValueFormSettings Settings {
            get { return settings; }
            set {
                if (settings != null) {
                    // Unsubscribing first stops a replaced settings object from still rebuilding
                    // this form's layout when its properties change.
                    settings.PropertyChanged -= new PropertyChangedEventHandler(settings_PropertyChanged);
                }

                settings = value;

                if (settings != null) {
                    settings.SetDataBindings(this, lblValue, lblTitle, lblMinMax);
                    settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);
                    tsmiView.Text = settings.Title;
                }

                // This runs even when the new value is null, so HideOnClose always follows the
                // application level and is true only at the viewer level.
                base.HideOnClose = SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SFAppType.viewer;
            }

        }
       
        /// <summary>
        /// Only DisplayValue, Font and HorizontalBarDrawing rebuild parts of the form; any other
        /// property name is ignored here.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "DisplayValue":
                    SetupFLP();
                    break;
                case "Font":
                    SetupFont();
                    break;
                case "HorizontalBarDrawing":
                    SetupHorizontalBar();
                    break;
                default:
                    break;
            }
        }

      

        //soundcard
        private ITonePlayer beeper;

        //settings
        private SmartFrame.App.Settings.Module.View.CANSingleValueFormSettings settings;

        /// <summary>
        /// Set by CloseWindow or through ClosedByModuleManager; while true, FormClosing skips the
        /// hide or remove prompt and only stores the window settings.
        /// </summary>
        private bool closedByModuleManager;

        //tsmi (toolstripmenuitem) for windows menu
        private ToolStripMenuItem tsmiView = new ToolStripMenuItem();

        /// <summary>
        /// The menu item's Tag points back to this form, so whoever handles the item can reach the
        /// window. The as cast leaves beeper null if the created object is not an ITonePlayer, and
        /// DrawValue then treats the tone as unavailable.
        /// </summary>
        public CANSingleValueForm() {
            InitializeComponent();
            tsmiView.Tag = this;
            this.FormClosing += new FormClosingEventHandler(CANSingleValueForm_FormClosing);
            this.ShowSettingsClicked += new EventHandler(CANSingleValueForm_ShowSettingsClicked);
            beeper = DynamicObjectUtil.Create(typeof(ITonePlayer), "SmartFrameGenericsDX3D.dll", "SmartFrame.Generic.DX3D.DXPlayTone") as ITonePlayer;
        }

        //form closing
        public event EventHandler RemoveMe;
        /// <summary>
        /// Only a close started by the user, and not by the module manager, gets special handling.
        /// At the viewer level the window is marked hidden; otherwise the user picks Yes to remove
        /// the view, Cancel to keep it open, or No to hide it.
        /// </summary>
        private void CANSingleValueForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing && !closedByModuleManager) {
                if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SFAppType.viewer) {
                    //nicht wirklich schliessen
                    IsHidden = true;
                    if (settings != null) { settings.Show = false; }
                }
                else {
                    DialogResult result = MessageBox.Show(Resources.string_RemoveView1, Resources.string_RemoveView2, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes) {
                        if (RemoveMe != null) {
                            RemoveMe(this, EventArgs.Empty);
                        }
                        // Returning here skips UpdateWindowSettings, so a view that is being
                        // removed does not write its window geometry back.
                        return;
                    }
                    if (result == DialogResult.Cancel) {
                        // This return also skips UpdateWindowSettings, because the window stays as
                        // it is.
                        e.Cancel = true;
                        //Abort closing
                        return;
                    }
                    //Schliesst das Fenster ohne es zu entfernen
                    if (result == DialogResult.No) {
                        //nicht wirklich schliessen
                        e.Cancel = true;
                        IsHidden = true;
                        if (settings != null) { settings.Show = false; }
                    }
                }
            }
            // Reached by every close that was not removed or cancelled above, including closes by
            // the module manager, so the settings keep the last window geometry.
            UpdateWindowSettings();
        }

        public bool ClosedByModuleManager {
            set { closedByModuleManager = value; }
        }

        //closing of all windows
        public event EventHandler OnCloseAllWindows;
        /// <summary>
        /// The flag is set before base.CloseWindow, so any FormClosing that follows sees it and
        /// bypasses the prompt.
        /// </summary>
        public override void CloseWindow() {
            if (OnCloseAllWindows != null) { OnCloseAllWindows(this, EventArgs.Empty); }
            closedByModuleManager = true;
            base.CloseWindow();
        }

        //window settings
        public void UpdateWindowSettings() {
            if (settings == null) { return; }

            // When the window is maximised or minimised, Size and Location describe that state, so
            // RestoreBounds is stored instead to bring back the normal geometry later.
            settings.IsChild = IsMdiChild;
            settings.WindowState = WindowState;
            if (WindowState == FormWindowState.Normal) {
                settings.Size = Size;
                settings.Location = Location;
            }
            else {
                settings.Size = RestoreBounds.Size;
                settings.Location = RestoreBounds.Location;
            }
            settings.FormIdentifierString = FormIdentifierString;
        }

        public ToolStripMenuItem TSMIView { get { return tsmiView; } }

        //show module options
        private void CANSingleValueForm_ShowSettingsClicked(object sender, EventArgs e) {
            if (settings != null) {
                // The editor dialog only opens when SetPropertyObject accepts the settings object.
                PropertyEditor pe = new PropertyEditor();
                if (pe.SetPropertyObject(settings) == true) {
                    pe.ShowDialog();
                }
            }
        }

        //window last intValue
        public long LastIntValue {
            get { return lastIntValue; }
        }
        /// <summary>
        /// A non-empty lastStringValue means the latest value was text; DrawValue then shows it
        /// instead of the numeric fields.
        /// </summary>
        private string lastStringValue = string.Empty;
        private long lastIntValue;
        private float lastFloatValue;

        //form load
        private void CANSingleValueForm_Load(object sender, EventArgs e) {
            // Without settings the form keeps the designer layout. Otherwise layout, fonts and bar
            // colour are built in that order, after the stored title, size, position and window
            // state are applied.
            if (settings == null) { return; }

            //title
            if (settings != null) { Name = settings.Title; }

            //size
            if (settings != null) { Size = settings.Size; }

            //location
            if (settings != null) { Location = settings.Location; }

            //windowstate
            if (settings != null) { WindowState = settings.WindowState; }

            SetupFLP();

            SetupFont();

            SetupHorizontalBar();
        }

        /// <summary>
        /// Clearing and refilling the panel means controls switched off in the settings disappear,
        /// and those shown keep the order title, value, min/max, bar.
        /// </summary>
        private void SetupFLP() {
            flpValueControls.Controls.Clear();

            if (settings.ShowTitleInWindow) {
                flpValueControls.Controls.Add(lblTitle);
            }
            
            flpValueControls.Controls.Add(lblValue);

            if (settings.ShowMinMax) {
                flpValueControls.Controls.Add(lblMinMax);

                // The minimum width keeps the min/max text at a steady distance to the right of
                // the value while the value's digits change.
                lblValue.MinimumSize = new System.Drawing.Size(75, 0);
            }

            if (settings.HorizontalBarDrawing != CANSingleValueFormSettings.HorizontalBarOptions.Off) {
                flpValueControls.Controls.Add(lblHorizontalBar);
                // The bar height is the value font's size cut to a whole number, so a 20.25 point
                // font gives a 20 pixel bar; the width leaves 5 pixels of the panel free.
                lblHorizontalBar.Height = (int)lblValue.Font.Size;
                lblHorizontalBar.Width = flpValueControls.Width - 5;
            }
        }

        /// <summary>
        /// The title and min/max labels use half the settings font size but never less than 9.75: a
        /// 30 point font gives 15, a 16 point font gives 8, which is raised to 9.75. lblValue's
        /// font is not set here, so the bar height follows whatever font lblValue already has.
        /// </summary>
        private void SetupFont() {
            //Titel
            float titleFormFactor = settings.Font.Size / 2;
            if (titleFormFactor < 9.5) { titleFormFactor = 9.75f; }
            lblTitle.Font = new Font(settings.Font.Name, titleFormFactor, settings.Font.Style, settings.Font.Unit, settings.Font.GdiCharSet, settings.Font.GdiVerticalFont);
            lblMinMax.Font = lblTitle.Font;

            //Balken
            lblHorizontalBar.Height = (int)lblValue.Font.Size;
        }

        /// <summary>
        /// Only the colour is applied here; whether the bar is shown at all is decided in SetupFLP.
        /// </summary>
        private void SetupHorizontalBar() {
            lblHorizontalBar.BarColor = settings.HorizontalBarColor;
        }

        //updatefunction for interpreted signals
        internal bool UpdateSignal(Signal signal) {
            //catch changing signal name
            if (settings.InterpretedCANDataChoiceSettings.OverWriteTitleText) {
                // The title follows the signal name, but the window Text is only written on the UI
                // thread. On calls from other threads Text may lag behind, and the Text != Title
                // test catches that on a later call.
                if (settings.Title != signal.Name || Text != settings.Title) {
                    settings.Title = signal.Name;
                    if (!this.InvokeRequired) { Text = settings.Title; }
                }
            }

            //menu items title
            if (tsmiView.Text != settings.Title && !InvokeRequired) {
                // The menu text is likewise only changed on the UI thread.
                tsmiView.Text = settings.Title;
            }

            //register and display
            try {
                // The signal value goes in as both arguments; a failing registration is logged as
                // a warning and the method still returns true.
                RegisterValue(signal.Value, signal.Value);
            }
            catch (Exception e) {
                ErrorManager.Instance.HandleException(e, SwitchLevel.Warning, false);
            }

            return true;
        }

        //updatefunction for MiniCANSpec
        internal bool UpdateCANData(CANData canData) {
            //Channel
            if (settings.MiniCANSpecSettings.CANChannelNr != -1 && settings.MiniCANSpecSettings.CANChannelNr != canData.CAN) {
                // A channel number of -1 accepts frames from any channel.
                return false;
            }
            //Ident
            if (settings.MiniCANSpecSettings.IdentifierUInt != canData.Ident) {
                return false;
            }
            // With the mode check on, the frame only counts when a second bit field, the mode
            // signal, holds ModeSignalValue.
            if (settings.MiniCANSpecSettings.CheckModeSignal) {
                int modeSignalMaxByte = Math.Max(settings.MiniCANSpecSettings.ModeSignalStartByte, settings.MiniCANSpecSettings.ModeSignalEndByte);
                // The frame is rejected when the mode field reaches past the received data or
                // spans more than 8 bytes.
                if (modeSignalMaxByte >= canData.DataLength || Math.Abs(settings.MiniCANSpecSettings.ModeSignalEndByte - settings.MiniCANSpecSettings.ModeSignalStartByte) > 7) {
                    return false;
                }

                //Startbyte und Endbyte liegen innerhalb eines 8 Byte breiten Bereiches. das ist sonst nicht zulässig.                
                int startByte = (modeSignalMaxByte <= 7) ? 0 : modeSignalMaxByte - 7;

                // The 8-byte window starts at byte 0 when the field lies in the first 8 bytes,
                // else it ends at the highest byte of the field. Example: bytes 9 to 10 give
                // maxByte 10, window start 3, relative bytes 6 and 7.
                int modeSignalRelStart = settings.MiniCANSpecSettings.ModeSignalStartByte - startByte;
                int modeSignalRelEnd = settings.MiniCANSpecSettings.ModeSignalEndByte - startByte;

                // On a little-endian machine the window's first byte becomes the lowest 8 bits of
                // the long.
                long messageData64 = BitConverter.ToInt64(canData.Data, startByte);

                // Bit positions count from the window's lowest bit: relative byte 6 with start bit
                // 2 gives bit 50.
                int startBit = modeSignalRelStart * 8 + settings.MiniCANSpecSettings.ModeSignalStartBit;
                int endBit = modeSignalRelEnd * 8 + settings.MiniCANSpecSettings.ModeSignalEndBit;

                messageData64 >>= startBit;
                // After shifting the field down to bit 0, it is masked with Power(2, width) - 1;
                // subtraction binds tighter than &, so the whole term is the mask.
                Int32 returnValue = (Int32)(messageData64 & HelperMethods.Instance.Power(2, (endBit - startBit + 1)) - 1);

                if (returnValue != settings.MiniCANSpecSettings.ModeSignalValue) {
                    return false;
                }
            }

            // The value field gets the same checks as the mode field: it must lie inside the
            // received data and span at most 8 bytes.
            int maxByte = Math.Max(settings.MiniCANSpecSettings.StartByte, settings.MiniCANSpecSettings.EndByte);
            if (maxByte >= canData.DataLength || Math.Abs(settings.MiniCANSpecSettings.EndByte - settings.MiniCANSpecSettings.StartByte) > 7) {
                return false;
            }

            //Startbyte und Endbyte liegen innerhalb eines 8 Byte breiten Bereiches. 
            int start = (maxByte <= 7) ? 0 : maxByte - 7;

            int relStart = settings.MiniCANSpecSettings.StartByte - start;
            int relEnd = settings.MiniCANSpecSettings.EndByte - start;

            long messageData = BitConverter.ToInt64(canData.Data, start);
            int startBit_;
            int endBit_;
            // For Motorola order the 64-bit window is byte-reversed first, so relative byte positions
            // are counted from the other end: relative byte 0 maps to bits 56..63.
            if (settings.MiniCANSpecSettings.MessageFormat == DataFormat.MOTOROLA) {
                messageData = InvertByteOrder(messageData);
                startBit_ = (7 - relStart) * 8 + settings.MiniCANSpecSettings.StartBit;
                endBit_ = (7 - relEnd) * 8 + settings.MiniCANSpecSettings.EndBit;
            }
            else {
                // Intel order keeps the window as read, so relative byte 0 holds bits 0 to 7.
                startBit_ = relStart * 8 + settings.MiniCANSpecSettings.StartBit;
                endBit_ = relEnd * 8 + settings.MiniCANSpecSettings.EndBit;
            }


            // Wert isolieren
            messageData >>= startBit_;
            // Example for Intel: relative start byte 0 bit 0 and end byte 1 bit 7 give bits 0 to
            // 15, a 16-bit field.
            Int32 returnValue_ = (Int32)(messageData & HelperMethods.Instance.Power(2, (endBit_ - startBit_ + 1)) - 1);


            // ggf Offset verrechnen und mit Resolution multiplizieren
            returnValue_ -= settings.MiniCANSpecSettings.Offset;
            // The offset is removed before scaling: a raw value of 1200 with offset 200 and
            // resolution 0.5 gives 500.
            float floatBuffer = returnValue_ * settings.MiniCANSpecSettings.Resolution;

            // ggf einen Float String aus int64 rekonstruieren
            if (settings.MiniCANSpecSettings.Format == MiniCANSpecSettings.ValueFormat.Float) {
                // In Float format the offset-adjusted raw value is turned into a float directly,
                // so Resolution has no effect then.
                floatBuffer = CalcUtil.FloatSMS2Float(returnValue_);
            }


            // Wert weitergeben
            RegisterValue(floatBuffer, floatBuffer);
            // True tells the caller that the frame matched and a value was registered; every false
            // return leaves the stored value unchanged.
            return true;
        }

        //invert order of bytes from canData
        private long InvertByteOrder(long canData64) {
            // Byte i moves to position 7 - i, so 0x0102030405060708 becomes 0x0807060504030201.
            long invertedData = 0;
            for (int i = 7; i >= 0; i--) {
                invertedData += (canData64 >> (i * 8) & 0xFF) << ((7 - i) * 8);
            }
            return invertedData;
        }

        //register new value
        float currentMinFloat = float.MaxValue;
        /// <summary>
        /// Min and max start at opposite extremes, so the first tracked value becomes both.
        /// </summary>
        float currentMaxFloat = float.MinValue;
        long currentMinInt = long.MaxValue;
        long currentMaxInt = long.MinValue;
        /// <summary>
        /// Only the first argument is examined. Numbers update the stored value, text is stored and
        /// returns before min/max tracking, and any other type leaves the stored values as they
        /// were.
        /// </summary>
        private void RegisterValue(object intValue, object floatValue) {
            if (intValue is Int32 || intValue is UInt32 || intValue is Single || intValue is Double || intValue is Int16 || intValue is UInt16 || intValue is SByte || intValue is Int64 || intValue is UInt64 || intValue is Char || intValue is Byte) {
                // Each value must be exactly one more than the one before; for a last value of 41
                // and a new value of 43, a warning with difference 2 is logged.
                if (settings.CheckConsistency) {
                    Int32 intVal = Convert.ToInt32(intValue);
                    if (lastIntValue + 1 != intVal) {
                        //ConsistencyCheckFailed = Wert: {0} letzter Wert: {1} aktueller Wert: {2} Differenz: {3}
                        LogFileManager.Instance.WriteToLogFile(string.Format(Resources.string_ConsistencyCheckFailed, settings.Title, lastIntValue, intVal, (intVal - lastIntValue)), SwitchLevel.Warning);
                    }
                }
                lastIntValue = Convert.ToInt64(intValue);
                lastFloatValue = Convert.ToSingle(intValue);
                // Clearing the text makes DrawValue show numbers again.
                lastStringValue = string.Empty;
            }
            else if (intValue is String) {
                lastStringValue = (string)intValue;
                return;
            }
            //min max on demand
            if (settings.ShowMinMax || settings.HorizontalBarDrawing == CANSingleValueFormSettings.HorizontalBarOptions.UseMinMaxRange) {
                float floatVal = 0;
                if (intValue is Int32 || intValue is UInt32 || intValue is Single || intValue is Double || intValue is Int16 || intValue is UInt16 || intValue is SByte || intValue is Int64 || intValue is UInt64 || intValue is Char || intValue is Byte) { floatVal = Convert.ToSingle(intValue); }
                // The integer form of the same sample is kept with each float extreme, so hex
                // display of min/max shows the same sample as decimal display. The flag tells
                // DrawValue to rebuild the min/max label.
                if (floatVal < currentMinFloat) { updateLblMinMax = true; currentMinFloat = floatVal; currentMinInt = lastIntValue; }
                if (floatVal > currentMaxFloat) { updateLblMinMax = true; currentMaxFloat = floatVal; currentMaxInt = lastIntValue; }
            }
        }

        //public draw value
        string valueText;
        string minMaxText;
        bool updateLblMinMax;
        /// <summary>
        /// Writes to controls, so it must run on the UI thread; it shows whatever RegisterValue
        /// stored last.
        /// </summary>
        public void DrawValue() {
            // A text value is shown and the method returns early, so bar, colour and tone are not
            // updated for it.
            if (lastStringValue != string.Empty) {
                lblValue.Text = lastStringValue;
                return;
            }
            else {
                //show lblValue in hex        
                valueText = settings.ShowValueInHex ? "0x" + lastIntValue.ToString("X") : lastFloatValue.ToString();
                // Hex shows the integer form, so 255 appears as "0xFF"; decimal shows the float
                // form.
                lblValue.Text = valueText;

                // The min/max label is only rebuilt when RegisterValue found a new extreme.
                if (updateLblMinMax && settings.ShowMinMax) {
                    minMaxText = settings.ShowValueInHex ?
                        Resources.string_Min + " 0x" + currentMinInt.ToString("X") + Environment.NewLine +
                        Resources.string_Max + " 0x" + currentMaxInt.ToString("X") :
                        Resources.string_Min + " " + currentMinFloat.ToString() + Environment.NewLine +
                        Resources.string_Max + " " + currentMaxFloat.ToString();
                    lblMinMax.Text = minMaxText;
                    updateLblMinMax = false;
                }
            }

            //display bar           
            if (settings.HorizontalBarDrawing != CANSingleValueFormSettings.HorizontalBarOptions.Off) {
                // Example: with RangeMin 0 and RangeMax 200, a value of 50 fills 25 percent. A
                // zero-wide range leaves 0, and values below the range are clamped to 0.
                float percentage = 0;
                if (settings.HorizontalBarDrawing == CANSingleValueFormSettings.HorizontalBarOptions.UseEnteredRange) {
                    if (settings.RangeMax - settings.RangeMin != 0) {
                        percentage = (lastFloatValue - settings.RangeMin) * 100 / (settings.RangeMax - settings.RangeMin);
                    }
                }
                else if (settings.HorizontalBarDrawing == CANSingleValueFormSettings.HorizontalBarOptions.UseMinMaxRange) {
                    if (currentMaxFloat - currentMinFloat != 0 ) {
                        percentage = (lastFloatValue - currentMinFloat) * 100 / (currentMaxFloat - currentMinFloat);
                    }
                }

                if (percentage<0) { percentage=0; }

                if (percentage != lblHorizontalBar.FillingState) {
                    // The cast cuts off the fraction, so 37.8 percent draws as 37.
                    lblHorizontalBar.FillingState = (UInt32)percentage;
                    lblHorizontalBar.Refresh();
                }
            }

            // lblValue in ErrorColor wenn entsprechend
            lblValue.BackColor = lastFloatValue < settings.RangeMin || lastFloatValue > settings.RangeMax ? settings.BackgroundOutOfRangeColor : settings.BackgroundColor;

            // speak audio
            if (settings.PlayAudioMode == CANSingleValueFormSettings.PlayAudioModes.Off || (beeper?.createSoundDeviceFailed ?? true)) { return; }

            //prepare speaker
            int currentFrequency = settings.ToneMidFrequency;
            // The monotone modes play at the mid frequency whenever their range test holds; the
            // dynamic modes map the range onto a band of ToneFrequencySpan centred on the mid
            // frequency.
            bool doPlay = false;
            switch (settings.PlayAudioMode) {
                case CANSingleValueFormSettings.PlayAudioModes.MonotonIfInRange:
                    doPlay |= lastFloatValue >= settings.RangeMin && lastFloatValue <= settings.RangeMax;
                    break;
                case CANSingleValueFormSettings.PlayAudioModes.MonotonIfOutOFRange:
                    doPlay |= lastFloatValue < settings.RangeMin || lastFloatValue > settings.RangeMax;
                    break;
                case CANSingleValueFormSettings.PlayAudioModes.DynamicUsingEnteredRange: {
                        if (lastFloatValue >= settings.RangeMin && lastFloatValue <= settings.RangeMax) {
                            // Example: mid 1000, span 400, range 0 to 100 and value 25 give an
                            // offset of 100 and a tone of 1000 - 200 + 100 = 900.
                            int diff = settings.RangeMax - settings.RangeMin != 0 ? (int)((lastFloatValue - settings.RangeMin) * settings.ToneFrequencySpan / (settings.RangeMax - settings.RangeMin)) : 0;
                            currentFrequency = settings.ToneMidFrequency - (settings.ToneFrequencySpan / 2) + diff;
                            doPlay = true;
                        }
                    }
                    break;
                case CANSingleValueFormSettings.PlayAudioModes.DynamicUsingMinMaxRange: {
                        // The observed min and max only move while ShowMinMax or the min/max bar
                        // mode is on; otherwise they keep their start values, this test fails and
                        // no tone plays.
                        if (lastFloatValue >= currentMinFloat && lastFloatValue <= currentMaxFloat) {
                            // When min equals max the divisor would be zero, so the offset stays 0.
                            int diff = currentMaxFloat - currentMinFloat != 0 ? (int)((lastFloatValue - currentMinFloat) * settings.ToneFrequencySpan / (currentMaxFloat - currentMinFloat)) : 0;
                            currentFrequency = settings.ToneMidFrequency - (settings.ToneFrequencySpan / 2) + diff;
                            doPlay = true;
                        }
                    }
                    break;
            }
            // beeper is not null here, since a null beeper returned above.
            if (doPlay) { beeper.PlaySound(this, currentFrequency, settings.ToneDuration); }
        }

        //Size changed
        private void flpValueControls_SizeChanged(object sender, EventArgs e) {
            // The title's minimum width nearly fills the panel, so the controls after it in the
            // panel move to the next row; the bar keeps the same 5-pixel margin as in SetupFLP.
            lblTitle.MinimumSize = new Size(flpValueControls.Width - 2, 0);
            lblHorizontalBar.Width = flpValueControls.Width - 5;
        }

        /// <summary>
        /// Min/max are cleared, a 0 is registered and drawn so the labels show 0, then cleared
        /// again so that 0 does not stay as the min or max for the next real value.
        /// </summary>
        private void resetValuesToolStripMenuItem_Click(object sender, EventArgs e) {
            //current min and max
            currentMinFloat = float.MaxValue;
            currentMaxFloat = float.MinValue;
            currentMinInt = int.MaxValue;
            currentMaxInt = int.MinValue;

            //redraw lblvalue
            RegisterValue(0, 0);
            DrawValue();

            //current min and max
            currentMinFloat = float.MaxValue;
            currentMaxFloat = float.MinValue;
            currentMinInt = int.MaxValue;
            currentMaxInt = int.MinValue;
        }

        /// <summary>
        /// Event handlers are detached and the tone player is released if it is disposable, before
        /// the designer components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                //events
                this.FormClosing -= CANSingleValueForm_FormClosing;
                this.ShowSettingsClicked -= CANSingleValueForm_ShowSettingsClicked;

                //SoundCard Comp
                (beeper as IDisposable)?.Dispose();
                beeper = null;

                //form components
                if (components != null) { components.Dispose(); }
            }
            base.Dispose(disposing);
        }
    }
}
